// The UI root (MainUI) with its page machine, panels and popups.
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class PageFlowTests : EngineTest
	{
		static MainUIController ui;

		// The game as the player starts it: StartUp loads the game data, then brings up the UI root from its prefab,
		// whose page machine starts on the next frame, on the title page.
		static MainUIController Boot(GameRun run)
		{
			Assert.True(run.Boot());
			// Two frames are needed because the page machine only starts on the frame after the UI
			// root is created.
			PlayerLoop.RunFrames(2);
			return ui = MainUIController.Instance;
		}

		// ... and a player past the tutorial signed in from the title, on the main page with the menu pair (its back button works).
		static MainUIController SignIn(GameRun run)
		{
			RaceModeTests.ReachMain(run);
			return ui = MainUIController.Instance;
		}

		static UIPanelView View(MainUIController.PanelViewID id) { return ui.GetPanelView(id); }
		/// <summary>
		/// The path is looked up under c's own transform, so the tap skips hit-testing and any
		/// popup or dim background covering the button.
		/// </summary>
		static void Tap(Component c, string path) { c.transform.Find(path).GetComponent<Button>().onClick.Invoke(); }
		// the device's back key, which the menu pair hands to MainUIController.HandleOnClickBackButton; it acts once the
		// tutorial is done
		static void Back() { Input.Press(KeyCode.Escape); PlayerLoop.Frame(); Input.Release(KeyCode.Escape); }

		[Fact]
		public void PagesEnterLeaveAndGoBackAlongTheViewSequence()
		{
			using var run = new GameRun();
			SignIn(run);
			// The first page enters and the second leaves. Creating the submission is enough to
			// queue it, so the test keeps no reference to it.
			new ChangePanelSubmission(MainUIController.PageEnum.Loading, MainUIController.PageEnum.Main);
			PlayerLoop.RunFrames(30);
			Assert.True(View(MainUIController.PanelViewID.Loading).IsPanelShown);
			var infoBar = View(MainUIController.PanelViewID.PlayerInfo);
			// The info bar is a static view, so a page change around it must not replay its enter
			// animation or move its "Full" part off its rest position.
			Assert.False(infoBar.IsPlayingEnterPanelAnimation);
			Assert.Equal(Vector3.zero, infoBar.transform.Find("Full").localPosition);

			new ChangePanelSubmission(MainUIController.PageEnum.NumberPopPanel, MainUIController.PageEnum.Loading);
			PlayerLoop.RunFrames(30);
			Assert.Null(View(MainUIController.PanelViewID.Loading));
			Assert.True(View(MainUIController.PanelViewID.NumberPopPanel).IsPanelShown);

			// a view that leaves on the back button (an internal one hands it to its page's action instead): back leaves
			// all but the static views, and returns to the main page
			new ChangePanelSubmission(MainUIController.PageEnum.Loader, MainUIController.PageEnum.NumberPopPanel);
			PlayerLoop.RunFrames(30);
			Assert.True(View(MainUIController.PanelViewID.Loader).IsPanelShown);
			// Back removes the dim background along with the pages. The info bar stays because it
			// is static.
			Back();
			PlayerLoop.RunFrames(30);
			Assert.Null(View(MainUIController.PanelViewID.Loader));
			Assert.Null(View(MainUIController.PanelViewID.NumberPopPanel));
			Assert.Null(View(MainUIController.PanelViewID.PopPanelDimBackground));
			Assert.NotNull(View(MainUIController.PanelViewID.PlayerInfo));
			Assert.Equal("Main", ui.UIFsm.ActiveStateName);
		}

		[Fact]
		public void PopupsAnswerQueueAndCloseWithTheBackButton()
		{
			using var run = new GameRun();
			SignIn(run);
			var answers = new List<PopupPanel.ResponseEnum>();
			// With Queue, the confirm waits hidden until the message is answered, so the dim
			// background is shared and only the top popup shows.
			var message = PopupController.AddMessagePopup("TITLE", "HELLO", "", PopupController.PopupActionEnum.Queue, r => answers.Add(r));
			var confirm = PopupController.AddConfirmPopup("TITLE", "SURE", "YES", "NO", PopupController.PopupActionEnum.Queue, r => answers.Add(r));
			PlayerLoop.RunFrames(10);
			Assert.Same(message, PopupController.GetCurrentTopPupup());
			Assert.NotNull(PopupController.GetDimBackground());
			Assert.False(confirm.gameObject.activeSelf);

			Tap(message, "Buttons/Ok");
			PlayerLoop.RunFrames(10);
			Assert.Same(confirm, PopupController.GetCurrentTopPupup());
			Tap(confirm, "Buttons/No");
			PlayerLoop.RunFrames(10);
			// The answers arrive in the order the popups were shown, one for each tap.
			Assert.Equal(new[] { PopupPanel.ResponseEnum.Ok, PopupPanel.ResponseEnum.No }, answers);
			Assert.False(PopupController.IsShowingPopup);

			PopupController.AddTextInputPopup("TITLE", "NAME", "YES", "NO");
			PlayerLoop.RunFrames(10);
			// Closing the text input with back adds nothing to answers, because it has no response
			// handler here.
			GameRun.TapBack();	// the top menu's back button
			PlayerLoop.RunFrames(10);
			Assert.False(PopupController.IsShowingPopup);
			Assert.Null(PopupController.GetDimBackground());

			// a reward list (an advance popup) answers Ok with its one button
			ItemListPopup rewards = null;
			// The next line dereferences rewards, so this callback must run before AddItemPopup
			// returns.
			PopupController.AddItemPopup(new List<object> { new Dictionary<string, object> { { "type", "coins" }, { "qty", 300 } } }, "REWARD", p => rewards = p);
			rewards.onResponded += r => answers.Add(r);
			PlayerLoop.RunFrames(10);
			Assert.Same(rewards, PopupController.GetCurrentTopPupup());
			// The item's qty of 300 shows as "x300" on its cell.
			Assert.Equal("x300", rewards.GetComponentsInChildren<PartItemCell>().Single().Text);
			Tap(rewards, "Buttons/No");

			// a page's ChangeImageColor opens the colour picker on the image's colour, and paints it with the picked one
			var swatch = new GameObject("Swatch").AddComponent<Image>();
			swatch.color = Color.red;
			// Paint is reached only through the global PAINT event. Its FINISHED transition sends
			// the machine to Title once ChangeImageColor is done, as checked below.
			ui.UIFsm.Fsm.AddState(new FsmState("Paint") {
				Actions = new FsmStateAction[] { new ChangeImageColor { targetImage = swatch } },
				Transitions = new[] { new FsmTransition("FINISHED", "Title") } });
			// GlobalTransitions is an array, so the new transition is appended to a copy and the
			// copy is assigned back.
			ui.UIFsm.Fsm.GlobalTransitions = ui.UIFsm.Fsm.GlobalTransitions.Append(new FsmTransition("PAINT", "Paint")).ToArray();
			ui.UIFsm.Fsm.Event("PAINT");
			PlayerLoop.RunFrames(10);
			var picker = (ColorPickerPopup)PopupController.GetCurrentTopPupup();
			Assert.Equal(Color.red, picker.transform.Find("Original").GetComponent<Image>().color);
			// A hue of 1/3 is 120 degrees. With red's full saturation and value kept, that gives
			// pure green (0, 1, 0), which the swatch check below allows for.
			picker.transform.Find("Picker/Hue").GetComponent<Slider>().value = 1f / 3f;
			Tap(picker, "Buttons/Yes");
			PlayerLoop.RunFrames(10);
			// The third Ok comes from the reward list's button, even though the button is named
			// No. The text input and the picker add nothing, since neither reports to this list.
			Assert.Equal(new[] { PopupPanel.ResponseEnum.Ok, PopupPanel.ResponseEnum.No, PopupPanel.ResponseEnum.Ok }, answers);
			Assert.True(swatch.color.g > 0.99f && swatch.color.r < 0.01f && swatch.color.b < 0.01f);
			Assert.Equal("Title", ui.UIFsm.ActiveStateName);

			// a selection answers with the option tapped, and stays until closed
			var selection = (SelectionPopup)PopupController.AddPopup(new Dictionary<string, object> { { "TYPE", "Selection" }, { "TITLE", "SORT" }, { "OPTIONS", new List<string> { "RPM", "POWER" } } });
			int picked = -1;
			// onSelected is set before any frame runs, so no tap can be missed.
			selection.onSelected = i => picked = i;
			PlayerLoop.RunFrames(10);
			// Option 1 is "POWER". It answers during the tap with no frame needed, and the popup
			// stays open until back closes it.
			selection.GetComponentsInChildren<OptionCell>()[1].GetComponent<Button>().onClick.Invoke();
			Assert.Equal(1, picked);
			GameRun.TapBack();
			PlayerLoop.RunFrames(10);
			Assert.False(PopupController.IsShowingPopup);
		}

		// A grouped page action written as the game's are (CustomizeAction, NewPlayerChooseNameAction): the group's first
		// state adds the page the group shares, the page's view hands its back button to pageBacked, and the action
		// moves on with changeGroupAction (inside the group) or changeAction (out of it).
		class GroupPageAction : TwitchyGroupedAction
		{
			public MainUIController.PageEnum sharedPage;
			/// <summary>
			/// The shared page is added only on the group's first state; later states in the group
			/// find it already there.
			/// </summary>
			protected override void groupFirstPageEntering() { addGroupPage(sharedPage); base.groupFirstPageEntering(); }
			/// <summary>
			/// The page's view exists only after base.firstPageEntering has added it, which is why
			/// its back button is rerouted to pageBacked after that call.
			/// </summary>
			protected override void firstPageEntering() { base.firstPageEntering(); MainUIController.Instance.GetPanelView(MainUIController.Instance.PageDetails[startingPage].Last()).OnClickBackButton = pageBacked; }
			/// <summary>
			/// Index 0 of groupInternalEvents is NEXT, which takes Loading to Count inside the
			/// group.
			/// </summary>
			public void Next() { changeGroupAction(0); }
			public void Leave(string eventName) { changeAction(eventName); }
		}

		[Fact]
		public void PageActionsEnterTheirPagesAndMoveTheMachineInsideAndOutOfTheirGroup()
		{
			using var run = new GameRun();
			SignIn(run);
			// Group membership is by state name, so these names must match the states added below.
			// Leaving to any other state counts as leaving the group.
			var group = new[] { "Loading", "Count" };
			var events = new[] { new FsmEvent("NEXT"), new FsmEvent("BACK") };
			var loading = new GroupPageAction { startingPage = MainUIController.PageEnum.Loading, sharedPage = MainUIController.PageEnum.Loader, groupStatesNames = group, groupInternalEvents = events };
			// Only Count has a back event. BACK returns it to Loading, and the shared page stays
			// because both states are in the group.
			var count = new GroupPageAction { startingPage = MainUIController.PageEnum.NumberPopPanel, sharedPage = MainUIController.PageEnum.Loader, groupStatesNames = group, groupInternalEvents = events, back = events[1] };
			var fsm = ui.UIFsm.Fsm;
			fsm.AddState(new FsmState("Loading") { Actions = new FsmStateAction[] { loading }, Transitions = new[] { new FsmTransition("NEXT", "Count") } });
			fsm.AddState(new FsmState("Count") { Actions = new FsmStateAction[] { count }, Transitions = new[] { new FsmTransition("BACK", "Loading") } });
			fsm.GlobalTransitions = fsm.GlobalTransitions.Append(new FsmTransition("LOAD", "Loading")).ToArray();

			// entering the group from the main page: its first page and the group's shared page
			ui.MoveToAction("LOAD");
			PlayerLoop.RunFrames(30);
			Assert.Equal("Loading", ui.UIFsm.ActiveStateName);
			Assert.True(View(MainUIController.PanelViewID.Loading).IsPanelShown);
			var shared = View(MainUIController.PanelViewID.Loader);
			Assert.True(shared.IsPanelShown);

			// inside the group the action's own page leaves and the shared one stays, forth and back
			loading.Next();
			PlayerLoop.RunFrames(30);
			Assert.Equal("Count", ui.UIFsm.ActiveStateName);
			Assert.Null(View(MainUIController.PanelViewID.Loading));
			Assert.True(View(MainUIController.PanelViewID.NumberPopPanel).IsPanelShown);
			Back();
			PlayerLoop.RunFrames(30);
			Assert.Equal("Loading", ui.UIFsm.ActiveStateName);
			Assert.Null(View(MainUIController.PanelViewID.NumberPopPanel));
			Assert.True(View(MainUIController.PanelViewID.Loading).IsPanelShown);
			Assert.Same(shared, View(MainUIController.PanelViewID.Loader));

			// out of the group, the shared page leaves with the action's own
			loading.Leave("RESTART");
			PlayerLoop.RunFrames(30);
			Assert.Equal("Title", ui.UIFsm.ActiveStateName);
			Assert.Null(View(MainUIController.PanelViewID.Loading));
			Assert.Null(View(MainUIController.PanelViewID.Loader));
		}

		[Fact]
		public void TheLoadingAndDialogPanelsShowTheirWorkAndClose()
		{
			using var run = new GameRun();
			Boot(run);
			bool loaderShown = false, loaderGone = false;
			// The callback fires once the loader is shown. Boot is enough here because no sign-in
			// is involved.
			ui.AddLoaderPage(null, () => loaderShown = true);
			PlayerLoop.RunFrames(10);
			Assert.True(loaderShown);
			ui.RemoveLoaderPage(() => loaderGone = true);
			PlayerLoop.RunFrames(10);
			Assert.True(loaderGone);
			Assert.Null(View(MainUIController.PanelViewID.Loader));

			// This submission enters the page without leaving any other.
			ChangePanelSubmission.NewEnterPanelSubmission(MainUIController.PageEnum.Loading);
			PlayerLoop.RunFrames(10);
			var loading = (LoadingPanelView)View(MainUIController.PanelViewID.Loading);
			loading.SetLoadingText("DATA");
			// The percentage is a 0–1 fraction and goes straight to the slider: 0.5 stays 0.5.
			loading.SetLoadingPercentage(0.5f);
			Assert.Equal("DATA", loading.txt_loading.text);
			Assert.Equal(0.5f, loading.slr_loading.value);

			ChangePanelSubmission.NewEnterPanelSubmission(MainUIController.PageEnum.Dialog);
			PlayerLoop.RunFrames(10);
			var dialog = (DialogPanel)View(MainUIController.PanelViewID.Dialog);
			bool ended = false;
			dialog.SetDialog(new List<object> {
				new Dictionary<string, object> { { "SPEAK", "FIRST_LINE" } },
				new Dictionary<string, object> { { "SPEAK", "SECOND_LINE" } } });
			// The end callback must queue the Dialog page's leave itself; without it the page
			// would still be there at the check below.
			dialog.PlayDialog(() => { ended = true; ChangePanelSubmission.NewLeavePanelSubmission(MainUIController.PageEnum.Dialog); });
			PlayerLoop.RunFrames(60);
			Assert.Equal("FIRST_LINE", dialog.transform.Find("Speak").GetComponent<Text>().text);
			Tap(dialog, "Next");
			PlayerLoop.RunFrames(60);
			Assert.Equal("SECOND_LINE", dialog.transform.Find("Speak").GetComponent<Text>().text);
			Tap(dialog, "Next");
			PlayerLoop.RunFrames(30);
			Assert.True(ended);
			Assert.Null(View(MainUIController.PanelViewID.Dialog));
		}
	
		[Fact]
		public void TheInfoBarAndTopMenuShowThePlayersValuesAndFollowTheirChanges()
		{
			using var run = new GameRun();
			Boot(run);
			// the player as the server's sign-in sends it; tickets counted a minute ago, refilling one every ten minutes
			string Time(double seconds) { return System.DateTime.UtcNow.AddSeconds(seconds).ToString("yyyy-MM-dd HH:mm:ss.fff"); }
			// The count runs to at most 10 and refills one ticket every 600 s, and was last
			// counted 60 s ago. That leaves 600 − 60 = 540 s, nine minutes, to the next ticket.
			Dictionary<string, object> Ticket(int qty) { return new Dictionary<string, object> { { "qty", qty }, { "max", 10 }, { "interval", 600 }, { "lastUpdate", Time(-60) }, { "serverTime", Time(0) } }; }
			Dictionary<string, object> Tickets(int stamina) { return new Dictionary<string, object> { { "Stamina", Ticket(stamina) }, { "EventKey", Ticket(1) }, { "PVCTicket", Ticket(2) } }; }
			Dictionary<string, object> Info(int coins, int exp) { return new Dictionary<string, object> { { "playerId", "P1" }, { "name", "RACER" }, { "avatarId", "a01" }, { "carId", "" },
				{ "coins", coins }, { "gems", 35 }, { "giftPoints", 0 }, { "exp", exp }, { "tutorialDone", true }, { "friendLimit", 20 }, { "playDays", 1 } }; }
			var player = GameDataManager.PlayerDataManager;
			player.SetStartingData(new Dictionary<string, object> { { "info", Info(1200, 40) }, { "stamina", Tickets(3) }, { "limits", new Dictionary<string, object>() },
				{ "materials", new List<object>() }, { "fragments", new List<object>() }, { "parts", new List<object>() }, { "cars", new List<object>() } });

			// the menu pair, filled from the player's data as the loading before the main page fills it
			ChangePanelSubmission.NewEnterPanelSubmission(MainUIController.PageEnum.MenuPair);
			// The views only exist after the submission has been handled on the following frames.
			PlayerLoop.RunFrames(2);
			var bar = (PlayerInfoBar)View(MainUIController.PanelViewID.PlayerInfo);
			MainUIController.MenuPair.SetPlayerInfo(bar);
			ui.SetMenuShortcut((MenuShortcut)View(MainUIController.PanelViewID.ShortcutMenu));
			bar.UpdatePlayerName(player.PlayerName);
			bar.UpdataPlayerCurrency(player.GetCurrency(StoreDataManager.Currency.coins), player.GetCurrency(StoreDataManager.Currency.gems));
			player.ExpToLevelData(player.TotalExp, out int level, out int exp, out int maxExp);
			bar.UpdataPlayerExp(level, exp, maxExp);
			ui.CurrentDisplayedRaceGroup = RaceMode.TOUR;
			ui.SetMenuTitle("SHOP");
			PlayerLoop.RunFrames(30);

			string Value(string path) { return bar.transform.Find(path).GetComponent<Text>().text; }
			Assert.Equal("RACER", Value("Full/PlayerName"));
			Assert.Equal("1200", Value("Full/Coin"));
			Assert.Equal("LV.1", Value("Mini/Level"));
			// The energy label reads as qty/max: 3 of 10.
			Assert.Equal("3/10", Value("Full/Energy"));
			Assert.Matches(@"^09:\d\d$", Value("Full/ReplenishTime"));
			Assert.Equal("Shop", ui.TitleBoxString);

			// a race's reward, as the server reports it, and a purchase of gems
			player.UpdateInfo(Info(1500, 375));
			player.AddCurrency(StoreDataManager.Currency.gems, 5);
			player.UpdateStamina(Tickets(10));
			PlayerLoop.RunFrames(5);
			Assert.Equal("1500", Value("Full/Coin"));
			Assert.Equal("40", Value("Full/Gem"));
			// With 375 exp, the game's level data puts the player a quarter of the way through
			// level 3.
			Assert.Equal("LV.3", Value("Mini/Level"));
			Assert.Equal(0.25f, bar.expBar.value, 3);
			Assert.Equal("10/10", Value("Full/Energy"));
			// With qty equal to max (10/10), nothing is refilling, so the replenish time is blank.
			Assert.Equal("", Value("Full/ReplenishTime"));
		}
	}
}
