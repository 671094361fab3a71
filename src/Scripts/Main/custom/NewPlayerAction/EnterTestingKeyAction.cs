/*
 * Runs when the group's first page is entered. It loads any saved beta key and its reservation
 * key, marks the flow as beta, and wires the key-entry panel either to reserve a new key or to
 * reuse the saved one. A new key goes through a disclaimer popup, then the loader page, then a
 * server reservation. A successful reply carrying both "code" and "rsvkey" is saved locally before
 * the flow moves on with changeGroupAction(0). On failure, the server's description text is mapped
 * to a localized error popup.
 */
using HutongGames.PlayMaker;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Twitchy.Localization;

[ActionCategory(TwitchyPlaymakerCategories.GAME_UI)]
public class EnterTestingKeyAction : NewPlayerGroupAction
{
    /// <summary>
    /// Static, so the key and reservation key are shared by every instance of this action.
    /// </summary>
    protected static string testingKey;

    protected static string rsvkey;
    private EnterTestingKeyPanel firstNameSelectPanel;

    protected void SaveTestingKey(string _testingKey)
    {
        PopupPanel testingKeyConfirmPopup = PopupController.AddConfirmPopup(string.Empty, TwitchyDynamicLocalizer.Get("DISCLAIMER"), TwitchyDynamicLocalizer.Get("AGREE"), TwitchyDynamicLocalizer.Get("BACK"), PopupController.PopupActionEnum.Queue);
        // The reservation starts only when the player answers Yes. Any other response does nothing
        // here.
        testingKeyConfirmPopup.onResponded = delegate(PopupPanel.ResponseEnum _response)
        {
            if (_response == PopupPanel.ResponseEnum.Yes)
            {
                // ReserveKey is passed as the callback of adding the loader page, so the request
                // is tied to the loader being added.
                addPage(MainUIController.PageEnum.Loader, delegate
                {
                    ReserveKey(_testingKey);
                }, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
            }
        };
    }

    private void ReserveKey(string key)
    {
        // This is stored before the request, so the field holds the typed key even if the server
        // fails. On success it is overwritten with the server's "code".
        testingKey = key;
        ServerCommManager.ReserveKey(testingKey, delegate(bool _isSuccess, Dictionary<string, object> _data)
        {
            // The loader is removed first on every outcome, so each popup below shows without it.
            removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
            if (_isSuccess)
            {
                // On success the payload sits under "data". It must hold both "code" and "rsvkey",
                // or the player only gets the BETA_KEY_ERROR popup and stays put.
                Dictionary<string, object> dictionary = (Dictionary<string, object>)_data["data"];
                if (dictionary.ContainsKey("code") && dictionary.ContainsKey("rsvkey"))
                {
                    testingKey = (string)dictionary["code"];
                    rsvkey = (string)dictionary["rsvkey"];
                    GameLocalSaveManager.SaveBetaKey(testingKey, rsvkey);
                    changeGroupAction(0);
                }
                else
                {
                    PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("BETA_KEY_ERROR"), string.Empty, PopupController.PopupActionEnum.Queue);
                }
            }
            else if (_data.ContainsKey("desc"))
            {
                // A failed reply's "desc" text picks the popup: "Voucher code not found" gives
                // BETA_KEY_ERROR, "Voucher already reserved" gives BETA_KEY_INUSE, and anything
                // else gives CONNECT_ERROR. A failure with no "desc" shows no popup.
                string b = (string)_data["desc"];
                if (b.Contains("Voucher code not found"))
                {
                    PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("BETA_KEY_ERROR"), string.Empty, PopupController.PopupActionEnum.Queue);
                }
                else if (b.Contains("Voucher already reserved"))
                {
                    PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("BETA_KEY_INUSE"), string.Empty, PopupController.PopupActionEnum.Queue);
                }
                else
                {
                    PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("CONNECT_ERROR"), string.Empty, PopupController.PopupActionEnum.Queue);
                }
            }
        });
    }

    /// <summary>
    /// A saved key is reused as it is: the key argument is ignored and the flow moves straight on.
    /// </summary>
    private void UseCurrentKey(string key)
    {
        changeGroupAction(0);
    }

    protected override void firstPageEntering()
    {
        testingKey = GameLocalSaveManager.LoadBetaKey();
        rsvkey = GameLocalSaveManager.LoadBetaRsvKey();
        // Setting isBeta here makes signingUp in NewPlayerGroupAction take the beta sign-up path,
        // which reads these saved keys back.
        isBeta.Value = true;

        firstNameSelectPanel = (EnterTestingKeyPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.EnterTestingKey);
        // With no saved key, the panel asks for input (second argument false) and confirming goes
        // through SaveTestingKey. Otherwise the saved key is shown with true, and confirming
        // reuses it.
        if (string.IsNullOrEmpty(testingKey))
        {
            firstNameSelectPanel.onNameSelected = SaveTestingKey;
            firstNameSelectPanel.ShowInputKey(testingKey, false);
        }
        else
        {
            firstNameSelectPanel.onNameSelected = UseCurrentKey;
            firstNameSelectPanel.ShowInputKey(testingKey, true);
        }
        base.firstPageEntering();
    }
}
