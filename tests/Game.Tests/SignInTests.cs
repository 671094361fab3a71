// The title page, sign-in and sign-up, the new player, the pre-main loading and the main page, against the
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
			// run stays null when a test fails before ReachTitle.
			if (run != null) run.Dispose();
			// The Facebook login is not part of the run, so it is logged out here to keep one
			// test's user out of the next.
			Facebook.Unity.FB.LogOut();
			base.Dispose();
		}

		static MainUIController UI { get { return MainUIController.Instance; } }
		static string State { get { return UI.UIFsm.ActiveStateName; } }
		static UIPanelView View(MainUIController.PanelViewID id) { return UI.GetPanelView(id); }
		static bool Shown(MainUIController.PanelViewID id) { var v = View(id); return v != null && v.IsPanelShown; }
		static void Tap(Button b) { b.onClick.Invoke(); }
		/// <summary>
		/// The path is relative to the component's transform.
		/// </summary>
		static void Tap(Component c, string path) { Tap(c.transform.Find(path).GetComponent<Button>()); }
		/// <summary>
		/// The popup on top, the one taps go to.
		/// </summary>
		static PopupPanel Popup { get { return PopupController.GetCurrentTopPupup(); } }
		static string PopupText { get { return Popup.transform.Find("Text").GetComponent<Text>().text; } }
		// Runs until the condition holds; else fails with the page state and the exceptions the game logged.
		void Until(System.Func<bool> condition)
		{
			// RunUntil returns false when the condition never held.
			if (GameRun.RunUntil(condition)) return;
			string log;
			// Only lines holding "Exception" are kept, each cut to its first four lines, with
			// repeats dropped, so the failure message stays short.
			lock (run.Log) log = string.Join("\n", run.Log.Where(l => l.Contains("Exception")).Select(l => l.Split('\n').Take(4).Aggregate((a, b) => a + "\n" + b)).Distinct());
			Assert.Fail("Still in " + (UI != null ? State : "no UI") + "; last logged:\n" + log);
		}
		/// <summary>
		/// Thirty frames give taps and popups time to take effect.
		/// </summary>
		static void Settle() { PlayerLoop.RunFrames(30); }

		// Boots from StartUp and waits for the title page.
		void ReachTitle()
		{
			// Each test boots its own run, which Dispose ends.
			run = new GameRun();
			Assert.True(run.Boot());
			Until(() => UI != null && UI.UIFsm != null && State == "Title" && Shown(MainUIController.PanelViewID.Title));
		}

		// Taps a panel's button by its place in the panel's button list.
		static void TapPanel(MainUIController.PanelViewID id, int idx) { Tap(View(id).ButtonList[idx]); }

		// Answers the privacy and terms prompt, if it shows, with "agree".
		internal static void AgreeToTerms()
		{
			Settle();
			// The prompt shows only while the stored terms version is not the current one, so
			// nothing is tapped when it is absent.
			if (PopupController.IsShowingPopup && Popup is SelectionPopup) { Tap(Popup, "Buttons/Yes"); Settle(); }
		}

		internal static void Choose(int option)
		{
			var grid = Popup.transform.Find("Options/Grid");
			// The option is the cell's place in the popup's grid.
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
			// Agreeing stores the current terms version, which is what keeps the prompt away
			// later.
			Assert.Equal(GlobalSettings.tosVersion, GameLocalSaveManager.GetPlayerLocalData("TOS_VERSION"));
			// After the terms, the start choice comes as a second selection popup.
			Assert.IsType<SelectionPopup>(Popup);
			Choose(0);   // NEW_GAME
			Until(() => State == "NewPlayerChooseName");
		}

		[Fact]
		public void TitleStartWithAStoredCredentialLogsIn()
		{
			ReachTitle();
			var player = run.Server.AddPlayer("Kai", "av_02", "pack_a");
			GameLocalSaveManager.SetPlayerCredential(player.Id, player.Secret);
			// With the current terms version stored, the terms prompt does not show and the tap
			// goes straight to sign-in.
			GameLocalSaveManager.SavePlayerLocalData("TOS_VERSION", GlobalSettings.tosVersion);

			TapPanel(MainUIController.PanelViewID.Title, 0);
			Until(() => State != "Title");
			Assert.Equal("PreMainLoading", State);
			Assert.Equal("Kai", GameDataManager.PlayerDataManager.PlayerName);
			Assert.Equal(player.FriendCode, GameLocalSaveManager.LoadFriendCode());
			// An empty session secret means no session; comparing with null then fails the assert
			// instead of throwing from the dictionary lookup.
			Assert.Equal(player.Id, ServerCommManager.GetSessionSecret() == "" ? null : run.Server.Sessions[ServerCommManager.GetSessionSecret()]);
		}

		static string Text(Component c, string path) { return c.transform.Find(path).GetComponent<Text>().text; }

		[Fact]
		public void PreMainLoadingFillsThePlayerDataSetsUpTheCarLoadsEventsAndReachesTheMainPage()
		{
			ReachTitle();
			var player = run.Server.AddPlayer("Kai", "av_02", "pack_b");
			GameLocalSaveManager.SetPlayerCredential(player.Id, player.Secret);
			GameLocalSaveManager.SavePlayerLocalData("TOS_VERSION", GlobalSettings.tosVersion);
			// Read from the server's player info before sign-in; Convert because the values are
			// held as object.
			int coins = System.Convert.ToInt32(player.Info["coins"]), gems = System.Convert.ToInt32(player.Info["gems"]);
			TapPanel(MainUIController.PanelViewID.Title, 0);
			Until(() => State == "PreMainLoading");

			// the page machine's variables, from the player's data at sign-in
			var variables = UI.UIFsm.FsmVariables;
			Assert.Equal("Kai", variables.StringVariables.First(v => v.Name == "playerName").Value);
			Assert.Equal("av_02", variables.StringVariables.First(v => v.Name == "avatarId").Value);
			Assert.Equal(coins, variables.IntVariables.First(v => v.Name == "playerCoins").Value);
			Assert.Equal(gems, variables.IntVariables.First(v => v.Name == "playerGems").Value);

			Until(() => State == "Main");
			// the main car, the player info bar and the events
			Assert.Equal("Red Arrow", CarRoomController.Instance.CustomModelCar.carName);
			var infoBar = View(MainUIController.PanelViewID.PlayerInfo);
			Assert.Equal("Kai", Text(infoBar, "Full/PlayerName"));
			// Contains, so the check holds whatever else the label shows beside the number.
			Assert.Contains(coins.ToString(), Text(infoBar, "Full/Coin"));
			Assert.Contains("a1", GameDataManager.StageDataManager.GetCurrentEventIds());
			Assert.Contains("GET /player/events 200", run.Server.Log);
			Assert.True(GameDataManager.PlayerDataManager.HasDailyBonus());   // the day's bonus, waiting on the main page
		}

		// The account code: player id and the 10-character secret, typed in the login popup.
		void EnterAccountCode(string playerId, string secret)
		{
			// Button 4 on the title opens the account code login.
			TapPanel(MainUIController.PanelViewID.Title, 4);
			AgreeToTerms();
			var login = Assert.IsType<LoginPopup>(Popup);
			login.transform.Find("PlayerId").GetComponent<InputField>().text = playerId;
			login.transform.Find("SecretCode").GetComponent<InputField>().text = secret;
			Tap(login, "Buttons/Yes");
		}

		[Fact]
		public void AccountCodeLoginAcceptsTheRightPairAndRefusesAWrongOrMisSizedOne()
		{
			ReachTitle();
			var player = run.Server.AddPlayer("Mina", "av_01", "pack_b");
			string incorrect = Twitchy.Localization.TwitchyDynamicLocalizer.Get("AC_SECRET_INCORRECT");

			// "SHORT" is not 10 characters and is refused at once, with no wait for the server.
			EnterAccountCode(player.Id, "SHORT");
			Settle();
			Assert.Equal(incorrect, PopupText);
			Tap(Popup, "Buttons/Ok");     // back to the login popup
			Settle();
			Assert.IsType<LoginPopup>(Popup);
			Tap(Popup, "Buttons/No");
			Settle();

			// Ten characters, so this one passes the size check and goes to the server, which
			// refuses it.
			EnterAccountCode(player.Id, "WRONGWRONG");
			// The login popup is left out of the wait, so it ends only when the server's refusal
			// shows, not while the login popup is still up.
			Until(() => Popup is ConfirmPopup && !(Popup is LoginPopup));   // the server's refusal, with retry or cancel
			Tap(Popup, "Buttons/No");
			Settle();
			Assert.Equal(incorrect, PopupText);
			// A refused code leaves no credential stored.
			Assert.False(GameLocalSaveManager.HasPlayerCredential());
			Tap(Popup, "Buttons/Ok");
			Settle();
			Tap(Popup, "Buttons/No");
			Settle();

			EnterAccountCode(player.Id, player.Secret);
			Until(() => PopupController.IsShowingPopup && Popup is MessagePopup);
			Assert.Equal(Twitchy.Localization.TwitchyDynamicLocalizer.Get("RESET_AC_SUCCESS"), PopupText);
			Assert.Equal(player.Id, (string)GameLocalSaveManager.GetPlayerCredential()["playerId"]);
		}

		[Fact]
		public void FacebookLoginWhileFacebookIsLoggedOutStaysOnTheTitle()
		{
			ReachTitle();
			// Button 5 on the title is the Facebook login.
			TapPanel(MainUIController.PanelViewID.Title, 5);
			AgreeToTerms();
			// The loader going away marks the end of the sign-in attempt.
			Until(() => View(MainUIController.PanelViewID.Loader) == null);
			Assert.Equal("Title", State);
			Assert.False(GameLocalSaveManager.HasFacebookAccess());
			// An empty session secret: no session was made.
			Assert.Equal("", ServerCommManager.GetSessionSecret());
		}

		[Fact]
		public void ResetPromptsClearTheDownloadsOrTheAccountAndRestartTheMachine()
		{
			ReachTitle();
			// The boot records the bundles it installs in the update history.
			Assert.NotEmpty(GameLocalSaveManager.GetUpdateHistory());   // the boot's installed bundles

			TapPanel(MainUIController.PanelViewID.Title, 3);     // reset the downloads
			Settle();
			Assert.Equal(Twitchy.Localization.TwitchyDynamicLocalizer.Get("RESET_DLC_WARNING"), PopupText);
			Tap(Popup, "Buttons/Yes");
			// After the reset the page machine restarts and comes back to the title.
			Until(() => State == "Title" && Shown(MainUIController.PanelViewID.Title));
			Assert.Empty(GameLocalSaveManager.GetUpdateHistory());

			// the account: a stored credential is replaced by the one the player types
			var old = run.Server.AddPlayer("Old", "av_01", "pack_a");
			var other = run.Server.AddPlayer("Other", "av_03", "pack_b");
			GameLocalSaveManager.SetPlayerCredential(old.Id, old.Secret);
			GameLocalSaveManager.SaveFriendCode(old.FriendCode);
			// With a credential stored, button 4 first warns that the account will be replaced.
			TapPanel(MainUIController.PanelViewID.Title, 4);
			AgreeToTerms();
			Assert.Equal(Twitchy.Localization.TwitchyDynamicLocalizer.Get("RESET_AC_WARNING"), PopupText);
			Tap(Popup, "Buttons/Yes");
			Settle();
			var login = Assert.IsType<LoginPopup>(Popup);
			login.transform.Find("PlayerId").GetComponent<InputField>().text = other.Id;
			login.transform.Find("SecretCode").GetComponent<InputField>().text = other.Secret;
			Tap(login, "Buttons/Yes");
			Until(() => PopupController.IsShowingPopup && Popup is MessagePopup);
			Assert.Equal(other.Id, (string)GameLocalSaveManager.GetPlayerCredential()["playerId"]);
			// The friend code is replaced along with the credential.
			Assert.Equal(other.FriendCode, GameLocalSaveManager.LoadFriendCode());
		}

		// From the title, with no credential: start, agree, "new game".
		void StartNewGame()
		{
			ReachTitle();
			TapPanel(MainUIController.PanelViewID.Title, 0);
			AgreeToTerms();
			Choose(0);
			Until(() => State == "NewPlayerChooseName" && Shown(MainUIController.PanelViewID.FirstNameSelect));
		}

		static void EnterName(string name)
		{
			var panel = View(MainUIController.PanelViewID.FirstNameSelect);
			panel.transform.Find("Dialog/Name").GetComponent<InputField>().text = name;
			Tap(panel, "Dialog/Ok");
			Settle();
		}

		// From the name page on to the confirm page.
		internal static void ChooseTheNameTheSecondAvatarAndTheSecondCar(GameRun run, string name)
		{
			EnterName(name);
			run.Until(() => State == "NewPlayerChooseAvatar" && Shown(MainUIController.PanelViewID.FirstAvatarSelect));
			var avatars = (FirstAvatarSelectPanel)View(MainUIController.PanelViewID.FirstAvatarSelect);
			// Index 1 is av_02, the avatar the sign-up test expects on the server.
			GameRun.TapListItem(avatars, 1);   // the second of the start avatars
			// A second for the choice to take before the confirm button is tapped.
			PlayerLoop.RunSeconds(1f);
			Tap(avatars.InternalButtonAry[0].Btn);
			run.Until(() => State == "NewPlayerChooseCar" && Shown(MainUIController.PanelViewID.FirstCarSelect));

			// the car strip dragged to the left, to the second start pack
			var cars = View(MainUIController.PanelViewID.FirstCarSelect);
			// The drag is sent only once the panel's enter animation is over.
			run.Until(() => !cars.IsPlayingEnterPanelAnimation);
			var strip = cars.transform.Find("Drag").GetComponent<DragDropEventListener>();
			// Four drags of -30 move the strip 120 pixels to the left, one frame apart; the end of
			// the drag and the half second after it let the strip come to rest on the second start
			// pack before its button is tapped.
			for (int i = 0; i < 4; i++) { strip.OnDrag(new UnityEngine.EventSystems.PointerEventData(null) { delta = new Vector2(-30f, 0f) }); PlayerLoop.RunFrames(1); }
			strip.OnEndDrag(new UnityEngine.EventSystems.PointerEventData(null));
			PlayerLoop.RunSeconds(0.5f);
			Tap(cars.InternalButtonAry[0].Btn);
			run.Until(() => State == "NewPlayerConfirm" && View(MainUIController.PanelViewID.PlayerConfirmation) != null);
		}

		[Fact]
		public void NewPlayerChoosesANameAnAvatarAndACarAndSignsUp()
		{
			StartNewGame();
			// An empty name is refused with a message and the page stays on the name step.
			EnterName("");
			Assert.Equal(Twitchy.Localization.TwitchyDynamicLocalizer.Get("EMPTY_NAME"), PopupText);
			Tap(Popup, "Buttons/Ok");
			Settle();
			Assert.Equal("NewPlayerChooseName", State);

			ChooseTheNameTheSecondAvatarAndTheSecondCar(run, "Rin");
			// The credential is stored only when the confirm page is confirmed.
			Assert.False(GameLocalSaveManager.HasPlayerCredential());

			// Button 0 confirms without Facebook; button 1 confirms with it.
			Tap(View(MainUIController.PanelViewID.PlayerConfirmation).InternalButtonAry[0].Btn);
			Until(() => State == "PreMainLoading");
			var id = (string)GameLocalSaveManager.GetPlayerCredential()["playerId"];
			var info = (System.Collections.Generic.Dictionary<string, object>)run.Server.PlayerStates[id]["info"];
			Assert.Equal("Rin", info["name"]);
			Assert.Equal("av_02", info["avatarId"]);
			var car = (System.Collections.Generic.Dictionary<string, object>)Assert.Single((System.Collections.Generic.List<object>)run.Server.PlayerStates[id]["cars"]);
			Assert.Equal("Red Arrow", car["name"]);   // pack_b's car
			lock (run.Log) Assert.DoesNotContain(run.Log, l => l.Contains("Exception"));
		}

		// Signs a player who has done the tutorial and had the day's bonus in with its stored credential and waits for
		// the main page.
		GameServer.Player ReachMainPage()
		{
			ReachTitle();
			var player = run.Server.AddPlayer("Kai", "av_02", "pack_a");
			player.Info["tutorialDone"] = true;
			// With every bonus day redeemed, no daily bonus waits on the main page.
			player.RedeemedDays = player.BonusDays;   // and has had the day's bonus
			GameLocalSaveManager.SetPlayerCredential(player.Id, player.Secret);
			GameLocalSaveManager.SavePlayerLocalData("TOS_VERSION", GlobalSettings.tosVersion);
			TapPanel(MainUIController.PanelViewID.Title, 0);
			// The loader must be gone and the main page's enter animation over before its buttons
			// are tapped.
			Until(() => State == "Main" && Shown(MainUIController.PanelViewID.Main) && View(MainUIController.PanelViewID.Loader) == null
				&& !View(MainUIController.PanelViewID.Main).IsPlayingEnterPanelAnimation);
			Settle();
			return player;
		}

		[Fact]
		public void MainPageShowsThePlayerAndItsButtonsGoToTheirPages()
		{
			var player = ReachMainPage();
			var infoBar = View(MainUIController.PanelViewID.PlayerInfo);
			Assert.Equal("Kai", Text(infoBar, "Full/PlayerName"));
			Assert.Contains("3000", Text(infoBar, "Full/Coin"));
			Assert.True(CarRoomController.Instance.CustomModelCarUIInterface.gameObject.activeSelf);   // the player's car

			// The home screen messages are put away before the main page's buttons are tapped.
			GameRun.PutAwayHomeScreenMessages();   // the home screen ad's message
			TapPanel(MainUIController.PanelViewID.Main, 4);   // the options
			Until(() => State == "Option" && Shown(MainUIController.PanelViewID.Option) && !View(MainUIController.PanelViewID.Option).IsPlayingEnterPanelAnimation);
			Settle();
			TapPanel(MainUIController.PanelViewID.ShortcutMenu, (int)MenuShortcut.MenuBtnIdx.MAIN_PAGE);   // the menu's way home
			Settle();
			Until(() => State == "Main" && Shown(MainUIController.PanelViewID.Main) && !View(MainUIController.PanelViewID.Main).IsPlayingEnterPanelAnimation);

			GameRun.PutAwayHomeScreenMessages();   // back on the main page, its messages come again
			((MainPanelView)View(MainUIController.PanelViewID.Main)).onCarTapped();   // a tap on the car: the garage
			Until(() => State == "CustomizeCarSelect");
		}

		[Fact]
		public void NewsPageOpensWithThePlayersMailAndCloses()
		{
			ReachTitle();
			var player = run.Server.AddPlayer("Kai", "av_02", "pack_a");
			player.Info["tutorialDone"] = true;
			player.RedeemedDays = player.BonusDays;
			run.Server.MailTo(player, "message", new System.Collections.Generic.Dictionary<string, object> { { "title", "WELCOME" } }, System.TimeSpan.FromDays(7));
			GameLocalSaveManager.SetPlayerCredential(player.Id, player.Secret);
			GameLocalSaveManager.SavePlayerLocalData("TOS_VERSION", GlobalSettings.tosVersion);
			TapPanel(MainUIController.PanelViewID.Title, 0);
			Until(() => State == "Main" && Shown(MainUIController.PanelViewID.Main) && View(MainUIController.PanelViewID.Loader) == null
				&& !View(MainUIController.PanelViewID.Main).IsPlayingEnterPanelAnimation);
			GameRun.PutAwayHomeScreenMessages();

			TapPanel(MainUIController.PanelViewID.Main, 0);   // the news
			Until(() => Shown(MainUIController.PanelViewID.News) && View(MainUIController.PanelViewID.Loader) == null);
			var news = View(MainUIController.PanelViewID.News);
			var cells = news.GetComponentsInChildren<MailCell>().Where(c => c.gameObject.activeSelf).ToList();
			// Only active cells count.
			Assert.Single(cells);
			Assert.Equal(Twitchy.Localization.TwitchyDynamicLocalizer.Get("WELCOME"), cells[0].Title);

			Tap(View(MainUIController.PanelViewID.PopPanelDimBackground).InternalButtonAry[0].Btn);   // a tap beside it closes it
			Until(() => View(MainUIController.PanelViewID.News) == null);
			Assert.Equal("Main", State);
		}

		[Fact]
		public void TheInfoBarsAvatarOpensTheAvatarPageAndTheChosenAvatarIsSetOnTheServerAndShown()
		{
			var player = ReachMainPage();
			GameRun.PutAwayHomeScreenMessages();
			var infoBar = View(MainUIController.PanelViewID.PlayerInfo);
			TapPanel(MainUIController.PanelViewID.PlayerInfo, (int)PlayerInfoBar.PlayerInfoBtn.AVATAR);
			Until(() => State == "AvatarSelect" && Shown(MainUIController.PanelViewID.AvatarSelect));

			var panel = View(MainUIController.PanelViewID.AvatarSelect);
			GameRun.TapListItem(panel, 2);   // av_03
			PlayerLoop.RunSeconds(1f);
			Tap(panel.InternalButtonAry[0].Btn);
			Until(() => State == "Main" && Shown(MainUIController.PanelViewID.Main));
			Assert.Equal("av_03", player.Info["avatarId"]);
			Assert.Equal("av_03", GameDataManager.PlayerDataManager.AvatarId);
			// The avatar image's sprite is named by the avatar id.
			Assert.Equal("av_03", infoBar.transform.Find("Full/Avatar").GetComponent<Image>().sprite.name);
		}

		// A beta build's title leads its new game to the testing key page (the title action's tapStart names that event).
		[Fact]
		public void TheTestingKeyPageRefusesAKeyTheServerDoesNotKnow()
		{
			ReachTitle();
			((TitlePanelAction)UI.UIFsm.Fsm.GetState("Title").Actions[0]).tapStart = new HutongGames.PlayMaker.FsmEvent("TESTING_KEY");
			TapPanel(MainUIController.PanelViewID.Title, 0);
			AgreeToTerms();
			Choose(0);   // NEW_GAME
			Until(() => State == "EnterTestingKey" && Shown(MainUIController.PanelViewID.EnterTestingKey));

			var panel = View(MainUIController.PanelViewID.EnterTestingKey);
			panel.transform.Find("Dialog/Key").GetComponent<InputField>().text = "guessed01";
			Tap(panel, "Dialog/Ok");
			Settle();
			Assert.Equal(Twitchy.Localization.TwitchyDynamicLocalizer.Get("DISCLAIMER"), PopupText);
			Tap(Popup, "Buttons/Yes");
			Until(() => PopupController.IsShowingPopup && Popup is MessagePopup);
			Assert.Equal(Twitchy.Localization.TwitchyDynamicLocalizer.Get("BETA_KEY_ERROR"), PopupText);
			Assert.Contains("POST /voucher/reserve 404", run.Server.Log);
			// A refused key is not stored.
			Assert.Equal("", GameLocalSaveManager.LoadBetaKey());
			Tap(Popup, "Buttons/Ok");
			Settle();
			// Closing the message leaves the page on the key step.
			Assert.Equal("EnterTestingKey", State);   // no way past it without a key the server knows
			Assert.False(GameLocalSaveManager.HasPlayerCredential());
		}

		[Fact]
		public void FacebookLoginOnTheTitleSignsInTheLinkedPlayerAndRefusesAnUnknownFacebookAccount()
		{
			ReachTitle();
			var player = run.Server.AddPlayer("Kai", "av_02", "pack_a");
			player.FacebookId = "fb-1001";

			Facebook.Unity.FB.SetTestUser("fb-2002", "Nobody");   // a Facebook account no player is linked to
			TapPanel(MainUIController.PanelViewID.Title, 5);
			AgreeToTerms();
			Until(() => PopupController.IsShowingPopup && Popup is MessagePopup);
			Assert.Equal(Twitchy.Localization.TwitchyDynamicLocalizer.Get("FB_ID_NOT_FOUND"), PopupText);
			// A refused Facebook account is logged out again.
			Assert.False(Facebook.Unity.FB.IsLoggedIn);
			Tap(Popup, "Buttons/Ok");
			Until(() => View(MainUIController.PanelViewID.Loader) == null);
			Assert.Equal("Title", State);

			// No AgreeToTerms here: the terms were agreed on the first attempt, so this tap goes
			// straight to the Facebook sign-in.
			Facebook.Unity.FB.SetTestUser("fb-1001", "Kai K");
			TapPanel(MainUIController.PanelViewID.Title, 5);
			Until(() => State == "PreMainLoading");
			Assert.Equal("fb-1001", (string)GameLocalSaveManager.GetFacebookAccess()["UserId"]);
			Assert.Equal(player.Id, run.Server.Sessions[ServerCommManager.GetSessionSecret()]);
			Assert.Equal("Kai", GameDataManager.PlayerDataManager.PlayerName);
		}

		[Fact]
		public void NewPlayerSignsUpWithFacebook()
		{
			StartNewGame();
			ChooseTheNameTheSecondAvatarAndTheSecondCar(run, "Rin");
			Facebook.Unity.FB.SetTestUser("fb-3003", "Rin R");
			Tap(View(MainUIController.PanelViewID.PlayerConfirmation).InternalButtonAry[1].Btn);   // confirm with Facebook
			Until(() => State == "PreMainLoading");
			// Exactly one player must carry the new Facebook id.
			var player = run.Server.Players.Values.Single(p => p.FacebookId == "fb-3003");
			Assert.Equal("Rin", player.Info["name"]);
			Assert.Equal(player.Id, run.Server.Sessions[ServerCommManager.GetSessionSecret()]);
			Assert.True(GameLocalSaveManager.HasFacebookAccess());
		}
	}
}
