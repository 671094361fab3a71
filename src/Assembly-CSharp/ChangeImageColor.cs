/*
 * Opens a queued color-picker popup preset to targetImage's current color, applies the chosen
 * color only on Yes, and finishes the state after any response, so the FSM waits for the popup to
 * close.
 */
using HutongGames.PlayMaker;
using System;
using System.Collections.Generic;
using Twitchy.Localization;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
[ActionCategory("GameUI")]
public class ChangeImageColor : FsmStateAction
{
    public Image targetImage;

    public override void OnEnter()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("TYPE", "ColorPicker");
        dict.Add("TITLE", TwitchyDynamicLocalizer.Get("SELECT_A_COLOR"));
        dict.Add("YES", TwitchyDynamicLocalizer.Get("OK"));
        dict.Add("ORIGINAL", targetImage.color);
        ColorPickerPopup popup = (ColorPickerPopup) PopupController.AddPopup(dict, PopupController.PopupActionEnum.Queue);
        popup.onResponded = delegate (PopupPanel.ResponseEnum respond)
        {
            if (respond == PopupPanel.ResponseEnum.Yes)
            {
                this.targetImage.color = popup.GetColor();
            }
            Finish();
        };
    }
}
