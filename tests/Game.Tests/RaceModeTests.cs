using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The race modes' rules (the race menu's group order, PvP badges and registers, the events' time left)
	// and the ranked races on the server.
	public class RaceModeTests : EngineTest
	{
		// The race menu and the mode's group page, as the page machine holds them; they read their protected rules.
		sealed class RaceMenu : RaceMenuGroupAction
		{
			/// <summary>
			/// This wraps the protected rule so the test can call it directly.
			/// </summary>
			public string[] Order(Dictionary<string, object> acts, out int unordered) { string[] order; extractRaceGroupDataOrder(acts, out order, out unordered); return order; }
		}

		sealed class RaceGroup : SelectRaceGroupAction
		{
			public TimeSpan TimeLeft(string eventId) { return CheckEventTimeLeft(eventId); }
		}

		static Dictionary<string, object> Act(int? order)
		{
			var act = new Dictionary<string, object> { { "STAGES", new List<object>() } };
			// ORDER is left out entirely for an unordered group; it is not set to null.
			if (order != null) act["ORDER"] = order.Value;
			return act;
		}

		[Fact]
		public void RaceMenuListsTheGroupsByTheirOrderAndCountsTheUnordered()
		{
			// Groups are placed by their ORDER value: a1 at 0, a2 at 1, a3 at 2. The unordered
			// "ev" leaves a null slot, so the array keeps all four entries and the count of
			// unordered is 1.
			var acts = new Dictionary<string, object> { { "a3", Act(2) }, { "a1", Act(0) }, { "ev", Act(null) }, { "a2", Act(1) } };
			int unordered;
			var order = new RaceMenu().Order(acts, out unordered);
			Assert.Equal(new[] { "a1", "a2", "a3", null }, order);
			Assert.Equal(1, unordered);
		}

		// A PvP event as the events list gives it: the badge table worst first (no badge, then ranges of places, then places).
		static Dictionary<string, object> PvpEvent(string id, DateTime end)
		{
			var ranks = new List<object>();
			// The rank table has 21 entries: places 1 to 10 one each, ten ranges, and "nothing".
			// For example, i = 0 gives "p11_20" with lo 11 and hi 21.
			int[] bounds = { 10, 20, 50, 100, 150, 200, 500, 1000, 2000, 4000, 99999 };
			for (int i = 1; i <= 10; i++) ranks.Add(new Dictionary<string, object> { { "name", "p" + i }, { "type", "rank" }, { "lo", i }, { "hi", i } });
			for (int i = 0; i + 1 < bounds.Length; i++)
				ranks.Add(new Dictionary<string, object> { { "name", "p" + (bounds[i] + 1) + "_" + bounds[i + 1] }, { "type", "rankrange" }, { "lo", bounds[i] + 1 }, { "hi", bounds[i + 1] + 1 } });
			ranks.Add(new Dictionary<string, object> { { "name", "nothing" }, { "type", "points" }, { "lo", 0 }, { "hi", 1 } });
			// Reversing puts the table worst first: "nothing", then p4001_99999, and so on down to
			// p1.
			ranks.Reverse();
			return new Dictionary<string, object> { { "eventId", id }, { "type", "pvp" }, { "endDate", end.ToString("yyyy-MM-dd HH:mm:ss") },
				{ "eventData", new Dictionary<string, object> { { "stageId", "pvp_001" }, { "numRaces", 8 }, { "ranks", ranks }, { "teamRanks", new List<object>() } } } };
		}

		[Fact]
		public void PvpBadgesFollowThePlaceAndNoPointsGetsNone()
		{
			var pvp = new GameObject("PvpDataManager").AddComponent<PvpDataManager>();
			pvp.UpdatePvpActivation(PvpEvent("pvp_s1", DateTime.UtcNow.AddDays(1)));
			Assert.Equal("pvp_s1", pvp.GetPvpEventId());
			Assert.Equal(8, pvp.TicketRound);
			Assert.Equal(PvpDataManager.PVP_Badge.p1, pvp.GetPvpBadge(1, 500, 40));
			Assert.Equal(PvpDataManager.PVP_Badge.p10, pvp.GetPvpBadge(10, 500, 40));
			Assert.Equal(PvpDataManager.PVP_Badge.p11_20, pvp.GetPvpBadge(20, 500, 40));
			Assert.Equal(PvpDataManager.PVP_Badge.p4001_99999, pvp.GetPvpBadge(4001, 5000, 40));
			// With zero points there is no badge, even in first place.
			Assert.Equal(PvpDataManager.PVP_Badge.nothing, pvp.GetPvpBadge(1, 500, 0));
			Assert.Equal("NO. 21-51", pvp.GetPointString(40, 30, 500));
			Assert.Equal(1f, pvp.GetPointPercent(40, 3, 500));
			// Zero points and rank −1 read as "0/1".
			Assert.Equal("0/1", pvp.GetPointString(0, -1, 0));   // no points yet

			// a register is kept for the ticket's time from its start
			pvp.SetTicketRecord("pvp_s1", new Dictionary<string, object> { { "startTime", DateTime.UtcNow.AddMinutes(-10).ToString("yyyy-MM-dd HH:mm:ss") }, { "racesLeft", 3 } });
			Assert.True(pvp.HasPvpTicketRecord);
			Dictionary<string, object> kept = null;
			pvp.GetTicketRecord("pvp_s1", (ok, record) => kept = record);
			Assert.Equal(3, kept["racesLeft"]);
			pvp.RemoveTicketRecord("pvp_s1");
			Assert.False(pvp.HasPvpTicketRecord);
		}

		// ----- on the server -----

		// Boots the game and signs a new player in by the stored credential, as the title's start does.
		static GameServer.Player SignIn(GameRun game)
		{
			Assert.True(game.Boot());
			var account = game.Server.AddPlayer("Racer", "av_01", "pack_a");
			GameLocalSaveManager.SetPlayerCredential(account.Id, account.Secret);
			bool? signedIn = null;
			PlayerAPIHandler.Login(ok => signedIn = ok);
			Assert.True(PlayerLoop.RunUntil(() => signedIn != null) && signedIn == true);
			Assert.True(PlayerLoop.RunUntil(() => MainUIController.Instance != null && MainUIController.Instance.UIFsm != null));
			// The info bar is set by hand, since these server tests never pass through the main
			// page's loading, which would set it.
			MainUIController.MenuPair.SetPlayerInfo((PlayerInfoBar)MainUIController.Instance.AddPanelView(MainUIController.PanelViewID.PlayerInfo));
			return account;
		}

		/// <summary>
		/// A null answer means no reply yet, so a call that answers null would fail the wait.
		/// Callers therefore map failures to "" instead.
		/// </summary>
		static T Await<T>(Action<Action<T>> call) where T : class
		{
			T answer = null;
			call(a => answer = a);
			Assert.True(PlayerLoop.RunUntil(() => answer != null));
			return answer;
		}

		[Fact]
		public void EventsTellTheirTimeLeftAndAnEndedEventRefusesItsRegister()
		{
			using (var game = new GameRun())
			{
				SignIn(game);
				// The answer arrives boxed as an object, so it is matched with `is true`.
				Assert.True(Await<object>(done => EventAPIHandler.LoadPvpEvents(ok => done(ok))) is true);
				var pvpEvent = GameDataManager.PvpDataManager.GetPvpEventId();
				Assert.Equal("pvp_s1", pvpEvent);
				// The server's event ends about seven days after now.
				Assert.InRange(new RaceGroup().TimeLeft(pvpEvent).TotalDays, 6.9, 7.0);

				// three minutes left: under the five PvpAction refuses a ticket at
				game.Server.RankedEvents["pvp_s1"].EndDate = DateTime.UtcNow.AddMinutes(3);
				Assert.True(Await<object>(done => EventAPIHandler.LoadPvpEvents(ok => done(ok))) is true);
				Assert.InRange(new RaceGroup().TimeLeft(pvpEvent).TotalMinutes, 2.5, 3.0);

				// ended: the server refuses the register with its error popup
				game.Server.RankedEvents["pvp_s1"].EndDate = DateTime.UtcNow.AddMinutes(-1);
				bool? registered = null;
				RaceAPIHandler.RegisterRankedRace(RaceMode.PVP, pvpEvent, ok => registered = ok);
				Assert.True(PlayerLoop.RunUntil(() => PopupController.IsShowingPopup));
				// A refused register never calls back, so registered stays null and only the error
				// popup appears.
				Assert.Null(registered);
			}
		}

		[Fact]
		public void PvpRegisterTakesATicketAndAWinGivesRankingPointsAndCoins()
		{
			using (var game = new GameRun())
			{
				var other = game.Server.AddPlayer("Rival", "av_02", "pack_b");
				var me = SignIn(game);
				var player = GameDataManager.PlayerDataManager;
				var pvp = GameDataManager.PvpDataManager;
				Assert.True(Await<object>(done => EventAPIHandler.LoadPvpEvents(ok => done(ok))) is true);
				int tickets = Convert.ToInt32(((Dictionary<string, object>)player.StaminaData["PVCTicket"])["qty"]), coins = player.GetCurrency(StoreDataManager.Currency.coins);

				// the register: a ticket, and the rival's car beside one of the stage's NPCs
				Assert.True(Await<object>(done => RaceAPIHandler.RegisterRankedRace(RaceMode.PVP, "pvp_s1", ok => done(ok))) is true);
				// The ticket drops by one on both the client and the server.
				Assert.Equal(tickets - 1, Convert.ToInt32(((Dictionary<string, object>)player.StaminaData["PVCTicket"])["qty"]));
				Assert.Equal(tickets - 1, Convert.ToInt32(((Dictionary<string, object>)me.Stamina["PVCTicket"])["qty"]));
				var opponents = (List<object>)pvp.GetTicketRecord("pvp_s1")["opponents"];
				// Two opponents: the rival and one of the stage's NPCs.
				Assert.Equal(2, opponents.Count);
				Assert.Contains(opponents, o => (string)((Dictionary<string, object>)o)["id"] == other.Id);
				Assert.Contains(opponents, o => (bool)((Dictionary<string, object>)o)["isNpc"]);
				Assert.NotNull(pvp.GetRaceCarData(other.Id));

				// a race of it, won
				var raceId = Await<string>(done => RaceAPIHandler.StartRankedRace("pvp_s1", new Dictionary<string, object>(), (ok, id) => done(ok ? id : "")));
				Assert.NotEqual("", raceId);
				var result = Await<Dictionary<string, object>>(done => RaceAPIHandler.FinishRankedRaces("pvp_s1", "pvp_001", raceId, 2, 1, new Dictionary<string, object> { { "time", 31000 } }, (ok, r) => done(r)));
				Assert.Equal("PVP", result["mode"]);
				Assert.Equal(20, Convert.ToInt32(((Dictionary<string, object>)result["ranking"])["rankingPts"]));
				// The win also pays 100 coins.
				Assert.Equal(coins + 100, player.GetCurrency(StoreDataManager.Currency.coins));
				Assert.Equal(1, Convert.ToInt32(pvp.GetPlayerRaceRecord("pvp_s1")["rank"]));
				Assert.Equal(20, game.Server.PvpRecords[me.Id].RankingPts);
			}
		}

		[Fact]
		public void TimeAttackEntryCostsItsJoinPriceAndKeepsTheBestTime()
		{
			using (var game = new GameRun())
			{
				SignIn(game);
				var player = GameDataManager.PlayerDataManager;
				Assert.True(Await<object>(done => EventAPIHandler.LoadTimeAttackEvents(ok => done(ok))) is true);
				var ta = GameDataManager.PvpDataManager.GetTimeAttackEventId();
				Assert.Equal("ta_001", GameDataManager.PvpDataManager.GetCurrentTimeAttackStageId());
				int coins = player.GetCurrency(StoreDataManager.Currency.coins), stamina = Convert.ToInt32(((Dictionary<string, object>)player.StaminaData["Stamina"])["qty"]);
				Assert.True(Await<object>(done => RaceAPIHandler.RegisterRankedRace(RaceMode.TA, ta, ok => done(ok))) is true);
				// Joining costs 500 coins.
				Assert.Equal(coins - 500, player.GetCurrency(StoreDataManager.Currency.coins));

				Func<int, Dictionary<string, object>> run = time => {
					var raceId = Await<string>(done => RaceAPIHandler.StartTimeAttackRace(ta, new Dictionary<string, object>(), (ok, id) => done(ok ? id : "")));
					return (Dictionary<string, object>)Await<Dictionary<string, object>>(done => RaceAPIHandler.FinishTimeAttackRaces(ta, "ta_001", raceId, 2, 1, new Dictionary<string, object> { { "time", time } }, (ok, r) => done(r)))["ranking"];
				};
				// rankingPts holds the best time in milliseconds. 29500 beats 31000, and the
				// slower 33000 leaves it at 29500.
				Assert.Equal(31000, Convert.ToInt32(run(31000)["rankingPts"]));
				Assert.Equal(29500, Convert.ToInt32(run(29500)["rankingPts"]));
				Assert.Equal(29500, Convert.ToInt32(run(33000)["rankingPts"]));
				// Each of the three runs costs one stamina.
				Assert.Equal(stamina - 3, Convert.ToInt32(((Dictionary<string, object>)player.StaminaData["Stamina"])["qty"]));
				Assert.Equal(1, Convert.ToInt32(GameDataManager.PvpDataManager.GetPlayerRaceRecord(ta)["rank"]));
			}
		}

		// ----- the pages -----

		static MainUIController UI { get { return MainUIController.Instance; } }

		// From the title, a player past the tutorial signed in by the stored credential, to the main page.
		internal static GameServer.Player ReachMain(GameRun game)
		{
			Assert.True(game.Boot());
			game.Until(() => UI != null && UI.UIFsm != null && UI.UIFsm.ActiveStateName == "Title");
			var account = game.Server.AddPlayer("Racer", "av_01", "pack_a");
			account.Info["tutorialDone"] = true;
			account.RedeemedDays = account.BonusDays;
			GameLocalSaveManager.SetPlayerCredential(account.Id, account.Secret);
			GameLocalSaveManager.SavePlayerLocalData("TOS_VERSION", GlobalSettings.tosVersion);
			UI.GetPanelView(MainUIController.PanelViewID.Title).ButtonList[0].onClick.Invoke();
			// The main page's loading is finished only once the Loader view is gone.
			game.Until(() => UI.UIFsm.ActiveStateName == "Main" && UI.GetPanelView(MainUIController.PanelViewID.Main) is UIPanelView main && main.IsPanelShown
				&& !main.IsPlayingEnterPanelAnimation && UI.GetPanelView(MainUIController.PanelViewID.Loader) == null);   // the page's loading done
			PlayerLoop.RunFrames(30);
			GameRun.PutAwayHomeScreenMessages();
			return account;
		}

		[Fact]
		public void TimeAttackLobbyShowsTheTrackAndRecordsTakesTheEntryPriceAndStartsARun()
		{
			using (var game = new GameRun())
			{
				var me = ReachMain(game);
				// the race menu: the map's time-attack point
				GameRun.TapMenu(MenuShortcut.MenuBtnIdx.CHAMPION);
				game.Until(() => UI.GetPanelView(MainUIController.PanelViewID.MapMenu) != null && UI.GetPanelView(MainUIController.PanelViewID.MapMenu).IsPanelShown);
				PlayerLoop.RunFrames(60);
				Assert.True(GameDataManager.PvpDataManager.HasTimeAttackEvent);
				// Button 4 on the map menu is the time-attack point.
				UI.GetPanelView(MainUIController.PanelViewID.MapMenu).ButtonList[4].onClick.Invoke();
				game.Until(() => UI.GetPanelView(MainUIController.PanelViewID.TimeAttack) != null && UI.GetPanelView(MainUIController.PanelViewID.TimeAttack).IsPanelShown);
				var view = (TimeAttackPanel)UI.GetPanelView(MainUIController.PanelViewID.TimeAttack);
				Func<string, string> text = path => view.transform.Find("Body/" + path).GetComponent<UnityEngine.UI.Text>().text;
				game.Until(() => text("Buttons/StartRace/Label") != "");   // the page's loading is done
				// This placeholder means no record yet.
				Assert.Equal("--:--.---", text("Records/Best/Time"));
				Assert.Equal("500", text("Buttons/StartRace/Cost"));
				Assert.Equal("ta_s1", UI.UIFsm.FsmVariables.StringVariables.First(v => v.Name == "taEventId").Value);
				Assert.NotEqual("", text("TrackInfo/Requirement"));

				// joining takes the entry price on the server; the button then starts a run for its stamina
				PlayerLoop.RunFrames(60);
				int coins = Convert.ToInt32(me.Info["coins"]);
				view.ButtonList[(int)TimeAttackPanel.ButtonAction.StartRace].onClick.Invoke();
				// After joining, the button's cost becomes a run's stamina (1).
				game.Until(() => text("Buttons/StartRace/Cost") == "1");
				Assert.Equal(coins - 500, Convert.ToInt32(me.Info["coins"]));
				Assert.Equal(coins - 500, GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.coins));
				Assert.True(GameDataManager.PvpDataManager.HasTimeAttackTicketRecord);

				// a run: the car is raceable, and the race starts on the time-attack stage
				PlayerLoop.RunFrames(60);
				view.ButtonList[(int)TimeAttackPanel.ButtonAction.StartRace].onClick.Invoke();
				game.Until(() => UI.UIFsm.ActiveStateName == "InGame");
				Assert.Equal(RaceMode.TA, RaceManager.Instance.RaceMode);
				Assert.Equal("ta_001", UI.UIFsm.FsmVariables.StringVariables.First(v => v.Name == "stageIDSelected").Value);

				// the car's three rollers win back in the corners what they cost its stability: it runs to the goal, and the server
				// keeps its time (the player's record is under the half hour the leaderboard shows as "--:--.---")
				RaceStatusPanelView hud = null;
				CarStatusController car = null;
				game.Until(() => (hud = UI.GetPanelView(MainUIController.PanelViewID.RaceStatus) as RaceStatusPanelView) != null && (car = RaceManager.Instance.GetComponentInChildren<CarStatusController>()) != null);
				PlayerLoop.RunFrames(300);
				// The random state is seeded so the run and its outcome repeat.
				UnityEngine.Random.InitState(1);
				GameRun.DashStart(hud);
				game.Until(() => hud.transform.Find("Result/Ok").gameObject.activeInHierarchy);
				Assert.True(car.Goal && !car.Failed);
				Assert.Contains("POST /race/ranked/ta_s1/race/r1 200", game.Server.Log);
				// 1,800,000 ms is 30 minutes (30 × 60 × 1000).
				Assert.True(Convert.ToInt32(GameDataManager.PvpDataManager.GetPlayerRaceRecord("ta_s1")["rankingPts"]) < 1800000);
			}
		}

		[Fact]
		public void RaceMenuListsTheOpenEventsUntilTheirEnd()
		{
			using (var game = new GameRun())
			{
				ReachMain(game);
				GameRun.TapMenu(MenuShortcut.MenuBtnIdx.CHAMPION);
				game.Until(() => UI.GetPanelView(MainUIController.PanelViewID.ActMenu) != null && UI.GetPanelView(MainUIController.PanelViewID.ActMenu).IsPanelShown);
				// the menu opens on the events (the event map point), listing the running one with its end date
				Assert.True(UI.UIFsm.FsmVariables.BoolVariables.First(v => v.Name == "eventMode").Value);
				Assert.Equal(2, ((MapPanelView)UI.GetPanelView(MainUIController.PanelViewID.MapMenu)).CurrentHighlightPoint);
				var e1 = (Dictionary<string, object>)GameDataManager.StageDataManager.GetActivityUIData()["e1"];
				Assert.Equal("Weekend Cup", e1["NAME"]);
				// The event's end date is about seven days out.
				Assert.InRange((Convert.ToDateTime(e1["END_DATE"]) - DateTime.UtcNow).TotalDays, 6.9, 7.0);

				// ended: its race is refused, and the events no longer list it
				game.Server.EventEnds["e1"] = DateTime.UtcNow.AddMinutes(-1);
				string raceId = null;
				// The ended event is refused with a popup and no callback, so raceId stays null.
				RaceAPIHandler.StartActivityRace("e1", "e1s1", 0, new Dictionary<string, object>(), (ok, id) => raceId = ok ? id : "");
				game.Until(() => PopupController.IsShowingPopup);
				Assert.Null(raceId);
				Assert.True(Await<object>(done => EventAPIHandler.LoadActivityEvents(ok => done(ok))) is true);
				Assert.False(GameDataManager.StageDataManager.GetActivityUIData().ContainsKey("e1"));
			}
		}

		[Fact]
		public void PvpPageShowsTheRecordAndATicketDrawsTheOpponents()
		{
			using (var game = new GameRun())
			{
				var rival = game.Server.AddPlayer("Rival", "av_02", "pack_b");
				var me = ReachMain(game);
				GameRun.TapMenu(MenuShortcut.MenuBtnIdx.CHAMPION);
				game.Until(() => UI.GetPanelView(MainUIController.PanelViewID.MapMenu) != null && UI.GetPanelView(MainUIController.PanelViewID.MapMenu).IsPanelShown);
				PlayerLoop.RunFrames(60);
				// Button 1 on the map menu is the PvP point.
				UI.GetPanelView(MainUIController.PanelViewID.MapMenu).ButtonList[1].onClick.Invoke();
				game.Until(() => UI.GetPanelView(MainUIController.PanelViewID.Pvp) != null && UI.GetPanelView(MainUIController.PanelViewID.Pvp).IsPanelShown);
				var view = (PvpPanel)UI.GetPanelView(MainUIController.PanelViewID.Pvp);
				Func<string, string> text = path => view.transform.Find("Body/" + path).GetComponent<UnityEngine.UI.Text>().text;
				game.Until(() => view.ReadyButtonLable.text != "");
				// no register yet: the rules instead of opponents, the player's record without a badge, a ticket to use
				Assert.Equal("0/1", text("Data/Player/Points"));
				Assert.True(view.transform.Find("Body/Rules").gameObject.activeSelf);
				int tickets = Convert.ToInt32(((Dictionary<string, object>)me.Stamina["PVCTicket"])["qty"]);
				PlayerLoop.RunFrames(60);
				view.ButtonList[0].onClick.Invoke();
				game.Until(() => view.transform.Find("Body/Opponents").gameObject.activeSelf);
				// the ticket is spent on the server, and the info bar counts one fewer at once; the rival's car and one of the
				// stage's NPCs are the opponents, ready to race
				Assert.Equal(tickets - 1, Convert.ToInt32(((Dictionary<string, object>)me.Stamina["PVCTicket"])["qty"]));
				PlayerLoop.RunFrames(10);
				// On the PvP page, the info bar's energy shows the PvP tickets as qty/max.
				Assert.Equal((tickets - 1) + "/" + ((Dictionary<string, object>)me.Stamina["PVCTicket"])["max"],
					UI.GetPanelView(MainUIController.PanelViewID.PlayerInfo).transform.Find("Full/Energy").GetComponent<UnityEngine.UI.Text>().text);
				Assert.Equal("Rival", text("Opponents/Opponent0/Name"));
				// Opponent 0 is the rival and opponent 1 is the NPC, whose name comes from the
				// stage's enemy data.
				var npc = (string)((Dictionary<string, object>)((List<object>)GameDataManager.PvpDataManager.GetTicketRecord("pvp_s1")["opponents"])[1])["id"];
				Assert.Equal(GameDataManager.StageDataManager.GetEnemy(npc)["name"], text("Opponents/Opponent1/Name"));
				Assert.Equal(Twitchy.Localization.TwitchyDynamicLocalizer.Get("READY_PVC"), view.ReadyButtonLable.text);
			}
		}
	}
}
