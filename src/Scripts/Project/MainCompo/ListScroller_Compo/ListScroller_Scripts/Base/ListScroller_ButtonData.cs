/*
 * Holds the text, optional sprite and interactable flag that describe one button, plus a clone
 * variant that keeps a link to the data it copies. All constructors fill the two fields through
 * Constructor, defaulting to string.Empty and a null sprite.
 */
using UnityEngine;

namespace ListScrollerCollections
{
    /// <summary>
    /// ボタンのデータ
    /// </summary>
    public class ListScroller_ButtonData
    {
        #region Fields

        protected Sprite spr;
        protected string text;

        /// <summary>
        /// Public and defaulting to true; scroller areas check it to treat non-interactable buttons
        /// differently.
        /// </summary>
        public bool isInteractable = true;
        #endregion
        #region Properteies
        public Sprite Spr { get { return spr; } }
        public string Text { get { return text; } }
        #endregion

        #region Method

        #region Initializing
        public ListScroller_ButtonData()
        {
            Constructor(string.Empty, null);
        }
        public ListScroller_ButtonData(string _text)
        {
            Constructor(_text, null);
        }
        public ListScroller_ButtonData(Sprite _spr)
        {
            Constructor(string.Empty, _spr);
        }
        public ListScroller_ButtonData(string _text,Sprite _spr)
        {
            Constructor(_text, _spr);
        }

        /// <summary>
        /// Single place where text and sprite are stored, so every overload ends with the same
        /// state.
        /// </summary>
        protected void Constructor(string _text,Sprite _spr)
        {
            text = _text;
            spr = _spr;
        }
        #endregion
        #endregion
    }


    /// <summary>
    /// クローンボタンのデータ(コピー用)
    /// </summary>
    public class ListScroller_CloneButtonData : ListScroller_ButtonData
    {
        #region Fields
        protected ListScroller_ButtonData cloneOf;
        #endregion

        #region Properties
        public ListScroller_ButtonData CloneOf { get { return cloneOf; } }
        #endregion

        /// <summary>
        /// Copies only Text from the original: the sprite stays null and isInteractable resets to
        /// true. A null _cloneOf throws while evaluating the base arguments.
        /// </summary>
        public ListScroller_CloneButtonData(ListScroller_ButtonData _cloneOf) : base(_cloneOf.Text)
        {
            // Keeps a reference to the original data rather than a copy, so CloneOf reflects later
            // changes to it.
            cloneOf = _cloneOf;
        }
    }
}
