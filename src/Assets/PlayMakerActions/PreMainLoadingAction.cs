/*
 * Runs the pre-main loading page as a chain of numbered steps in pageLoading. Each step calls
 * pageLoading again with the next index when its work completes, usually from an asynchronous
 * callback. The steps copy the player's basic data into FSM variables, set up the model car in the
 * car room, build the player info bar and shortcut menu, and fetch events, daily bonus and mail,
 * updating the loading panel's text and progress as they go. firstPageEntering prepares the car
 * room and loading panel before the chain starts. The completion callback it supplies calls
 * Finish.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Twitchy.Localization;
using UnityEngine;

[ActionCategory("GameUI")]
public class PreMainLoadingAction : TwitchyAction
{
    /// <summary>
    /// Set, along with editCarID, to the first owned car only when the player has no main car;
    /// otherwise LoadModelCar leaves both untouched.
    /// </summary>
    [UIHint(UIHint.Variable)]
    public FsmString selectedCarID;
    [UIHint(UIHint.Variable)]
    public FsmString editCarID;

    /// <summary>
    /// Filled from BasicData in step 0 and read by LoadPlayerData in step 2, so step 0 must run
    /// first.
    /// </summary>
    [UIHint(UIHint.Variable)]
    public FsmString playerName;
    [UIHint(UIHint.Variable)]
    public FsmString avatarId;
    [UIHint(UIHint.Variable)]
    public FsmInt playerCoins;
    [UIHint(UIHint.Variable)]
    public FsmInt playerGems;
    [UIHint(UIHint.Variable)]
    public FsmInt playerExp;
    [UIHint(UIHint.Variable)]
    public FsmBool playerIsTutorialDone;

    /// <summary>
    /// Assigned in firstPageEntering before the chain starts, because steps 1, 2, 4, 5 and 6 set
    /// its text.
    /// </summary>
    protected LoadingPanelView loadingPanel;

    protected void LoadModelCar(Action _loadCompleteCallback)
    {
        // With no main car, the first entry enumerated from the owned-car dictionary is used. With
        // no owned cars, firstCar stays string.Empty and is still passed to SetupPlayerCar.
        if (string.IsNullOrEmpty(GameDataManager.PlayerDataManager.MainCarId))
        {
            Dictionary<string, Dictionary<string, string>> ownedCarList = GameDataManager.PlayerDataManager.GetCarList();
            string firstCar = string.Empty;
            foreach (KeyValuePair<string, Dictionary<string, string>> pair in ownedCarList)
            {
                firstCar = pair.Key;
                selectedCarID.Value = firstCar;
                editCarID.Value = firstCar;
                break;
            }
            CarManager.SetupPlayerCar(CarRoomController.Instance.CustomModelCar, firstCar, delegate(string carName){
                // The car is set up but kept hidden while the loading page is showing.
                CarRoomController.Instance.HideCar();
                _loadCompleteCallback();
            });
        }
        else
        {
            CarManager.SetupPlayerCar(CarRoomController.Instance.CustomModelCar, GameDataManager.PlayerDataManager.MainCarId, delegate(string carName)
            {                
                CarRoomController.Instance.HideCar();
                _loadCompleteCallback();
            });
        }
    }

    protected void LoadPlayerData(Action _loadCompleteCallback)
    {
        // Avatar icons are loaded before the icon for avatarId is requested, and the panels are
        // built only in the innermost callback.
        ResourcesManager.LoadAvatarIcon(delegate(bool success)
        {
            ResourcesManager.GetIcon(avatarId.Value, delegate(Sprite _avatarIcon)
            {
                PlayerInfoBar playerInfoBar = (PlayerInfoBar)MainUIController.Instance.AddPanelView(MainUIController.PanelViewID.PlayerInfo);
                MenuShortcut shortcutMenu = (MenuShortcut)MainUIController.Instance.AddPanelView(MainUIController.PanelViewID.ShortcutMenu);

                MainUIController.MenuPair.SetPlayerInfo(playerInfoBar);
                MainUIController.Instance.SetMenuShortcut(shortcutMenu);
                // The info bar and shortcut menu are registered with MainUIController so other
                // pages reach them through MenuPair and SetMenuShortcut.
                MainUIController.Instance.NeedPlayMenuPairAnim = true;

                playerInfoBar.PlayAnimation(0, true);
                shortcutMenu.PlayAnimation(0, true);

                playerInfoBar.UpdatePlayerName(playerName.Value);
                playerInfoBar.UpdateAvatarIcon(_avatarIcon);
                // When logged in to Facebook, the profile picture later replaces the game avatar.
                // It may arrive after _loadCompleteCallback has already moved loading on.
                if (FacebookManager.IsLoggedIn)
                {
                    FacebookManager.GetPlayerProfilePicture((Sprite sp)=>{
                        if (sp != null)
                        {
                            MainUIController.MenuPair.PlayerInfo.UpdateAvatarIcon(sp);
                        }
                    });
                }

                playerInfoBar.UpdataPlayerCurrency(playerCoins.Value, playerGems.Value);

                int level, cur, max;
                // Total experience is split into a level plus current and maximum values for the
                // progress display.
                GameDataManager.PlayerDataManager.ExpToLevelData(playerExp.Value, out level, out cur, out max);
                playerInfoBar.UpdataPlayerExp(level, cur, max);

                _loadCompleteCallback();
            });
        });
    }

    /// <summary>
    /// Each step reports progress as (index + 1) * 0.1 before continuing, e.g. step 4 reports 0.5.
    /// Steps 3 and 7 only pass through, so the largest value reported is 0.7, from step 6. Any
    /// index above 7 reaches default and runs _callback.
    /// </summary>
    protected override void pageLoading (int _loadItemIdx, Action _callback, Action<float> _completionRatioCallback)
    {
        switch (_loadItemIdx) {
            case 0:     //player basic data
                {
                    Dictionary<string, object> playerBasicData = GameDataManager.PlayerDataManager.BasicData;
                    // The (string) and (bool) casts need those exact boxed types. Convert.ToInt32
                    // also accepts other numeric types, such as long or double from parsed data.
                    playerName.Value = (string)playerBasicData["name"];
                    avatarId.Value = (string)playerBasicData["avatarId"];
                    playerCoins.Value = Convert.ToInt32(playerBasicData["coins"]);
                    playerGems.Value = Convert.ToInt32(playerBasicData["gems"]);
                    playerExp.Value = Convert.ToInt32(playerBasicData["exp"]);
                    playerIsTutorialDone.Value = (bool)playerBasicData["tutorialDone"];
                    // the menu's back button works once the tutorial is done (its end sets it for a new player)
                    MainUIController.Instance.TutorialDone = GameDataManager.PlayerDataManager.TutorialDone;

                    if (_completionRatioCallback != null)
                    {
                        _completionRatioCallback((float)(_loadItemIdx+1) * 0.1f);
                    }  
                    // Step 0 is synchronous, so this call runs step 1 straight away on the same
                    // stack.
                    pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
                }
                break;
            case 1:     //Player car data
                {
                    loadingPanel.SetLoadingText(TwitchyDynamicLocalizer.Get("PRELOAD_CAR")); 
                    LoadModelCar(delegate(){
                        if (_completionRatioCallback != null)
                        {
                            _completionRatioCallback((float)(_loadItemIdx+1) * 0.1f);
                        }  
                        pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);}); 
                }
                break;
            case 2:     //Player UI data
                {
                    loadingPanel.SetLoadingText(TwitchyDynamicLocalizer.Get("PRELOAD_PLAYER"));
                    LoadPlayerData(delegate(){
                        if (_completionRatioCallback != null)
                        {
                            _completionRatioCallback((float)(_loadItemIdx+1) * 0.1f);
                        }  
                        pageLoading(_loadItemIdx+1, _callback, _completionRatioCallback);});                    
                }
                break;
            case 3:
                {
                    pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
                }
                break;
            case 4:     //event data
                {
                    loadingPanel.SetLoadingText(TwitchyDynamicLocalizer.Get("PRELOAD_EVENT"));
                    // Progress and the next step wait for both event requests. If LoadAllEvents
                    // reports failure, nothing here continues the chain. If only the progress load
                    // fails, loading moves on without reporting progress for this step.
                    EventAPIHandler.LoadAllEvents(delegate(bool _success){
                        if (_success)
                        {
                            EventAPIHandler.LoadCurrentEventsProgress(delegate(bool _isSuccess) {
                                if (_isSuccess)
                                {
                                    if (_completionRatioCallback != null)
                                    {
                                        _completionRatioCallback((float)(_loadItemIdx+1) * 0.1f );
                                    }  
                                    pageLoading(_loadItemIdx+1, _callback, _completionRatioCallback);
                                }
                                else
                                {
                                    pageLoading(_loadItemIdx+1, _callback, _completionRatioCallback);
                                }
                            });
                        }
                    });
                }
                break;
            case 5:     //daily bonus
                {
                    loadingPanel.SetLoadingText(TwitchyDynamicLocalizer.Get("PRELOAD_BONUS"));
                    // Whether or not a bonus exists, the chain continues. With a bonus, it
                    // continues only after GetDailyBonusItem answers, whatever its result.
                    PlayerAPIHandler.GetDailyBonusData(delegate(bool _haveBonus) { 
                        if(_haveBonus){
                            PlayerAPIHandler.GetDailyBonusItem(delegate(bool _getSuccess) {
                                if (_completionRatioCallback != null)
                                {
                                    _completionRatioCallback((float)(_loadItemIdx+1) * 0.1f );
                                }  
                                pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
                            });
                        }
                        else{
                            if (_completionRatioCallback != null)
                            {
                                _completionRatioCallback((float)(_loadItemIdx+1) * 0.1f );
                            }  
                            pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
                        }
                    });
                }
                break;
            case 6:     //get mail
                {
                    loadingPanel.SetLoadingText(TwitchyDynamicLocalizer.Get("PRELOAD_MAIL"));
                    // The chain advances only when GetMailMessages reports success.
                    PlayerAPIHandler.GetMailMessages(delegate(bool _success) { 
                        if(_success){
                            if (_completionRatioCallback != null)
                            {
                                _completionRatioCallback((float)(_loadItemIdx+1) * 0.1f );
                            }  
                            pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
                        }
                    });
                }
                break;
            case 7:
                {                            
                    pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
                }
                break;
            default:
                {
                    if (_callback != null)
                    {
                        _callback();
                    }
                }
                break;
        }
    }

    protected override void firstPageEntering()
    {
        // The car room must exist before step 1, because LoadModelCar uses its CustomModelCar.
        CarRoomController.Instance.CreateModelCarRoom();
        CarRoomController.Instance.HideCar();

        // The loading panel is fetched before the chain starts because the steps write to it. The
        // progress callback below forwards each ratio to its percentage display.
        loadingPanel = (LoadingPanelView)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.Loading);
        pageLoading(delegate{
            Finish();
            }, delegate(float _completionRatio) {
                loadingPanel.SetLoadingPercentage(_completionRatio);
            });

        // The base call runs after the loading chain has been started.
        base.firstPageEntering();
    }
}
