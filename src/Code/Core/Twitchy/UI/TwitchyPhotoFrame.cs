namespace Twitchy.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    using Twitchy;

    /// <summary>
    /// Fits a sprite inside a frame and keeps its aspect ratio. The holder is turned 90 degrees
    /// when the frame and sprite orientations differ.
    /// </summary>
    public class TwitchyPhotoFrame : TwitchyObject
    {
        [SerializeField]
        protected bool isConstraintSprOriSize;

        [SerializeField]
        protected RectTransform frame;
        [SerializeField]
        protected Image spriteHolder;
        [SerializeField]
        protected Sprite sprite;

        public Image SpriteHolder { get { return spriteHolder; } }
        public Sprite Sprite { set { sprite = value; } get { return sprite; } }

        /// <summary>
        /// The holder is cleared to no rotation and the frame's size. The constrained checks below
        /// compare the sprite's pixel size against this frame-sized holder.
        /// </summary>
        public void ResetSpriteHolder(RectTransform _frame, Image _spriteHolder)
        {
            _spriteHolder.rectTransform.localEulerAngles = new Vector3(0, 0, 0);
            _spriteHolder.rectTransform.sizeDelta = _frame.sizeDelta;
        }

        /// <summary>
        /// A null argument keeps the current sprite, which must itself be set, because its rect is
        /// read.
        /// </summary>
        public void FrameSprite(Sprite _sprite = null)
        {
            if (_sprite != null)
            {
                sprite = _sprite;
            }

            ResetSpriteHolder(frame, spriteHolder);


            //Applying sprite's rect to the holder
            Vector2 sprDimension = new Vector2(sprite.rect.width, sprite.rect.height);


            //setting sprite
            spriteHolder.sprite = sprite;

            // set up frame's and sprite's aspect ratio
            float frameAspRatio = frame.rect.width / frame.rect.height;

            // SCENARIO 1 : frames width is resized, and subsequently it can not cover the 
            //              whole height of the sprite. So the sprite will fit vertically int to the frame 
            //              but with some left and right blank space
            if (frame.rect.height > frame.rect.width == sprDimension.y > sprDimension.x)
            {
                // Reached when the frame and sprite are both portrait or both not. A square counts
                // as not portrait.
                float sprNormDimension = sprDimension.x / sprDimension.y;

                // In constrained mode, a sprite that fits in the holder keeps its pixel size. Only
                // larger sprites are scaled to fit.
                if(isConstraintSprOriSize == false 
                    || (isConstraintSprOriSize 
                        && (sprDimension.x > spriteHolder.rectTransform.sizeDelta.x 
                            || sprDimension.y > spriteHolder.rectTransform.sizeDelta.y)))
                {
                    // For example, a 200x100 frame (ratio 2) and a 300x200 sprite (ratio 1.5) give
                    // 150x100, filling the height.
                    if (frameAspRatio > sprNormDimension)
                    {
                        spriteHolder.rectTransform.sizeDelta = new Vector2(frame.rect.height * sprNormDimension, frame.rect.height);
                    }
                    // SCENARIO 2 : frames width is larger, and subsequently it can not cover the 
                    //              whole width of the sprite. So the sprite will fit horizontally to the frame 
                    //              but with some top and bottom blank space
                    else
                    {
                        spriteHolder.rectTransform.sizeDelta = new Vector2(frame.rect.width, frame.rect.width / sprNormDimension);
                    }
                }
                else{
                    spriteHolder.rectTransform.sizeDelta = sprDimension;
                }
            }
            // SCENARIO 3 :bascially its the same as scenario 1 and 2, 
            // but the orientation (sideways) of the sprite is the opposite  
            else
            {
                // The holder is turned, so its width shows vertically and the sizes below are set
                // in its own axes. For example, a 200x100 frame and a 100x300 sprite give
                // 66.7x200, which displays as 200 wide and 66.7 tall.
                spriteHolder.rectTransform.localEulerAngles = new Vector3(0, 0, 90);

                float sprDimNormY = sprDimension.y / sprDimension.x;

                if(isConstraintSprOriSize == false 
                    || (isConstraintSprOriSize 
                        && (sprDimension.x > spriteHolder.rectTransform.sizeDelta.x 
                            || sprDimension.y > spriteHolder.rectTransform.sizeDelta.y)))
                {
                    if (frameAspRatio > sprDimNormY)
                    {
                        spriteHolder.rectTransform.sizeDelta = new Vector2(frame.rect.height, frame.rect.height * sprDimNormY);
                    }
                    else
                    {
                        spriteHolder.rectTransform.sizeDelta = new Vector2(frame.rect.width / sprDimNormY, frame.rect.width);
                    }
                }else{
                    spriteHolder.rectTransform.sizeDelta = sprDimension;
                }
            }
        }
    }
}
