/*
 * Shows the sprite for the current state on a UI Image, and the IsVisible setter turns that Image
 * on or off. When img is not assigned, the Image is fetched from the same GameObject the first
 * time it is used.
 */
using UnityEngine.UI;
using UnityEngine;

namespace Twitchy.UI
{
    public class TwitchySpriteChanger : TwitchyChanger
    {
        [SerializeField]
        protected Sprite[] spriteAry;

        [SerializeField]
        protected Image img;
        protected bool isVisible;

        #region ACCESSOR
        public bool IsVisible
        {
            get
            {
                return isVisible;
            }

            set
            {
                isVisible = value;
                ReportUIVisibility();
            }
        }

        public Image Img
        {
            get
            {
                if(img == null)
                {
                    img = gameObject.GetComponent<Image>();
                }

                return img;
            }
        }
        #endregion

        #region REPORT METHODS
        protected override void ReportState()
        {
            // An empty array leaves the sprite as it is; a non-empty array needs an entry for
            // every state index.
            if(spriteAry.Length > 0)
            {
                Img.sprite = spriteAry[CurrentStateIndex];
            }
        }

        protected void ReportUIVisibility()
        {
            Img.enabled = isVisible;
        }
        #endregion
    }
}
