/*
 * Base action for the Pvp screens of one UI group. Its static fields hold the ticket record, the
 * stage data, the label panel, the car world and the opponent indices, so every derived action in
 * the group reads the same data. On a fresh entry, firstPageEntering chains async loads of the
 * event, the player record and the ticket record, then builds the world and the group page and
 * calls setupUI. An entry from another action in the group only re-fetches the panel and calls
 * setupUI. OnExit tears the world and page down only when the next event leaves the group.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using HutongGames.PlayMaker;

using Twitchy.Localization;

[ActionCategory("GameUI")]
public class PvpGroupAction : SelectRaceGroupAction {

    #region PlaymakerValue

    [UIHint(UIHint.Variable)]
    public FsmString opponentIDSelected;

    [UIHint(UIHint.Variable)]
    public FsmBool opponentIsNpc;

    [UIHint(UIHint.Variable)] public FsmString pvpEventId;

    /// <summary>
    /// Plain int rather than an Fsm variable: the animation state index this action requests for
    /// both cars and the label panel when it enters.
    /// </summary>
    [UIHint(UIHint.Variable)]
    public int enterAnimIdx;

    #endregion

    /// <summary>
    /// Ticket record read in setupUI; the code reads its "opponents", "startTime" and "racesLeft"
    /// keys. It is static, so every action in the group shares it.
    /// </summary>
    protected static Dictionary<string, object> pvpData;
    protected static Dictionary<string, object> pvpRaceData;
    /// <summary>
    /// Static, so a derived action can use the panel fetched by an earlier action in the group.
    /// </summary>
    protected static PvpGroupLabelPanel pvpGroupLabelPanel;

    protected static PvpWorld pvpWorld;

    /// <summary>
    /// Index into pvpData["opponents"] of the chosen opponent.
    /// </summary>
    protected static int opponenetSelectedIdx;
    /// <summary>
    /// Opponent index whose info screen was opened; PvpInfoAction compares it with
    /// opponenetSelectedIdx.
    /// </summary>
    protected static int opponenetInfoSelectedIdx;
    /// <summary>
    /// Opponent index last loaded into car slot 1, set as soon as loading starts; used to skip
    /// reloading the same car.
    /// </summary>
    protected static int opponentSelectedIdxCarShown;
    /// <summary>
    /// Snapshot of the enterAnimIdx of the action that last called changeOpponentCar; a setup
    /// callback from an older call checks it.
    /// </summary>
    protected static int currentEnterAnimIdx;

    protected static Dictionary<string, Dictionary<string, string>> carsDatas = null;

    /// <summary>
    /// Resets both cars to state 0 and reloads the player car into slot 0. Once the car name
    /// arrives it requests the enter animation. The label panel gets the same -1 timer and round -1
    /// of 0 that ReloadExpiredTimerAndRound uses when pvpData is null. Derived actions may override
    /// this.
    /// </summary>
    protected virtual void SetNoTicketRecord() {
        pvpWorld.Cars[0].Anims[0].CurrentStateIndex = 0;
        pvpWorld.Cars[1].Anims[0].CurrentStateIndex = 0;
        CarManager.SetupPlayerCar(pvpWorld.Cars[0].car, selectedCarID.Value, (carName) => {
            pvpGroupLabelPanel.LeftName.text = carName;
            pvpWorld.Cars[0].Anims[0].RequestedStateIndex = enterAnimIdx;
        });
        pvpGroupLabelPanel.SetPvpExpiredTimer(-1);
        pvpGroupLabelPanel.SetRoundNo(-1, 0);
    }

    /// <summary>
    /// Swaps the car in slot 1. It stops the car's animations and waits until state 0 is reached.
    /// It then reads opponent _idx, looks up its RaceCarData by id, sets the right-hand name and
    /// loads the car. The enter animation and _callback run only if no call from an action with a
    /// different enterAnimIdx came in meanwhile.
    /// </summary>
    protected void changeOpponentCar(int _idx, Action _callback = null) {
        pvpWorld.Cars[1].Anims[0].AcceptStopAllAnimation();
        // Example: an action with enterAnimIdx 2 calls this, then one with 1 calls before the
        // first load ends. The first callback then sees 1 != 2 and neither animates nor runs
        // _callback.
        currentEnterAnimIdx = enterAnimIdx;
        pvpWorld.Cars[1].Anims[0].AcceptSetRequestedStateIndex(0, () => {

            Dictionary<string, object> raceData = (Dictionary<string, object>)((List<System.Object>)pvpData["opponents"])[_idx];
            string carId = (string)raceData["id"];

            // A missing "isNpc" key counts as false.
            opponentIsNpc.Value = raceData.ContainsKey("isNpc") && Convert.ToBoolean(raceData["isNpc"]);

            opponentSelectedIdxCarShown = _idx;

            RaceCarData raceCarData = null;
            raceCarData = GameDataManager.PvpDataManager.GetRaceCarData(carId);
            pvpGroupLabelPanel.RightName.text = raceCarData.Name;

            CarManager.SetupRaceCar(pvpWorld.Cars[1].car, raceCarData, (carName) => {
                if (currentEnterAnimIdx == enterAnimIdx) {
                    pvpWorld.Cars[1].Anims[0].RequestedStateIndex = enterAnimIdx;
                    if(_callback != null) {
                        _callback();
                    }
                }
            });
        });
    }

    protected override void groupFirstPageEntering() {
        base.groupFirstPageEntering();
    }

    protected override void firstPageEntering() {
        // The world, ticket and statics already exist when arriving from an action in the same
        // group, so only the panel reference and the UI are refreshed.
        if (checkLastStateActionIsGroup()) {
            pvpGroupLabelPanel = (PvpGroupLabelPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PvpGroupLabel);
            setupUI();

        } else {
            // Each step starts from the previous one's callback: events, then event id, player
            // record and ticket record, then world. The loading popup is removed on both outcomes
            // of the ticket fetch and when the record update fails.
            PopupController.AddLoadingPopup();
            EventAPIHandler.LoadPvpEvents((bool success) => {
                pvpEventId.Value = GameDataManager.PvpDataManager.GetPvpEventId();

                GameDataManager.PvpDataManager.UpdatePlayerRecord(pvpEventId.Value, (_isSuccess) => {
                    if (_isSuccess) {
                        GameDataManager.PvpDataManager.GetTicketRecord(pvpEventId.Value, (_success, _data) => {
                            if (_success) {
                                pvpWorld = CarRoomController.CreatePvpWorld();

                                // Both cars start from state index 0 before setupUI asks for the
                                // enter animation.
                                pvpWorld.Cars[0].Anims[0].CurrentStateIndex = 0;
                                pvpWorld.Cars[1].Anims[0].CurrentStateIndex = 0;

                                addGroupPage(MainUIController.PageEnum.PvpActionGroup);

                                pvpGroupLabelPanel = (PvpGroupLabelPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PvpGroupLabel);
                                pvpGroupLabelPanel.AcceptSet();
                                pvpGroupLabelPanel.PlayAnimation(0, true);

                                // setupUI runs only after pvpWorld exists, because derived
                                // overrides drive its cars.
                                setupUI();

                            } else {
                                pageBacked();
                            }

                            PopupController.RemoveLoadingPopup();

                        }, false);
                    } else {
                        PopupController.RemoveLoadingPopup();
                        pageBacked();
                    }
                });
            });
        }

        // On a fresh entry this runs at once, before any of the async loads above complete.
        base.firstPageEntering();
    }

    /// <summary>
    /// The stage id must be set before GetPvpStage, which reads it. pvpData comes from the ticket
    /// record that firstPageEntering fetched.
    /// </summary>
    protected virtual void setupUI() {
        pvpData = GameDataManager.PvpDataManager.GetTicketRecord(pvpEventId.Value);
        stageIDSelected.Value = GameDataManager.PvpDataManager.GetCurrentPvpStageId();
        pvpRaceData = GameDataManager.PvpDataManager.GetPvpStage(stageIDSelected.Value);
    }

    /// <summary>
    /// Seconds left = startTime + TicketTime - UtcNow, truncated to int and negative once past.
    /// Example: start 10:00, TicketTime 3600, now 10:30 gives 1800. Round = TicketRound - racesLeft
    /// + 1, so with TicketRound 5, racesLeft 5 gives round 1 of 5 and racesLeft 1 gives round 5.
    /// </summary>
    protected void ReloadExpiredTimerAndRound() {
        if (pvpData != null) {
            DateTime startTime = Convert.ToDateTime(pvpData["startTime"]);
            TimeSpan ticketTimeSpan = startTime.AddSeconds(GameDataManager.PvpDataManager.TicketTime) - DateTime.UtcNow;
            if (pvpGroupLabelPanel == null) {
                pvpGroupLabelPanel = (PvpGroupLabelPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PvpGroupLabel);
            }
            pvpGroupLabelPanel.SetPvpExpiredTimer((int)ticketTimeSpan.TotalSeconds);
            pvpGroupLabelPanel.SetRoundNo(GameDataManager.PvpDataManager.TicketRound - Convert.ToInt32(pvpData["racesLeft"]) + 1, GameDataManager.PvpDataManager.TicketRound);
        } else {
            pvpGroupLabelPanel.SetPvpExpiredTimer(-1);
            pvpGroupLabelPanel.SetRoundNo(-1, 0);
        }
    }

    protected override void groupLeaving() {
        base.groupLeaving();
    }

    /// <summary>
    /// Caches the player's car list in the static carsDatas before the base group setup runs.
    /// </summary>
    protected override void groupSet() {
        Dictionary<string, Dictionary<string, string>> getCarDatas = GameDataManager.PlayerDataManager.GetCarList();
        carsDatas = getCarDatas;

        base.groupSet();
    }

    /// <summary>
    /// An event that stays within the group keeps the world and the group page for the next action.
    /// Any other exit ends the world and destroys the page.
    /// </summary>
    public override void OnExit() {
        if (checkExecutedEventIsGroupInternal()) {
        } else {
            if (pvpWorld != null) {
                pvpWorld.EndWorld();
            }

            MainUIController.Instance.DestoryPage(MainUIController.PageEnum.PvpActionGroup);
        }

        base.OnExit();
    }

    /// <summary>
    /// Button presses go to HandlePlayerInfoPopupButton with the same dictionary. The response
    /// callback restores the preview lighting.
    /// </summary>
    protected void AddPlayerInfoPopup(Dictionary<string, object> targetPlayerInfo, bool race = true) {
        PopupController.AddPlayerInfoPopup(targetPlayerInfo, race, string.Empty, (int btnIdx) => {
            HandlePlayerInfoPopupButton(targetPlayerInfo, btnIdx);
        }, (response) => {
            LightingController.SetPvcPreview();
        });
    }

    #region Event Handle
    /// <summary>
    /// "friendCode" is read before the switch, so it must exist for every button, GUILD included,
    /// which does nothing.
    /// </summary>
    protected void HandlePlayerInfoPopupButton(Dictionary<string, object> playerInfo, int btnIdx) {
        string friendCode = playerInfo["friendCode"].ToString();
        switch ((PlayerInfoPopup.ButtonIdx)btnIdx) {
            case PlayerInfoPopup.ButtonIdx.GUILD:
                break;
            case PlayerInfoPopup.ButtonIdx.RACE:
                // The top player info popup is deleted before the test race starts.
                PlayerInfoPopup currentPopup = (PlayerInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.PlayerInfo);

                if(currentPopup != null) {
                    PopupController.DeletePopup(currentPopup);
                }
                startTestRace(playerInfo);
                break;
            case PlayerInfoPopup.ButtonIdx.ADD_FRIEND:
                AddFriend(friendCode);
                break;
            case PlayerInfoPopup.ButtonIdx.DEL_FRIEND:
                RemoveFriend(friendCode, playerInfo["name"].ToString());
                break;
        }
    }
    #endregion

    #region Function
    /// <summary>
    /// Does nothing for a null or empty code. On success it swaps the ADD_FRIEND button for
    /// DEL_FRIEND on the top player info popup. The loading popup is removed either way.
    /// </summary>
    protected void AddFriend(string friendCode) {
        if(!Util.IsNullOrEmpty(friendCode)) {
            PopupController.AddLoadingPopup();

            GameDataManager.SocialManager.SendRequestOrAcceptFriend(friendCode, (bool succ) => {
                if(succ) {
                    PlayerInfoPopup currentpPopup = (PlayerInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.PlayerInfo);
                    currentpPopup.SetButtonVisible(false, PlayerInfoPopup.ButtonIdx.ADD_FRIEND);
                    currentpPopup.SetButtonVisible(true, PlayerInfoPopup.ButtonIdx.DEL_FRIEND);
                }

                PopupController.RemoveLoadingPopup();
            });
        }
    }

    /// <summary>
    /// Asks for confirmation using the localized text formatted with the player name. Only Yes
    /// sends the removal, and success swaps DEL_FRIEND back to ADD_FRIEND.
    /// </summary>
    protected void RemoveFriend(string friendCode, string playername) {
        PopupController.AddConfirmPopup(string.Empty, string.Format(TwitchyDynamicLocalizer.Get("DELETE_FRIEND_COMFIRM"), playername), TwitchyDynamicLocalizer.Get("Yes"), TwitchyDynamicLocalizer.Get("No"), PopupController.PopupActionEnum.Overlap, (reponse) => {
            if(reponse == PopupPanel.ResponseEnum.Yes) {
                PopupController.AddLoadingPopup();

                GameDataManager.SocialManager.RejectRequesOrRemoveFriend(friendCode, (bool succ) => {
                    if(succ) {
                        PlayerInfoPopup currenntpPopup = (PlayerInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.PlayerInfo);
                        currenntpPopup.SetButtonVisible(false, PlayerInfoPopup.ButtonIdx.DEL_FRIEND);
                        currenntpPopup.SetButtonVisible(true, PlayerInfoPopup.ButtonIdx.ADD_FRIEND);
                    }

                    PopupController.RemoveLoadingPopup();
                });
            }
        });
    }
    #endregion

    #region Race RESTAPI

    /// <summary>
    /// Runs only if the selected car passes checkIfRaceable. The car list has the player's basic
    /// data first, with "car" and "player" = true, then the target's info with its car dictionary
    /// marked "shadow". Both dictionaries are written to directly.
    /// </summary>
    protected void startTestRace(Dictionary<string, object> targetPlayerInfo) {
        checkIfRaceable((bool canRace) => {
            if (canRace) {
                stageIDSelected.Value = GameDataManager.PvpDataManager.GetCurrentPvpStageId();
                raceGroup.Value = (int)RaceMode.TEST_PVP;

                var playerCarData = GameDataManager.PlayerDataManager.BasicData;
                playerCarData["car"] = GameDataManager.PlayerDataManager.GetCar(selectedCarID.Value);
                playerCarData["player"] = true;
                var carDatas = new List<Dictionary<string, object>>();
                carDatas.Add(playerCarData);

                var targetCarData = (Dictionary<string, object>)targetPlayerInfo["car"];
                targetCarData["shadow"] = true;
                carDatas.Add(targetPlayerInfo);

                RaceManager.Instance.SetupData(RaceMode.TEST_PVP, carDatas, pvpRaceData, false, 0);

                changeAction("TEST_RACE", null, ChangePanelSubmission.ChangeActionFlag.HideMenuPair);
            }
        });
    }

    #endregion
}
