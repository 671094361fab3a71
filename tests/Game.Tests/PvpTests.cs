using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// From the ready step: the PvP page's track info, confirm and loading, the race against another
	// player's car, its result, the way back, and the leaderboards and badge rewards.
	public class PvpTests : EngineTest
	{
		static MainUIController UI { get { return MainUIController.Instance; } }

		static T Panel<T>(MainUIController.PanelViewID id) where T : UIPanelView { return UI.GetPanelView(id) as T; }

		static string Text(Component root, string path) { return root.transform.Find(path).GetComponent<Text>().text; }

		// Signed in on the main page (a player past the tutorial), then its banner (the shipped one, PvP's): the PvP page with its
		// record loaded.
		static PvpPanel ReachPvp(GameRun game, GameServer.Player account)
		{
			Assert.True(game.Boot());
			// Wait for the title before changing the account and local save, so the title's start
			// reads the changed credential.
			game.Until(() => UI != null && UI.UIFsm != null && UI.UIFsm.ActiveStateName == "Title");
			account.Info["tutorialDone"] = true;
			account.RedeemedDays = account.BonusDays;
			GameLocalSaveManager.SetPlayerCredential(account.Id, account.Secret);
			GameLocalSaveManager.SavePlayerLocalData("TOS_VERSION", GlobalSettings.tosVersion);
			UI.GetPanelView(MainUIController.PanelViewID.Title).ButtonList[0].onClick.Invoke();
			game.Until(() => UI.UIFsm.ActiveStateName == "Main");
			GameRun.PutAwayHomeScreenMessages();
			var banners = UI.GetPanelView(MainUIController.PanelViewID.Main).transform.Find("Banner/Holder").GetComponentsInChildren<Button>();
			// Single requires exactly one banner at x = 0.
			banners.Single(b => b.GetComponent<RectTransform>().anchoredPosition.x == 0f).onClick.Invoke();   // the middle one
			PvpPanel view = null;
			// A non-empty ready label marks the PvP record as loaded.
			game.Until(() => (view = Panel<PvpPanel>(MainUIController.PanelViewID.Pvp)) != null && view.IsPanelShown && view.ReadyButtonLable.text != "");
			PlayerLoop.RunFrames(60);
			return view;
		}

		/// <summary>
		/// This reads the server-side account, not the client's copy.
		/// </summary>
		static int Tickets(GameServer.Player p) { return Convert.ToInt32(((Dictionary<string, object>)p.Stamina["PVCTicket"])["qty"]); }

		[Fact]
		public void ATicketsRaceRunsFromTheTrackInfoAgainstAnotherPlayersCarToItsPointsAndBack()
		{
			using (var game = new GameRun())
			{
				var rival = game.Server.AddPlayer("Rival", "av_02", "pack_b");
				var me = game.Server.AddPlayer("Racer", "av_01", "pack_a");
				var pvp = ReachPvp(game, me);
				// The first tap on the ready button registers and shows the opponents. After that,
				// the same button opens the track info.
				pvp.ButtonList[0].onClick.Invoke();
				game.Until(() => pvp.transform.Find("Body/Opponents").gameObject.activeSelf);
				PlayerLoop.RunFrames(60);

				// ready: the track of the PvP stage, its requirement, and the race button
				pvp.ButtonList[0].onClick.Invoke();
				PvpTrackInfoPanel track = null;
				game.Until(() => UI.UIFsm.ActiveStateName == "PvpTrackInfo" && (track = Panel<PvpTrackInfoPanel>(MainUIController.PanelViewID.PvpTrackInfo)) != null && track.IsPanelShown);
				var trackData = GameDataManager.StageDataManager.GetTrack("tk_002");
				Assert.Equal(Twitchy.Localization.TwitchyDynamicLocalizer.Get((string)trackData["name"]), Text(track, "Body/Track/Name"));
				Assert.Equal(string.Format(Twitchy.Localization.TwitchyDynamicLocalizer.Get("win_opp_req_first"), 1), Text(track, "Body/Track/Requirement"));

				// the race starts on the server (a race of the ticket), is confirmed and loads, against the rival's car and an NPC
				int tickets = Tickets(me);
				PlayerLoop.RunFrames(60);
				track.ButtonList[0].onClick.Invoke();
				RaceStatusPanelView hud = null;
				game.Until(() => UI.UIFsm.ActiveStateName == "InGame" && (hud = Panel<RaceStatusPanelView>(MainUIController.PanelViewID.RaceStatus)) != null);
				// Starting a race only posts it. The ticket was already spent at the register, so
				// the count is unchanged.
				Assert.Contains("POST /race/ranked/pvp_s1/race 200", game.Server.Log);
				Assert.Equal(tickets, Tickets(me));
				Assert.Equal(RaceMode.PVP, RaceManager.Instance.RaceMode);
				CarStatusController[] cars = null;
				// Three cars: the player's, the rival's and one NPC's.
				game.Until(() => (cars = RaceManager.Instance.GetComponentsInChildren<CarStatusController>()).Length == 3);
				// the lane list before the count down names the racers
				var lanes = hud.transform.Find("LaneInfo/Cells");
				game.Until(() => lanes.childCount == 3);
				Assert.Contains("Rival", lanes.GetComponentsInChildren<RacerInfoCell>(true).Select(c => c.PlayerName));

				// the race: hold, and let go at the green light
				PlayerLoop.RunFrames(300);
				GameRun.DashStart(hud);
				var result = hud.transform.Find("Result/Pvp");
				game.Until(() => result.gameObject.activeInHierarchy && hud.transform.Find("Result/Ok").gameObject.activeInHierarchy);

				// the finish on the server gives or takes the points the result shows
				var record = game.Server.PvpRecords[me.Id];
				Assert.Equal(1, record.Total);
				bool won = UI.UIFsm.FsmVariables.BoolVariables.First(v => v.Name == "winRace").Value;
				// From a record of zero, a win gives 20 points and a loss gives none. The shown
				// value must match the server.
				Assert.Equal(won ? 20 : 0, record.RankingPts);
				Assert.Equal(record.RankingPts.ToString(), Text(result, "Point/Value"));

				// ok leaves the race for the PvP page, with the register's next race
				hud.transform.Find("Result/Ok").GetComponent<Button>().onClick.Invoke();
				game.Until(() => UI.UIFsm.ActiveStateName == "Pvp" && (pvp = Panel<PvpPanel>(MainUIController.PanelViewID.Pvp)) != null && pvp.IsPanelShown
					&& pvp.transform.Find("Body/Opponents").gameObject.activeSelf);
				// A win puts the player first, shown as the p1 badge name. Without points, the
				// record reads "0/1".
				Assert.Equal(won ? Twitchy.Localization.TwitchyDynamicLocalizer.Get("p1") : "0/1", Text(pvp, "Body/Data/Player/Points"));
			}
		}

		// The register's races one after the other: each from the PvP page's ready through the track info to its result
		// and back, the page naming the player.
		[Fact]
		public void TheRegistersRacesRunOneAfterTheOtherAndThePageNamesThePlayer()
		{
			using (var game = new GameRun())
			{
				game.Server.AddPlayer("Rival", "av_02", "pack_b");
				var me = game.Server.AddPlayer("Racer", "av_01", "pack_a");
				var pvp = ReachPvp(game, me);
				Assert.Equal("Racer", Text(pvp, "Body/Data/Player/Name"));   // before any race too
				Func<bool> ready = () => UI.UIFsm.ActiveStateName == "Pvp" && (pvp = Panel<PvpPanel>(MainUIController.PanelViewID.Pvp)) != null && pvp.IsPanelShown
					&& pvp.transform.Find("Body/Opponents").gameObject.activeSelf;
				pvp.ButtonList[0].onClick.Invoke();
				game.Until(ready);
				// Each pass adds one race to the register, so the server's total equals the pass
				// number.
				for (int race = 1; race <= 2; race++)
				{
					PlayerLoop.RunFrames(60);
					pvp.ButtonList[0].onClick.Invoke();
					PvpTrackInfoPanel track = null;
					game.Until(() => UI.UIFsm.ActiveStateName == "PvpTrackInfo" && (track = Panel<PvpTrackInfoPanel>(MainUIController.PanelViewID.PvpTrackInfo)) != null && track.IsPanelShown);
					PlayerLoop.RunFrames(60);
					track.ButtonList[0].onClick.Invoke();
					RaceStatusPanelView hud = null;
					game.Until(() => UI.UIFsm.ActiveStateName == "InGame" && (hud = Panel<RaceStatusPanelView>(MainUIController.PanelViewID.RaceStatus)) != null
						&& RaceManager.Instance.GetComponentsInChildren<CarStatusController>().Length == 3);
					PlayerLoop.RunFrames(300);
					GameRun.DashStart(hud);
					game.Until(() => hud.transform.Find("Result/Pvp").gameObject.activeInHierarchy && hud.transform.Find("Result/Ok").gameObject.activeInHierarchy);
					Assert.Equal(race, game.Server.PvpRecords[me.Id].Total);
					hud.transform.Find("Result/Ok").GetComponent<Button>().onClick.Invoke();
					game.Until(ready);
					Assert.Equal("Racer", Text(pvp, "Body/Data/Player/Name"));
				}
			}
		}

		// A won race's result ends on the rank it reached and its badge (here the first place's, from none before).
		[Fact]
		public void AWonRacesResultShowsTheRankItReached()
		{
			using (var game = new GameRun())
			{
				ReachPvp(game, game.Server.AddPlayer("Racer", "av_01", "pack_a"));
				// The HUD is added directly, outside the page machine, so only the result box is
				// exercised.
				var hud = (RaceStatusPanelView)UI.AddPanelView(MainUIController.PanelViewID.RaceStatus);
				var record = GameDataManager.PvpDataManager.GetPlayerRaceRecord(GameDataManager.PvpDataManager.GetPvpEventId());
				hud.InitPvpResult(Convert.ToInt32(record["rankingPts"]), Convert.ToInt32(record["rank"]), Convert.ToInt32(record["total"]));
				hud.ShowPvpResultBox(1, true, 20000, 12000, 20, 1, 1, new Dictionary<string, object>(), () => { });
				game.Until(() => hud.transform.Find("Result/Ok").gameObject.activeInHierarchy);
				Assert.Equal(string.Format(Twitchy.Localization.TwitchyDynamicLocalizer.Get("RANK_NO"), 1), Text(hud, "Result/Pvp/BadgeName"));
				Assert.Equal(UIResourceManager.GetPvpBadgesSprite(PvpDataManager.PVP_Badge.p1), hud.transform.Find("Result/Pvp/Badge").GetComponent<Image>().sprite);
			}
		}

		[Fact]
		public void WithNoTicketLeftTheRegisterIsRefusedWithTheCodesMessage()
		{
			using (var game = new GameRun())
			{
				game.Server.AddPlayer("Rival", "av_02", "pack_b");
				var me = game.Server.AddPlayer("Racer", "av_01", "pack_a");
				var ticket = (Dictionary<string, object>)me.Stamina["PVCTicket"];
				// No tickets, with lastUpdate set to now, so none have refilled by the time the
				// page reads the count.
				ticket["qty"] = 0;
				ticket["lastUpdate"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff");
				var pvp = ReachPvp(game, me);
				pvp.ButtonList[0].onClick.Invoke();
				game.Until(() => PopupController.IsShowingPopup);
				Assert.Equal(Twitchy.Localization.TwitchyDynamicLocalizer.Get("PVCTICKET_NOT_ENOUGH"), PopupController.GetCurrentTopPupup().transform.Find("Text").GetComponent<Text>().text);
				PlayerLoop.RunFrames(30);
				// The refusal happens on the client: no register request reaches the server, and
				// the count stays at 0.
				Assert.DoesNotContain(game.Server.Log, l => l.Contains("/register") && l.StartsWith("POST"));
				Assert.False(pvp.transform.Find("Body/Opponents").gameObject.activeSelf);
				Assert.Equal(0, Tickets(me));
			}
		}

		[Fact]
		public void TheRewardPageRanksThePlayersAndListsTheBadgesRewards()
		{
			using (var game = new GameRun())
			{
				// the rival has raced (40 points in 3 races); the player has not
				var rival = game.Server.AddPlayer("Rival", "av_02", "pack_b");
				// 2 wins and 1 loss make 3 races, shown with the points as "40:3".
				game.Server.PvpRecords[rival.Id] = new GameServer.PvpRecord { RankingPts = 40, Wins = 2, Losses = 1 };
				var me = game.Server.AddPlayer("Racer", "av_01", "pack_a");
				var pvp = ReachPvp(game, me);

				// the leaderboard: the rival first, with the first place's badge; the player's own row unranked
				pvp.ButtonList[1].onClick.Invoke();
				PvpRewardPopPanel board = null;
				game.Until(() => (board = Panel<PvpRewardPopPanel>(MainUIController.PanelViewID.PvpReward)) != null && board.transform.Find("Body/Contents/Top/List/Content").childCount > 0
					&& board.transform.Find("Body/Contents/Top/Player").gameObject.activeSelf);
				var rows = board.transform.Find("Body/Contents/Top/List/Content").GetComponentsInChildren<PlayerRecordCell>();
				Assert.Equal(new[] { "Rival" }, rows.Select(r => r.PlayerName));
				Assert.Equal(new[] { "40:3" }, rows.Select(r => r.Score + ":" + r.Total));   // its points and races
				Assert.Equal(string.Format(Twitchy.Localization.TwitchyDynamicLocalizer.Get("RANK_NO"), 1), rows[0].Text);
				var mine = board.transform.Find("Body/Contents/Top/Player").GetComponent<PlayerRecordCell>();
				Assert.Equal(Twitchy.Localization.TwitchyDynamicLocalizer.Get("NO_RANK"), mine.Text);
				Assert.Equal("0", mine.Score);

				// the personal rewards: none yet for the player; each badge with its reward, the first place's 100 gems
				PlayerLoop.RunFrames(60);
				board.ButtonList[0].onClick.Invoke();
				game.Until(() => PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.PvpReward) != null);
				var popup = PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.PvpReward);
				Assert.Equal(Twitchy.Localization.TwitchyDynamicLocalizer.Get("NONE_PVP_REWARD"), popup.transform.Find("Player/Title").GetComponent<Text>().text);
				var ranks = popup.transform.Find("Ranks/Content").GetComponentsInChildren<RankRewardCell>();
				Assert.Equal(GameDataManager.PvpDataManager.GetPvpRankData().Count, ranks.Length);
				// The badge's enum value is the index of its reward cell.
				var first = ranks[(int)PvpDataManager.PVP_Badge.p1];
				Assert.Equal(GameDataManager.PvpDataManager.GetPVPBadgeName(PvpDataManager.PVP_Badge.p1), first.Requirement);
				Assert.Equal("100", first.GetComponentInChildren<PartItemCell>().Text);
			}
		}
	}
}
