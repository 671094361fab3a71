/*
 * Runs the Time Attack page of the game UI as a PlayMaker action. On first entry it sets up the
 * car room and shows a loader, then pageLoading chains five steps through callbacks: event data,
 * player record, ticket record, track minimap and local race records. Any failed step falls back
 * through pageBacked. Once loading ends, the panel is filled and its buttons are routed through
 * HandleOnClickInternalPanelButton to join, race, records or the leaderboard popup. Fields filled
 * during loading are read by those handlers later, and OnExit clears most of them so the next
 * entry loads afresh.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Twitchy.Localization;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// PlayMaker action that builds on SelectRaceGroupAction, overriding its pageLoading,
    /// firstPageEntering and atBeginLeave hooks and using its addPage, removePage, changeAction and
    /// checkIfRaceable helpers.
    /// </summary>
    [ActionCategory("GameUI")]
    public class TimeAttackAction : SelectRaceGroupAction
    {
        #region 對外參數
        /// <summary>
        /// Event sent through changeAction when the panel's CarInfo button is clicked.
        /// </summary>
        [UIHint(UIHint.FsmEvent)]
        public FsmEvent carInfoEvent;
        /// <summary>
        /// Set at load step 0 from PvpDataManager. It is then the key for the player record, ticket
        /// record, leaderboard, ranked registration and local race record calls.
        /// </summary>
        [UIHint(UIHint.Variable)]
        public FsmString taEventId;
        /// <summary>
        /// Written only after the server confirms a Time Attack race start, holding the race id it
        /// returned.
        /// </summary>
        [UIHint(UIHint.Variable)]
        public FsmString taRaceId;
        #endregion

        /// <summary>
        /// Stage dictionary for the current stage. Its "track_id" picks the minimap, and the whole
        /// dictionary goes to the panel and to RaceManager.SetupData.
        /// </summary>
        private Dictionary<string, object> taRaceData;
        /// <summary>
        /// Event dictionary: "stages"[0] supplies the race cost, "eventData" supplies the join cost
        /// and "endDate" drives the panel timer.
        /// </summary>
        private Dictionary<string, object> taEventData;

        private TimeAttackPanel        timeAttackView;
        private PvpRewardPopPanel      pvpRewardPopPanel;
        /// <summary>
        /// Last leaderboard list fetched for the reward popup; HandleOnClickLeaderboardButton
        /// indexes into it by rank.
        /// </summary>
        private List<object>           _leaderboardData;

        private Sprite trackMiniMapSpr;
        /// <summary>
        /// When true, closing the reward popup rebuilds the player car before removing the page; it
        /// is set back to false after any rebuild and in OnExit.
        /// </summary>
        private bool   needResetCar;

        /// <summary>
        /// Join cost is paid in a store currency and is used only while no ticket record exists.
        /// </summary>
        private StoreDataManager.Currency joinCostType;
        private int    joinCost;
        /// <summary>
        /// Race cost is paid in stamina and is checked on each start once a ticket record exists.
        /// </summary>
        private StaminaType raceCostType;
        private int    raceCost;

        /// <summary>
        /// Local race records for this event; the Records, BestCar and LastCar buttons test it for
        /// the "bestRecord" and "lastRecord" keys.
        /// </summary>
        private Dictionary<string, object> timeRecords;

        private static Action<PopupPanel.ResponseEnum> show_PopUp_retrunAction;
        private static Action<bool> max_gacha_times_return_recharge_action;
        private static Action<bool> show_PopUp_not_enough_return_recharge_action;

        /// <summary>
        /// Each case runs one loading step, and asynchronous steps call pageLoading with the next
        /// index from their callback, so a step starts only after the previous one has finished.
        /// For example, index 0 leads to 1, 2, 3 and 4, then 5 falls into default, which runs
        /// _callback. _completionRatioCallback is only passed along and never invoked here.
        /// </summary>
        protected override void pageLoading(int _loadItemIdx, Action _callback, Action<float> _completionRatioCallback)
        {
            switch (_loadItemIdx)
            {
                case 0:
                {
                    // Step 0 loads the Time Attack events; only on success are the ids, stage,
                    // event data and costs read.
                    EventAPIHandler.LoadTimeAttackEvents(success =>
                    {
                        if (success)
                        {
                            taEventId.Value = GameDataManager.PvpDataManager.GetTimeAttackEventId();
                            stageIDSelected.Value = GameDataManager.PvpDataManager.GetCurrentTimeAttackStageId();
                            taRaceData         = GameDataManager.PvpDataManager.GetPvpStage(stageIDSelected.Value);
                            taEventData        = GameDataManager.PvpDataManager.GetCurrentTimeAttackEventData();

                            // Only the first stage's cost is read. A missing key throws
                            // KeyNotFoundException and an unexpected value type throws
                            // InvalidCastException inside this callback.
                            var stages = (List<object>)taEventData["stages"];
                            var raceCostData = (Dictionary<string, object>)stages[0];
                            raceCostType = Util.ParseTo<StaminaType>((string)raceCostData["costType"]);
                            // Convert.ToInt32 accepts any boxed numeric type, such as the long or
                            // double a parsed JSON number may arrive as.
                            raceCost = Convert.ToInt32(raceCostData["cost"]);
                            var joinCostData = (Dictionary<string, object>)taEventData["eventData"];
                            joinCostType = Util.ParseTo<StoreDataManager.Currency>((string)joinCostData["costType"]);
                            joinCost = Convert.ToInt32(joinCostData["cost"]);

                            pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
                        }
                        else
                        {
                            // On failure the page is backed out and _callback is never run.
                            pageBacked();
                        }
                    });

                    break;
                }
                case 1:
                {
                    // Step 1 refreshes the player record for the event id chosen in step 0.
                    GameDataManager.PvpDataManager.UpdatePlayerRecord(taEventId.Value, isSuccess =>
                    {
                        if (isSuccess)
                        {
                            // The chain continues only with a non-empty event id, since every
                            // later step is keyed by it.
                            if (!string.IsNullOrEmpty(taEventId.Value))
                                pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
                            else
                                pageBacked();
                        }
                        else
                        {
                            pageBacked();
                        }
                    });

                    break;
                }
                case 2:
                {
                    // Step 2 fetches the ticket record; its data is ignored here and only success
                    // decides whether loading continues.
                    GameDataManager.PvpDataManager.GetTicketRecord(taEventId.Value, (success, data) =>
                    {
                        if (success)
                        {
                            pageLoading(_loadItemIdx + 1, _callback,  _completionRatioCallback);
                        }
                        else
                        {
                            pageBacked();
                        }
                    }, false);
                    break;
                }
                case 3:
                {
                    // Without stage data the chain ends here, with neither _callback nor
                    // pageBacked running.
                    if (taRaceData == null)
                        return;

                    // The minimap sprite is loaded asynchronously and stored before step 4 runs.
                    ResourcesManager.GetTrackMiniMapSprite((string)taRaceData["track_id"], stageTrackMiniMapSpr =>
                    {
                        trackMiniMapSpr = stageTrackMiniMapSpr;
                        pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
                    });

                    break;
                }
                case 4:
                {
                    // Step 4 is synchronous and reads locally saved records, then moves straight
                    // to the default case.
                    timeRecords = GameLocalSaveManager.GetRaceRecords(taEventId.Value);
                    pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
                    break;
                }
                default:
                {
                    if (_callback != null)
                        _callback();
                    break;
                }
            }
        }

        /// <summary>
        /// Scene setup and data loading run side by side. The car setup callback calls pageEnter on
        /// its own timing, while the loader stays visible until the pageLoading callback hides it.
        /// </summary>
        protected override void firstPageEntering()
        {
            // raceGroup is set to 4 here and again in StartTimeAttackRace, while startTestRace
            // sets it to 5.
            raceGroup.Value = 4;
            MainUIController.Instance.CurrentDisplayedRaceGroup = RaceMode.TA;
            CarRoomController.Instance.ShowCar();
            LightingController.SetSelectCar();

            // Layer 2 is reset to state 0 before the car is built, so pageEnter's animation
            // request starts from that state.
            CarRoomController.Instance.CustomModelCarUIInterface.Anims[2].CurrentStateIndex = 0;
            CarRoomController.Instance.LookAtPoint(CustomizingRoom.CameraPointID.TimeAttack);
            CarRoomController.Instance.SelelctAllCarPart();
            // pageEnter runs only after the player car has been built for the selected car id.
            CarManager.SetupPlayerCar(CarRoomController.Instance.CustomModelCar, selectedCarID.Value, car_Name =>
            {
                pageEnter();
            });

            MainUIController.Instance.SetLoaderVisible(true);

            timeAttackView = (TimeAttackPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.TimeAttack);
            // The back button is wired before loading starts, so the page can be left while data
            // is still loading.
            timeAttackView.OnClickBackButton += pageBacked;

            pageLoading(() =>
            {
                // Panel buttons are wired only after loading finishes, so their handlers never
                // read unset costs, records or event data.
                timeAttackView.OnClickPanelButton += HandleOnClickInternalPanelButton;

                // Convert.ToDateTime parses with the current culture and throws FormatException if
                // the string cannot be parsed.
                var raceEndTime = Convert.ToDateTime((string)taEventData["endDate"]);
                timeAttackView.SetRaceTimer(raceEndTime);
                timeAttackView.SetTrackData(taRaceData, trackMiniMapSpr);
                timeAttackView.SetTimeRecords(timeRecords);

                // With a ticket record the button offers a race at the stamina cost; without one
                // it offers to join at the currency cost.
                if (GameDataManager.PvpDataManager.HasTimeAttackTicketRecord)
                    timeAttackView.SetStartButton(TwitchyDynamicLocalizer.Get("START_TA"), UIResourceManager.GetStaminaIcon(raceCostType), raceCost);
                else
                    timeAttackView.SetStartButton(TwitchyDynamicLocalizer.Get("JOIN_TA"), UIResourceManager.GetCurrencyIcon(joinCostType), joinCost);

                MainUIController.Instance.SetLoaderVisible(false);
            }, null);

            base.firstPageEntering();
        }

        /// <summary>
        /// Requests state 0 on animation layer 2 before the base class handles the leave.
        /// </summary>
        protected override void atBeginLeave(string _executingEvent)
        {
            CarRoomController.Instance.CustomModelCarUIInterface.Anims[2].RequestedStateIndex = 0;
            base.atBeginLeave(_executingEvent);
        }

        /// <summary>
        /// Puts the shared car room back in a neutral state (rotation, shadow, visibility), then
        /// drops the cached page data. The costs and timeRecords are not cleared here; they are
        /// overwritten on the next load.
        /// </summary>
        public override void OnExit()
        {
            // 將渲染車物件的歸零
            CarRoomController.Instance.CustomModelCar.transform.localEulerAngles = Vector3.zero;
            CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.transform.localEulerAngles = Vector3.zero;

            // 隱藏進場車的陰影
            CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.gameObject.SetActive(false);

            CarRoomController.Instance.SetCustomCarVisible(false);

            taRaceData = null;
            taEventData = null;
            timeAttackView = null;
            pvpRewardPopPanel = null;
            _leaderboardData = null;
            trackMiniMapSpr = null;
            needResetCar = false;

            // Hides the loader in case the action exits while a loading step is still pending.
            MainUIController.Instance.SetLoaderVisible(false);
            base.OnExit();
        }

        #region MyPage

        /// <summary>
        /// Called once the player car is built; it shows the car and its shadow, then starts the
        /// entry animation.
        /// </summary>
        protected void pageEnter()
        {
            CarRoomController.Instance.ShowCar();
            CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.gameObject.SetActive(true);
            playCarEnterAnim();
        }

        /// <summary>
        /// Also used after the car is rebuilt when the reward popup or a player info popup closes,
        /// so the car always re-enters the same way.
        /// </summary>
        protected void playCarEnterAnim()
        {
            // 將圖層的當前動作ID設置為原地坐下, 因為背景對位的時候只會考慮坐下和站立兩種情況
            CarRoomController.Instance.CustomModelCarUIInterface.Anims[2].CurrentStateIndex = 0;
            
            // 將圖層的目標動作設置為坐下的車入場動畫
            CarRoomController.Instance.CustomModelCarUIInterface.Anims[2].RequestedStateIndex = 1;
        }

        #endregion

        /// <summary>
        /// Forwards directly to opening the reward and leaderboard popup.
        /// </summary>
        protected void preloadLeaderboardData()
        {
            popPvpRewardPopPanelPanel();
        }

        /// <summary>
        /// Opens the PvpReward page over the Time Attack panel. It plays panel animation 0 on open
        /// and 1 on close, and fills the leaderboard under a loader once the page is added.
        /// </summary>
        protected void popPvpRewardPopPanelPanel()
        {
            timeAttackView.PlayAnimation(0, false);

            // Back handler for the reward popup. With needResetCar it rebuilds the car under a
            // loader and only then removes the reward page and the loader; otherwise it replays
            // the entry animation and removes the reward page directly.
            Action PvpRewardPopPanelPageBack = () =>
            {
                timeAttackView.PlayAnimation(1, false);

                if (needResetCar)
                {
                    addPage(MainUIController.PageEnum.Loader, null, () =>
                    {
                        CarManager.SetupPlayerCar(CarRoomController.Instance.CustomModelCar, selectedCarID.Value, car_Name =>
                        {
                            needResetCar = false;
                            playCarEnterAnim();
                            // The loader is removed inside the reward page's removal callback, so
                            // it stays on top until that page is gone.
                            removePage(MainUIController.PageEnum.PvpReward, () =>
                            {
                                removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                            }, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                        });
                    }, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                }
                else
                {
                    playCarEnterAnim();
                    removePage(MainUIController.PageEnum.PvpReward, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                }

                // Releases the draw ticket icon loaded when the popup opened.
                ResourcesManager.UnloadDrawTicketIcon();
            };

            // The completion callback fetches the reward panel and wires its back button first, so
            // closing works even if the later fetches fail.
            addPage(MainUIController.PageEnum.PvpReward, () =>
                    {
                        pvpRewardPopPanel = (PvpRewardPopPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PvpReward);
                        pvpRewardPopPanel.OnClickBackButton += PvpRewardPopPanelPageBack;

                        addPage(MainUIController.PageEnum.Loader, null, () =>
                        {
                            // The icon load result is ignored; the record and leaderboard fetches
                            // run either way.
                            ResourcesManager.LoadDrawTicketIcon(iconsuccess =>
                            {
                                GameDataManager.PvpDataManager.UpdatePlayerRecord(taEventId.Value, success =>
                                {
                                    if (success)
                                    {
                                        // The leaderboard is fetched only after the player record
                                        // refresh succeeds, so SetLeaderboard receives the
                                        // refreshed record.
                                        GameDataManager.PvpDataManager.GetLeaderboard(taEventId.Value, (_success, _data) =>
                                        {
                                            if (_success)
                                            {
                                                _leaderboardData = _data;

                                                // Tab, leaderboard-row and reward handlers are
                                                // attached only when the leaderboard loaded; on
                                                // failure the loader is still removed but the popup
                                                // stays without data.
                                                pvpRewardPopPanel.OnSwitchTab += PvpRewardPopPanelSwitchTab;
                                                pvpRewardPopPanel.OnClickLeaderboardButton  += HandleOnClickLeaderboardButton;
                                                pvpRewardPopPanel.OnClickPanelButton        += HandleOnClickRewardButton;
                                                pvpRewardPopPanel.SetLeaderboard(_leaderboardData, GameDataManager.PvpDataManager.GetPlayerRaceRecord(taEventId.Value), GameDataManager.PlayerDataManager.BasicData, "TA", false);
                                            }

                                            removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                                        });
                                    }
                                    else
                                    {
                                        removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                                    }
                                });
                            });
                        }, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                    }, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        }

        /// <summary>
        /// Registers the player for the ranked Time Attack event under a loader. On success the
        /// start button is rebuilt from the ticket state, and the loader is removed whether or not
        /// registration worked.
        /// </summary>
        private void PurchaseTicket()
        {
            addPage(MainUIController.PageEnum.Loader, null, () =>
            {
                RaceAPIHandler.RegisterRankedRace(RaceMode.TA, taEventId.Value, b =>
                {
                    if (b)
                    {
                        if (GameDataManager.PvpDataManager.HasTimeAttackTicketRecord)
                            timeAttackView.SetStartButton(TwitchyDynamicLocalizer.Get("START_TA"), UIResourceManager.GetStaminaIcon(raceCostType), raceCost);
                        else
                            timeAttackView.SetStartButton(TwitchyDynamicLocalizer.Get("JOIN_TA"), UIResourceManager.GetCurrencyIcon(joinCostType), joinCost);
                    }

                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                });
            }, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        }

        /// <summary>
        /// checkIfRaceable gates the start. The local player is the only participant, and the race
        /// is set up only after the server confirms the start, with -1 as the final SetupData
        /// argument.
        /// </summary>
        private void StartTimeAttackRace()
        {
            checkIfRaceable(canRace =>
            {
                if (canRace)
                {
                    stageIDSelected.Value = GameDataManager.PvpDataManager.GetCurrentTimeAttackStageId();
                    raceGroup.Value = 4;
                    
                    var localPlayer = GameDataManager.PlayerDataManager.BasicData;
                    // Writes the selected car and a "player" flag into the dictionary that
                    // BasicData returns.
                    localPlayer["car"] = GameDataManager.PlayerDataManager.GetCar(selectedCarID.Value);
                    localPlayer["player"] = true;

                    var participants = new List<Dictionary<string, object>>();
                    participants.Add(localPlayer);
                    
                    RaceAPIHandler.StartTimeAttackRace(taEventId.Value, new Dictionary<string, object>(), (started, raceId) =>
                    {
                        // A refused start returns silently, leaving the page as it was.
                        if (!started) return;
                        taRaceId.Value = raceId;
                    RaceManager.Instance.SetupData(RaceMode.TA, participants, taRaceData, false, -1);
                    changeAction("TEST_RACE", null, ChangePanelSubmission.ChangeActionFlag.HideMenuPair);
                    });
                }
            });
        }

        /// <summary>
        /// Opens a player info popup for one of the local best or last records, with the panel
        /// hidden by animation 0 and shown again by animation 1 on close.
        /// </summary>
        private void ShowRecordCarInfo(Dictionary<string, object> targetRecord)
        {
            timeAttackView.PlayAnimation(0, false);

            var targetPlayerInfo = (Dictionary<string, object>)targetRecord["info"];
            // ShowCarInfo reads info["friendCode"] on every button press, so the key is filled
            // with the local player's code before the popup opens.
            targetPlayerInfo["friendCode"] = GameDataManager.PlayerDataManager.FriendCode;

            ShowCarInfo(targetPlayerInfo, () =>
                                          {
                                              timeAttackView.PlayAnimation(1, false);
                                          });
        }

        /// <summary>
        /// Starts a ghost race against a recorded player in TEST_TA mode with raceGroup 5. The solo
        /// setting is read before checkIfRaceable and decides whether the local player is added.
        /// </summary>
        private void startTestRace (Dictionary<string, object> targetPlayerInfo)
        {
            // 是否僅顯示對方的鬼影
            var testRaceSolo = GameDataManager.SystemSettingManager.CheckFunctionUnlock("TEST_RACE_SOLO");
            
            checkIfRaceable(canRace =>
            {
                if (canRace)
                {
                    stageIDSelected.Value = GameDataManager.PvpDataManager.GetCurrentTimeAttackStageId();
                    raceGroup.Value = 5;
                    
                    var participants = new List<Dictionary<string, object>>();
                    // The target's "car" entry is cast even in solo mode, so a record without it
                    // throws here.
                    var targetCarData = (Dictionary<string, object>)targetPlayerInfo["car"];

                    // 非手動設定為唯自己模式, 則將本地玩家以及目標玩家的鬼影
                    if (!testRaceSolo)
                    {
                        var localPlayer = GameDataManager.PlayerDataManager.BasicData;
                        localPlayer["car"] = GameDataManager.PlayerDataManager.GetCar(selectedCarID.Value);
                        localPlayer["player"] = true;
                        participants.Add(localPlayer);
                        // In the shared race only the local player keeps the "player" key, and the
                        // target's car is flagged as a shadow.
                        targetCarData["shadow"] = true;
                        if (targetPlayerInfo.ContainsKey("player"))
                            targetPlayerInfo.Remove("player");
                    }

                    // The local player, when present, is added first and the target second.
                    participants.Add(targetPlayerInfo);
                    
                    RaceManager.Instance.SetupData(RaceMode.TEST_TA, participants, taRaceData, false, 0);
                    changeAction("TEST_RACE", null, ChangePanelSubmission.ChangeActionFlag.HideMenuPair);
                }
            });
        }

        /// <summary>
        /// Only tab 0 does work, refetching the player record and then the leaderboard under a
        /// loader in the same order as when the popup opens; tabs 1 and 2 do nothing.
        /// </summary>
        private void PvpRewardPopPanelSwitchTab(int tabIdx)
        {
            if (tabIdx == 0)
            {
                addPage(MainUIController.PageEnum.Loader, null, () =>
                {
                    GameDataManager.PvpDataManager.UpdatePlayerRecord(taEventId.Value, success =>
                    {
                        if (success)
                        {
                            GameDataManager.PvpDataManager.GetLeaderboard(taEventId.Value, (_success, _data) =>
                            {
                                if (_success)
                                {
                                    _leaderboardData = _data;
                                    pvpRewardPopPanel.SetLeaderboard(_leaderboardData, GameDataManager.PvpDataManager.GetPlayerRaceRecord(taEventId.Value), GameDataManager.PlayerDataManager.BasicData, "TA", false);
                                }

                                removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                            });
                        }
                        else
                        {
                            removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                        }
                    });
                }, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
            }
            else if (tabIdx == 1)
            {
            }
            else if (tabIdx == 2)
            {
            }
        }

        /// <summary>
        /// Shows a player info popup for the given info. When the popup finishes its leave
        /// animation, closePopupAction points the camera back, rebuilds the player car under a
        /// loader, replays the entry animation and then runs pageBackAction.
        /// </summary>
        private void ShowCarInfo(Dictionary<string, object> info, Action pageBackAction = null)
        {
            var closePopupAction = new Action(() =>
                                              {
                                                  CarRoomController.Instance.ShowCar();
                                                  CarRoomController.Instance.LookAtPoint(CustomizingRoom.CameraPointID.TimeAttack);

                                                  addPage(MainUIController.PageEnum.Loader, null, () =>
                                                  {
                                                      CarManager.SetupPlayerCar(CarRoomController.Instance.CustomModelCar, selectedCarID.Value, car_Name =>
                                                      {
                                                          needResetCar = false;
                                                          playCarEnterAnim();
                                                          removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                                                          
                                                          if (pageBackAction != null)
                                                              pageBackAction();
                                                      });
                                                  }, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                                              });
            
            PopupController.AddPlayerInfoPopup(info, true, string.Empty, btnIdx =>
            {
                // The friend code is read before the switch for every button, so info must hold a
                // non-null "friendCode".
                var friendCode = info["friendCode"].ToString();
                
                switch ((PlayerInfoPopup.ButtonIdx) btnIdx)
                {
                    case PlayerInfoPopup.ButtonIdx.CANCEL:
                        
                        // CANCEL only restores main menu lighting.
                        LightingController.SetMainMenu();
                        
                        break;
                    
                    case PlayerInfoPopup.ButtonIdx.GUILD:
                        break;
                    
                    case PlayerInfoPopup.ButtonIdx.RACE:
                        
                        // Before the popup is deleted, closePopupAction is detached, so the car is
                        // not rebuilt and pageBackAction does not run when a test race starts.
                        var targetPlayerInfo = (PlayerInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.PlayerInfo);
                        targetPlayerInfo.OnLeaveAnimComplete -= closePopupAction;
                        PopupController.DeletePopup(targetPlayerInfo);
                        
                        // TimeAttackView 現有的功能是測試倒影, 因此這邊直接用TestRace的方式觸發對戰
                        startTestRace(info);
                        
                        break;
                    
                    case PlayerInfoPopup.ButtonIdx.ADD_FRIEND:
                        
                        // Without a friend code the add-friend request is skipped.
                        if (Util.IsNullOrEmpty(friendCode))
                            return;
                        
                        PopupController.AddLoadingPopup();
                        
                        // On success the topmost player info popup swaps its add-friend button for
                        // delete-friend; the loading popup is removed either way.
                        GameDataManager.SocialManager.SendRequestOrAcceptFriend(friendCode, succ =>
                        {
                            if (succ)
                            {
                                var playerInfoPopup = ((PlayerInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.PlayerInfo));
                                playerInfoPopup.SetButtonVisible(false, PlayerInfoPopup.ButtonIdx.ADD_FRIEND);
                                playerInfoPopup.SetButtonVisible(true,  PlayerInfoPopup.ButtonIdx.DEL_FRIEND);
                            }
                            PopupController.RemoveLoadingPopup();
                        });
                        
                        break;
                    
                }
            }, respones =>
            {
                // Any popup response also resets the lighting to the main menu setup.
                LightingController.SetMainMenu();
            }, popup =>
               {
                   // Runs when the popup is created and attaches the close handler to its leave
                   // animation.
                   popup.OnLeaveAnimComplete += closePopupAction;
               }
                                          );
        }

        /// <summary>
        /// rankIdx indexes _leaderboardData directly, so an index outside the fetched list throws.
        /// On close, the menu title is restored and the reward panel replays animation 1.
        /// </summary>
        private void HandleOnClickLeaderboardButton(int rankIdx)
        {
            pvpRewardPopPanel.PlayAnimation(0, false);

            var targetRecord = (Dictionary<string, object>)_leaderboardData[rankIdx];
            var targetPlayerInfo = (Dictionary<string, object>)targetRecord["info"];

            ShowCarInfo(targetPlayerInfo, () =>
                                          {
                                              MainUIController.Instance.SetMenuTitle(title, true, false, true);
                                              pvpRewardPopPanel.PlayAnimation(1, false);
                                          });
        }

        /// <summary>
        /// Index 0 overlaps a personal reward popup built from the player's race record and the
        /// current rank rewards; index 1 does nothing.
        /// </summary>
        private void HandleOnClickRewardButton(int _idx)
        {
            if (_idx == 0)
            {
                PopupController.AddPopup(new Dictionary<string, object>
                {
                    {"TYPE", "PvpReward"},
                    {"TITLE", TwitchyDynamicLocalizer.Get("PERSONAL_TA_REWARD")},
                    {"MODE", "TA"},
                    {"PLAYER_RECORD", GameDataManager.PvpDataManager.GetPlayerRaceRecord(taEventId.Value)},
                    {"RANK_REWARDS", GameDataManager.PvpDataManager.GetCurrentTimeAttackRankData()}
                }, PopupController.PopupActionEnum.Overlap);
            }
            else if (_idx == 1)
            {
            }
        }

        /// <summary>
        /// Dispatches Time Attack panel buttons; a value outside the handled ButtonAction cases
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private void HandleOnClickInternalPanelButton(int buttonIdx)
        {
            switch ((TimeAttackPanel.ButtonAction) buttonIdx)
            {
                case TimeAttackPanel.ButtonAction.StartRace:
                {
                    // With a ticket the stamina check comes first and the time check second. For
                    // example, 4 minutes left shows TA_TIME_END, 30.2 minutes asks for
                    // confirmation showing Math.Ceiling = 31 minutes, and 90 minutes starts the
                    // race directly.
                    if (GameDataManager.PvpDataManager.HasTimeAttackTicketRecord)
                    {
                        if (raceCost > GameDataManager.PlayerDataManager.GetStamina(raceCostType))
                        {
                            // The refill popup's callback moves to the shop inventory only when it
                            // reports true.
                            GameDataManager.StoreDataManager.ShowRefillStaminaPopup(raceCostType, add =>
                            {
                                if (add) MainUIController.Instance.MoveTo("SHOP/INVENTORY");
                            });
                        }
                        else
                        {
                            var remainTime = CheckEventTimeLeft(GameDataManager.PvpDataManager.GetTimeAttackEventId());

                            if (remainTime.TotalMinutes < 5f)
                            {
                                PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("TA_TIME_END"), string.Empty, PopupController.PopupActionEnum.Queue, null);
                                break;
                            }
                            if (remainTime.TotalHours < 1f)
                            {
                                var retryPopup = PopupController.AddConfirmPopup(" ", string.Format(TwitchyDynamicLocalizer.Get("TA_TIME_LEFT"), Math.Ceiling(remainTime.TotalMinutes)), TwitchyDynamicLocalizer.Get("YES"), TwitchyDynamicLocalizer.Get("CANCEL"), PopupController.PopupActionEnum.Queue, null);

                                // The race starts only on a Yes response; any other response
                                // leaves the page unchanged.
                                retryPopup.onResponded = responded =>
                                                         {
                                                             if (responded == PopupPanel.ResponseEnum.Yes)
                                                             {
                                                                 StartTimeAttackRace();
                                                             }
                                                         };
                                break;
                            }

                            StartTimeAttackRace();
                        }
                    }
                    else
                    {
                        // Without a ticket the currency check comes first, then fewer than 5
                        // minutes left shows TA_TIME_CLOSE. There is no one-hour confirmation
                        // before joining.
                        if (joinCost > GameDataManager.PlayerDataManager.GetCurrency(joinCostType))
                        {
                            GameDataManager.StoreDataManager.ShowCurrencyNotEnoughPopup(joinCostType, add =>
                            {
                                if (add) MainUIController.Instance.MoveTo("SHOP/CURRENCY");
                            }, PopupController.PopupActionEnum.Queue);
                        }
                        else if (CheckEventTimeLeft(GameDataManager.PvpDataManager.GetTimeAttackEventId()).TotalMinutes < 5f)
                        {
                            PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("TA_TIME_CLOSE"), string.Empty, PopupController.PopupActionEnum.Queue, null);
                        }
                        else
                        {
                            PurchaseTicket();
                        }
                    }

                    break;
                }
                case TimeAttackPanel.ButtonAction.CarInfo:
                {
                    changeAction(carInfoEvent, null, ChangePanelSubmission.ChangeActionFlag.Default);
                    break;
                }
                // The Reward button has no action on this panel.
                case TimeAttackPanel.ButtonAction.Reward:
                    break;
                case TimeAttackPanel.ButtonAction.Leaderboard:
                {
                    preloadLeaderboardData();
                    break;
                }
                case TimeAttackPanel.ButtonAction.Records:
                {
                    // Tells the panel which of the best and last records exist.
                    timeAttackView.ShowAllRecords(timeRecords.ContainsKey("bestRecord"), timeRecords.ContainsKey("lastRecord"));
                    break;
                }
                case TimeAttackPanel.ButtonAction.BestCar:
                {
                    // BestCar and LastCar open the info popup only when the matching record is
                    // saved.
                    if (timeRecords.ContainsKey("bestRecord"))
                        ShowRecordCarInfo((Dictionary<string, object>)timeRecords["bestRecord"]);
                    break;
                }
                case TimeAttackPanel.ButtonAction.LastCar:
                {
                    if (timeRecords.ContainsKey("lastRecord"))
                        ShowRecordCarInfo((Dictionary<string, object>)timeRecords["lastRecord"]);
                    break;
                }
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
