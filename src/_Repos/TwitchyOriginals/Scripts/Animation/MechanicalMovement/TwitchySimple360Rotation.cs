/*
 * Spins each listed GameObject continuously about any mix of its local X, Y and Z axes from a
 * coroutine. StartAnimation launches the loop, and StopAnimation ends the coroutine stored by the
 * most recent StartAnimation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Twitchy.Animation
{
    public class TwitchySimple360Rotation : TwitchyObject
    {
        /// <summary>
        /// Rotation rate in degrees per second: it is multiplied by the frame time, so 5 at 60
        /// frames per second turns each item about 0.083 degrees per frame.
        /// </summary>
        [SerializeField]
        protected float speed = 5.0f;
        [SerializeField]
        protected List<GameObject> items = new List<GameObject>();

        [SerializeField]
        protected bool isYRot = true;
        [SerializeField]
        protected bool isXRot = false;
        [SerializeField]
        protected bool isZRot = false;

        protected Coroutine currentAnimCoroutine;
        #region ACCESSOR
        public List<GameObject> Items
        {
            get
            {
                return items;
            }
        }
        #endregion

        #region COROUTINE
        protected System.Collections.IEnumerator Run()
        {
            // The loop never ends by itself and runs once per frame until StopAnimation stops it;
            // every enabled axis gets the same per-frame angle.
            while (true)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    Vector3 targetRot = Vector3.zero;
                    if (isXRot)
                    {
                        targetRot.x += speed * Time.deltaTime;
                    }
                    if (isYRot)
                    {
                        targetRot.y += speed * Time.deltaTime;
                    }
                    if (isZRot)
                    {
                        targetRot.z += speed * Time.deltaTime;
                    }
                    items[i].transform.Rotate(targetRot, Space.Self);
                }
                yield return null;
            }
        }
        #endregion

        #region ANIMATE METHODS
        public void StartAnimation()
        {
            currentAnimCoroutine = StartCoroutine(Run());
        }
        public void StopAnimation()
        {
            StopCoroutine(currentAnimCoroutine);
        }
        #endregion
    }
}
