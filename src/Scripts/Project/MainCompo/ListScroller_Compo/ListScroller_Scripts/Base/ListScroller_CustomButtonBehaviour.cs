/*
 * Base for components on a list button that react when the button's highlight or visibility ratio
 * changes; Set finds the button, hooks the two abstract handlers to its change events, then runs
 * AdditionalSet for subclasses before the base setup.
 */
using UnityEngine;
using Twitchy;

namespace ListScrollerCollections
{
    /// <summary>
    /// ボタンのハイライト率・表示率の変化に反応する、ボタンに付ける基底クラス
    /// Sits on the button (so its clones carry it too) and hears its highlight and visibility ratios change.
    /// </summary>
    public abstract class ListScroller_CustomButtonBehaviour : TwitchyObject
    {
        #region Fields

        [SerializeField]
        protected ListScroller_Button button;
        #endregion

        #region Properties

        public ListScroller_Button Button { get { return button; } }

        /// <summary>
        /// ボタンのハイライト率(0～1)
        /// </summary>
        public float CurrentButtonHighlightRatio { get { return button.CurrentHighlightRatio; } }

        /// <summary>
        /// ボタンの表示率(0～1)
        /// </summary>
        public float CurrentVisibilityRatio { get { return button.CurrentVisibilityRatio; } }
        #endregion

        #region Method

        protected override void Set()
        {
            // A button left empty in the inspector is taken from the same object.
            if (button == null)
                button = GetComponent<ListScroller_Button>();

            button.onChange_CurrentHighlightRatio += HandleHighlightRatioChange;
            button.onChange_CurrentVisibilityRatio += HandleVisibilityRatioChange;
            AdditionalSet();
            base.Set();
        }

        protected virtual void AdditionalSet()
        {
        }

        protected abstract void HandleHighlightRatioChange();

        protected abstract void HandleVisibilityRatioChange();

        void Awake()
        {
            // With isAutoSet false, Awake does nothing and the handlers are hooked only if Set
            // runs by some other route.
            if (isAutoSet)
                ReportSet();
        }
        #endregion
    }
}
