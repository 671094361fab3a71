/*
 * Shows an input dialog for the new player's name and passes the entered text, with newlines
 * removed, to onNameSelected. An empty entry shows a localized popup instead. Internal button 1
 * invokes OnClickFBSignInBtn, and DisableLoginBtn puts internal button 0 into state 0 and makes it
 * non-interactable.
 */
using Newtonsoft.Json.Linq;
using Twitchy.Localization;
using System;
using System.Collections.Generic;
using UnityEngine;
using Twitchy;
using Twitchy.UI;

public class FirstNameSelectPanel : UIPanelView
{

    [SerializeField]
    protected UIDialogBox dialogBox;

    public System.Action<string> onNameSelected;
    public System.Action OnClickFBSignInBtn;

    protected bool CheckPlayerName(string pName)
    {
        return true;
    }
    public void Notice(string msg)
    {

    }
    protected override void Set()
    {
        dialogBox.ShowInputMsg("CREATE YOUR NAME", null, 0, () =>
        {
            // Null or empty input shows the EMPTY_NAME popup and returns before onNameSelected is
            // called.
            if (string.IsNullOrEmpty(dialogBox.InputText))
            {
                PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("EMPTY_NAME"), string.Empty, PopupController.PopupActionEnum.Queue, null);
                return;
            }
            if (CheckPlayerName(dialogBox.InputText))
            {
                // Example: input typed on two lines as Ann and Lee gives AnnLee.
                string playerName = dialogBox.InputText.Replace("\n", string.Empty);
                if (onNameSelected != null)
                {
                    onNameSelected(playerName);
                }
            }
            else PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("INVALID_CHAR"), string.Empty, PopupController.PopupActionEnum.Queue, null);
        });
        TweenBridge.cancelAll(true);
        base.Set();
    }
    protected override void SetInternalBtns()
    {
        this.internalButtonAry[1].onClick = (GameObject _go) =>
        {
            if (this.OnClickFBSignInBtn != null)
                OnClickFBSignInBtn();
        };

        base.SetInternalBtns();
    }

    public void DisableLoginBtn()
    {
        internalButtonAry[0].TwitchyAnimations[0].CurrentStateIndex = 0;
        internalButtonAry[0].Btn.interactable = false;
    }
}
