/*
 * Shows five sort tabs and keeps one of them highlighted. A tab click maps its index to an
 * OtherFilterEnum value, highlights that tab and raises OnClickOtherFilterBtn. SetStartingState
 * only highlights a tab and raises nothing.
 */
using System;
using UnityEngine;

using UnityEngine.UI;



using Twitchy.Animation;

public class PartOtherFilterPopPanel : PopPanel
{
    #region Public Events
    //Sort Btn Group
    public Action<OtherFilterEnum> OnClickOtherFilterBtn;

    #endregion Events
    public void changeSelectedOtherFilter(OtherFilterEnum _otherFilter)
    {
        // Tabs map to level 0, type 1, rare 2, sys_id 3 and new_parts 4; any other enum value
        // falls back to tab 0.
        int selectedTabIdx = 0;

        if (_otherFilter == OtherFilterEnum.level)
        {
            selectedTabIdx = 0;
        }
        else if (_otherFilter == OtherFilterEnum.type)
        {
            selectedTabIdx = 1;
        }
        else if (_otherFilter == OtherFilterEnum.rare)
        {
            selectedTabIdx = 2;
        }
        else if (_otherFilter == OtherFilterEnum.sys_id)
        {
            selectedTabIdx = 3;
        }
        else if (_otherFilter == OtherFilterEnum.new_parts)
        {
            selectedTabIdx = 4;
        }


        // The matched tab's changer goes to state 1 and every other tab goes to 0, so a tab past
        // index 4 in the group is never highlighted.
        for (int i = 0; i < internalButtonAry[0].Btns.Count; i++)
        {
            if (i == selectedTabIdx)
            {
                internalButtonAry[0][i].TwitchyChangerAry[0].CurrentStateIndex = 1;
            }
            else
            {
                internalButtonAry[0][i].TwitchyChangerAry[0].CurrentStateIndex = 0;
            }
        }
    }

    #region SetupAPI
    protected override void SetInternalBtns()
    {

        // Indices outside 0 to 4 fall back to level, which highlights tab 0. The highlight is set
        // before the event is raised, and OnClickOtherFilterBtn is read at click time.
        internalButtonAry[0].onSubBtnClicked += (_idx) =>
        {
            OtherFilterEnum otherFilter = OtherFilterEnum.level;
            if (_idx == 0)
            {
                otherFilter = OtherFilterEnum.level;
            }
            else if (_idx == 1)
            {
                otherFilter = OtherFilterEnum.type;
            }
            else if (_idx == 2)
            {
                otherFilter = OtherFilterEnum.rare;
            }
            else if (_idx == 3)
            {
                otherFilter = OtherFilterEnum.sys_id;
            }
            else if (_idx == 4)
            {
                otherFilter = OtherFilterEnum.new_parts;
            }

            changeSelectedOtherFilter(otherFilter);

            if (OnClickOtherFilterBtn != null)
            {
                OnClickOtherFilterBtn(otherFilter);
            }
        };

        base.SetInternalBtns();
    }
    #endregion



    public void SetStartingState(OtherFilterEnum _otherFilter)
    {
        //Other Filter
        changeSelectedOtherFilter(_otherFilter);
    }

}
