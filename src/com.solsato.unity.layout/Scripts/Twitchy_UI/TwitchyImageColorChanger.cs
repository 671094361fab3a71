/*
 * Sets a UI Graphic's color to the colorStateAry entry at the current state index, taking the
 * Graphic from the serialized field or, when unset, from this object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Twitchy.UI
{
    public class TwitchyImageColorChanger : TwitchyChanger
    {
        [SerializeField] protected Color[] colorStateAry;

        [SerializeField] protected Graphic img;
        public Graphic Img
        {
            get
            {
                if (img == null)
                    img = gameObject.GetComponent<Graphic>();

                return img;
            }
        }

        protected override void ReportState()
        {
            // An empty color list leaves the Graphic as it is.
            if (colorStateAry.Length > 0)
                Img.color = colorStateAry[CurrentStateIndex];
        }
    }
}
