// Issue #6: the title page, sign-in and sign-up, the new player, the pre-main loading and the main page, against the
// game server stand-in.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class SignInTests : EngineTest
	{
		GameRun run;

		public override void Dispose()
		{
			if (run != null) run.Dispose();
			Facebook.Unity.FB.LogOut();
			base.Dispose();
		}

		static MainUIController UI { get { return MainUIController.Instance; } }
		static string State { get { return UI.UIFsm.ActiveStateName; } }
		static UIPanelView View(MainUIController.PanelViewID id) { return UI.GetPanelView(id); }
		static bool Shown(MainUIController.PanelViewID id) { var v = View(id); return v != null && v.IsPanelShown; }
		static void Tap(Button b) { b.onClick.Invoke(); }
		static void Tap(Component c, string path) { Tap(c.transform.Find(path).GetComponent<Button>()); }
		static PopupPanel Popup { get { return PopupController.GetCurrentTopPupup(); } }
		static string PopupText { get { return Popup.transform.Find("Text").GetComponent<Text>().text; } }
		static void Until(System.Func<bool> condition) { Assert.True(GameRun.RunUntil(condition)); }
		static void Settle() { PlayerLoop.RunFrames(30); }

		// Boots from StartUp and waits for the title page.
		void ReachTitle()
		{
			run = new GameRun();
			Assert.True(run.Boot());
			if (UI == null) Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/MainUI"));
			Until(() => UI != null && UI.UIFsm != null && State == "Title" && Shown(MainUIController.PanelViewID.Title));
		}

		// Taps a panel's button by its place in the panel's button list.
		static void TapPanel(MainUIController.PanelViewID id, int idx) { Tap(View(id).ButtonList[idx]); }

		// Answers the privacy and terms prompt, if it shows, with "agree".
		static void AgreeToTerms()
		{
			Settle();
			if (PopupController.IsShowingPopup && Popup is SelectionPopup) { Tap(Popup, "Buttons/Yes"); Settle(); }
		}

		static void Choose(int option)
		{
			var grid = Popup.transform.Find("Options/Grid");
			Tap(grid.GetChild(option).GetComponent<OptionCell>().CellButton);
			Settle();
		}

		[Fact]
		public void TitleStartWithoutCredentialOffersNewGameAndReachesTheNewPlayerFlow()
		{
			ReachTitle();
			Assert.False(GameLocalSaveManager.HasPlayerCredential());

			TapPanel(MainUIController.PanelViewID.Title, 0);
			AgreeToTerms();
			Assert.Equal(GlobalSettings.tosVersion, GameLocalSaveManager.GetPlayerLocalData("TOS_VERSION"));
			Assert.IsType<SelectionPopup>(Popup);
			Choose(0);   // NEW_GAME
			Until(() => State == "NewPlayerChooseName");
		}
	}
}
