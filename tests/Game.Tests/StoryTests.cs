using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// The story mode from the race menu's map to a stage's race and back, and the race's car-select pages.
	public class StoryTests : EngineTest
	{
		static MainUIController UI { get { return MainUIController.Instance; } }

		internal static T Shown<T>(GameRun game, MainUIController.PanelViewID id) where T : UIPanelView
		{
			game.Until(() => UI.GetPanelView(id) != null && UI.GetPanelView(id).IsPanelShown);
			// The panel is returned only after a further second of frames past IsPanelShown, so
			// callers never act on it while it is still appearing.
			PlayerLoop.RunSeconds(1f);
			return (T)UI.GetPanelView(id);
		}

		static string State { get { return UI.UIFsm.ActiveStateName; } }

		// A player past the tutorial (a0s1 cleared), the car carrying the faster double-shaft motor on its chassis; `more`
		// changes the player's state on the server before the sign-in.
		internal static GameServer.Player NewPlayer(GameRun game, Action<GameServer.Player> more = null)
		{
			var account = game.Server.AddPlayer("Racer", "av_01", "pack_a");
			account.Info["tutorialDone"] = true;
			account.Progress["a0"] = new Dictionary<string, object> { { "a0s1", new Dictionary<string, object> { { "rank", 3 } } } };
			var car = (Dictionary<string, object>)((List<object>)account.State["cars"])[0];
			foreach (var partId in new[] { "m_002", "c_002" })
			{
				var part = game.Server.GivePart(account.Id, partId);
				part["carId"] = car["carId"];
				// The part goes into the slot named by its partType, replacing whatever part the
				// first car had there.
				car[(string)part["partType"]] = part;
			}
			if (more != null) more(account);
			return account;
		}

		// Signed in on the main page, then the race menu.
		internal static void ReachRaceMenu(GameRun game, GameServer.Player account)
		{
			Assert.True(game.Boot());
			game.Until(() => UI != null && UI.UIFsm != null && State == "Title");
			// The credential and terms version must be saved before the title's button is tapped
			// at 50, since that tap signs in.
			GameLocalSaveManager.SetPlayerCredential(account.Id, account.Secret);
			GameLocalSaveManager.SavePlayerLocalData("TOS_VERSION", GlobalSettings.tosVersion);
			UI.GetPanelView(MainUIController.PanelViewID.Title).ButtonList[0].onClick.Invoke();
			game.Until(() => State == "Main");
			GameRun.PutAwayHomeScreenMessages();
			GameRun.TapMenu(MenuShortcut.MenuBtnIdx.CHAMPION);   // the race menu (the menu's race button stands for the main page)
		}

		// Signed in on the main page, then the race menu's map switched to the story and the act a1 chosen: its stage menu.
		internal static StageMenuView ReachStageMenu(GameRun game, GameServer.Player account)
		{
			ReachRaceMenu(game, account);
			var map = Shown<MapPanelView>(game, MainUIController.PanelViewID.MapMenu);
			map.ButtonList[0].onClick.Invoke();
			// eventMode turning false is the sign that the map has switched to the story.
			game.Until(() => !UI.UIFsm.FsmVariables.BoolVariables.First(v => v.Name == "eventMode").Value);
			return ChooseAct(game);
		}

		// The story's act menu: a1 chosen, its stage menu.
		internal static StageMenuView ChooseAct(GameRun game)
		{
			var acts = Shown<ActMenuView>(game, MainUIController.PanelViewID.ActMenu);
			// Acts are listed in ascending ORDER, and a1's index in that order is its row in the
			// list. ORDER is stored as an object, so Convert takes whatever numeric type it holds.
			var order = GameDataManager.StageDataManager.GetStoryUIData().OrderBy(a => Convert.ToInt32(((Dictionary<string, object>)a.Value)["ORDER"])).Select(a => a.Key).ToList();
			GameRun.TapListItem(acts, order.IndexOf("a1"));
			game.Until(() => State == "StageMenu");
			return Shown<StageMenuView>(game, MainUIController.PanelViewID.StageMenu);
		}

		static List<string> ListedStages()
		{
			var act = (Dictionary<string, object>)GameDataManager.StageDataManager.GetStoryUIData()["a1"];
			return ((List<object>)act["STAGES"]).Select(s => (string)((Dictionary<string, object>)s)["STAGE_ID"]).ToList();
		}

		// The stage's car-select page; its select starts the race.
		internal static void SelectStageAndStart(GameRun game, StageMenuView stages, string stageId)
		{
			// The menu's rows follow the STAGES order in the act data. A stage that is not listed
			// gives -1.
			GameRun.TapListItem(stages, ListedStages().IndexOf(stageId));
			var cars = Shown<CarSelect3DWorldPanel>(game, MainUIController.PanelViewID.CarSelect3DWorld);
			Assert.Equal("RaceCarSelect3DWorld", State);
			cars.transform.Find("Body/Buttons/Select").GetComponent<Button>().onClick.Invoke();
		}

		// Taps the dialog on until it ends.
		static List<string> PlayDialog(GameRun game)
		{
			var dialog = Shown<DialogPanel>(game, MainUIController.PanelViewID.Dialog);
			var said = new List<string>();
			string state = State;
			// The loop stops once the FSM leaves the state it was in when the dialog showed. The
			// cap of 20 taps keeps a dialog that never ends from looping forever.
			for (int taps = 0; taps < 20 && State == state; taps++)
			{
				string speak = dialog.transform.Find("Speak").GetComponent<Text>().text;
				// While one line is up, the text stays the same across taps, so an identical
				// consecutive line is recorded once and an empty one is skipped. The result is the
				// lines in the order they were spoken.
				if (speak != "" && (said.Count == 0 || said[said.Count - 1] != speak)) said.Add(speak);
				dialog.transform.Find("Next").GetComponent<Button>().onClick.Invoke();
				PlayerLoop.RunSeconds(0.5f);
			}
			return said;
		}

		[Fact]
		public void AStoryStageIsRacedFromTheMapForItsStaminaAndAWinShowsTheResultPlaysTheEndDialogAndUnlocksTheNext()
		{
			using (var game = new GameRun())
			{
				var me = NewPlayer(game);
				var stages = ReachStageMenu(game, me);
				var player = GameDataManager.PlayerDataManager;
				// a0s1 is cleared, so a1s1 is open; a1s2 waits for a1s1
				Assert.Equal(new[] { "a1s1" }, ListedStages());
				Assert.False(player.IsStageUnlock("a1s2"));
				// the stage's track and description in words, not their keys
				Assert.Equal(("Oval Park", "Your first race. Beat the rookie!"), (stages.transform.Find("Track/Info/Name").GetComponent<Text>().text, stages.transform.Find("Track/Info/Description").GetComponent<Text>().text));
				int stamina = player.GetStamina(StaminaType.Stamina), exp = player.TotalExp;

				// a1s1 on the car-select page: the race starts on the server for the stage's 2 stamina (no start dialog: straight in)
				SelectStageAndStart(game, stages, "a1s1");
				RaceStatusPanelView hud = null;
				game.Until(() => State == "InGame" && (hud = UI.GetPanelView(MainUIController.PanelViewID.RaceStatus) as RaceStatusPanelView) != null);
				// Two stamina is taken both in the game and on the server.
				Assert.Equal(stamina - 2, player.GetStamina(StaminaType.Stamina));
				Assert.Equal(stamina - 2, Convert.ToInt32(((Dictionary<string, object>)me.Stamina["Stamina"])["qty"]));

				// the race against the stage's enemy: the player holds, lets go at the green light, and wins
				CarStatusController car = null;
				game.Until(() => (car = RaceManager.Instance.GetComponentsInChildren<CarStatusController>().FirstOrDefault(c => c.name == "CAR00")) != null);
				Assert.Equal(RaceMode.STORY, RaceManager.Instance.RaceMode);
				Assert.Equal(2, RaceManager.Instance.RacerInfoList.Count);
				// 300 frames run before the dash start, so the countdown has begun when the start
				// is held.
				PlayerLoop.RunFrames(300);
				// The seed is fixed just before the dash start. Both runs then draw the same
				// random sequence, which lets the lap times at the repeat be compared for
				// equality.
				UnityEngine.Random.InitState(3);
				GameRun.DashStart(hud);

				// the result: its stars, and the stage's 20 exp from the server; the stage's record on the server and in the game
				Transform result = hud.transform.Find("Result/Story");
				game.Until(() => result.gameObject.activeInHierarchy);
				Assert.True(UI.UIFsm.FsmVariables.BoolVariables.First(v => v.Name == "winRace").Value);
				game.Until(() => hud.transform.Find("Result/Ok").gameObject.activeInHierarchy);
				int stars = player.GetStageRank("a1s1");
				Assert.InRange(stars, 1, 3);
				// The number of lit stars equals the stage's rank.
				Assert.Equal(stars, Enumerable.Range(0, 3).Count(i => result.Find("Stars/Star" + i).gameObject.activeSelf));
				Assert.Equal("20", result.Find("Exp/Value").GetComponent<Text>().text);
				Assert.Equal(exp + 20, player.TotalExp);
				Assert.Equal(stars, Convert.ToInt32(((Dictionary<string, object>)((Dictionary<string, object>)me.Progress["a1"])["a1s1"])["rank"]));

				// Repeat: the stage is raced again on the same race and the same dice, its track's 2 laps as the first run's, and won;
				// its finish is taken as the first was, for another 20 exp
				int[] laps = hud.transform.Find("Bottom/LapRecord").GetComponent<LapRecordBox>().GetLapTimes();
				hud.transform.Find("Result/Repeat").GetComponent<Button>().onClick.Invoke();
				// The repeat has reset only once the result is hidden and the player's car is off
				// the goal at progress 0. Starting the dash earlier would race from the old
				// finish.
				game.Until(() => !result.gameObject.activeInHierarchy && !car.Goal && car.CarProgress == 0f);
				PlayerLoop.RunFrames(300);
				// This is the same seed at the same point as the first run, so the repeat should
				// reproduce the first run's laps exactly.
				UnityEngine.Random.InitState(3);
				GameRun.DashStart(hud);
				game.Until(() => result.gameObject.activeInHierarchy && hud.transform.Find("Result/Ok").gameObject.activeInHierarchy);
				Assert.Equal("02", hud.transform.Find("Top/TotalLap").GetComponent<Text>().text);
				// The first run recorded exactly two laps. Unused lap slots read 0.
				Assert.Equal(2, laps.Count(l => l > 0));
				Assert.Equal(laps, hud.transform.Find("Bottom/LapRecord").GetComponent<LapRecordBox>().GetLapTimes());
				// Each run posts the story race once and gets a 200, so there are exactly two
				// entries: the repeat did not skip the server.
				Assert.Equal(2, game.Server.Log.Count(l => l.StartsWith("POST /race/story/r1 200")));
				Assert.Equal(exp + 40, player.TotalExp);

				// ok: the end dialog, then the race menu; a1s2 is open now
				hud.transform.Find("Result/Ok").GetComponent<Button>().onClick.Invoke();
				game.Until(() => State == "StoryAfterRace");
				Assert.Equal(new[] { Twitchy.Localization.TwitchyDynamicLocalizer.Get("DLG_A1S1_END_1") }, PlayDialog(game));
				game.Until(() => State == "ActEventMenu");
				Assert.True(player.IsStageUnlock("a1s2"));
				ChooseAct(game);
				Assert.Equal(new[] { "a1s1", "a1s2" }, ListedStages());
			}
		}

		[Fact]
		public void TooLittleStaminaForAStageIsRefusedWithTheRefillMessage()
		{
			using (var game = new GameRun())
			{
				// One stamina is below the stage's cost of 2.
				var me = NewPlayer(game, p => ((Dictionary<string, object>)p.Stamina["Stamina"])["qty"] = 1);
				var stages = ReachStageMenu(game, me);
				GameRun.TapListItem(stages, 0);
				game.Until(() => PopupController.IsShowingPopup);
				var popup = PopupController.GetCurrentTopPupup();
				Assert.Contains(string.Format(Twitchy.Localization.TwitchyDynamicLocalizer.Get("STAMINA_NOT_ENOUGH"), Twitchy.Localization.TwitchyDynamicLocalizer.Get("Stamina")),
					popup.GetComponentsInChildren<Text>(true).Select(x => x.text));
				PlayerLoop.RunSeconds(1f);
				Assert.Equal("StageMenu", State);
				// The refusal happens before any request to the server.
				Assert.DoesNotContain(game.Server.Log, l => l.Contains("/race/story"));
			}
		}

		[Fact]
		public void TheStartDialogIsSkippedOnlyForAClearedStageWithTheSkipOptionOn()
		{
			using (var game = new GameRun())
			{
				// a1s2, which has a start dialog, cleared; the skip option on (as the option page saves it)
				var me = NewPlayer(game, p => p.Progress["a1"] = new Dictionary<string, object> { { "a1s1", new Dictionary<string, object> { { "rank", 2 } } }, { "a1s2", new Dictionary<string, object> { { "rank", 1 } } } });
				// The skip option is saved before the game boots, as the option page would save
				// it.
				GameLocalSaveManager.GetOptionData()["SKIP_DIALOG"] = true;
				GameLocalSaveManager.SaveOptionData();
				var stages = ReachStageMenu(game, me);
				bool dialogShown = false;
				SelectStageAndStart(game, stages, "a1s2");
				// The flag is ORed on every poll, so a dialog that appears and goes before InGame
				// is reached still counts as shown.
				game.Until(() => { dialogShown |= UI.GetPanelView(MainUIController.PanelViewID.Dialog) != null; return State == "InGame"; });
				Assert.False(dialogShown);

				// left (pause, yes), back on the stages with the option off: now the dialog plays before the race
				RaceStatusPanelView hud = null;
				game.Until(() => (hud = UI.GetPanelView(MainUIController.PanelViewID.RaceStatus) as RaceStatusPanelView) != null && hud.gameObject.activeSelf);
				PlayerLoop.RunSeconds(1f);
				hud.transform.Find("Top/PauseButton").GetComponent<Button>().onClick.Invoke();
				game.Until(() => PopupController.GetCurrentTopPupup() is ConfirmPopup);
				// The first button is the confirm popup's yes, which leaves the race.
				PopupController.GetCurrentTopPupup().InternalButtonAry[0].Btn.onClick.Invoke();
				game.Until(() => State == "ActEventMenu");
				GameLocalSaveManager.GetOptionData()["SKIP_DIALOG"] = false;
				GameLocalSaveManager.SaveOptionData();
				stages = ChooseAct(game);
				SelectStageAndStart(game, stages, "a1s2");
				game.Until(() => State == "StoryBeforeRace");
				Assert.Equal(new[] { Twitchy.Localization.TwitchyDynamicLocalizer.Get("DLG_A1S2_1") }, PlayDialog(game));
				game.Until(() => State == "InGame");
			}
		}

		[Fact]
		public void TheRaceCarSelectShowsTheCarsDataRefusesACarThatCannotRaceAndItsDetailPageShowsItsStats()
		{
			using (var game = new GameRun())
			{
				// a second car with no motor
				var me = NewPlayer(game, p =>
				{
					var spare = new Dictionary<string, object> { { "carId", "car_spare" }, { "name", "Spare" } };
					foreach (var partId in new[] { "sh_002", "c_001", "gr_001", "wh_001", "tr_001", "rr_001" })
					{
						var part = game.Server.GivePart(p.Id, partId);
						part["carId"] = "car_spare";
						// Roller parts go into the car's "frontroller" slot. Every other part goes
						// into the slot named by its partType.
						spare[(string)part["partType"] == "roller" ? "frontroller" : (string)part["partType"]] = part;
					}
					((List<object>)p.State["cars"]).Add(spare);
				});
				var stages = ReachStageMenu(game, me);
				var player = GameDataManager.PlayerDataManager;
				GameRun.TapListItem(stages, 0);
				var panel = Shown<CarSelect3DWorldPanel>(game, MainUIController.PanelViewID.CarSelect3DWorld);
				Func<Transform, string, string> value = (data, stat) => data.Find("Values/" + stat).GetComponent<Text>().text;
				Transform shown = panel.transform.Find("Body/Detail/CarData");
				var main = new CarSpecs(player.GetRaceCarData(player.MainCarId), GameDataManager.PartsDataManager.RaceStaticFactors);
				Assert.Equal(main.CarSpeed().ToString(), value(shown, "Speed"));
				// Weight is shown floored to a whole number.
				Assert.Equal(Mathf.FloorToInt(main.CarWeight()).ToString(), value(shown, "Weight"));

				// the spare car tapped in the world: its data; its select is refused with the code's message
				var cam = UnityEngine.Object.FindObjectOfType<CarSelect3DWorld>().GetComponentInChildren<Camera>();
				Action tapSpare = () =>
				{
					// the world lays the cars out from the origin in the list's order: the main car there, the spare beside it
					var car = UnityEngine.Object.FindObjectsOfType<CarSelect3DWorld_VisualCarObjInterface>().First(v => v.transform.position != Vector3.zero);
					// The tap is aimed at the spare's screen point, so the gesture hits that car
					// rather than the panel's centre.
					Input.mousePosition = cam.WorldToScreenPoint(car.transform.position);
					panel.GetComponentInChildren<TouchScript.Gestures.TapGesture>().Tap(Input.mousePosition);
					PlayerLoop.RunSeconds(0.5f);
				};
				tapSpare();
				var spareSpecs = new CarSpecs(player.GetRaceCarData("car_spare"), GameDataManager.PartsDataManager.RaceStaticFactors);
				// Weight is what tells the cars apart here, so the tap has taken effect once the
				// shown weight matches the spare's floored weight.
				game.Until(() => value(shown, "Weight") == Mathf.FloorToInt(spareSpecs.CarWeight()).ToString());
				panel.transform.Find("Body/Buttons/Select").GetComponent<Button>().onClick.Invoke();
				game.Until(() => PopupController.IsShowingPopup);
				Assert.Contains(Twitchy.Localization.TwitchyDynamicLocalizer.Get("CAT_NOT_RACEABLE"), PopupController.GetCurrentTopPupup().GetComponentsInChildren<Text>(true).Select(x => x.text));
				PopupController.RemoveTopPopup();
				PlayerLoop.RunSeconds(1f);
				Assert.DoesNotContain(game.Server.Log, l => l.Contains("/race/story"));

				// a second tap opens its detail page, with its stats; its select there shows the not-raceable pop panel
				tapSpare();
				var detail = Shown<RaceCarDetailPanel>(game, MainUIController.PanelViewID.RaceCarDetail);
				Assert.Equal("RaceCarDetail", State);
				Transform stats = detail.transform.Find("Body/CarData");
				Assert.Equal(spareSpecs.CarSpeed().ToString(), value(stats, "Speed"));
				Assert.Equal(Mathf.FloorToInt(spareSpecs.CarWeight()).ToString(), value(stats, "Weight"));
				detail.transform.Find("Body/Buttons/Select").GetComponent<Button>().onClick.Invoke();
				var refusal = Shown<ConfirmPopPanel>(game, MainUIController.PanelViewID.CarNotRaceablePopPanel);
				Assert.Equal(Twitchy.Localization.TwitchyDynamicLocalizer.Get("CAT_NOT_RACEABLE"), refusal.transform.Find("Message").GetComponent<Text>().text);
				Assert.DoesNotContain(game.Server.Log, l => l.Contains("/race/story"));
			}
		}
	}
}
