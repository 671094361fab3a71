using System.Collections.Generic;
using UnityEngine;
using Twitchy;

namespace ListScrollerCollections
{
    /// <summary>
    /// リストのボタンに作用するエリアの基底クラス
    /// Each time the ButtonContainer updates its buttons, it asks its areas to update too: once before its own
    /// update (NonOverridingAreaUpdate, which the container's update may then override) and once after it
    /// (OverridingAreaUpdate, which overrides what the container set).
    /// </summary>
    public abstract class ListScroller_CustomAreaBehaviour : TwitchyObject
    {
        #region Fields

        [SerializeField]
        protected ListScroller listScroller;
        #endregion

        #region Properties

        public ListScroller Controller { get { return listScroller; } }

        /// <summary>
        /// クローンも含むボタン
        /// </summary>
        public List<ListScroller_Button> Buttons { get { return listScroller.ButtonContainer.Buttons; } }
        #endregion

        #region Method

        protected override void Set()
        {
            listScroller.ButtonContainer.onButtonsRequestUpdate += HandleButtonsRequestUpdate;
            AdditionalSet();
            base.Set();
        }

        protected virtual void AdditionalSet()
        {
        }

        protected void HandleButtonsRequestUpdate(bool _isContainerUpdated)
        {
            if (Buttons == null)
                return;

            if (_isContainerUpdated)
                OverridingAreaUpdate();
            else
                NonOverridingAreaUpdate();
        }

        protected abstract void NonOverridingAreaUpdate();

        protected abstract void OverridingAreaUpdate();

        void Awake()
        {
            if (isAutoSet)
                ReportSet();
        }
        #endregion
    }
}
