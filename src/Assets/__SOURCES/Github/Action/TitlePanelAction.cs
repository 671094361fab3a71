/*
 * Runs the title screen as a PlayMaker state action. On first page entry it wires the title
 * panel's buttons to handleOnClickPanelButton, and each button index leads to a terms-of-service
 * gate, a sign-in path, an options toggle, a local-data reset or an account-recovery popup chain.
 * Each sign-in path first shows the Loader page; on success it fires SIGN_IN through changeAction,
 * and on failure it removes the Loader so the title screen stays. Account recovery cycles through
 * ConfirmReset, LoginAC and a message popup until login succeeds or the player answers the login
 * popup with something other than Yes. OnUpdate maps Escape to closing the top popup, hiding the
 * options or asking to quit.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Twitchy;
using Twitchy.Localization;

[ActionCategory("GameUI")]
public class TitlePanelAction : WDGroupedAction
{
    /// <summary>
    /// Event fired when the player picks the first option in selectLogin, passed through
    /// changeAction(tapStart).
    /// </summary>
    public FsmEvent tapStart;

    /// <summary>
    /// Assigned in firstPageEntering; the click and back handlers read it, so they rely on first
    /// page entry having run.
    /// </summary>
    TitlePanelView titlePanelView;
    public bool isLoginSkippableHere;
    /// <summary>
    /// Signs in with whatever credentials the login handler uses, showing the Loader page
    /// (IgnoreTitle) while the request runs. On success SIGN_IN goes to changeAction, which gathers
    /// the panels of the pages this action tracks. Only the failure branch removes the Loader
    /// explicitly.
    /// </summary>
    protected void signIn()
    {
        addPage(MainUIController.PageEnum.Loader, null, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);

        // This overload takes only a result callback; LoginAC uses the overload that also takes a
        // playerId and secret dictionary.
        PlayerAPIHandler.Login(
            (_isSuccess) =>
            {
                if (_isSuccess)
                {
                    changeAction("SIGN_IN");
                }
                else
                {
                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                }
            }
        );
    }

    /// <summary>
    /// Same shape as signIn: Loader first, then SIGN_IN on success or Loader removal on failure,
    /// using the Facebook login call.
    /// </summary>
    protected void signInByFacebook()
    {
        addPage(MainUIController.PageEnum.Loader, null, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);

        PlayerAPIHandler.LoginWithFacebook(
            (success) =>
            {
                if (success)
                {
                    changeAction("SIGN_IN");
                }
                else
                {
                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                }
            }
        );
    }

    /// <summary>
    /// Asks for confirmation before clearing local records. Only a Yes response removes them and
    /// restarts; any other response leaves the data untouched.
    /// </summary>
    private void ResetDLC()
    {
        var popup = PopupController.AddConfirmPopup(
            " ",
            TwitchyDynamicLocalizer.Get("RESET_DLC_WARNING"),
            TwitchyDynamicLocalizer.Get("CONFIRM"),
            TwitchyDynamicLocalizer.Get("CANCEL"),
            PopupController.PopupActionEnum.Queue
        );

        popup.onResponded = (PopupPanel.ResponseEnum _response) =>
        {
            if (_response == PopupPanel.ResponseEnum.Yes)
            {
                GameLocalSaveManager.RemoveTicketRecord();
                GameLocalSaveManager.RemoveUpdateHistory();

                // Sent after both removals, so the restarted UI flow finds neither record.
                MainUIController.Instance.UIFsm.Fsm.Event("RESTART");
            }
        };
    }

    /// <summary>
    /// First of two confirmations for account reset. Yes leads to ConfirmReset, where the player
    /// enters the player id and secret code.
    /// </summary>
    private void ResetAC()
    {
        var popup = PopupController.AddConfirmPopup(
            " ",
            TwitchyDynamicLocalizer.Get("RESET_AC_WARNING"),
            TwitchyDynamicLocalizer.Get("CONFIRM"),
            TwitchyDynamicLocalizer.Get("CANCEL"),
            PopupController.PopupActionEnum.Queue
        );

        popup.onResponded = (PopupPanel.ResponseEnum _response) =>
        {
            if (_response == PopupPanel.ResponseEnum.Yes)
            {
                ConfirmReset();
            }
        };
    }

    /// <summary>
    /// Opens the login popup and passes the typed player id and secret code to LoginAC on Yes. Both
    /// failure paths in LoginAC call this again after their message is dismissed, which gives the
    /// player another attempt.
    /// </summary>
    void ConfirmReset()
    {
        var popup = (LoginPopup)PopupController.AddLoginPopup(
            " ",
            TwitchyDynamicLocalizer.Get("AC_RESET_MSG"),
            TwitchyDynamicLocalizer.Get("LOGIN"),
            TwitchyDynamicLocalizer.Get("CANCEL")
        );

        popup.onResponded = (PopupPanel.ResponseEnum _response) =>
        {
            if (_response == PopupPanel.ResponseEnum.Yes)
            {
                LoginAC(popup.PlayerId, popup.SecretCode);
            }
        };
    }

    /// <summary>
    /// Local format check only. Both values must be non-empty and the secret must be exactly 10
    /// characters long. For example, id "123" with a 10-character secret passes, while a
    /// 9-character secret fails without any request. The id's content is not checked beyond being
    /// non-empty.
    /// </summary>
    bool CheckACFormat(string playerId, string secretCode)
    {
        if (Util.IsNullOrEmpty(playerId) || Util.IsNullOrEmpty(secretCode))
        {
            return false;
        }

        if (secretCode.Length != 10)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Malformed input never reaches the server: it gets the same AC_SECRET_INCORRECT message as a
    /// rejected login, and dismissing it reopens ConfirmReset.
    /// </summary>
    private void LoginAC(string playerId, string secretCode)
    {
        if (CheckACFormat(playerId, secretCode))
        {
            addPage(MainUIController.PageEnum.Loader, null, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
            // Account-related local data is removed before the request is sent, so it is already
            // gone whatever the login result.
            GameLocalSaveManager.RemoveAccountRelatedData();

            PlayerAPIHandler.Login(
                new Dictionary<string, object>
                {
                    {"playerId", playerId},
                    {"secret", secretCode}
                },
                (success) =>
                {
                    // The Loader is removed in both outcomes before the result message is queued.
                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);

                    if (success)
                    {
                        PopupPanel s = PopupController.AddMessagePopup
                        (
                            " ",
                            TwitchyDynamicLocalizer.Get("RESET_AC_SUCCESS"),
                            string.Empty,
                            PopupController.PopupActionEnum.Queue
                        );
                        s.onResponded = (PopupPanel.ResponseEnum _response) =>
                        {
                            // SIGN_IN fires once the success message is answered, whatever the
                            // response.
                            changeAction("SIGN_IN");
                        };
                    }
                    else
                    {
                        PopupPanel f = PopupController.AddMessagePopup
                        (
                            " ",
                            TwitchyDynamicLocalizer.Get("AC_SECRET_INCORRECT"),
                            string.Empty,
                            PopupController.PopupActionEnum.Queue
                        );

                        // Dismissing the failure message returns the player to the login popup for
                        // another try.
                        f.onResponded = (PopupPanel.ResponseEnum _response) =>
                        {
                            ConfirmReset();
                        };
                    }                       
                }
            );
        }
        else
        {
            PopupPanel f = PopupController.AddMessagePopup
            (
                " ",
                TwitchyDynamicLocalizer.Get("AC_SECRET_INCORRECT"),
                string.Empty,
                PopupController.PopupActionEnum.Queue
            );

            f.onResponded = (PopupPanel.ResponseEnum _response) =>
            {
                ConfirmReset();
            };
        }            
    }

    /// <summary>
    /// Called by startFirstPage after the starting page has entered, or at once if there is none.
    /// It configures the view first: click handler, four enabled controls, the saved friend code
    /// when a player credential exists, and a " testing" version suffix outside production. Only
    /// then does it run the base logic.
    /// </summary>
    protected override void firstPageEntering()
    {
        titlePanelView = (TitlePanelView)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.Title);
        titlePanelView.OnClickPanelButton = handleOnClickPanelButton;
        titlePanelView.EnableOption(true);
        titlePanelView.EnableFBLogin(true);
        titlePanelView.EnableCleanDLC(true);
        titlePanelView.EnablePlayerPass(true);
        if (GameLocalSaveManager.HasPlayerCredential())
        {
            titlePanelView.SetPlayerId(GameLocalSaveManager.LoadFriendCode());
        }

        if (ServerCommManager.IsProduction())
        {
            titlePanelView.SetVersion(GlobalSettings.bundleVersion);
        }
        else
        {
            titlePanelView.SetVersion(GlobalSettings.bundleVersion + " testing");
        }

        // Runs the grouped-action logic: it clears group pages and runs groupSet when the previous
        // state is outside the group.
        base.firstPageEntering();

        // Queues a message popup whose every response quits the application, so play cannot
        // continue past it.
        if (GameDataManager.InjectionDetected)
        {
            PopupPanel p = PopupController.AddMessagePopup(
                    "",
                    TwitchyDynamicLocalizer.Get("INVALID_BUILD"),
                    string.Empty,
                    PopupController.PopupActionEnum.Queue
                );

            p.onResponded = (PopupPanel.ResponseEnum _respond) =>
            {
                Application.Quit();
            };
        }
    }

    /// <summary>
    /// Index mapping: 0 start, 1 show options, 2 hide options, 3 reset DLC, 4 account reset, 5
    /// Facebook login, 6 open the terms link. Other indices do nothing. Indices 0, 4 and 5 first
    /// pass the terms gate. On a fresh install with no credential and no Facebook access, 0 opens
    /// selectLogin and 4 skips the ResetAC warning, going straight to ConfirmReset.
    /// </summary>
    void handleOnClickPanelButton(int idx)
    {
        if (idx == 0)
        {
            showPrivacyAndToS(() =>
            {
                if (GameLocalSaveManager.HasPlayerCredential() || GameLocalSaveManager.HasFacebookAccess())
                {
                    signIn();
                }
                else
                {
                    selectLogin();
                }
            });
        }
        else if (idx == 1)
        {
            titlePanelView.ShowOption();
        }
        else if (idx == 2)
        {
            titlePanelView.HideOption();
        }
        else if (idx == 3)
        {
            ResetDLC();
        }
        else if (idx == 4)
        {
            showPrivacyAndToS(() =>
            {
                if (GameLocalSaveManager.HasPlayerCredential() || GameLocalSaveManager.HasFacebookAccess())
                {
                    ResetAC();
                }
                else
                {
                    ConfirmReset();
                }
            });
        }
        else if (idx == 5)
        {
            showPrivacyAndToS(() =>
            {
                signInByFacebook();
            });
        }
        else if (idx == 6)
        {
            Application.OpenURL(GlobalSettings.tosLink);
        }
    }

    /// <summary>
    /// Runs callback at once when the stored TOS_VERSION equals GlobalSettings.tosVersion.
    /// Otherwise it shows an agree/disagree selection popup, and only Agree saves the current
    /// version and runs callback. Later calls therefore skip the popup until tosVersion changes.
    /// Disagreeing drops the callback.
    /// </summary>
    private void showPrivacyAndToS(Action callback)
    {
        string ver = GameLocalSaveManager.GetPlayerLocalData("TOS_VERSION");

        if (ver == GlobalSettings.tosVersion)
        {
            callback();
        }
        else
        {
            var contents = new Dictionary<string, object>();
            contents.Add("TYPE", "Selection");
            contents.Add("TITLE", TwitchyDynamicLocalizer.Get("PRIV_TOS_TITLE"));

            // An empty stored version means the terms were never accepted, so the first-time
            // message is shown. A non-empty, different version gets the update message.
            if (Util.IsNullOrEmpty(ver))
            {
                contents.Add("MSG", TwitchyDynamicLocalizer.Get("PRIV_TOS_MSG"));
            }
            else
            {
                contents.Add("MSG", TwitchyDynamicLocalizer.Get("PRIV_TOS_MSG_UPDATE"));
            }

            contents.Add("YES", TwitchyDynamicLocalizer.Get("AGREE"));
            contents.Add("NO", TwitchyDynamicLocalizer.Get("DISAGREE"));

            var options = new List<string>();
            options.Add(TwitchyDynamicLocalizer.Get("TOS_DETAIL"));
            options.Add(TwitchyDynamicLocalizer.Get("PRIVACY"));

            contents.Add("OPTIONS", options);

            var popup = (SelectionPopup)PopupController.AddPopup(contents, PopupController.PopupActionEnum.Queue);
            // The option entries only open the terms or privacy link and do not answer the popup,
            // so the player still has to agree or disagree.
            popup.onSelected = (int idx) =>
            {
                if (idx == 0)
                {
                    Application.OpenURL(GlobalSettings.tosLink);
                }
                else if (idx == 1)
                {
                    Application.OpenURL(GlobalSettings.privacyLink);
                }
            };

            popup.onResponded = (PopupPanel.ResponseEnum respond) =>
            {
                if (respond == PopupPanel.ResponseEnum.Yes)
                {
                    // The version is saved before callback runs, so anything the callback triggers
                    // already sees the terms as accepted.
                    GameLocalSaveManager.SavePlayerLocalData("TOS_VERSION", GlobalSettings.tosVersion);
                    callback();
                }
            };
        }
    }

    /// <summary>
    /// Shown when no credential or Facebook access exists. Options: 0 new game through tapStart, 1
    /// Facebook login, 2 account recovery. The popup is deleted after any selection, including
    /// indices with no branch.
    /// </summary>
    private void selectLogin()
    {
        var contents = new Dictionary<string, object>();

        contents.Add("TYPE", "Selection");
        contents.Add("TITLE", TwitchyDynamicLocalizer.Get("SELECT_LOGIN"));

        var popup = (SelectionPopup)PopupController.AddPopup(contents, PopupController.PopupActionEnum.Queue);
        popup.SetOptions(new string[] {
            TwitchyDynamicLocalizer.Get("NEW_GAME"),
            TwitchyDynamicLocalizer.Get("FB_LOGIN"),
            TwitchyDynamicLocalizer.Get("FIX_AC")
        });

        popup.onSelected = (int idx) =>
        {
            if (idx == 0)
            {
                changeAction(tapStart);
            }
            else if (idx == 1)
            {
                signInByFacebook();
            }
            else if (idx == 2)
            {
                ConfirmReset();
            }

            PopupController.DeletePopup(popup);
        };
    }

    /// <summary>
    /// Set while the quit confirmation is open so repeated back presses don't queue more quit
    /// popups; cleared on any response.
    /// </summary>
    bool isQuitPopupShown = false;
    /// <summary>
    /// Back priority: an open options panel is closed first. Only when options are hidden does back
    /// ask to quit, and only Yes quits.
    /// </summary>
    private void handleOnClickBackButton()
    {
        if (titlePanelView.OptionShow)
        {
            titlePanelView.HideOption();
        }
        else
        {
            if (!isQuitPopupShown)
            {
                isQuitPopupShown = true;

                PopupPanel p = PopupController.AddConfirmPopup(
                    string.Empty,
                    TwitchyDynamicLocalizer.Get("LEAVE_RACE"),
                    TwitchyDynamicLocalizer.Get("YES"),
                    TwitchyDynamicLocalizer.Get("NO"),
                    PopupController.PopupActionEnum.Queue
                );

                p.onResponded = (PopupPanel.ResponseEnum respond) =>
                {
                    isQuitPopupShown = false;

                    if (respond == PopupPanel.ResponseEnum.Yes)
                    {
                        Application.Quit();
                    }
                };
            }
            
        }
    }

    /// <summary>
    /// Polled each frame. Escape closes the top popup when one is showing; otherwise it goes to the
    /// back handler.
    /// </summary>
    public override void OnUpdate()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (PopupController.IsShowingPopup)
            {
                PopupController.RemoveTopPopup();
            } else
            {
                handleOnClickBackButton();
            }
        }
    }
}
