/*
 * Shows a dialog that asks for a test key. It upper-cases the entry, strips its newlines and
 * passes it to onNameSelected. ShowInputKey opens the dialog and registers the confirm callback,
 * and it can lock the field so the current key is only shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Twitchy;
using Twitchy.Localization;

public class EnterTestingKeyPanel : UIPanelView
{
    [SerializeField]
	protected UIDialogBox dialogBox;
	public System.Action<string> onNameSelected;

    protected bool CheckPlayerName(string pName)
    {
        return true;
    }

    public void Notice(string msg)
    {

    }

    public void ShowInputKey(string current, bool lockInput = false)
    {
        string key = "BETA_KEY_INPUT";
        // A locked dialog uses the plain key title instead of the input prompt. LockInput further
        // down stops editing.
        if(lockInput){
            key = "BETA_KEY";
        }

        dialogBox.ShowInputMsg(TwitchyDynamicLocalizer.Get(key), current, 0, () => {
			// An empty entry queues a popup that repeats the input prompt, and onNameSelected is
			// not called.
			if(string.IsNullOrEmpty(dialogBox.InputText))
            {
                PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("BETA_KEY_INPUT"), string.Empty, PopupController.PopupActionEnum.Queue);
            }
			else if(CheckPlayerName(dialogBox.InputText))
			{
                dialogBox.InputText = dialogBox.InputText.ToUpper();
				// Newlines are removed after upper-casing, so an entry of "ab\ncd" reaches the
				// listener as "ABCD".
				string str = dialogBox.InputText.Replace("\n", string.Empty);
                if (onNameSelected != null)
                {
		    		onNameSelected(str.ToUpper());
                }
			}
			else
			{
                PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("INVALID_CHAR"), string.Empty, PopupController.PopupActionEnum.Queue);
			}
		});

		if(lockInput){
			dialogBox.LockInput();
		}

        // All running tweens are cancelled once the dialog is shown.
        TweenBridge.cancelAll(true);
	}

    protected override void SetInternalBtns()
    {
        base.SetInternalBtns();
    }
}
