/*
 * Runs the options page. When the page first opens, it loads the stored option data, looks up the
 * option panel view, subscribes handlers to the panel's events and fills the panel with
 * feature-unlock flags, the player's name and friend code, the skip-dialog setting and a version
 * label. Volume changes go straight to AudioManager, and the skip-dialog toggle goes into
 * optionData. Renames and Facebook connect or disconnect run through PlayerAPIHandler behind a
 * loader page. Account deletion and showing the secret code go through chains of queued popups. On
 * leaving, the current volumes are copied into optionData and the option data is saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Twitchy.Localization;
using UnityEngine;

[ActionCategory("GameUI")]
public class OptionAction : TwitchyAction
{
    /// <summary>
    /// FSM string whose value fills the panel's name field on entry; the rename handler does not
    /// write back to it and reads PlayerDataManager.PlayerName instead.
    /// </summary>
    [UIHint(UIHint.Variable)]
    public FsmString playerName;

    /// <summary>
    /// Assigned in firstPageEntering. The skip-dialog handler and atBeginLeave write into it, so
    /// both depend on firstPageEntering having run first.
    /// </summary>
    Dictionary<string, object> optionData;
    /// <summary>
    /// Looked up once in firstPageEntering and used later by the Facebook and rename callbacks to
    /// refresh the button label and displayed data.
    /// </summary>
    OptionPanelView optionPanel;

    protected void connectFacebook()
    {
        addPage(MainUIController.PageEnum.Loader, null, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        PlayerAPIHandler.ConnectFacebook(false, (bool _isSuccess, Dictionary<string, object> _returnData)=>{
            if(_isSuccess)
            {
                // The profile picture arrives asynchronously, after the label below has already
                // changed; a null sprite leaves the current avatar icon in place.
                FacebookManager.GetPlayerProfilePicture((Sprite sp)=>{
                    if (sp != null)
                    {
                        MainUIController.MenuPair.PlayerInfo.UpdateAvatarIcon(sp);
                    }
                });
                optionPanel.SetFacebookConnectBtnLable(true);
            }
            removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        });
    }

    void disconnectFacebook()
    {
        addPage(MainUIController.PageEnum.Loader, null, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        PlayerAPIHandler.DisconnectFacebook((bool _isSuccess, Dictionary<string, object> _returnData)=>{
            if(_isSuccess)
            {
                // After disconnecting, the avatar goes back to the game icon for the stored
                // AvatarId.
                ResourcesManager.GetIcon(GameDataManager.PlayerDataManager.AvatarId, delegate(Sprite _avatarIcon){
                    MainUIController.MenuPair.PlayerInfo.UpdateAvatarIcon(_avatarIcon);
                });
                optionPanel.SetFacebookConnectBtnLable(false);
                PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("FB_DISCONNECTED_MSG"), string.Empty, PopupController.PopupActionEnum.Queue);
            }
            removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        });
    }

    protected void deleteAccont()
    {
        // Only local player data is removed here. The follow-up popup quits the application on any
        // response, not just Yes.
        GameLocalSaveManager.RemovePlayerLocalData();
        PopupPanel popup = PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("AC_DELETED_MSG"), string.Empty, PopupController.PopupActionEnum.Queue);
        popup.onResponded = delegate(PopupPanel.ResponseEnum _msgresponse){
            Application.Quit();
        };
    }

    void ShowSecretCode()
    {
        // The stored credential's "secret" entry is cast to string and inserted into the
        // SECRETCODE_FORMAT text with string.Format.
        Dictionary<string, object> credential = GameLocalSaveManager.GetPlayerCredential();
        PopupController.AddMessagePopup(TwitchyDynamicLocalizer.Get("SECRETCODE") , string.Format(TwitchyDynamicLocalizer.Get("SECRETCODE_FORMAT"), (string)credential["secret"]), string.Empty, PopupController.PopupActionEnum.Queue);
    }

    /// <summary>
    /// Last step of deletion, reached after the confirm popup in handleOnClickDeleteAccountBtn. The
    /// typed text must equal the stored secret exactly (ordinal ==). On a mismatch, an error popup
    /// reopens this input popup on any response, so the loop ends only when the player cancels or
    /// enters the right code.
    /// </summary>
    void ConfirmDeleteAccont()
    {        
        TextInputPopup popup = (TextInputPopup)PopupController.AddTextInputPopup(" ", TwitchyDynamicLocalizer.Get("DELETE_AC_PASS_INPUT"), TwitchyDynamicLocalizer.Get("CONFIRM_DELETE"), TwitchyDynamicLocalizer.Get("CANCEL"), PopupController.PopupActionEnum.Queue);
        popup.onResponded = delegate(PopupPanel.ResponseEnum _response){
            if (_response == PopupPanel.ResponseEnum.Yes)
            {
                // The credential is read when the player answers, not when the popup opens.
                Dictionary<string, object> credential = GameLocalSaveManager.GetPlayerCredential();
                if (popup.InputText == (string)credential["secret"])
                {
                    deleteAccont();
                }
                else
                {
                    PopupPanel msgPopup = PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("SECRETCODE_INCORRECT"), string.Empty, PopupController.PopupActionEnum.Queue);
                    msgPopup.onResponded = delegate(PopupPanel.ResponseEnum _msgresponse){
                        ConfirmDeleteAccont();
                    };
                }
            }
        };
    }

    protected override void firstPageEntering()
    {
        // The base call runs before the panel is looked up and wired.
        base.firstPageEntering();

        optionData = GameLocalSaveManager.GetOptionData();
        optionPanel = (OptionPanelView)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.Option);
        // Handlers are added on every entry; none are removed in atBeginLeave.
        optionPanel.OnNameEdited += handleOnNameEdited;
        optionPanel.onChangeLanguage += handleOnChangeLanguage;
        optionPanel.OnClickFacebookConnectBtn += handleOnClickFacebookConnectBtn;
        optionPanel.OnClickDeleteAccountBtn += handleOnClickDeleteAccountBtn;
        optionPanel.OnClickShowSecretCodeBtn += handleOnClickShowSecretCodeBtn;
        optionPanel.onBGMVolumeChange += handleOnBGMVolumeChange;
        optionPanel.onSFXVolumeChange += handleOnSFXVolumeChange;
        optionPanel.onToggleSkipDialog += handleOnToggleSkipDialog;

        // Each button is gated by a CheckFunctionUnlock flag keyed by a literal string.
        optionPanel.EnableChangeLanguageBtn(GameDataManager.SystemSettingManager.CheckFunctionUnlock("CHANGE_LANG"));
        optionPanel.EnableSecretCodeBtn(GameDataManager.SystemSettingManager.CheckFunctionUnlock("PLAYER_PASS"));
        optionPanel.EnableOrDisableFacebookConnectBtn(GameDataManager.SystemSettingManager.CheckFunctionUnlock("FACEBOOK"), true);
        // The Facebook button label reflects whether a Facebook access is stored locally.
        optionPanel.SetFacebookConnectBtnLable(GameLocalSaveManager.HasFacebookAccess());
        optionPanel.SetData(playerName.Value, GameDataManager.PlayerDataManager.FriendCode);
        
        // SKIP_DIALOG is stored under a literal key, while the volumes use Util.GetName keys. When
        // the key is absent the toggle shows false, and Convert.ToBoolean accepts a stored bool or
        // other convertible value.
        if (optionData.ContainsKey("SKIP_DIALOG"))
        {
            optionPanel.SetSkipDialog(Convert.ToBoolean(optionData["SKIP_DIALOG"]));
        }
        else
        {
            optionPanel.SetSkipDialog(false);
        }

        // Outside production, " testing" is appended to the bundle version shown.
        if (ServerCommManager.IsProduction())
        {
            optionPanel.SetVersion(GlobalSettings.bundleVersion);
        }
        else
        {
            optionPanel.SetVersion(GlobalSettings.bundleVersion + " testing");
        }
        if (ServerCommManager.CurrentServerID == ServerCommManager.SERVER_ID.PROD_CN)
        {
            optionPanel.DisableSNSLogin();
        }
    }

    protected override void atBeginLeave(string _executingEvent)
    {
        optionData[Util.GetName(GameLocalSaveManager.OptionKey.BGMVolume)] = AudioManager.GetBGMVolume();
        optionData[Util.GetName(GameLocalSaveManager.OptionKey.SFXVolume)] = AudioManager.GetSFXVolume();
        GameLocalSaveManager.SaveOptionData();

        base.atBeginLeave(_executingEvent);
    }

    protected void handleOnChangeLanguage()
    {
        string[] languages = DynamicLocalizer.KnownLanguages;

        // If the current language is not in KnownLanguages, curIdx stays 0. With duplicate
        // entries, the last match wins.
        int curIdx = 0;
        for (int i = 0; i < languages.Length; i++)
        {
            if (DynamicLocalizer.Language == languages[i])
            {
                curIdx = i;
            }
        }

        // Steps the index by one through IndexLoop; the result is used directly to index
        // languages.
        curIdx = Twitchy.Math.MathGeneral.IndexLoop(languages.Length, curIdx, 1);


        // On the PROD_CN server, a stepped index of 3 is replaced by 4, so that entry is skipped.
        if(ServerCommManager.CurrentServerID == ServerCommManager.SERVER_ID.PROD_CN && curIdx == 3)
        {
            curIdx = 4;
        }
        DynamicLocalizer.Language = languages[curIdx];

        //refresh shortcut menu text
        MainUIController.Instance.SetMenuTitle(title);
    }

    protected void handleOnClickFacebookConnectBtn()
    {
        // A linked account gets a confirm popup first, and only Yes disconnects; an unlinked
        // account connects at once.
        if (GameLocalSaveManager.HasFacebookAccess())
        {
            PopupPanel popup = PopupController.AddConfirmPopup(" ", TwitchyDynamicLocalizer.Get("DISCONNECT_FB_CONFIRM_MSG"), TwitchyDynamicLocalizer.Get("CONFIRM"), TwitchyDynamicLocalizer.Get("CANCEL"), PopupController.PopupActionEnum.Queue);
            popup.onResponded = delegate(PopupPanel.ResponseEnum _response){
                if (_response == PopupPanel.ResponseEnum.Yes)
                {
                    disconnectFacebook();
                }
            };
        }
        else{
            connectFacebook();
        }
    }

    protected void handleOnClickDeleteAccountBtn()
    {
        // With Facebook linked, deletion stops at an informational message. Otherwise Yes leads to
        // the secret-code input in ConfirmDeleteAccont.
        if (GameLocalSaveManager.HasFacebookAccess())
        {
            PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("DELETE_AC_CONFIRM_MSG_FB"), string.Empty, PopupController.PopupActionEnum.Queue);
        }
        else{            
            PopupPanel popup = PopupController.AddConfirmPopup(" ", TwitchyDynamicLocalizer.Get("DELETE_AC_CONFIRM_MSG"), TwitchyDynamicLocalizer.Get("CONFIRM"), TwitchyDynamicLocalizer.Get("CANCEL"), PopupController.PopupActionEnum.Queue);
            popup.onResponded = delegate(PopupPanel.ResponseEnum _response){
                if (_response == PopupPanel.ResponseEnum.Yes)
                {
                    ConfirmDeleteAccont();
                }
            };
        }
    }

    protected void handleOnClickShowSecretCodeBtn()
    {
        // With Facebook linked, the secret code is not shown. Otherwise a warning must be
        // confirmed with Yes before ShowSecretCode runs.
        if (GameLocalSaveManager.HasFacebookAccess())
        {
            PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("SECRETCODE_DISABLE"), string.Empty, PopupController.PopupActionEnum.Queue);
        }
        else{            
            PopupPanel popup = PopupController.AddConfirmPopup(" ", TwitchyDynamicLocalizer.Get("SECRETCODE_WARNING"), TwitchyDynamicLocalizer.Get("CONFIRM"), TwitchyDynamicLocalizer.Get("CANCEL"), PopupController.PopupActionEnum.Queue);
            popup.onResponded = delegate(PopupPanel.ResponseEnum _response){
                if (_response == PopupPanel.ResponseEnum.Yes)
                {
                    ShowSecretCode();
                }
            };
        }
    }

    protected void handleOnBGMVolumeChange(float _value)
    {
        // Applied at once for live feedback; it is saved to option data only in atBeginLeave.
        AudioManager.SetBGMVolume(_value);
    }

    protected void handleOnSFXVolumeChange(float _value)
    {
        AudioManager.SetSFXVolume(_value);
    }

    void handleOnNameEdited(string newName)
    {
        // The rename request starts inside addPage's callback, after the loader page is in place.
        addPage(MainUIController.PageEnum.Loader, delegate{
            // _isSuccess is ignored. Both the info bar and the panel reload the name from
            // PlayerDataManager, so a failed rename shows whatever name is stored there.
            PlayerAPIHandler.RenamePlayer(newName, delegate(bool _isSuccess){
                    MainUIController.MenuPair.PlayerInfo.UpdatePlayerName(GameDataManager.PlayerDataManager.PlayerName);
                    optionPanel.SetData(GameDataManager.PlayerDataManager.PlayerName, GameDataManager.PlayerDataManager.FriendCode);
                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
            });
        }, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);        
    }

    void handleOnToggleSkipDialog(bool _value)
    {
        // Kept in memory until atBeginLeave saves the option data.
        optionData["SKIP_DIALOG"] = _value;
    }
}
