using System;
using System.Collections.Generic;
using System.Linq;
using AetherAndroid;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// An activity event's race from the race menu's event list, for its event keys, and back; the bonus ads after a race;
	// a bonus ad closed early, the bonus's mail, the race's start in the analytics.
	public class EventTests : EngineTest
	{
		static MainUIController UI { get { return MainUIController.Instance; } }

		static string State { get { return UI.UIFsm.ActiveStateName; } }

		/// <summary>
		/// Convert is used because qty may arrive as an int or as a long read from JSON.
		/// </summary>
		static int Keys(Dictionary<string, object> stamina) { return Convert.ToInt32(((Dictionary<string, object>)stamina["EventKey"])["qty"]); }

		// Signed in on the main page, then the race menu, which opens on the events: the event e1 chosen, its stage menu.
		static StageMenuView ReachEventStages(GameRun game, GameServer.Player account)
		{
			StoryTests.ReachRaceMenu(game, account);
			var acts = StoryTests.Shown<ActMenuView>(game, MainUIController.PanelViewID.ActMenu);
			// This shows that the race menu opened on the events rather than on the story acts.
			Assert.True(UI.UIFsm.FsmVariables.BoolVariables.First(v => v.Name == "eventMode").Value);
			var events = GameDataManager.StageDataManager.GetActivityUIData();
			// An event's ORDER is its index in the list.
			GameRun.TapListItem(acts, Convert.ToInt32(((Dictionary<string, object>)events["e1"])["ORDER"]));
			game.Until(() => State == "StageMenu");
			return StoryTests.Shown<StageMenuView>(game, MainUIController.PanelViewID.StageMenu);
		}

		// The menu's first stage (or the one given), on the car-select page with the main car: its race, loaded.
		static RaceStatusPanelView StartRace(GameRun game, StageMenuView stages, int stage = 0)
		{
			GameRun.TapListItem(stages, stage);
			var cars = StoryTests.Shown<CarSelect3DWorldPanel>(game, MainUIController.PanelViewID.CarSelect3DWorld);
			cars.transform.Find("Body/Buttons/Select").GetComponent<Button>().onClick.Invoke();
			RaceStatusPanelView hud = null;
			// hud is assigned inside the condition, so it holds the panel found by the last check.
			// That check also needs the player's car, CAR00, to be spawned.
			game.Until(() => State == "InGame" && (hud = UI.GetPanelView(MainUIController.PanelViewID.RaceStatus) as RaceStatusPanelView) != null
				&& RaceManager.Instance.GetComponentsInChildren<CarStatusController>().Any(c => c.name == "CAR00"));
			return hud;
		}

		// The player holds, lets go at the green light, and (on e1s1) wins.
		static void Win(RaceStatusPanelView hud)
		{
			// The 300 frames let the lights go to green before the start.
			PlayerLoop.RunFrames(300);
			// The seed is set right before the start, so the race plays out the same way, and is
			// won, on every run.
			UnityEngine.Random.InitState(2);
			GameRun.DashStart(hud);
		}

		// The event's first stage won; the result's Ok, the bonus ad's offer, and yes.
		static void WinAndTakeTheBonusAd(GameRun game, GameServer.Player me)
		{
			var hud = StartRace(game, ReachEventStages(game, me));
			string raceId = UI.UIFsm.FsmVariables.StringVariables.First(v => v.Name == "raceID").Value;
			game.Until(() => AdManager.IsAdReady("eventbonus"));
			// The ad is requested before the race, with this race's id as its extra. The server
			// uses that extra to tell which race the watched ad was for.
			Assert.Equal(raceId, AdManager.GetPlacementData("eventbonus")["extra"]);
			Win(hud);
			// The result and its Ok button must both be shown before Ok can be tapped.
			game.Until(() => hud.transform.Find("Result/Story").gameObject.activeInHierarchy && hud.transform.Find("Result/Ok").gameObject.activeInHierarchy);
			hud.transform.Find("Result/Ok").GetComponent<Button>().onClick.Invoke();
			game.Until(() => PopupController.GetCurrentTopPupup() is ConfirmPopup);
			Assert.Contains(Twitchy.Localization.TwitchyDynamicLocalizer.Get("EVENT_RACE_AD"), PopupController.GetCurrentTopPupup().GetComponentsInChildren<Text>(true).Select(t => t.text));
			// Button 0 is yes.
			PopupController.GetCurrentTopPupup().InternalButtonAry[0].Btn.onClick.Invoke();
		}

		[Fact]
		public void AnOpenEventsStageIsRacedForItsEventKeyAndAWinShowsTheResultAndRecordsTheStage()
		{
			using (var game = new GameRun())
			{
				var me = StoryTests.NewPlayer(game);
				var stages = ReachEventStages(game, me);
				var player = GameDataManager.PlayerDataManager;
				// Keys and exp are read before the race, so that its cost and reward can be
				// measured.
				int keys = Keys(player.StaminaData), exp = player.TotalExp;

				// e1s1 (e1s2 waits for it), its car select: the race starts on the server for the stage's one key
				var hud = StartRace(game, stages);
				Assert.Contains(game.Server.Log, l => l.StartsWith("POST /race/events/e1 200"));
				// The key is taken on both sides: in the client's data and in the server's
				// account.
				Assert.Equal(keys - 1, Keys(player.StaminaData));
				Assert.Equal(keys - 1, Keys(me.Stamina));
				Assert.Equal(RaceMode.ACTIVITY, RaceManager.Instance.RaceMode);
				Assert.Equal("e1s1", UI.UIFsm.FsmVariables.StringVariables.First(v => v.Name == "stageIDSelected").Value);

				// the race against the stage's enemy, won; its start (the car let go after the lights) logged
				Assert.DoesNotContain(AetherNative.Events, e => e.Name == "Start Race");
				Win(hud);
				var start = Assert.Single(AetherNative.Events, e => e.Name == "Start Race");
				Assert.Equal(("ACTIVITY", "e1s1"), (start.Params["Mode"], start.Params["Stage"]));
				Assert.InRange(float.Parse(start.Params["Time"]), 0f, 0.1f);   // a perfect start

				// finished on the server: the result with the stage's 30 exp; the stage's record in the event
				Transform result = hud.transform.Find("Result/Story");
				game.Until(() => result.gameObject.activeInHierarchy && hud.transform.Find("Result/Ok").gameObject.activeInHierarchy);
				Assert.Contains(game.Server.Log, l => l.StartsWith("POST /race/events/e1/"));
				Assert.Equal("30", result.Find("Exp/Value").GetComponent<Text>().text);
				Assert.Equal(exp + 30, player.TotalExp);
				int stars = player.GetStageRank("e1s1");
				Assert.InRange(stars, 1, 3);
				// The server's progress for e1 holds the same star count as the client.
				Assert.Equal(stars, Convert.ToInt32(((Dictionary<string, object>)((Dictionary<string, object>)me.Progress["e1"])["e1s1"])["rank"]));

				// ok: back to the event list, where e1s2 is open now
				hud.transform.Find("Result/Ok").GetComponent<Button>().onClick.Invoke();
				game.Until(() => State == "ActEventMenu");
				var e1 = (Dictionary<string, object>)GameDataManager.StageDataManager.GetActivityUIData()["e1"];
				Assert.Equal(new[] { "e1s1", "e1s2" }, ((List<object>)e1["STAGES"]).Select(s => (string)((Dictionary<string, object>)s)["STAGE_ID"]));
			}
		}

		// The part given on the server, fitted on the player's main car.
		static void Fit(GameRun game, GameServer.Player p, string partId)
		{
			// The first car in the state is the player's main car.
			var car = (Dictionary<string, object>)((List<object>)p.State["cars"])[0];
			var part = game.Server.GivePart(p.Id, partId);
			part["carId"] = car["carId"];
			// The part sits on the car under its type's name, replacing any part already there.
			car[(string)part["partType"]] = part;
		}

		static void UntilResult(GameRun game, RaceStatusPanelView hud)
		{
			game.Until(() => hud.transform.Find("Result/Story").gameObject.activeInHierarchy && hud.transform.Find("Result/Ok").gameObject.activeInHierarchy);
		}

		// A car that carries a battery of its own races (the race's battery takes its place) to its result.
		[Fact]
		public void ACarCarryingABatteryRacesToItsResult()
		{
			using (var game = new GameRun())
			{
				var hud = StartRace(game, ReachEventStages(game, StoryTests.NewPlayer(game, p => Fit(game, p, "E0001"))));
				Win(hud);
				UntilResult(game, hud);
			}
		}

		// e1s2's track (tk_003) has a jump: the car whose rear stay brakes hardest (str_002) flies over it and lands, and
		// the race ends with its result. The cars play their corner and landing clips, the race prefab's.
		[Fact]
		public void TheJumpStageEndsWithItsResultAndItsCarsPlayTheTracksSounds()
		{
			using (var game = new GameRun())
			{
				var me = StoryTests.NewPlayer(game, p =>
				{
					Fit(game, p, "str_002");
					// e1s2 opens only once e1s1 has a rank, so the second stage in the menu can be
					// raced.
					p.Progress["e1"] = new Dictionary<string, object> { { "e1s1", new Dictionary<string, object> { { "rank", 3 } } } };
				});
				var hud = StartRace(game, ReachEventStages(game, me), 1);
				Assert.Equal("e1s2", UI.UIFsm.FsmVariables.StringVariables.First(v => v.Name == "stageIDSelected").Value);
				Win(hud);
				UntilResult(game, hud);
				var played = RaceManager.Instance.GetComponentsInChildren<AudioSource>().SelectMany(a => a.played).Select(c => c.name).ToList();
				Assert.Contains("sfx_car_curve", played);
				Assert.Contains("sfx_car_landing", played);
			}
		}

		[Fact]
		public void AStageIsRefusedWithoutTheEventKeyItCostsAndTheEventsEndPutsThePlayerBackOnTheRaceMenu()
		{
			using (var game = new GameRun())
			{
				// no key left; the event ends a few seconds on
				var me = StoryTests.NewPlayer(game, p => ((Dictionary<string, object>)p.Stamina["EventKey"])["qty"] = 0);
				// The end is set before the stages are reached, so the stage menu's timer counts
				// down to it.
				DateTime end = DateTime.UtcNow.AddSeconds(10);
				game.Server.EventEnds["e1"] = end;
				var stages = ReachEventStages(game, me);
				Func<string> message = () => PopupController.GetCurrentTopPupup().GetComponentsInChildren<Text>(true).First(t => t.name == "Text").text;

				// the stage: the refill message for the event key, and the player stays on the stages
				GameRun.TapListItem(stages, 0);
				game.Until(() => PopupController.IsShowingPopup);
				Assert.Equal(string.Format(Twitchy.Localization.TwitchyDynamicLocalizer.Get("STAMINA_NOT_ENOUGH"), Twitchy.Localization.TwitchyDynamicLocalizer.Get("EventKey")), message());
				PopupController.GetCurrentTopPupup().InternalButtonAry[1].Btn.onClick.Invoke();
				PlayerLoop.RunSeconds(1f);
				Assert.Equal("StageMenu", State);

				// the event's end, as the stage menu's timer reaches it: its message, then the race menu without the event
				game.Until(() => PopupController.IsShowingPopup);
				// The message may come up to two seconds before the end.
				Assert.True(DateTime.UtcNow >= end.AddSeconds(-2));
				Assert.Equal(Twitchy.Localization.TwitchyDynamicLocalizer.Get("EVENT_EXPIRE"), message());
				game.Until(() => DateTime.UtcNow > end);   // (the timer goes in the event's last second; the player reads the message)
				PopupController.GetCurrentTopPupup().transform.Find("Buttons/Ok").GetComponent<Button>().onClick.Invoke();
				game.Until(() => State == "ActEventMenu" && !GameDataManager.StageDataManager.GetActivityUIData().ContainsKey("e1"));
				// No event race was ever requested: the refusal happened before anything was sent
				// to the server.
				Assert.DoesNotContain(game.Server.Log, l => l.Contains("/race/events"));
			}
		}

		// The mode's bonus ad after a race, requested with the race's id as the race page enters. Ready, and with its
		// placement's prompt on: offered, shown, rewarded, and its reward goes to the mail; not ready: no offer, no ad.
		[Fact]
		public void AfterARaceItsModesBonusAdIsOfferedOnlyWhenReadyAndItsRewardGoesToTheMail()
		{
			using (var game = new GameRun())
			{
				AetherNative.Unfilled.Add("finishrace");   // the result's own ad aside
				// Only with prompt on is the bonus ad offered after the race.
				AetherNative.PlacementSettings["eventbonus"] = new Dictionary<string, object> { { "prompt", true } };
				// The engine reset empties none of these collections. They are cleared in finally,
				// so they are cleared even when an assertion fails.
				try
				{
					// the offer (won), yes: the ad plays; its reward: the mail message, then the race menu; the server, told by
					// the mediation of the ad watched for this race (its extra), has mailed the stage's coins once more
					var me = StoryTests.NewPlayer(game);
					WinAndTakeTheBonusAd(game, me);
					game.Until(() => AetherNative.Rewards.Contains("eventbonus") && PopupController.IsShowingPopup
						&& PopupController.GetCurrentTopPupup().GetComponentsInChildren<Text>(true).Any(t => t.text == Twitchy.Localization.TwitchyDynamicLocalizer.Get("AD_REWARD_TO_MAIL")));
					// The reward's message comes while the race page is still up.
					Assert.Equal("InGame", State);
					var payload = (Dictionary<string, object>)((Dictionary<string, object>)Assert.Single(me.Mail))["payload"];
					var reward = (Dictionary<string, object>)Assert.Single((List<object>)payload["rewards"]);
					Assert.Equal(("coins", 300), ((string)reward["type"], Convert.ToInt32(reward["qty"])));
					PopupController.GetCurrentTopPupup().transform.Find("Buttons/Ok").GetComponent<Button>().onClick.Invoke();
					game.Until(() => State == "ActEventMenu");

					// a story race, left, with no story bonus ad to fill: straight back to the menu
					AetherNative.Unfilled.Add("storybonus");
					StoryTests.Shown<ActMenuView>(game, MainUIController.PanelViewID.ActMenu);
					// The map menu's first button leaves the events for the story acts.
					UI.GetPanelView(MainUIController.PanelViewID.MapMenu).ButtonList[0].onClick.Invoke();
					game.Until(() => !UI.UIFsm.FsmVariables.BoolVariables.First(v => v.Name == "eventMode").Value);
					var hud = StartRace(game, StoryTests.ChooseAct(game));
					Assert.Equal(RaceMode.STORY, RaceManager.Instance.RaceMode);
					// The bonus ad is still preloaded even though it can't be filled.
					Assert.Contains("storybonus", AetherNative.Preloads);
					game.Until(() => hud.gameObject.activeSelf);
					PlayerLoop.RunSeconds(1f);
					hud.transform.Find("Top/PauseButton").GetComponent<Button>().onClick.Invoke();
					game.Until(() => PopupController.GetCurrentTopPupup() is ConfirmPopup);
					// Button 0 of the pause popup leaves the race.
					PopupController.GetCurrentTopPupup().InternalButtonAry[0].Btn.onClick.Invoke();
					game.Until(() => State == "ActEventMenu");
					Assert.False(PopupController.IsShowingPopup);
					// An ad that isn't filled is never shown, and no offer popup is left behind.
					Assert.DoesNotContain("storybonus", AetherNative.Shows);
				}
				finally { AetherNative.Unfilled.Clear(); AetherNative.PlacementSettings.Clear(); }
			}
		}

		// The bonus ad closed by the player before its end: no reward and no mail; the loader goes, and the player goes on
		// to the race menu as after no.
		[Fact]
		public void ABonusAdClosedBeforeItsEndGivesNoRewardAndLetsThePlayerGoOn()
		{
			using (var game = new GameRun())
			{
				AetherNative.Unfilled.Add("finishrace");
				AetherNative.PlacementSettings["eventbonus"] = new Dictionary<string, object> { { "prompt", true } };
				try
				{
					var me = StoryTests.NewPlayer(game);
					WinAndTakeTheBonusAd(game, me);
					// The ad must be showing before it can be closed early.
					game.Until(() => AetherNative.Shows.Contains("eventbonus"));
					AetherNative.CloseAd("eventbonus");
					game.Until(() => State == "ActEventMenu");
					Assert.False(PopupController.IsShowingPopup);
					Assert.DoesNotContain("eventbonus", AetherNative.Rewards);
					Assert.Empty(me.Mail);
				}
				finally { AetherNative.Unfilled.Clear(); AetherNative.PlacementSettings.Clear(); }
			}
		}
	}
}
