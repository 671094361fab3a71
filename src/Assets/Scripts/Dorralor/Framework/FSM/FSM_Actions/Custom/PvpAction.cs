/*
 * Drives the PvP lobby screen as a PlayMaker action. It shows either a no-ticket layout that
 * offers to spend a ticket, or a ticket layout that lists opponents and stages their cars in the
 * 3D preview world. Spending a ticket registers a ranked race with the server, then reloads the
 * ticket record, stage and opponents from PvpDataManager and rebuilds the panel. A reward popup
 * page fetches a leaderboard for each tab into the shared _leaderboardData, which the leaderboard
 * click handlers index by rank. Panel callbacks are rewired on each setup, and the label panel's
 * events are unsubscribed in OnExit.
 */
using System;
using HutongGames.PlayMaker;
using Twitchy.Localization;
using UnityEngine;
using System.Collections.Generic;

[ActionCategory("GameUI")]
public class PvpAction : PvpGroupAction
{
    /// <summary>
    /// Fired by the label panel's car button 0 to leave for car selection.
    /// </summary>
    [UIHint(UIHint.FsmEvent)]
    public FsmEvent changeCarEvent;

    /// <summary>
    /// Reset to 0 each time moveToPvpPanel sets up the screen.
    /// </summary>
    [UIHint(UIHint.Variable)]
    public FsmInt powerupsUsed;

    /// <summary>
    /// Fetched from MainUIController in firstPageEntering; every later handler assumes it is set.
    /// </summary>
    protected PvpPanel pvpPanel;

    /// <summary>
    /// Assigned when the reward page is added; tab switches and leaderboard clicks use it.
    /// </summary>
    protected PvpRewardPopPanel pvpRewardPopPanel;

    /// <summary>
    /// Rows of whichever leaderboard (global, friends or team) was loaded last. Leaderboard click
    /// handlers index it by rank, so a rank index only matches the tab shown most recently.
    /// </summary>
    private List<object> _leaderboardData;

	/// <summary>
	/// The leaderboard row clicked last; HandleOnSelectPopupMember later passes it to the player
	/// info popup.
	/// </summary>
	Dictionary<string, object> _currentInfoPopupData;    


    /// <summary>
    /// On server success it replaces the cached ticket record, selected stage id and stage data
    /// before UpdatePvpData reads them; on failure it backs out of the page.
    /// </summary>
    private void UseTicket()
    {
		RaceAPIHandler.RegisterRankedRace(RaceMode.PVP, pvpEventId.Value, (bool b) => {

            if(b){
			    removePage(MainUIController.PageEnum.Loader);

                pvpData = GameDataManager.PvpDataManager.GetTicketRecord(pvpEventId.Value);
                stageIDSelected.Value = GameDataManager.PvpDataManager.GetCurrentPvpStageId();
                pvpRaceData = GameDataManager.PvpDataManager.GetPvpStage(stageIDSelected.Value);
                UpdatePvpData();
                // Removing first keeps the handler from being attached twice if a ticket is used
                // more than once in this state.
                pvpGroupLabelPanel.onExpiredTimer -= HandleOnTicketExpired;
                pvpGroupLabelPanel.onExpiredTimer += HandleOnTicketExpired;

                ReloadExpiredTimerAndRound();
            }else{
                pageBacked();
            }
		});
    }

    /// <summary>
    /// Puts the panel in the no-ticket layout: the main button reads USE_TICKET, and its clicks go
    /// to handleOnClickUseTicketBtn instead of the race handlers.
    /// </summary>
    protected override void SetNoTicketRecord(){
        pvpPanel.ReadyButtonLable.text = TwitchyDynamicLocalizer.Get("USE_TICKET");
        pvpPanel.DisableOpponents();
        pvpPanel.OnClickPanelButton = handleOnClickUseTicketBtn;
        pvpGroupLabelPanel.PlayAnimation(enterAnimIdx, false);
        pvpPanel.PlayAnimation(enterAnimIdx, false);
        base.SetNoTicketRecord();
    }

    /// <summary>
    /// Fills the opponent slots from pvpData and switches the panel to race mode. Slot i of the
    /// panel matches entry i of the opponents list, which the selection handlers also rely on when
    /// they read an opponent id.
    /// </summary>
    private void UpdatePvpData()
    {
        List<object> opponents = (List<object>)pvpData["opponents"];

        for (int i = 0; i < opponents.Count; i++)
        {
            Dictionary<string, object> opp = (Dictionary<string, object>)opponents[i];
            string oppId = (string)opp["id"];
            // A missing isNpc key counts as a real player.
            bool isNpc = opp.ContainsKey("isNpc") && Convert.ToBoolean(opp["isNpc"]);

            // NPC ids are looked up as stage enemies, and all other ids as PvP opponents.
            if (isNpc)
            {
                Dictionary<string, object> enemyData = GameDataManager.StageDataManager.GetEnemy(oppId);
                pvpPanel.SetOpponentInfo(i, enemyData);
            }
            else
            {
                Dictionary<string, object> oppData = GameDataManager.PvpDataManager.GetOpponent(oppId);
                pvpPanel.SetOpponentInfo(i, oppData);
            }


        }

        pvpPanel.ReadyButtonLable.text = TwitchyDynamicLocalizer.Get("READY_PVC");
        pvpPanel.OnOpponentSelected = handleOnOpponentSelected;
        pvpPanel.OnOpponentInfoBtnClicked = handleOnOpponentInfoBtnClicked;
        pvpPanel.OnClickPanelButton = handleOnClickPvpPanelBtn;
        pvpGroupLabelPanel.OnClickCarBtns -= handleOnClickCarBtns;
        pvpGroupLabelPanel.OnClickCarBtns += handleOnClickCarBtns;


        // When returning from another state of the group, the cars are already built, so only the
        // enter animation is requested; the opponent car is rebuilt only if the one shown differs
        // from the selection.
        if (checkLastStateActionIsGroup())
        {
            pvpWorld.Cars[0].Anims[0].RequestedStateIndex = enterAnimIdx;

            if (opponentSelectedIdxCarShown == opponenetSelectedIdx)
            {
                pvpWorld.Cars[1].Anims[0].RequestedStateIndex = enterAnimIdx;
            }
            else{
                changeOpponentCar(opponenetSelectedIdx);
            }
        }
        else
        {
            // Otherwise the player car is built from scratch, and the left label gets its name
            // once loading finishes.
            CarManager.SetupPlayerCar(pvpWorld.Cars[0].car, selectedCarID.Value, (string carName) =>
            {
                pvpGroupLabelPanel.LeftName.text = carName;
                pvpWorld.Cars[0].Anims[0].RequestedStateIndex = enterAnimIdx;
            });
            int idx = opponenetSelectedIdx;
            // handleOnOpponentSelected returns early when the index is unchanged, so the stored
            // index is cleared to -1 first to force it to set the opponent id and build the car;
            // e.g. a saved index of 2 becomes -1, then handleOnOpponentSelected(2) runs fully.
            opponenetSelectedIdx = -1;
            handleOnOpponentSelected(idx);
        }

        pvpGroupLabelPanel.PlayAnimation(enterAnimIdx, false);
        pvpPanel.PlayAnimation(enterAnimIdx, false);
        // Runs after the branch so it receives the index restored by handleOnOpponentSelected.
        pvpPanel.SetStartingOpponent(opponenetSelectedIdx);
    }

    /// <summary>
    /// Hides the lobby, then opens the reward page. The page's entry callback wires the back button
    /// and, behind a loader, loads the draw ticket icon, refreshes the player record and fetches
    /// the global leaderboard. The loader is also removed when either request fails.
    /// </summary>
    protected void popPvpRewardPopPanelPanel()
    {
        pvpPanel.PlayAnimation(0, false); // 0 is hide
        pvpGroupLabelPanel.PlayAnimation(0, false);
		// Car buttons stay disabled while the reward page is up; the back action turns them on
		// again.
		pvpGroupLabelPanel.DisableCarBtn = true;
        pvpWorld.Cars[0].Anims[0].RequestedStateIndex = 0;
        pvpWorld.Cars[1].Anims[0].RequestedStateIndex = 0;

		// Restores the lobby on back. With a ticket, the opponent car is rebuilt from the selected
		// opponent's race car data behind a loader before both cars play state 1; without one,
		// only the player car is shown.
		System.Action PvpRewardPopPanelPageBack = () => {

            MainUIController.Instance.SetLoaderVisible(false);
            pvpPanel.PlayAnimation(1, false);
            pvpGroupLabelPanel.PlayAnimation(1, false);
		    pvpGroupLabelPanel.DisableCarBtn = false;

            if (GameDataManager.PvpDataManager.HasPvpTicketRecord)
            {
                addPage(MainUIController.PageEnum.Loader, null, () =>
                {
                    CarManager.SetupRaceCar(pvpWorld.Cars[1].car, GameDataManager.PvpDataManager.GetRaceCarData(opponentIDSelected.Value), (string carName) =>
                    {

                        pvpWorld.Cars[0].Anims[0].RequestedStateIndex = 1;
                        pvpWorld.Cars[1].Anims[0].RequestedStateIndex = 1;
                        removePage(MainUIController.PageEnum.PvpReward, () =>
                        {
                            removePage(MainUIController.PageEnum.Loader);
                        });
                    });
                }, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
            }
            else{

                pvpWorld.Cars[0].Anims[0].RequestedStateIndex = 1;
                removePage(MainUIController.PageEnum.PvpReward);
            }


            // Pairs with the LoadDrawTicketIcon call made when the page opened.
            ResourcesManager.UnloadDrawTicketIcon();
		};

		addPage(MainUIController.PageEnum.PvpReward, () =>
		{
			pvpRewardPopPanel = (PvpRewardPopPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PvpReward);
			// Removing before adding keeps a single subscription when the reward page is opened
			// again.
			pvpRewardPopPanel.OnClickBackButton -= PvpRewardPopPanelPageBack;
			pvpRewardPopPanel.OnClickBackButton += PvpRewardPopPanelPageBack;

            addPage(MainUIController.PageEnum.Loader, null, () =>
            {
                ResourcesManager.LoadDrawTicketIcon((bool iconsuccess) =>
                {
                    GameDataManager.PvpDataManager.UpdatePlayerRecord(pvpEventId.Value, (bool success) =>{
                        if(success){
                            GameDataManager.PvpDataManager.GetLeaderboard(pvpEventId.Value, (bool _success, List<object> _data) => {
                                if(_success){
                                    _leaderboardData = _data;
                    			    pvpRewardPopPanel.SetLeaderboard(_leaderboardData, GameDataManager.PvpDataManager.GetPlayerRaceRecord(pvpEventId.Value), GameDataManager.PlayerDataManager.BasicData, "PVP" , false);
                                    pvpRewardPopPanel.OnClickPanelButton -= HandleOnClickRewardButton;
                                    pvpRewardPopPanel.OnClickPanelButton += HandleOnClickRewardButton;
			                        pvpRewardPopPanel.OnSwitchTab -= PvpRewardPopPanelSwitchTab;
			                        pvpRewardPopPanel.OnSwitchTab += PvpRewardPopPanelSwitchTab;
                                    pvpRewardPopPanel.OnClickLeaderboardButton -= HandleOnClickLeaderboardButton;
                                    pvpRewardPopPanel.OnClickLeaderboardButton += HandleOnClickLeaderboardButton;
                                    pvpRewardPopPanel.OnClickTeamLeaderboardButton -= HandleOnClickTeamLeaderboardButton;
                                    pvpRewardPopPanel.OnClickTeamLeaderboardButton += HandleOnClickTeamLeaderboardButton;
                                }
                                removePage(MainUIController.PageEnum.Loader);
                            });
                        }else{
                            removePage(MainUIController.PageEnum.Loader);
                        }
                    });

                });
            }, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        }, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
    }

	/// <summary>
	/// Opens the player info popup for a row of the current leaderboard; the row's playerId is
	/// copied into its info dictionary, which the popup receives.
	/// </summary>
	private void HandleOnClickLeaderboardButton(int rankIdx)
	{
		PopupController.AddLoadingPopup();
		_currentInfoPopupData = (Dictionary<string,object>)_leaderboardData[rankIdx];
		var playerinfo = (Dictionary<string,object>)_currentInfoPopupData ["info"];
		playerinfo["playerId"] = _currentInfoPopupData ["playerId"];
		AddPlayerInfoPopup (playerinfo,true);
	}

	/// <summary>
	/// Shows a team info popup for a team leaderboard row. With PVPPTS_TEAM_RANKING unlocked it
	/// fetches fresh team info and falls back to the row itself on failure; otherwise it shows the
	/// row directly with PvP points disabled.
	/// </summary>
	private void HandleOnClickTeamLeaderboardButton(int rankIdx){
		_currentInfoPopupData = (Dictionary<string,object>)_leaderboardData [rankIdx];
		bool pointEnable = GameDataManager.SystemSettingManager.CheckFunctionUnlock ("PVPPTS_TEAM_RANKING");
		if(pointEnable){
			PopupController.AddLoadingPopup ();
			TeamManager.GetTeamInfo (_currentInfoPopupData ["teamId"].ToString (), (_isSuccess, _data) => {
				PopupController.RemoveLoadingPopup ();
				var popData = new Dictionary<string, object> ();
				popData.Add("TYPE", "TeamInfo");
				if (_isSuccess) {
					popData.Add ("TEAM_INFO", _data);
				} else {
					popData.Add ("TEAM_INFO", _currentInfoPopupData);
				}
				TwitchyDebug.UpdateDictionary ("TeamInfo", popData);
				TwitchyDebug.UpdateDictionary ("GetTeamInfo", _data);
				var teamInfoPopup =(TeamInfoPopup)PopupController.AddPopup (popData, PopupController.PopupActionEnum.Overlap);
				teamInfoPopup.OnSelectMember = HandleOnSelectPopupMember;
			}, false);
		}else{
			var _teamInfoPopup = (TeamInfoPopup)PopupController.AddPopup (new Dictionary<string, object>() {
				{ "TYPE", "TeamInfo" },
				{ "TEAM_INFO", _currentInfoPopupData },
				{ "DISABLE_PVP_POINT", true }
			}, PopupController.PopupActionEnum.Overlap);
			_teamInfoPopup.OnSelectMember = HandleOnSelectPopupMember;
		}

	}

	/// <summary>
	/// Looks up a team member by PlayerID, then checks friend mode with the returned friendCode
	/// before opening the player info popup; on lookup failure it only removes the loading popup.
	/// </summary>
	private void HandleOnSelectPopupMember(string _teamId, TeamManager.TeamMemberInfo _info){
		PopupController.AddLoadingPopup ();
		GameDataManager.SocialManager.SearchPlayerByFriendCode (_info.PlayerID, (bool success, Dictionary<string, object> data) => {
			TwitchyDebug.UpdateDictionary("SearchPlayerByFriendCode", data);
			if (!success) {
				PopupController.RemoveLoadingPopup ();
				return;
			}
			data["playerId"] = _info.PlayerID;
			string friendCode = data["friendCode"].ToString();
			GameDataManager.SocialManager.CheckFirendMode(friendCode, (string mode) => {
				PopupController.RemoveLoadingPopup ();
				// Passes the last clicked leaderboard row along with the member data; closing the
				// popup restores the PvC preview lighting.
				PopupController.AddPlayerInfoPopup(data, _currentInfoPopupData, true, mode, (int btnIdx) => {
					HandlePlayerInfoPopupButton(data, btnIdx);
				},
				(PopupPanel.ResponseEnum reponse) => {
					LightingController.SetPvcPreview();
				});
			});
		});
	}

	/// <summary>
	/// Reloads _leaderboardData for the chosen tab, so later rank clicks index into the rows of the
	/// tab just loaded.
	/// </summary>
	private void PvpRewardPopPanelSwitchTab(int tabIdx){
		// 隊伍
		if (tabIdx == 2) {
			// The team tab shows the loader directly, not through the loader page the other tabs
			// use.
			MainUIController.Instance.SetLoaderVisible(true);
			var teamId = GameDataManager.PlayerDataManager.TeamId;
			GameDataManager.PvpDataManager.GetTeamRanking(teamId, (bool _succ, Dictionary<string,object> _data) => {
				var teamRank = _data;
				// When the ranking request returns no data but the player has a team, the cached
				// team basic data is shown instead.
				if(teamRank == null && teamId != null){
					teamRank = GameDataManager.PlayerDataManager.TeamBasicData;
				}
				GameDataManager.PvpDataManager.GetTeamLeaderboard(pvpEventId.Value, (bool _success, List<object> _list)=> {
					if(_success){
						_leaderboardData = _list;
						pvpRewardPopPanel.SetTeamLeaderboard (teamId, teamRank, _leaderboardData);
					}
					MainUIController.Instance.SetLoaderVisible(false);
				},false);
			});

		// 全球 or factor
		} else if (tabIdx == 0) {
			// Same refresh-then-fetch sequence as when the reward page first opens.
			addPage(MainUIController.PageEnum.Loader, null, () =>
			{
				GameDataManager.PvpDataManager.UpdatePlayerRecord(pvpEventId.Value, (bool success) =>{
					if(success){
						GameDataManager.PvpDataManager.GetLeaderboard(pvpEventId.Value, (bool _success, List<object> _data) => {
							if(_success){
								_leaderboardData = _data;
								pvpRewardPopPanel.SetLeaderboard(_leaderboardData ,GameDataManager.PvpDataManager.GetPlayerRaceRecord(pvpEventId.Value), GameDataManager.PlayerDataManager.BasicData, "PVP", false);
							}
							removePage(MainUIController.PageEnum.Loader);
						});
					}else{
						removePage(MainUIController.PageEnum.Loader);
					}
				});
			}, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);

		// 朋友
		} else if(tabIdx == 1){
			addPage(MainUIController.PageEnum.Loader, null, () =>
			{
				GameDataManager.PvpDataManager.UpdatePlayerRecord(pvpEventId.Value, (bool success) => {
					if(success){
						GameDataManager.PvpDataManager.GetFriendLeaderboard(pvpEventId.Value, (bool _success, List<object> _data) => {
							if(_success){
								_leaderboardData = _data;
								// The last argument true marks the friends list; the global tab
								// passes false.
								pvpRewardPopPanel.SetLeaderboard(_leaderboardData , GameDataManager.PvpDataManager.GetPlayerRaceRecord(pvpEventId.Value), GameDataManager.PlayerDataManager.BasicData, "PVP" , true);
							}
							removePage(MainUIController.PageEnum.Loader);
						});
					}else{
						removePage(MainUIController.PageEnum.Loader);
					}
				});
			}, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
		}
	}

    /// <summary>
    /// Fetches the PvP panel and starts it in the hidden state before the base entry runs.
    /// </summary>
    protected override void firstPageEntering()
    {
        pvpPanel = (PvpPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.Pvp);
        pvpPanel.PlayAnimation(0, true);
        base.firstPageEntering();
    }

    protected override void setupUI()
    {
        base.setupUI();
        checkgateIsGroupSet(moveToPvpPanel);
    }

    /// <summary>
    /// Main setup once the group is ready: marks PvP as the displayed race group, wires the panel's
    /// back and test-lane buttons, resets powerupsUsed, then picks the ticket or no-ticket layout
    /// from HasPvpTicketRecord.
    /// </summary>
    protected void moveToPvpPanel()
    {
        raceGroup.Value = 2; // pvp group
        MainUIController.Instance.CurrentDisplayedRaceGroup = RaceMode.PVP;

        pvpPanel.AcceptSet();
        pvpPanel.OnClickBackButton = pageBacked;
        pvpPanel.TargetPowerupButtons.onSubBtnClicked = handleOnClickTestLaneBtn;

        powerupsUsed.Value = 0;

        pvpPanel.SetPlayerInfo(GameDataManager.PvpDataManager.GetPlayerRaceRecord(pvpEventId.Value));
        if (GameDataManager.PvpDataManager.HasPvpTicketRecord)
        {
            UpdatePvpData();

		     pvpGroupLabelPanel.onExpiredTimer += HandleOnTicketExpired;
        }
        else
        {
            SetNoTicketRecord();
        }

        // Runs in both branches, so the timer and round display refresh whether or not a ticket
        // exists.
        ReloadExpiredTimerAndRound();
    }
	/// <summary>
	/// Called by the label panel's expiry timer; drops the panel back to the no-ticket layout and
	/// tells the player the ticket expired.
	/// </summary>
	private void HandleOnTicketExpired(){
		SetNoTicketRecord ();
		PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("TICKET_EXPIRE"), string.Empty);
	}

    /// <summary>
    /// Hides both cars and the label panel before the base back handling; the null checks let it
    /// run before the world or label panel has been set up.
    /// </summary>
    protected override void pageBacked()
    {
        if(pvpWorld != null)
        {
            pvpWorld.Cars[0].Anims[0].RequestedStateIndex = 0;
            pvpWorld.Cars[1].Anims[0].RequestedStateIndex = 0;
        }

        if(pvpGroupLabelPanel != null)
        {
            pvpGroupLabelPanel.PlayAnimation(0, false);
        }

        base.pageBacked();
    }

    public override void OnEnter()
    {
        base.OnEnter();
        LightingController.SetPvcPreview();
    }

    /// <summary>
    /// Detaches this action's handlers from the label panel so they don't fire after the state is
    /// left.
    /// </summary>
    public override void OnExit()
    {
        if(pvpGroupLabelPanel != null){
            pvpGroupLabelPanel.OnClickCarBtns -= handleOnClickCarBtns;
		    pvpGroupLabelPanel.onExpiredTimer -= HandleOnTicketExpired;
        }

        base.OnExit();

    }

    /// <summary>
    /// Index 0 shows personal rank rewards, index 1 team rank rewards.
    /// </summary>
    private void HandleOnClickRewardButton(int _idx)
    {
        if (_idx == 0)
        { // Show personal Reward
			PvpRewardPopup popup = (PvpRewardPopup)PopupController.AddPopup(new Dictionary<string, object>() {
				{ "TYPE", "PvpReward" },
				{ "TITLE", TwitchyDynamicLocalizer.Get("PERSONAL_PVP_REWARD") },
				{ "MODE", "PVP" },
                { "PLAYER_RECORD", GameDataManager.PvpDataManager.GetPlayerRaceRecord(pvpEventId.Value) },
				{ "RANK_REWARDS", GameDataManager.PvpDataManager.GetPvpRankData() }
            }, PopupController.PopupActionEnum.Overlap);
        }
        else if (_idx == 1)
        { // Show team Reward
			Dictionary<string,object> popInfo = new Dictionary<string, object>() {
				{ "TYPE", "PvpReward" },
				{ "TITLE", TwitchyDynamicLocalizer.Get("TEAM_REWARD") },
				{ "MODE", "TEAM" }
            };
			// PLAYER_RECORD is left out when the player has no team, so the popup gets only the
			// rank rewards.
			if(!Util.IsNullOrEmpty(GameDataManager.PlayerDataManager.TeamId)){
				popInfo.Add("PLAYER_RECORD", GameDataManager.PvpDataManager.GetTeamRaceRecord(GameDataManager.PlayerDataManager.TeamId));
			}
			popInfo.Add("RANK_REWARDS", GameDataManager.PvpDataManager.GetTeamPvpRankData());
			PvpRewardPopup popup = (PvpRewardPopup)PopupController.AddPopup(popInfo, PopupController.PopupActionEnum.Overlap);
        }
    }

    /// <summary>
    /// Button handler for the no-ticket layout.
    /// </summary>
    private void handleOnClickUseTicketBtn(int _idx)
    {
        if(_idx == 0)
        { // Use ticket
			// Using a ticket needs at least one PVCTicket stamina; otherwise the out-of-stamina
			// popup appears.
			if (GameDataManager.PlayerDataManager.GetStamina(StaminaType.PVCTicket) < 1) {
				GameDataManager.StoreDataManager.ShowNotStaminaPopup();
                return;
			}

            TimeSpan eventTimeLeft = CheckEventTimeLeft(GameDataManager.PvpDataManager.GetPvpEventId());

            // With under 5 minutes left the ticket can't be used; under an hour the player must
            // confirm, with minutes rounded up, e.g. 42.3 minutes shows as 43. Otherwise the
            // ticket is used at once.
            if (eventTimeLeft.TotalMinutes < 5)
            {
                PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("PVP_TIME_END"), string.Empty);
                return;
            }
            else if (eventTimeLeft.TotalHours < 1)
            {
                PopupPanel popup = PopupController.AddConfirmPopup(" ", string.Format(TwitchyDynamicLocalizer.Get("PVP_TIME_LEFT"), Math.Ceiling(eventTimeLeft.TotalMinutes)), TwitchyDynamicLocalizer.Get("YES"), TwitchyDynamicLocalizer.Get("CANCEL"));
                popup.onResponded = (PopupPanel.ResponseEnum responded) =>
                {
                    if (responded == PopupPanel.ResponseEnum.Yes)
                    {
                        // UseTicket is the loader page's entry callback, so the server call starts
                        // behind the loader.
                        addPage(MainUIController.PageEnum.Loader, UseTicket, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                    }
                };
                return;
            }

            addPage(MainUIController.PageEnum.Loader, UseTicket, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        }
        else if (_idx == 1)
        { // Reward
            popPvpRewardPopPanelPanel();
        }
        else if (_idx == 2)
        { // Rule
			PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("PVP_RULES_MSG"), string.Empty);
        }
        else if (_idx == 3)
        { // Team Rule
			PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("TEAM_PVP_RULES_MSG"), string.Empty);
		}
    }

    protected void handleOnClickPowerupBtn(int _idx)
    {
        PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("FUNCTION_NOT_READY"), string.Empty);
    }

	private void handleOnClickTestLaneBtn(int lane){
		startTestLane(lane);
	}

	/// <summary>
	/// Runs only when checkIfRaceable allows it; sets up a test race with the player alone, using
	/// the current PvP stage data and the chosen lane, then changes to TEST_RACE.
	/// </summary>
	private void startTestLane(int lane)
	{
		checkIfRaceable(delegate(bool canRace){
			if(canRace){
				stageIDSelected.Value = GameDataManager.PvpDataManager.GetCurrentPvpStageId();
				raceGroup.Value = 3; // test race

				List<Dictionary<string, object>> profiles = new List<Dictionary<string, object>>();

                // The player's basic data dictionary gets the selected car and a player flag
                // before being passed as the only profile.
                Dictionary<string, object> profile = GameDataManager.PlayerDataManager.BasicData;
                profile["car"] = GameDataManager.PlayerDataManager.GetCar(selectedCarID.Value);
                profile["player"] = true;
                profiles.Add(profile);


				RaceManager.Instance.SetupData (RaceMode.TEST_PVP, profiles, pvpRaceData,false, lane);
				changeAction ("TEST_RACE", (System.Action)null, ChangePanelSubmission.ChangeActionFlag.HideMenuPair);
			}
		});
	}

	/// <summary>
	/// Ignores a repeat of the current selection; otherwise records the index, reads the opponent's
	/// id from pvpData and swaps the displayed opponent car.
	/// </summary>
	protected void handleOnOpponentSelected(int _idx){
		if (opponenetSelectedIdx == _idx) {
			return;
		}

		opponenetSelectedIdx = _idx;
		opponentIDSelected.Value = (string)((Dictionary<string, object>)((List<object>)pvpData ["opponents"]) [(int)opponenetSelectedIdx]) ["id"];
        changeOpponentCar(_idx);
	}

	/// <summary>
	/// Shows info for any opponent slot without changing the selection. When the opponent data has
	/// an info dictionary, that is shown with playerId copied in; otherwise the data itself is
	/// shown.
	/// </summary>
	protected void handleOnOpponentInfoBtnClicked(int _idx){
        opponenetInfoSelectedIdx = _idx;
		opponentIDSelected.Value = (string)((Dictionary<string, object>)((List<object>)pvpData ["opponents"]) [(int)_idx]) ["id"];
        Dictionary<string, object> data = GameDataManager.PvpDataManager.GetOpponent(opponentIDSelected.Value);
        if(data.ContainsKey("info")) {
            Dictionary<string, object> info = (Dictionary<string, object>)data["info"];
            info["playerId"] = data["playerId"];
            AddPlayerInfoPopup(info, false);
        }
        else{
		    AddPlayerInfoPopup (data, false);
        }
	}

    /// <summary>
    /// Button handler for the ticket layout: 0 goes to group action 0, 1 opens rewards, 2 and 3
    /// show the rules.
    /// </summary>
    protected void handleOnClickPvpPanelBtn(int _idx)
    {
        if (_idx == 0){
			changeGroupAction(0);
        }else if(_idx == 1){
            popPvpRewardPopPanelPanel();
		}else if(_idx == 2){
			PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("PVP_RULES_MSG"), string.Empty);
		}else if(_idx == 3){
			PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("TEAM_PVP_RULES_MSG"), string.Empty);
		}
	}

	/// <summary>
	/// Label panel car buttons: 0 fires changeCarEvent, 1 shows info for the currently selected
	/// opponent.
	/// </summary>
	protected void handleOnClickCarBtns(int _idx)
	{
		if (_idx == 0) {
			// fire event to change car
			changeAction(changeCarEvent);
		} else if (_idx == 1) {
			opponentIDSelected.Value = (string)((Dictionary<string, object>)((List<object>)pvpData ["opponents"]) [(int)opponenetSelectedIdx]) ["id"];
            Dictionary<string, object> data = GameDataManager.PvpDataManager.GetOpponent(opponentIDSelected.Value);
            if(data.ContainsKey("info")) {
                Dictionary<string, object> info = (Dictionary<string, object>)data["info"];
                info["playerId"] = data["playerId"];
                AddPlayerInfoPopup(info, false);
            }
            else{
			    AddPlayerInfoPopup (data, false);
            }
		}
	}

    /// <summary>
    /// Logs the active state name before the base leave handling.
    /// </summary>
    protected override void atBeginLeave(string _executingEvent){
		Debug.Log ("atBeginLeave:" + Fsm.ActiveStateName);

		base.atBeginLeave(_executingEvent);
	}
}
