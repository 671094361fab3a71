/*
 * Shows the confirmation page for a new player. A model car is created and handed to the panel
 * with the chosen name. Loading then runs in steps: the car is dressed from the chosen pack's
 * "car" data, and the chosen avatar's sprite is set on the background. When loading ends, the
 * panel plays its enter animation and the avatar animation is asked for state 1. Confirming signs
 * up with or without Facebook behind the loader: success fires signUpEvent, while failure resets
 * the avatar animation and fires exitSignUpEvent.
 */
using HutongGames.PlayMaker;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[ActionCategoryAttribute(TwitchyPlaymakerCategories.GAME_UI)]
public class NewPlayerConfirmAction : NewPlayerGroupAction
{
    protected ModelCarUIInterface car;
    public FsmEvent signUpEvent;
    public FsmEvent exitSignUpEvent;
    /// <summary>
    /// Steps chain 0 → 1 → 2, each calling the next from its asynchronous callback. Any index other
    /// than 0 or 1 ends the chain by invoking _callback. The ratio callback is passed along but not
    /// called in these steps.
    /// </summary>
    protected override void pageLoading(int _loadItemIdx, Action _callback, Action<float> _completionRatioCallback)
    {
        switch (_loadItemIdx)
        {
            case 0:
                // Needs the car field, which firstPageEntering creates before calling pageLoading.
                // It also needs newPlayerPack to hold a "car" dictionary.
                CarManager.SetupRaceCar(car.car, GameDataManager.PartsDataManager.GetRaceCarData((Dictionary<string, object>)NewPlayerGroupAction.newPlayerPack["car"]), delegate (string carName)
                {
                    this.pageLoading(1, _callback, _completionRatioCallback);
                });
                break;
            case 1:
                ResourcesManager.GetAvatarSprite(NewPlayerGroupAction.newPlayerChosenAvatarID, delegate (Sprite _avatarSprite)
                {
                    GameDataManager.GetAvatarDataDict(delegate (Dictionary<string, object> avatarDataDict)
                    {

                        int avatarIdx = 0;

                        foreach (KeyValuePair<string, object> keyValuePair in avatarDataDict)
                        {

                            if (keyValuePair.Key == NewPlayerGroupAction.newPlayerChosenAvatarID)
                            {
                                break;
                            }
                            avatarIdx++;
                        }
                        // The avatar data lookup finishes before the sprite is set and loading
                        // moves to the final step.
                        MainUIController.Instance.BackgroundController.SetAvatar(_avatarSprite, true);
                        this.pageLoading(2, _callback, _completionRatioCallback);
                    });
                });
                break;
            default:
                if (_callback != null)
                {
                    _callback();
                }
                break;
        }
    }

    protected void atSignUp(bool _isByFacebook)
    {
        // The loader is added first. Both branches remove it only on failure; on success it stays
        // while the state changes.
        addPage(MainUIController.PageEnum.Loader, null, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        if (_isByFacebook)
        {
            signingUpByFacebook(delegate (bool _isSuccess)
            {
                if (_isSuccess)
                {
                    this.changeAction(signUpEvent);
                }
                else
                {
                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                    // On failure the avatar animation is put back to state 0 before
                    // exitSignUpEvent fires. On success, the sign-up helper has already set
                    // current state 1 and requested state 0.
                    MainUIController.Instance.BackgroundController.AvatarEnterAnim.CurrentStateIndex = 0;
                    this.changeAction(exitSignUpEvent);
                }
            });
        }
        else
        {
            signingUp(delegate (bool _isSuccess)
            {
                if (_isSuccess)
                {
                    this.changeAction(signUpEvent);
                }
                else
                {
                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                    MainUIController.Instance.BackgroundController.AvatarEnterAnim.CurrentStateIndex = 0;
                    this.changeAction(exitSignUpEvent);
                }
            });
        }
    }

    protected override void firstPageEntering()
    {

        PlayerConfirmationPanel playerConfirmationPanel = (PlayerConfirmationPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PlayerConfirmation);

        ModelCar car = CarRoomController.Instance.CreateModelCar();
        car.gameObject.SetLayerRecursively(MainUIController.Instance.Main3DCamera.gameObject.layer);
        this.car = CarRoomController.Instance.CreateModelCarUIInterface(car);

        playerConfirmationPanel.SetStartingState(NewPlayerGroupAction.newPlayerName, string.Empty, this.car, MainUIController.Instance.Main3DCamera);

        // Starts the avatar animation at state 0, so the request for state 1 after loading moves
        // it from there.
        MainUIController.Instance.BackgroundController.AvatarEnterAnim.CurrentStateIndex = 0;

        playerConfirmationPanel.onConfirm = delegate ()
        {
            atSignUp(false);
        };
        playerConfirmationPanel.onConfirmByFacebook = delegate ()
        {
            atSignUp(true);
        };
        playerConfirmationPanel.ButtonList[0].onClick.AddListener(delegate ()
        {
            pageBacked();
        });
        playerConfirmationPanel.OnClickBackButton = pageBacked;
        playerConfirmationPanel.PlayAnimation(0, true);
        pageLoading(delegate ()
        {

            playerConfirmationPanel.PlayViewEnterAnimation();
            MainUIController.Instance.BackgroundController.AvatarEnterAnim.RequestedStateIndex = 1;
        });
        base.firstPageEntering();
    }

    public override void OnExit()
    {
        // Destroys the model car created in firstPageEntering before the base exit.
        UnityEngine.Object.Destroy(this.car.gameObject);
        base.OnExit();
    }

    protected override void atBeginLeave(string _executingEvent)
    {

        // On leaving, the avatar animation is asked back to state 0 before the group's leave
        // handling.
        MainUIController.Instance.BackgroundController.AvatarEnterAnim.RequestedStateIndex = 0;
        base.atBeginLeave(_executingEvent);
    }

    public override void OnUpdate()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            pageBacked();
        }
    }
}
