/*
 * Reads the device accelerometer every frame and ignores per-axis changes no larger than
 * noiseSize. It can smooth the result, then hands it to onAccelerometerValueChange.
 */
using UnityEngine;

namespace Twitchy.UI
{
    public class TwitchyAccelerometer : TwitchyObject
    {
        // ----- PUBLIC METHOD AREA S -----
        // ----- PUBLIC METHOD AREA E -----
        // ----- PUBLIC ACCESSOR AREA S -----
        // ----- PUBLIC ACCESSOR AREA E -----

        // ----- PROTECTED METHOD AREA S -----
        private void Start()
        {
        }

        private void Update()
        {
            Vector3 newAccValue = Vector3.zero;

            // Dead band per axis, measured against the last reported value. With noiseSize 0.01
            // and a last x of 0.50, a reading of 0.505 keeps 0.50 while 0.52 is taken.
            if (Mathf.Abs(Input.acceleration.x - lastAccValue.x) > noiseSize)
            {
                newAccValue.x = Input.acceleration.x;
            }
            else
            {
                newAccValue.x = lastAccValue.x;
            }

            if (Mathf.Abs(Input.acceleration.y - lastAccValue.y) > noiseSize)
            {
                newAccValue.y = Input.acceleration.y;
            }
            else
            {
                newAccValue.y = lastAccValue.y;
            }

            if (Mathf.Abs(Input.acceleration.z - lastAccValue.z) > noiseSize)
            {
                newAccValue.z = Input.acceleration.z;
            }
            else
            {
                newAccValue.z = lastAccValue.z;
            }

            // No axis moved past the noise size, so this frame runs no smoothing step and fires no
            // callback.
            if (newAccValue == lastAccValue)
                return;

            if(isSmoothed)
            {
                // velocity persists between frames as SmoothDamp needs, so the reported value
                // eases toward the reading over roughly smoothTime seconds.
                newAccValue = Vector3.SmoothDamp(lastAccValue, newAccValue, ref velocity, smoothTime);
            }

            if (onAccelerometerValueChange != null)
            {
                onAccelerometerValueChange(newAccValue);
            }

            // The reported, possibly smoothed value becomes the reference for the next frame's
            // dead band.
            lastAccValue = newAccValue;
        }
        // ----- PROTECTED METHOD AREA E -----
        // ----- PROTECTED FIELD AREA S -----
        public System.Action<Vector3> onAccelerometerValueChange;
        [SerializeField] protected bool isSmoothed = true;
        public float smoothTime = 0.3f;
        [SerializeField] protected float noiseSize = 0.01f;
        private Vector3 velocity = Vector3.zero;
        protected Vector3 lastAccValue = Vector3.zero;
        // ----- PROTECTED FIELD AREA E -----
    }
}
