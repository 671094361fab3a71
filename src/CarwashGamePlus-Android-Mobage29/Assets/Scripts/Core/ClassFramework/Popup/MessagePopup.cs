/*
 * Title-and-message popup that can be dismissed by tapping the dim background unless NO_CANCEL was
 * passed. setPopupData labels the third value slot with OK_LABEL or a localized OK when CONFIRM is
 * absent. It then hands the data to the base, which copies fields and calls refreshDisplay to fill
 * the title and message slots.
 */
using System.Collections.Generic;
using UnityEngine;
using Twitchy.Localization;

public partial class MessagePopup : PopupPanel
{
    protected bool canCancel = true;
    public bool CanCancel { get { return canCancel; } set { canCancel = value; } }

    protected override void refreshDisplay()
    {
        if (valueAry.Length > 0 && valueAry[0] != null)
            valueAry[0].text = title;

        if (valueAry.Length > 1 && valueAry[1] != null)
            valueAry[1].text = msg;
    }

    public override void setPopupData(Dictionary<string, object> _originalData)
    {
        if (_originalData.ContainsKey("NO_CANCEL")) {
            canCancel = false;
        }

        if (!_originalData.ContainsKey("CONFIRM")) {
            if (valueAry.Length > 2 && valueAry[2] != null) 
            {
                if (_originalData.ContainsKey("OK_LABEL")) {
                    valueAry[2].text = (string)_originalData["OK_LABEL"];
                } else {
                    valueAry[2].text = TwitchyDynamicLocalizer.Get("OK");
                }
            }
        }

        base.setPopupData(_originalData);
    }

    public override void OnClickDimBackground()
    {
        if (canCancel)
            OnPopupResponded(PopupPanel.ResponseEnum.Default);
    }

    public override void BackButtonClose()
    {
        // Unlike the dim background, the back button ignores canCancel; it is blocked only when
        // back handling is off or an animation is playing.
        if (!menuBackButtonHandle || isPlayingEnterPanelAnimation || isPlayingLeavePanelAnimation)
            return;

        OnPopupResponded(PopupPanel.ResponseEnum.Default);
    }
}
