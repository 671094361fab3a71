/*
 * Top bar of the social screens: the first internal button group acts as tabs, raising OnClickTab
 * with the tab index and showing which tab is selected. One text field shows the friend count
 * against its limit.
 */
using System;
using Twitchy.Localization;

public class SocialGroupPanel : UIPanelView
{
    public Action<int> OnClickTab;

    /// <summary>
    /// Forwards the tab index from the first button group and does nothing if no listener is
    /// attached.
    /// </summary>
    protected void handleOnClickTabInternalBtn(int _idx)
    {
        if (OnClickTab != null)
        {
            OnClickTab(_idx);
        }
    }

    protected override void SetInternalBtns()
    {
        // The handler is subscribed before the base setup runs.
        internalButtonAry[0].onSubBtnClicked += handleOnClickTabInternalBtn;

        base.SetInternalBtns();
    }

    /// <summary>
    /// Sets the selected tab's first state changer to state 1 and every other tab's to 0. An index
    /// outside the range leaves all tabs at 0.
    /// </summary>
    public void ChangeSelectedTab(int _idx)
    {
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
    }

    /// <summary>
    /// Writes the count into the first value text, so 12 and 50 show as "12/50".
    /// </summary>
    public void SetFriendLimit(int current, int limit)
    {
        valueAry[0].text = string.Empty + current + "/" + limit;
    }
}
