/*
 * Pre-race track screen for Pvp. It loads the track minimap, waits for the group, fills the panel,
 * shows both cars and wires up the panel events. OnExit removes those handlers. The start button
 * checks the time left in the event, whether the car can race and the stage restrictions. It then
 * starts a ranked race and gives RaceManager the player followed by every opponent. The
 * startingRace flag blocks a second start while one is in progress.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using HutongGames.PlayMaker;

using Twitchy.Localization;

[ActionCategory("GameUI")]
public class PvpTrackInfoAction : PvpGroupAction {

    #region PlaymakerValue

    [UIHint(UIHint.Variable)]
    public FsmString pvpRaceId;

    [UIHint(UIHint.FsmEvent)]
    public FsmEvent changeCarEvent;

    [UIHint(UIHint.Variable)] public FsmInt playerCarIndex;

    #endregion

    protected Sprite trackMiniMapSpr;
    protected PvpTrackInfoPanel pvpTrackInfoPanel;
    /// <summary>
    /// Set on the first start tap; atStartPvpRace returns early while it is true. Cleared by Reset,
    /// by loading step 0 and by a start the server refuses.
    /// </summary>
    bool startingRace;

    public override void Reset() {
        startingRace = false;
        base.Reset();
    }

    /// <summary>
    /// Step 0 fetches the minimap for pvpRaceData["track_id"], step 1 waits for
    /// checkgateIsGroupSet, and any later index runs _callback. Each step calls the next from its
    /// own callback, so they run in order. pvpRaceData must already be set, which base.setupUI does
    /// before pageLoading is called.
    /// </summary>
    protected override void pageLoading(int _loadItemIdx, Action _callback, Action<float> _completionRatioCallback) {
        switch (_loadItemIdx) {

            case 0:
                startingRace = false;
                ResourcesManager.GetTrackMiniMapSprite((string)pvpRaceData["track_id"], (_stageTrackMiniMapSpr) => {
                    trackMiniMapSpr = _stageTrackMiniMapSpr;
                    pageLoading(1, _callback, _completionRatioCallback);
                });
                break;

            case 1:
                checkgateIsGroupSet(() => { pageLoading(2, _callback, _completionRatioCallback); });
                break;

            default:
                if (_callback != null) _callback();
                break;
        }
    }

    /// <summary>
    /// Clears a loading popup left by atStartPvpRace so it does not outlive this page.
    /// </summary>
    protected override void atBeginLeave(string _executingEvent) {
        PopupController.RemoveLoadingPopup();
        base.atBeginLeave(_executingEvent);
    }

    /// <summary>
    /// Flow: loading popup, then checkIfRaceable. If a restriction reason is returned it is shown
    /// in a message. If there is none it calls startPVCRace, which either moves to the next group
    /// action or clears the popup and the flag.
    /// </summary>
    protected void atStartPvpRace() {
        if (startingRace) return;
        startingRace = true;
        PopupController.AddLoadingPopup();
        checkIfRaceable((bool canRace) => {
            if (canRace) {
                string reason = StageDataManager.CheckRaceRestriction(RaceMode.PVP, stageIDSelected.Value, selectedCarID.Value);
                if (Util.IsNullOrEmpty(reason)) {
                    startPVCRace(stageIDSelected.Value, (bool _isRaceStartable, string raceId) => {
                        if (_isRaceStartable) {
                            changeGroupAction(0, ChangePanelSubmission.ChangeActionFlag.HideMenuPair);
                        } else {
                            PopupController.RemoveLoadingPopup();
                            startingRace = false;
                        }
                    });
                } else {
                    PopupController.RemoveLoadingPopup();
                    PopupPanel popup = PopupController.AddMessagePopup(" ", reason);
                }
            }
        });
    }

    /// <summary>
    /// The panel is fetched before base.firstPageEntering, because that path calls the setupUI
    /// override that uses pvpTrackInfoPanel.
    /// </summary>
    protected override void firstPageEntering() {
        pvpTrackInfoPanel = (PvpTrackInfoPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PvpTrackInfo);
        pvpTrackInfoPanel.PlayAnimation(0, true);
        base.firstPageEntering();
    }

    /// <summary>
    /// Handlers are added with += on each call and removed in OnExit.
    /// </summary>
    protected override void setupUI() {
        base.setupUI();
        pvpTrackInfoPanel.OnClickPanelButton += handleOnClickPvpTrackInfoPanelBtn;
        pvpTrackInfoPanel.OnClickBackButton += pageBacked;
        pvpTrackInfoPanel.OnChangeLane += handleOnClickChangeLane;

        pageLoading(() => {
            pvpGroupLabelPanel.OnClickCarBtns += handleOnClickCarBtns;
            ReloadExpiredTimerAndRound();

            pvpTrackInfoPanel.SetData(pvpRaceData, trackMiniMapSpr);

            // There are three cases. From a group action whose previous FSM state is "Pvp", the
            // cars are left untouched. From another group action, enter animations play and the
            // opponent is reloaded only if a different index is shown. On a fresh entry, both cars
            // reset and load in turn.
            if (checkLastStateActionIsGroup()) {
                if (MainUIController.Instance.UIFsm.Fsm.PreviousActiveState.Name == "Pvp") {

                } else {
                    pvpWorld.Cars[0].Anims[0].RequestedStateIndex = enterAnimIdx;
                    if (opponentSelectedIdxCarShown == opponenetSelectedIdx) {
                        pvpWorld.Cars[1].Anims[0].RequestedStateIndex = enterAnimIdx;
                    } else {
                        changeOpponentCar(opponenetSelectedIdx);
                    }
                }
            } else {
                pvpWorld.Cars[0].Anims[0].CurrentStateIndex = 0;
                pvpWorld.Cars[1].Anims[0].CurrentStateIndex = 0;
                CarManager.SetupPlayerCar(pvpWorld.Cars[0].car, selectedCarID.Value, (carName) => {
                    pvpGroupLabelPanel.LeftName.text = carName;
                    pvpWorld.Cars[0].Anims[0].RequestedStateIndex = enterAnimIdx;
                    // Chained inside the player callback so the opponent loads only after the
                    // player car is ready.
                    changeOpponentCar(opponenetSelectedIdx);
                });
            }

            pvpTrackInfoPanel.PlayViewEnterAnimation();
            // The lane toggle shows on when the player occupies index 1.
            pvpTrackInfoPanel.SetChangeLane(playerCarIndex.Value == 1);

        });

        // Runs straight away, not waiting for pageLoading.
        pvpGroupLabelPanel.PlayAnimation(enterAnimIdx, false);

        // When the ticket timer expires, SetNoTicketRecord is called, which this class overrides
        // to page back.
        pvpGroupLabelPanel.onExpiredTimer += SetNoTicketRecord;
    }

    public override void OnExit() {
        pvpGroupLabelPanel.OnClickCarBtns -= handleOnClickCarBtns;
        pvpGroupLabelPanel.onExpiredTimer -= SetNoTicketRecord;
        if (pvpTrackInfoPanel != null) {
            pvpTrackInfoPanel.OnClickPanelButton -= handleOnClickPvpTrackInfoPanelBtn;
            pvpTrackInfoPanel.OnClickBackButton -= pageBacked;
            pvpTrackInfoPanel.OnChangeLane -= handleOnClickChangeLane;
        }

        base.OnExit();
    }

    public override void OnEnter() {
        base.OnEnter();

        LightingController.SetPvcPreview();
    }

    #region Event Handle
    protected void handleOnClickPvpTrackInfoPanelBtn(int _idx) {
        switch (_idx) {

            // RaceStart
            case 0:
                // The start is refused with a message when fewer than 5 minutes remain to the
                // event's endDate. For example 4.5 minutes, or a negative value after the end,
                // shows PVP_TIME_CLOSE.
                if (CheckEventTimeLeft(GameDataManager.PvpDataManager.GetPvpEventId()).TotalMinutes < 5f) PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("PVP_TIME_CLOSE"));
                else atStartPvpRace();

                break;
        }
    }

    /// <summary>
    /// 0 fires changeCarEvent; 1 opens the profile of the selected opponent without the race
    /// button.
    /// </summary>
    protected void handleOnClickCarBtns(int _idx) {
        switch (_idx) {
            // ChangeCarBack
            case 0:
                changeAction(changeCarEvent);
                break;

            // ShowCarInfo
            case 1:
                opponenetInfoSelectedIdx = opponenetSelectedIdx;
                Dictionary<string, object> opponentInfo = GameDataManager.PvpDataManager.GetOpponent(opponentIDSelected.Value); // must exist.
                // Some opponent records nest their profile under "info". The record's playerId is
                // copied into that profile before it is shown.
                if (opponentInfo.ContainsKey("info")) {
                    Dictionary<string, object> profile = (Dictionary<string, object>)opponentInfo["info"];
                    profile["playerId"] = opponentInfo["playerId"];

                    AddPlayerInfoPopup(profile, false);
                }
                else {
                    AddPlayerInfoPopup(opponentInfo, false);
                }
                break;
        }
    }
    #endregion

    #region Power API

    /// <summary>
    /// Sends the selected car id with the event id to StartRankedRace. On success it stores the
    /// returned race id and builds the car list: the player first, then each opponent in
    /// PvpOpponentData enumeration order. A nested "info" profile is used when present. _callback
    /// receives the server result either way.
    /// </summary>
    protected void startPVCRace(string _pvcID, Action<bool, string> _callback) {

        Dictionary<string, object> dataDic = new Dictionary<string, object>();
        dataDic.Add("carId", selectedCarID.Value);

        RaceAPIHandler.StartRankedRace(pvpEventId.Value, dataDic, (bool succeed, string data) =>
        {
            if (succeed)
            {
                pvpRaceId.Value = data;
                stageIDSelected.Value = GameDataManager.PvpDataManager.GetCurrentPvpStageId();
                raceGroup.Value = (int)RaceMode.PVP;

                Dictionary<string, object> playerCarData = GameDataManager.PlayerDataManager.BasicData;
                playerCarData["car"] = GameDataManager.PlayerDataManager.GetCar(selectedCarID.Value);
                playerCarData["player"] = true;
                List<Dictionary<string, object>> carDatas = new List<Dictionary<string, object>>();
                carDatas.Add(playerCarData);

                // pvpOpponents
                Dictionary<string, Dictionary<string, object>> opponentList = GameDataManager.PvpDataManager.PvpOpponentData;
                // The keys are copied into a list to allow the indexed loop.
                List<string> keys = new List<string>(opponentList.Keys);

                for (int idx = 0; idx < keys.Count; idx++) {
                    Dictionary<string, object> opponentData = opponentList[keys[idx]];
                    if(opponentData.ContainsKey("info"))
                    {
                        Dictionary<string, object> profile = (Dictionary<string, object>)opponentData["info"];
                        carDatas.Add(profile);
                    }
                    else
                        carDatas.Add(opponentData);
                }

                RaceManager.Instance.SetupData(RaceMode.PVP, carDatas, pvpRaceData, true, -1);
            }
            _callback(succeed, data);
        });
    }

    /// <summary>
    /// Here an expired ticket leaves the page rather than resetting the cars as the base does.
    /// </summary>
    protected override void SetNoTicketRecord() {
        pageBacked();
    }

    #endregion

    /// <summary>
    /// Toggle on puts the player at car index 1, off at 0.
    /// </summary>
    private void handleOnClickChangeLane(bool isOn)
    {
        playerCarIndex.Value = isOn ? 1 : 0;
    }
}
