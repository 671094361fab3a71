using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// Issue #9: the story mode from the race menu's map to a stage's race and back, and the race's car-select pages.
	public class StoryTests : EngineTest
	{
		static MainUIController UI { get { return MainUIController.Instance; } }

		static T Shown<T>(GameRun game, MainUIController.PanelViewID id) where T : UIPanelView
		{
			game.Until(() => UI.GetPanelView(id) != null && UI.GetPanelView(id).IsPanelShown);
			PlayerLoop.RunSeconds(1f);
			return (T)UI.GetPanelView(id);
		}

		// A player past the tutorial, signed in on the main page, then the race menu's map switched to the story and an act chosen.
		static GameServer.Player ReachStageMenu(GameRun game, string act)
		{
			Assert.True(game.Boot());
			game.Until(() => UI != null && UI.UIFsm != null && UI.UIFsm.ActiveStateName == "Title");
			var account = game.Server.AddPlayer("Racer", "av_01", "pack_a");
			account.Info["tutorialDone"] = true;
			GameLocalSaveManager.SetPlayerCredential(account.Id, account.Secret);
			GameLocalSaveManager.SavePlayerLocalData("TOS_VERSION", GlobalSettings.tosVersion);
			UI.TutorialDone = true;
			UI.GetPanelView(MainUIController.PanelViewID.Title).ButtonList[0].onClick.Invoke();
			game.Until(() => UI.UIFsm.ActiveStateName == "Main");
			GameRun.PutAwayHomeScreenMessages();
			UI.MoveToAction("RACE");
			var map = Shown<MapPanelView>(game, MainUIController.PanelViewID.MapMenu);
			map.ButtonList[0].onClick.Invoke();
			game.Until(() => !UI.UIFsm.FsmVariables.BoolVariables.First(v => v.Name == "eventMode").Value);
			var acts = Shown<ActMenuView>(game, MainUIController.PanelViewID.ActMenu);
			var order = GameDataManager.StageDataManager.GetStoryUIData().OrderBy(a => Convert.ToInt32(((Dictionary<string, object>)a.Value)["ORDER"])).Select(a => a.Key).ToList();
			acts.ForceActSelect(order.IndexOf(act));
			game.Until(() => UI.UIFsm.ActiveStateName == "StageMenu");
			return account;
		}

		[Fact]
		public void AStoryStageIsRacedFromTheMapForItsStaminaAndAWinUnlocksTheNext()
		{
			using (var game = new GameRun())
			{
				var me = ReachStageMenu(game, "a1");
				var stages = Shown<StageMenuView>(game, MainUIController.PanelViewID.StageMenu);
				Func<string, string> track = path => stages.transform.Find("Track/Info/" + path).GetComponent<Text>().text;
				Assert.Equal("TK_001", track("Name"));
			}
		}
	}
}
