using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Twitchy.Localization;
using HutongGames.PlayMaker;
using Twitchy;
using Newtonsoft.Json;

[ActionCategory("GameUI")]
public class InGameAction : RaceGroupAction
{
#if UNITY_IOS
	string storyAdPlacementId = "storybonus_ios";	
	string eventAdPlacementId = "eventbonus_ios";
#else
	string storyAdPlacementId = "storybonus";
	string eventAdPlacementId = "eventbonus";
#endif

    #region FSM variable
    [UIHint(UIHint.Variable)]
    public FsmBool winRace;
    [UIHint(UIHint.Variable)]
    public FsmString raceID;
    [UIHint(UIHint.Variable)]
    public FsmString pvpEventId;
    [UIHint(UIHint.Variable)]
    public FsmInt stageIdxSelected;
    [UIHint(UIHint.Variable)]
    public FsmString actEventIDSelected;
    [UIHint(UIHint.Variable)]
    public FsmString selectedCarID;
    #endregion
    #region private member
    protected RaceStatusPanelView raceStatusPanel;
    #endregion /// private member

    PopupPanel pausePopup;

    bool playVideoAd;
    bool waitForReward;

    #region Override

    void FindNextStageIdx()
    {
        Dictionary<string, object> storyUIData = GameDataManager.StageDataManager.GetStoryUIData();
        if (storyUIData.ContainsKey(actEventIDSelected.Value))
        {
            int _stageCount = System.Convert.ToInt32(((Dictionary<string, object>)storyUIData[actEventIDSelected.Value])["STAGE_COUNT"]);
            if (stageIdxSelected.Value + 1 < _stageCount)
            {
                stageIdxSelected.Value++;
            }
            else
            {
                stageIdxSelected.Value = -1;
            }
        }
        else
        {
            stageIdxSelected.Value = -1;
        }
    }
    protected void atRacePaused(bool isPause)
    {
        if (playVideoAd)
        {
            return;
        }
#if UNITY_EDITOR
        try
        {
#endif
            if (isPause)
            {
                RaceManager.PauseRace(false);
                PopupController.DeletePopup(pausePopup);
            }
            else
            {
                if (RaceManager.Instance.Pause)
                {
                    return;
                }
                RaceManager.PauseRace(true);
                pausePopup = PopupController.AddConfirmPopup("",
                    TwitchyDynamicLocalizer.Get("LEAVE_RACE"),
                    TwitchyDynamicLocalizer.Get("YES"),
                    TwitchyDynamicLocalizer.Get("NO"),
                    PopupController.PopupActionEnum.Queue,
                    null);
                pausePopup.InternalButtonAry[0].Btn.interactable = MainUIController.Instance.TutorialDone;
                pausePopup.onResponded = (_response) =>
                {
                    if (_response == PopupPanel.ResponseEnum.Yes)
                    {
                        winRace.Value = false;
                        RaceManager.Instance.StaticExitRace(true);
                    }
                    else
                    {
                        RaceManager.PauseRace(false);
                    }
                };
            }
#if UNITY_EDITOR
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
        }
#endif
    }

    protected override void firstPageEntering()
    {
        RaceManager.Instance.onEndRace += HandleRaceManagerOnEndRace;
        RaceManager.Instance.onExitRace += HandleRaceManagerOnExitRace;

        AdManager.Instance.AdFailedToLoad += HandleAdFailedToLoad;
        AdManager.Instance.AdRewardReceived += HandleAdRewardReceived;
        AdManager.Instance.AdClosed += HandleAdClosed;
        AdManager.Instance.AdLoaded += HandleAdLoaded;

        if (GameDataManager.PlayerDataManager.TutorialDone)
        {
            if (RaceManager.Instance.RaceMode == RaceMode.STORY)
            {
                AdManager.RequestAd(storyAdPlacementId, extra: raceID.Value);
            }
            else if (RaceManager.Instance.RaceMode == RaceMode.ACTIVITY)
            {
                AdManager.RequestAd(eventAdPlacementId, extra: raceID.Value);
            }
        }

        raceStatusPanel = MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.RaceStatus) as RaceStatusPanelView;

        raceStatusPanel.OnPaused = (isPause) =>
        {
            atRacePaused(isPause);
        };
        raceStatusPanel.gameObject.SetActive(false);
        // the race the mode set up (RaceManager.SetupData) loads first
        RaceManager.Instance.Load((float progress, string step) =>
        {
            if (step != "FINISHED") return;
        RaceManager.Instance.SetupView(raceStatusPanel, () =>
        {
            RaceManager.Instance.ReadyToCountDown();
        });
        });

        LightingController.SetRace();
        FlurryTopManager.LogEnterRace(GameDataManager.PlayerDataManager.PlayerLevel, RaceManager.Instance.RaceMode, stageIDSelected.Value);
        base.firstPageEntering();
    }

    protected void HandleRaceManagerOnEndRace(bool win, Dictionary<string, object> data)
    {
        winRace.Value = win;
        int stars = System.Convert.ToInt32(data["stars"]);
        int pos = System.Convert.ToInt32(data["pos"]);
        addPage(MainUIController.PageEnum.Loader, null, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        if (RaceManager.Instance.RaceMode == RaceMode.STORY)
        {
            RaceAPIHandler.FinishStoryRace(stageIDSelected.Value, raceID.Value, stars, data,
                (bool _isSuccess, Dictionary<string, object> _result) =>
                {
                    if (_isSuccess == true)
                    {
                        RaceManager.Instance.ShowResultBox(_result, stars);
                        FindNextStageIdx();
                    }
                    else
                    {
                        if (GameDataManager.PlayerDataManager.TutorialDone == false)
                        {
                            Application.LoadLevel("init");
                        }
                        else
                        {
                            winRace.Value = false;
                            RaceManager.Instance.StaticExitRace(false);
                        }
                    }
                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                }
            );

        }
        else if (RaceManager.Instance.RaceMode == RaceMode.ACTIVITY)
        {
            Dictionary<string, object> stageData = GameDataManager.StageDataManager.GetStageActivationData(stageIDSelected.Value);
            var eventID = (string)stageData["eventId"];
            RaceAPIHandler.FinishActivityRace(eventID, stageIDSelected.Value, raceID.Value, stars, data,
                (bool _isSuccess, Dictionary<string, object> _result) =>
                {
                    if (_isSuccess == true)
                    {
                        RaceManager.Instance.ShowResultBox(_result, stars);
                    }
                    else
                    {
                        winRace.Value = false;
                        RaceManager.Instance.StaticExitRace(false);
                    }
                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                }
            );
        }
        else if (RaceManager.Instance.RaceMode == RaceMode.PVP)
        {
            RaceAPIHandler.FinishRankedRaces(pvpEventId.Value, stageIDSelected.Value, raceID.Value, stars, pos, data,
                (bool _isSuccess, Dictionary<string, object> _result) =>
                {
                    if (_isSuccess == true)
                    {
                        RaceManager.Instance.ShowResultBox(_result, stars);
                    }
                    else
                    {
                        winRace.Value = false;
                        RaceManager.Instance.StaticExitRace(false);
                    }
                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                }
            );
        }
        else if (RaceManager.Instance.RaceMode == RaceMode.TEST_PVP)
        {
            RaceManager.Instance.ShowResultBox(new Dictionary<string, object>(), stars);
            removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        }
        else if (RaceManager.Instance.RaceMode == RaceMode.TA)
        {
            RaceAPIHandler.FinishTimeAttackRaces(pvpEventId.Value, stageIDSelected.Value, raceID.Value, stars, pos, data,
                (bool _isSuccess, Dictionary<string, object> _result) =>
                {
                    if (_isSuccess == true)
                    {
                        if (win == true)
                        {
                            Dictionary<string, object> saveData = new Dictionary<string, object>(data);
                            saveData.Add("info", RaceManager.Instance.GetPlayerInfo());
                            GameLocalSaveManager.SaveRaceRecord(pvpEventId.Value, saveData);
                        }
                        RaceManager.Instance.ShowResultBox(_result, stars);
                    }
                    else
                    {
                        winRace.Value = false;
                        RaceManager.Instance.StaticExitRace(false);
                    }
                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                }
            );
        }
        else if (RaceManager.Instance.RaceMode == RaceMode.TEST_TA)
        {
            RaceManager.Instance.ShowResultBox(new Dictionary<string, object>(), stars);
            removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        }
    }

    void ShowRewardRecaivedPopup()
    {
        if (RaceManager.Instance.RaceMode == RaceMode.STORY)
        {
            AdManager.ShowAd(storyAdPlacementId);
        }
        else
        {
            AdManager.ShowAd(eventAdPlacementId);
        }
        PopupController.AddMessagePopup("",
            TwitchyDynamicLocalizer.Get("AD_REWARD_TO_MAIL"),
            "",
            PopupController.PopupActionEnum.Queue,
            (response) =>
            {
                RaceManager.PauseRace(false);
                changeGroupAction(0);
            }
                );
    }

    protected void HandleRaceManagerOnExitRace()
    {
        if (RaceManager.Instance.RaceMode == RaceMode.STORY && AdManager.IsAdReady(storyAdPlacementId))
        {
            Dictionary<string, object> placementData = AdManager.GetPlacementData(storyAdPlacementId);
            if (placementData != null && placementData.ContainsKey("prompt") && (bool)placementData["prompt"])
            {
                string key = winRace.Value ? "STORY_RACE_AD" : "STORY_RACE_AD_LOSE";

                PopupController.AddConfirmPopup("",
                    TwitchyDynamicLocalizer.Get(key),
                    TwitchyDynamicLocalizer.Get("YES"),
                    TwitchyDynamicLocalizer.Get("NO"),
                    PopupController.PopupActionEnum.Overlap,
                    (PopupPanel.ResponseEnum response) =>
                    {
                        if (response == PopupPanel.ResponseEnum.Yes)
                        {
                            PopupController.AddLoadingPopup();
                            playVideoAd = true;
                            waitForReward = true;
                            RaceManager.PauseRace(true);
                            AdManager.ShowAd(storyAdPlacementId);
                        }
                        else
                        {
                            changeGroupAction(0);
                        }
                    });
            }
            else
            {
                AdManager.ShowAd(storyAdPlacementId);
                changeGroupAction(0);
            }
        }
        else if (RaceManager.Instance.RaceMode == RaceMode.ACTIVITY && AdManager.IsAdReady(eventAdPlacementId))
        {
            Dictionary<string, object> placementData = AdManager.GetPlacementData(eventAdPlacementId);
            if (placementData != null && placementData.ContainsKey("prompt") && (bool)placementData["prompt"])
            {
                string key = winRace.Value ? "EVENT_RACE_AD" : "EVENT_RACE_AD_LOSE";

                PopupController.AddConfirmPopup("",
                    TwitchyDynamicLocalizer.Get(key),
                    TwitchyDynamicLocalizer.Get("YES"),
                    TwitchyDynamicLocalizer.Get("NO"),
                    PopupController.PopupActionEnum.Overlap,
                    (PopupPanel.ResponseEnum response) =>
                    {
                        if (response == PopupPanel.ResponseEnum.Yes)
                        {
                            PopupController.AddLoadingPopup();
                            playVideoAd = true;
                            waitForReward = true;
                            RaceManager.PauseRace(true);
                            AdManager.ShowAd(eventAdPlacementId);
                        }
                        else
                        {
                            changeGroupAction(0);
                        }
                    });
            }
            else
            {
                AdManager.ShowAd(eventAdPlacementId);
                changeGroupAction(0);
            }
        }
        else
        {
            changeGroupAction(0);
        }
    }

    public override void OnExit()
    {
        RaceManager.Instance.onEndRace -= HandleRaceManagerOnEndRace;
        RaceManager.Instance.onExitRace -= HandleRaceManagerOnExitRace;
        AdManager.Instance.AdFailedToLoad -= HandleAdFailedToLoad;
        AdManager.Instance.AdRewardReceived -= HandleAdRewardReceived;
        AdManager.Instance.AdClosed -= HandleAdClosed;
        AdManager.Instance.AdLoaded -= HandleAdLoaded;

        MainUIController.Instance.Main3DCamera.GetComponent<AudioListener>().enabled = false;
        MainUIController.Instance.FrontUICanvas.worldCamera.GetComponent<AudioListener>().enabled = true;
        MainUIController.Instance.DestroyPanelView(MainUIController.PanelViewID.RaceStatus);
        base.OnExit();

    }

    #endregion
    #region Checking
    bool RaceEndDataChecking(bool win, Dictionary<string, object> data)
    {
        return false;
    }
    #endregion

    #region Ad Handler

    void HandleAdRewardReceived(string placementId)
    {
        TwitchyDebug.Log("HandleAdRewardReceived");
        playVideoAd = false;
        waitForReward = false;
        RaceManager.PauseRace(false);
        PopupController.RemoveLoadingPopup();
        PopupController.AddMessagePopup("",
            TwitchyDynamicLocalizer.Get("AD_REWARD_TO_MAIL"),
            "",
            PopupController.PopupActionEnum.Queue,
            (response) =>
            {
                changeGroupAction(0);
            }
                );
    }

    void HandleAdLoaded(string placementId)
    {
    }

    void HandleAdFailedToLoad(string placementId)
    {
        if (playVideoAd)
        {
            playVideoAd = false;
            waitForReward = false;
            RaceManager.PauseRace(false);
            PopupController.RemoveLoadingPopup();
            PopupController.AddMessagePopup("",
                TwitchyDynamicLocalizer.Get("AD_REWARD_FAIL"),
                "",
                PopupController.PopupActionEnum.Queue,
                (response) =>
                {
                    changeGroupAction(0);
                }
                );
        }
    }

    void TriggerRewardFail()
    {
        if (waitForReward)
        {
            playVideoAd = false;
            waitForReward = false;
            RaceManager.PauseRace(false);
            PopupController.RemoveLoadingPopup();
            changeGroupAction(0);
        }
    }

    void HandleAdClosed(string placementId)
    {
        TriggerRewardFail();
    }

    #endregion
}
