/*
 * Drives an inventory tab bar. Clicks in button group 0 go out through OnClickTab.
 * ChangeSelectedTab highlights one tab and, only when IsPanelShown is true, requests a sort
 * animation state. SetOrderReversed sets the order toggle in group 1. Enabling the panel logs a
 * page-entry event.
 */
using System;
using UnityEngine;

using UnityEngine.UI;


using Twitchy.Localization;

using Twitchy.Animation;

public class InventoryGroupPanel : UIPanelView
{
    //Part Inventory Tabs
    [SerializeField]
    private TwitchyCustomLinearAnimation sortAnimation;


    public Action<int> OnClickTab;


    #region UIPanel API
    protected override void OnEnable()
    {
        base.OnEnable();

        FlurryTopManager.LogEnterPage("Edit", "Inventory");
    }
    #endregion
    #region BottomButtons API
    protected void handleOnClickTabInternalBtn(int _idx)
    {
        if (OnClickTab != null)
        {
            OnClickTab(_idx);
        }
    }
    #endregion
    #region SetupAPI
    protected override void SetInternalBtns()
    {
        // handleOnClickTabInternalBtn reads OnClickTab at click time, so the field may be assigned
        // after this subscription.
        internalButtonAry[0].onSubBtnClicked += handleOnClickTabInternalBtn;

        base.SetInternalBtns();
    }
    #endregion

    public void ChangeSelectedTab(int _idx)
    {
        // The chosen tab's changer gets state 1 and every other tab gets 0; an _idx outside the
        // button range leaves all tabs at 0.
        for (int i = 0; i < internalButtonAry[0].Btns.Count; i++)
        {
            if (i == _idx)
            {
                internalButtonAry[0][i].TwitchyChangerAry[0].CurrentStateIndex = 1;
            }
            else
            {
                internalButtonAry[0][i].TwitchyChangerAry[0].CurrentStateIndex = 0;
            }
        }

        if (IsPanelShown)
        {
            // Tab 0 requests sort animation state 1 and any other tab requests state 0; no request
            // is made when the animation is already in that state.
            if (_idx == 0)
            {
                if (sortAnimation.CurrentStateIndex != 1)
                {
                    sortAnimation.RequestedStateIndex = 1;
                }

            }
            else
            {
                if (sortAnimation.CurrentStateIndex != 0)
                {
                    sortAnimation.RequestedStateIndex = 0;
                }
            }
        }
    }

    public void SetOrderReversed(bool isPartOrderReversed)
    {
        // A reversed order shows state 0 and the normal order shows state 1.
        internalButtonAry[1][0].TwitchyChangerAry[0].CurrentStateIndex = (isPartOrderReversed ? 0 : 1);
    }


}
