// The SDK services: the Aether SDK and its services, ads, analytics, notifications, options, audio, tutorial, debug.
using System;
using System.Collections.Generic;
using System.Linq;
using AetherAndroid;
using Twitchy.Localization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class ServicesTests : EngineTest
	{
		/// <summary>
		/// The cast gives null when no service has that name or it is of another type.
		/// </summary>
		static T Service<T>(string name) where T : class { return Aether.SDK.getService(name) as T; }

		// The saved options, as the option page leaves them.
		static void SaveOptions(float bgm, float sfx, bool skipDialog)
		{
			var options = GameLocalSaveManager.GetOptionData();
			// Write these before the game boots or the page opens, so those read these values.
			options["BGMVolume"] = bgm;
			options["SFXVolume"] = sfx;
			options["SKIP_DIALOG"] = skipDialog;
			GameLocalSaveManager.SaveOptionData();
		}

		// Boots the game and signs a player in from the title to the main page (and puts its messages away).
		static void ReachMain(GameRun run, bool putAwayMessages = true)
		{
			Assert.True(run.Boot(), "the game data loads");
			var ui = MainUIController.Instance;
			var player = run.Server.AddPlayer("Kai", "av_02", "pack_a");
			// These settings mean sign-in neither starts the tutorial nor leaves a bonus day to
			// redeem, so it ends on the main page.
			player.Info["tutorialDone"] = true;
			player.RedeemedDays = player.BonusDays;
			// With a stored credential and the current terms version already accepted, the title's
			// first button signs in. Without them it starts the sign-up that SignUp walks through.
			GameLocalSaveManager.SetPlayerCredential(player.Id, player.Secret);
			GameLocalSaveManager.SavePlayerLocalData("TOS_VERSION", GlobalSettings.tosVersion);
			Assert.True(GameRun.RunUntil(() => ui.GetPanelView(MainUIController.PanelViewID.Title) != null && ui.GetPanelView(MainUIController.PanelViewID.Title).IsPanelShown));
			ui.GetPanelView(MainUIController.PanelViewID.Title).ButtonList[0].onClick.Invoke();
			// This also waits out the entry animation, so the taps that follow land on a settled
			// page.
			Assert.True(GameRun.RunUntil(() => ui.UIFsm.ActiveStateName == "Main" && ui.GetPanelView(MainUIController.PanelViewID.Main) != null && ui.GetPanelView(MainUIController.PanelViewID.Main).IsPanelShown
				&& !ui.GetPanelView(MainUIController.PanelViewID.Main).IsPlayingEnterPanelAnimation));
			PlayerLoop.RunFrames(30);
			// Keep the messages up only when the test checks for popups.
			if (putAwayMessages) GameRun.PutAwayHomeScreenMessages();
		}

		// ... and opens the option page from it.
		static UIPanelView OpenOptions(GameRun run)
		{
			ReachMain(run);
			var ui = MainUIController.Instance;
			// ButtonList is positional: index 4 is the setting button.
			ui.GetPanelView(MainUIController.PanelViewID.Main).ButtonList[4].onClick.Invoke();   // its setting button
			Assert.True(GameRun.RunUntil(() => ui.GetPanelView(MainUIController.PanelViewID.Option) != null && ui.GetPanelView(MainUIController.PanelViewID.Option).IsPanelShown));
			return ui.GetPanelView(MainUIController.PanelViewID.Option);
		}

		[Fact]
		public void SdkStartsEveryServiceAndSignsTheDeviceIn()
		{
			bool initialized = false;
			// The handler is attached before the run starts so the initialization event cannot
			// fire unseen. It is detached after, because the SDK is static and later tests would
			// otherwise still call it.
			System.Action onInit = () => initialized = true;
			Aether.SDK.OnSDKInitialized += onInit;
			using var run = new GameRun();
			run.Start();
			PlayerLoop.RunFrames(4);
			Aether.SDK.OnSDKInitialized -= onInit;

			Assert.True(initialized);
			Assert.NotNull(Service<Aether.AuthService>("auth"));
			Assert.NotNull(Service<Aether.AnalyticsService>("analytics"));
			Assert.NotNull(Service<Aether.LocaleService>("locale"));
			Assert.NotNull(Service<Aether.MediationService>("mediation"));
			Assert.Equal(UnityEngine.Object.FindObjectOfType<AetherSDKIntegration>().PRODUCTION_URL, AetherNative.Endpoint);
			// Mediation is the only service the SDK authorizes.
			Assert.Equal(new[] { "mediation" }, AetherNative.AuthorizedServices);
			Assert.Contains(AetherNative.Account.Identities, i => i.IdType == "device" && i.Id == AetherNative.DeviceId);
			Assert.Equal("en", Service<Aether.LocaleService>("locale").getCurrentLocale());
		}

		[Fact]
		public void AdsPreloadAfterSignInAndAReadyAdRewards()
		{
			using var run = new GameRun();
			run.Start();
			PlayerLoop.RunFrames(2);
			// This request comes before the SDK is up. The preload order checked below shows it is
			// kept and sent first, ahead of the sign-in's request.
			AdManager.RequestAd("homepagevideo");	// before the SDK is up: kept until it is
			PlayerLoop.RunFrames(3);

			// Sign-in hands the player's id on (PlayerAPIHandler's login), and its callback asks for the home screen ad.
			AdManager.Initialize("player-1", ok => { if (ok) AdManager.RequestAd("homescreen"); });
			PlayerLoop.RunFrames(3);
			Assert.Contains(AetherNative.Account.Identities, i => i.IdType == "custom" && i.Id == "player-1");
			// The queued request is sent before the one from the sign-in's callback.
			Assert.Equal(new[] { "homepagevideo", "homescreen" }, AetherNative.Preloads);
			Assert.True(AdManager.IsAdReady("homepagevideo"));

			// An ad never asked for is not ready, so the callers don't show it.
			Assert.False(AdManager.IsAdReady("finishrace"));

			var rewarded = new List<string>();
			AdManager.Instance.AdRewardReceived += id => rewarded.Add(id);
			AdManager.ShowAd("homepagevideo");
			PlayerLoop.RunFrames(3);
			Assert.Equal(new[] { "homepagevideo" }, rewarded);
			Assert.Equal(new[] { "homepagevideo" }, AetherNative.Rewards);
			// Showing uses the ad up, so the same placement has to be requested again before it is
			// ready.
			Assert.False(AdManager.IsAdReady("homepagevideo"));
		}

		// The main page's video: watched to its end, the mediation tells the server, which mails the placement's reward; the
		// game reads the mail, says so, and the player redeems it on the mail page.
		[Fact]
		public void AWatchedVideosRewardComesByMailAndIsRedeemed()
		{
			using var run = new GameRun();
			ReachMain(run);
			var ui = MainUIController.Instance;
			var main = ui.GetPanelView(MainUIController.PanelViewID.Main);
			var player = run.Server.Players.Values.Single();
			int gems = GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.gems);
			// The video button only becomes active once its ad is in, so tapping it earlier would
			// do nothing.
			run.Until(() => main.ButtonList[3].gameObject.activeSelf);   // the video's button, once its ad is in
			main.ButtonList[3].onClick.Invoke();
			// The reward, the loader's end and the popup all have to be in before the popup's text
			// is read.
			run.Until(() => AetherNative.Rewards.Contains("homepagevideo") && ui.GetPanelView(MainUIController.PanelViewID.Loader) == null && PopupController.IsShowingPopup);
			Assert.Equal(TwitchyDynamicLocalizer.Get("AD_REWARD_TO_MAIL"), PopupController.GetCurrentTopPupup().transform.Find("Text").GetComponent<Text>().text);
			Assert.Single(player.Mail);
			PopupController.GetCurrentTopPupup().transform.Find("Buttons/Ok").GetComponent<Button>().onClick.Invoke();
			PlayerLoop.RunFrames(10);

			main.ButtonList[0].onClick.Invoke();
			run.Until(() => ui.GetPanelView(MainUIController.PanelViewID.News) != null && ui.GetPanelView(MainUIController.PanelViewID.News).IsPanelShown
				&& ui.GetPanelView(MainUIController.PanelViewID.Loader) == null);
			var cell = ui.GetPanelView(MainUIController.PanelViewID.News).GetComponentsInChildren<MailCell>().Single(c => c.gameObject.activeSelf);
			Assert.Equal(TwitchyDynamicLocalizer.Get("AD_REWARD"), cell.Title);
			cell.Button.onClick.Invoke();
			run.Until(() => ui.GetPanelView(MainUIController.PanelViewID.Loader) == null && PopupController.GetCurrentTopPupup() is ItemListPopup);
			// Five gems is the video placement's mail reward. The client's count and the server's
			// record must agree.
			Assert.Equal(gems + 5, GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.gems));
			Assert.Equal(gems + 5, Convert.ToInt32(player.Info["gems"]));
		}

		// A visit of the main page plays its entry once, after its loading: the home screen's ad shows once, and as an
		// interstitial it gives no reward, so no reward message comes; the page's icons load.
		[Fact]
		public void TheMainPageShowsItsHomeScreenAdOnceWithNoRewardMessageAndLoadsItsIcons()
		{
			using var run = new GameRun();
			// Messages are left up here because this test checks that no popup comes.
			ReachMain(run, false);
			Assert.True(GameRun.RunUntil(() => AetherNative.Shows.Contains("homescreen")));
			// The wait is long enough for a second show of the same ad to appear if the page's
			// entry played twice.
			PlayerLoop.RunSeconds(5f);
			Assert.Equal(1, AetherNative.Shows.Count(p => p == "homescreen"));
			Assert.DoesNotContain("homescreen", AetherNative.Rewards);
			Assert.False(PopupController.IsShowingPopup);
			Assert.DoesNotContain(run.Log, l => l.Contains("mainpageicon"));
		}

		// A time-attack run from the lobby to its result: the race asks for the "finishrace" ad as it loads, and shows it
		// at the result only if it is ready; its reward is sent to the mail, as the race page's popup says.
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ATimeAttackResultShowsTheFinishRaceAdOnlyWhenOneIsReady(bool filled)
		{
			using var run = new GameRun();
			// An unfilled placement never becomes ready. The list is static, so the finally clears
			// it for the other tests.
			if (!filled) AetherNative.Unfilled.Add("finishrace");
			try
			{
				ReachMain(run);
				var ui = MainUIController.Instance;
				GameRun.TapMenu(MenuShortcut.MenuBtnIdx.CHAMPION);
				run.Until(() => ui.GetPanelView(MainUIController.PanelViewID.MapMenu) != null && ui.GetPanelView(MainUIController.PanelViewID.MapMenu).IsPanelShown);
				PlayerLoop.RunFrames(60);
				ui.GetPanelView(MainUIController.PanelViewID.MapMenu).ButtonList[4].onClick.Invoke();
				TimeAttackPanel lobby = null;
				run.Until(() => (lobby = ui.GetPanelView(MainUIController.PanelViewID.TimeAttack) as TimeAttackPanel) != null && lobby.IsPanelShown
					&& lobby.transform.Find("Body/Buttons/StartRace/Label").GetComponent<Text>().text != "");
				PlayerLoop.RunFrames(60);
				// The same button is tapped twice. The first tap only joins, which the ticket
				// record shows, and the second starts the run.
				lobby.ButtonList[(int)TimeAttackPanel.ButtonAction.StartRace].onClick.Invoke();   // joins
				run.Until(() => GameDataManager.PvpDataManager.HasTimeAttackTicketRecord);
				PlayerLoop.RunFrames(60);
				lobby.ButtonList[(int)TimeAttackPanel.ButtonAction.StartRace].onClick.Invoke();   // a run
				RaceStatusPanelView hud = null;
				run.Until(() => ui.UIFsm.ActiveStateName == "InGame" && (hud = ui.GetPanelView(MainUIController.PanelViewID.RaceStatus) as RaceStatusPanelView) != null
					&& RaceManager.Instance.GetComponentInChildren<CarStatusController>() != null);
				Assert.Contains("finishrace", AetherNative.Preloads);
				// The 300 frames cover the lights before the start button is let go.
				PlayerLoop.RunFrames(300);
				// A fixed seed just before the dash start makes the race, and so its result and
				// the server's answer, repeat from run to run.
				UnityEngine.Random.InitState(3);
				GameRun.DashStart(hud);
				// the server takes the run; with its answer the result shows and the loader goes
				run.Until(() => { lock (run.Server.Log) return run.Server.Log.Contains("POST /race/ranked/ta_s1/race 200"); });
				run.Until(() => ui.GetPanelView(MainUIController.PanelViewID.Loader) == null);
				PlayerLoop.RunFrames(10);

				if (filled)
				{
					run.Until(() => PopupController.IsShowingPopup);
					Assert.Contains("finishrace", AetherNative.Shows);
					Assert.Contains("finishrace", AetherNative.Rewards);
					var popup = PopupController.GetCurrentTopPupup();
					Assert.Equal(TwitchyDynamicLocalizer.Get("AD_REWARD_TO_MAIL"), popup.transform.Find("Text").GetComponent<Text>().text);
					popup.transform.Find("Buttons/Ok").GetComponent<Button>().onClick.Invoke();
					run.Until(() => ui.UIFsm.ActiveStateName != "InGame");
				}
				else
				{
					Assert.False(AdManager.IsAdReady("finishrace"));
					Assert.DoesNotContain("finishrace", AetherNative.Shows);
					Assert.False(PopupController.IsShowingPopup);
					// With no ad there is no popup, and the result stays in the race.
					Assert.Equal("InGame", ui.UIFsm.ActiveStateName);
				}
			}
			finally { AetherNative.Unfilled.Clear(); }
		}

		[Fact]
		public void PagesLogTheirEntryToAnalytics()
		{
			using var run = new GameRun();
			OpenOptions(run);

			Assert.Contains(AetherNative.Events, e => e.Name == "Game Version" && e.Params != null && e.Params["Version"] == Application.version);
			Assert.Contains(AetherNative.Events, e => e.Name == "Enter Page" && e.Params != null && e.Params["page"] == "Option");
			Assert.Contains(AetherNative.Events, e => e.Name == "Enter Option" && e.Params != null && e.Params["subPage"] == "Main");
		}

		[Fact]
		public void AGemPurchaseLogsItsSuccessToAnalyticsOnlyOnceItIsPaid()
		{
			using var run = new GameRun();
			ReachMain(run);
			var ui = MainUIController.Instance;
			GameRun.TapMenu(MenuShortcut.MenuBtnIdx.SHOP);
			run.Until(() => ui.UIFsm.ActiveStateName == "Shop" && ui.GetPanelView(MainUIController.PanelViewID.Shop) != null && ui.GetPanelView(MainUIController.PanelViewID.Shop).IsPanelShown);
			ui.GetPanelView(MainUIController.PanelViewID.Shop).ButtonList[(int)StoreDataManager.PackageType.CURRENCY].onClick.Invoke();
			ShopItemsPanelView page = null;
			run.Until(() => ui.UIFsm.ActiveStateName == "ShopItems" && (page = ui.GetPanelView(MainUIController.PanelViewID.ShopItems) as ShopItemsPanelView) != null
				&& page.IsPanelShown && ui.GetPanelView(MainUIController.PanelViewID.Loader) == null);
			var gems60 = page.transform.Find("Scroll/Content/IAP").GetComponentsInChildren<StoreCell>().First(c => c.gameObject.activeSelf && c.Text == TwitchyDynamicLocalizer.Get("gems_60"));
			// The loader is gone and a popup is up at the end of both a declined and a paid
			// purchase.
			Func<bool> done = () => ui.GetPanelView(MainUIController.PanelViewID.Loader) == null && PopupController.IsShowingPopup;

			// billing declines it: nothing is logged as bought
			gems60.BuyButton.onClick.Invoke();
			run.Until(done);
			// A declined purchase logs neither the success nor the purchase event.
			Assert.DoesNotContain(AetherNative.Events, e => e.Name == "IAP Success" || e.Name == "af_purchase");
			PopupController.RemoveTopPopup();
			PlayerLoop.RunFrames(10);

			// paid: the success with the gems after it, and the purchase's price in the product's currency
			try
			{
				// Purchases are declined unless this flag is set. The finally puts it back even if
				// the wait fails, so other tests still see a decline.
				UnityEngine.Purchasing.UnityPurchasing.SetPurchasesPaid(true);
				gems60.BuyButton.onClick.Invoke();
				run.Until(done);
			}
			finally { UnityEngine.Purchasing.UnityPurchasing.SetPurchasesPaid(false); }
			var success = Assert.Single(AetherNative.Events, e => e.Name == "IAP Success");
			Assert.Equal("gems_60", success.Params["Package Id"]);
			// The Gems value is the balance after the purchase is paid, not the number of gems
			// bought.
			Assert.Equal(GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.gems).ToString(), success.Params["Gems"]);
			var metadata = VirtualStoreManager.GetProductMetaData((string)VirtualStoreManager.GetProductData("gems_60")["productId"]);
			var purchase = Assert.Single(AetherNative.Events, e => e.Name == "af_purchase");
			Assert.Equal(new Dictionary<string, string> { { "af_content_id", "gems_60" }, { "af_content_type", "gem" }, { "af_currency", (string)metadata["CurrencyCode"] },
				{ "af_revenue", (string)metadata["PriceValue"] }, { "af_quantity", "1" } }, purchase.Params);
			// The value -1 is the log event filter the purchase leaves set.
			Assert.Equal(-1, AetherNative.LogEventFilter);
		}

		[Fact]
		public void OptionsShowTheSavedSettingsAndSaveTheirChanges()
		{
			using var run = new GameRun();
			SaveOptions(0.3f, 0.6f, true);
			var page = OpenOptions(run);
			var bgm = page.transform.Find("BGMVolume").GetComponent<Slider>();
			var skipDialog = page.transform.Find("SkipDialog").GetComponent<Toggle>();
			// Float values are compared to three decimal places.
			Assert.Equal(0.3f, bgm.value, 3);
			Assert.Equal(0.6f, page.transform.Find("SFXVolume").GetComponent<Slider>().value, 3);
			Assert.True(skipDialog.isOn);

			string language = DynamicLocalizer.Language;
			bgm.value = 0.8f;
			skipDialog.isOn = false;
			// The language switches at once. It is restored right after, so later localised
			// lookups in this and other tests match.
			page.transform.Find("Buttons/Language").GetComponent<Button>().onClick.Invoke();
			// The music volume follows the slider at once, before the page is left.
			Assert.Equal(0.8f, AudioManager.GetBGMVolume(), 3);
			Assert.NotEqual(language, DynamicLocalizer.Language);
			DynamicLocalizer.Language = language;

			GameRun.TapBack();
			Assert.True(GameRun.RunUntil(() => MainUIController.Instance.UIFsm.ActiveStateName == "Main"));
			// The prefs are read again from storage, so these checks see what leaving the page
			// saved rather than values held in memory.
			PlayerPrefs.Reload();
			var saved = GameLocalSaveManager.GetOptionData();
			Assert.Equal(0.8f, Convert.ToSingle(saved["BGMVolume"]), 3);
			Assert.False(Convert.ToBoolean(saved["SKIP_DIALOG"]));
		}

		[Fact]
		public void TheOptionPagesFacebookButtonConnectsAndDisconnectsTheAccount()
		{
			using var run = new GameRun();
			var page = OpenOptions(run);
			var player = run.Server.Players.Values.Single(p => p.Info["name"].Equals("Kai"));
			var facebook = page.transform.Find("Buttons/Facebook").GetComponent<Button>();
			var ui = MainUIController.Instance;
			try
			{
				// logged out: the login dialog is cancelled, and nothing is linked
				facebook.onClick.Invoke();
				run.Until(() => ui.GetPanelView(MainUIController.PanelViewID.Loader) == null);
				Assert.False(GameLocalSaveManager.HasFacebookAccess());
				Assert.Null(player.FacebookId);
				Assert.True(page.transform.Find("Buttons/Facebook/Connect").gameObject.activeSelf);

				// with an account on the device: linked on the server, kept on the device, the button says connected
				Facebook.Unity.FB.SetTestUser("fb-1001", "Kai");
				facebook.onClick.Invoke();
				run.Until(() => GameLocalSaveManager.HasFacebookAccess() && ui.GetPanelView(MainUIController.PanelViewID.Loader) == null);
				Assert.Equal("fb-1001", player.FacebookId);
				Assert.True(page.transform.Find("Buttons/Facebook/Connected").gameObject.activeSelf);
				Assert.False(page.transform.Find("Buttons/Facebook/Connect").gameObject.activeSelf);

				// the second tap asks first, then unlinks and logs Facebook out
				facebook.onClick.Invoke();
				PlayerLoop.RunFrames(10);
				Assert.Equal(TwitchyDynamicLocalizer.Get("DISCONNECT_FB_CONFIRM_MSG"), PopupController.GetCurrentTopPupup().transform.Find("Text").GetComponent<Text>().text);
				PopupController.GetCurrentTopPupup().transform.Find("Buttons/Yes").GetComponent<Button>().onClick.Invoke();
				run.Until(() => !GameLocalSaveManager.HasFacebookAccess() && ui.GetPanelView(MainUIController.PanelViewID.Loader) == null && PopupController.IsShowingPopup);
				PlayerLoop.RunFrames(10);
				Assert.Equal(TwitchyDynamicLocalizer.Get("FB_DISCONNECTED_MSG"), PopupController.GetCurrentTopPupup().transform.Find("Text").GetComponent<Text>().text);
				Assert.Null(player.FacebookId);
				Assert.False(Facebook.Unity.FB.IsLoggedIn);
				Assert.True(page.transform.Find("Buttons/Facebook/Connect").gameObject.activeSelf);
			}
			finally
			{
				// The Facebook test user and login state are static, so they are reset even when
				// an assertion fails.
				Facebook.Unity.FB.SetTestUser(null, null);
				Facebook.Unity.FB.LogOut();
			}
		}

		[Fact]
		public void SoundPlaysAtTheSavedVolumesAndSwitches()
		{
			using var run = new GameRun();
			SaveOptions(0.3f, 0.6f, false);
			Assert.True(run.Boot());
			var audio = UnityEngine.Object.FindObjectOfType<AudioManager>();
			var music = audio.GetComponent<AudioSource>();
			Assert.Equal(0.3f, music.volume, 3);

			// a tap on a page's button, then the race's music after the menu's
			AudioManager.PlaySFX(AudioManager.SFXEnum.GeneralBtnClick);
			// The click is the only playing source besides the music.
			var sfx = audio.GetComponentsInChildren<AudioSource>().Where(s => s != music && s.isPlaying).ToList();
			Assert.Equal("sfx_generalbtnclick", Assert.Single(sfx).clip.name);
			Assert.Equal(0.6f, sfx[0].volume, 3);

			AudioManager.ChangeBGM(AudioManager.BGMEnum.Menu);
			// Only the last of two quick changes counts. The second and a half lets the switch
			// finish before the music is checked.
			AudioManager.ChangeBGM(AudioManager.BGMEnum.RacingStory);
			PlayerLoop.RunSeconds(1.5f);
			Assert.Equal(AudioManager.BGMEnum.RacingStory, AudioManager.CurrentBGMEnum);
			Assert.True(music.isPlaying);
			// After the switch the music is back at the saved 0.3.
			Assert.Equal(0.3f, music.volume, 3);
		}

		// A player who has not done the tutorial signs in from the title (the tutorial step a former run saved, if any)
		// and reaches the main page, where the tutorial starts.
		static readonly HashSet<Button> tapped = new HashSet<Button>();

		static TutorialPopup StartTutorialRun(GameRun run, int savedStep, Action<GameServer.Player> more = null)
		{
			Assert.True(run.Boot(), "the game data loads");
			var ui = MainUIController.Instance;
			var player = run.Server.AddPlayer("Kai", "av_02", "pack_a");
			// This runs before the credentials and the step are saved, so whatever it gives the
			// player is there when the title signs in.
			if (more != null) more(player);
			// The tapped set is static and shared by every tutorial helper, so each run clears it
			// before any copy is tapped.
			tapped.Clear();
			GameLocalSaveManager.SetPlayerCredential(player.Id, player.Secret);
			GameLocalSaveManager.SavePlayerLocalData("TOS_VERSION", GlobalSettings.tosVersion);
			// A resumed run starts at the first step of the saved step's section, not at the saved
			// step itself: 10 resumes at 8, 33 at 31, 57 at 54, and 49 at 39 or 47.
			GameLocalSaveManager.SaveTutorialStep(savedStep);
			run.Until(() => ui.GetPanelView(MainUIController.PanelViewID.Title) != null && ui.GetPanelView(MainUIController.PanelViewID.Title).IsPanelShown);
			ui.GetPanelView(MainUIController.PanelViewID.Title).ButtonList[0].onClick.Invoke();
			TutorialPopup tutorial = null;
			run.Until(() => ui.UIFsm.ActiveStateName == "Main" && (tutorial = ui.GetPanelView(MainUIController.PanelViewID.Tutorial) as TutorialPopup) != null);
			return tutorial;
		}

		// A new player signs up from the title (new game, a name, an avatar, a car, confirmed) and reaches the main page,
		// where the tutorial starts.
		static TutorialPopup SignUp(GameRun run)
		{
			Assert.True(run.Boot(), "the game data loads");
			var ui = MainUIController.Instance;
			tapped.Clear();
			run.Until(() => ui.GetPanelView(MainUIController.PanelViewID.Title) != null && ui.GetPanelView(MainUIController.PanelViewID.Title).IsPanelShown);
			ui.GetPanelView(MainUIController.PanelViewID.Title).ButtonList[0].onClick.Invoke();
			SignInTests.AgreeToTerms();
			SignInTests.Choose(0);
			run.Until(() => ui.UIFsm.ActiveStateName == "NewPlayerChooseName" && ui.GetPanelView(MainUIController.PanelViewID.FirstNameSelect) != null
				&& ui.GetPanelView(MainUIController.PanelViewID.FirstNameSelect).IsPanelShown);
			SignInTests.ChooseTheNameTheSecondAvatarAndTheSecondCar(run, "Rin");
			ui.GetPanelView(MainUIController.PanelViewID.PlayerConfirmation).InternalButtonAry[0].Btn.onClick.Invoke();
			TutorialPopup tutorial = null;
			run.Until(() => ui.UIFsm.ActiveStateName == "Main" && (tutorial = ui.GetPanelView(MainUIController.PanelViewID.Tutorial) as TutorialPopup) != null);
			return tutorial;
		}

		// Waits for the server to have answered the request.
		static void Answered(GameRun run, string line) { run.Until(() => { lock (run.Server.Log) return run.Server.Log.Contains(line); }); }

		static string TutorialText(TutorialPopup tutorial) { return tutorial.transform.Find("Dialog/Message").GetComponent<Text>().text; }

		// Waits for the tutorial's dialog to show the line, and taps its button.
		static void Dialog(GameRun run, TutorialPopup tutorial, string line)
		{
			var next = tutorial.ButtonList[0];
			// The line can show before its button is ready, so the wait also needs the button
			// active and interactable.
			run.Until(() => TutorialText(tutorial) == TwitchyDynamicLocalizer.Get(line) && next.gameObject.activeSelf && next.interactable);
			next.onClick.Invoke();
		}

		// Taps the highlighted copy of the page's button that the tutorial puts over it (a new one); returns the copy.
		static Button TapHighlighted(GameRun run, TutorialPopup tutorial)
		{
			Button copy = null;
			// The newest copy is the last child of the button holder. A copy tapped at an earlier
			// step can still be there, so the tapped set skips it and the wait goes on until the
			// tutorial adds the next one.
			run.Until(() => (copy = tutorial.btnHolder.GetComponentsInChildren<Button>().LastOrDefault()) != null && !tapped.Contains(copy));
			tapped.Add(copy);
			copy.onClick.Invoke();
			return copy;
		}

		[Fact]
		public void ANewPlayerSignsUpAndWalksTheWholeTutorialToItsEnd()
		{
			using var run = new GameRun();
			var tutorial = SignUp(run);
			var ui = MainUIController.Instance;

			// the welcome, on the dimmed main page
			Dialog(run, tutorial, "TUT_WELCOME");
			Assert.True(tutorial.DimBackground.gameObject.activeSelf);
			// The welcome saves step 1.
			Assert.Equal(1, GameLocalSaveManager.LoadTutorialStep());

			// then the shortcut menu's race button, highlighted; its tap leads on to the acts, where the first is highlighted
			var race = ui.GetPanelView(MainUIController.PanelViewID.ShortcutMenu).ButtonList[(int)MenuShortcut.MenuBtnIdx.RACE];
			// The highlighted button is an instantiated copy of the page's button, hence the
			// "(Clone)" suffix on its name.
			Assert.Equal(race.name + "(Clone)", TapHighlighted(run, tutorial).name);
			run.Until(() => ui.UIFsm.ActiveStateName == "ActEventMenu");
			Assert.Equal(2, GameLocalSaveManager.LoadTutorialStep());
			var act = (ActMenuView)ui.GetPanelView(MainUIController.PanelViewID.ActMenu);
			Assert.Equal(act.GetFocusActButton().name + "(Clone)", TapHighlighted(run, tutorial).name);
			run.Until(() => ui.UIFsm.ActiveStateName == "StageMenu");
			Assert.Equal(3, GameLocalSaveManager.LoadTutorialStep());
			Assert.False(ui.TutorialDone);

			// the first stage, then the car-select page, which asks for the "modpage" ad as it opens and shows it once in;
			// its Select, highlighted, starts the race
			TapHighlighted(run, tutorial);
			run.Until(() => ui.UIFsm.ActiveStateName == "RaceCarSelect3DWorld");
			Assert.Contains("modpage", AetherNative.Preloads);
			var select = ((CarSelect3DWorldPanel)ui.GetPanelView(MainUIController.PanelViewID.CarSelect3DWorld)).InternalButtonAry[4].Btn;
			Assert.Equal(select.name + "(Clone)", TapHighlighted(run, tutorial).name);
			Assert.Contains("modpage", AetherNative.Shows);

			// the dash start is told, then raced: its result is the race section's end; the tutorial's first race gives three
			// motors
			Race(run, tutorial, "TUT_DASH_START");
			// Step 8 is the first step of the second race's section.
			Assert.Equal(8, GameLocalSaveManager.LoadTutorialStep());
			Assert.Equal(3, GameDataManager.PlayerDataManager.GetFreeParts(PartsType.motor).Count);

			// the next race, which gives the motor that is fitted; the garage's sections; the shop; the end
			SecondRace(run, tutorial);
			GarageSections(run, tutorial);
			ShopToTheEnd(run, tutorial);
		}

		// In the race (after its dialog, if any): holds the start button and lets go after the lights, then waits for the
		// result; its Ok leads back to the race menu, and the player goes to the main page, where the tutorial goes on.
		static void Race(GameRun run, TutorialPopup tutorial, string dialog)
		{
			var ui = MainUIController.Instance;
			RaceStatusPanelView hud = null;
			run.Until(() => ui.UIFsm.ActiveStateName == "InGame" && (hud = ui.GetPanelView(MainUIController.PanelViewID.RaceStatus) as RaceStatusPanelView) != null
				&& RaceManager.Instance.GetComponentInChildren<CarStatusController>() != null);
			if (dialog != null) Dialog(run, tutorial, dialog);
			PlayerLoop.RunFrames(300);
			GameRun.DashStart(hud);
			var ok = hud.transform.Find("Result/Ok");
			run.Until(() => hud.transform.Find("Result/Story").gameObject.activeInHierarchy && ok.gameObject.activeInHierarchy);
			ok.GetComponent<Button>().onClick.Invoke();
			run.Until(() => ui.UIFsm.ActiveStateName == "ActEventMenu");
			PlayerLoop.RunSeconds(1f);
			ui.GetPanelView(MainUIController.PanelViewID.ShortcutMenu).ButtonList[(int)MenuShortcut.MenuBtnIdx.MAIN_PAGE].onClick.Invoke();
			run.Until(() => ui.UIFsm.ActiveStateName == "Main");
			GameRun.PutAwayHomeScreenMessages();   // the race's ad reward message among them
			PlayerLoop.RunSeconds(0.5f);
		}

		[Fact]
		public void TheTutorialsSecondRaceLeadsToTheGarageWhereTheNewMotorIsFittedAndUpgraded()
		{
			// the former run stopped in the second race's section (steps 8-13)
			using var run = new GameRun();
			var tutorial = StartTutorialRun(run, 10);
			Assert.Equal(8, TutorialController.Instance.TutorialStep);
			SecondRace(run, tutorial);
		}

		// The second race's section, from its dialog on the main page: the race gives a motor, fitted and upgraded with the
		// spare one; then to the parts again.
		static void SecondRace(GameRun run, TutorialPopup tutorial)
		{
			var ui = MainUIController.Instance;

			// the race button, the act, the stage and the car's Select, each highlighted; then a race with a normal start
			Dialog(run, tutorial, "TUT_NEXT_RACE");
			foreach (var state in new[] { "ActEventMenu", "StageMenu", "RaceCarSelect3DWorld", "InGame" })
			{
				TapHighlighted(run, tutorial);
				run.Until(() => ui.UIFsm.ActiveStateName == state);
			}
			Race(run, tutorial, null);
			// The second race saves step 14.
			Assert.Equal(14, GameLocalSaveManager.LoadTutorialStep());

			// the garage: the customize button opens the cars, whose Edit leads to the part types, where the motor is chosen
			Dialog(run, tutorial, "TUT_CUSTOMIZE");
			ToTheParts(run, tutorial, 18);

			// the newest spare motor, then Equip: the motor goes on the car
			var motor = GameDataManager.PlayerDataManager.GetFreeParts(PartsType.motor).Last();
			TapHighlighted(run, tutorial);
			run.Until(() => GameLocalSaveManager.LoadTutorialStep() == 19);
			Assert.Equal("Equip(Clone)", TapHighlighted(run, tutorial).name);
			Dialog(run, tutorial, "TUT_EQUIPPED");
			Dialog(run, tutorial, "TUT_UPGRADE_INTRO");
			Assert.Equal(22, GameLocalSaveManager.LoadTutorialStep());
			Assert.Equal(motor, ((PartSelectPanel)ui.GetPanelView(MainUIController.PanelViewID.PartSelect)).partIDEquipped);

			// its upgrade: its detail's Upgrade, a spare motor as the material, the upgrade and its confirmation
			Assert.Equal("Modify(Clone)", TapHighlighted(run, tutorial).name);
			run.Until(() => ui.UIFsm.ActiveStateName == "PartDetail" && GameLocalSaveManager.LoadTutorialStep() == 23);
			TapHighlighted(run, tutorial);
			run.Until(() => ui.UIFsm.ActiveStateName == "PartUpgrade" && GameLocalSaveManager.LoadTutorialStep() == 24);
			Upgrade(run, tutorial);
			Dialog(run, tutorial, "TUT_UPGRADED");
			Answered(run, "POST /player/parts/" + motor + "/upgrade 200");

			// back is off in the tutorial: the way back to the parts is the customize button again
			ToTheParts(run, tutorial, 31);
		}

		// From the highlighted customize button through the car's Edit and the motor type to the parts, where the tutorial
		// has saved the step.
		static void ToTheParts(GameRun run, TutorialPopup tutorial, int step)
		{
			var ui = MainUIController.Instance;
			PlayerLoop.RunSeconds(1f);   // the page's server answer is in
			var customize = ui.GetPanelView(MainUIController.PanelViewID.ShortcutMenu).ButtonList[(int)MenuShortcut.MenuBtnIdx.CUSTOMIZE];
			Assert.Equal(customize.name + "(Clone)", TapHighlighted(run, tutorial).name);
			// The tutorial saves two steps before the parts at the car page and one before at the
			// type page. For example, a step of 18 expects 16 here, 17 at TypeSelect and 18 at
			// PartSelect.
			run.Until(() => ui.UIFsm.ActiveStateName == "CustomizeCarSelect" && GameLocalSaveManager.LoadTutorialStep() == step - 2);
			Assert.Equal("Edit(Clone)", TapHighlighted(run, tutorial).name);
			run.Until(() => ui.UIFsm.ActiveStateName == "TypeSelect" && GameLocalSaveManager.LoadTutorialStep() == step - 1);
			TapHighlighted(run, tutorial);
			run.Until(() => ui.UIFsm.ActiveStateName == "PartSelect" && GameLocalSaveManager.LoadTutorialStep() == step);
		}

		// On the upgrade page: the highlighted material, the highlighted Upgrade, and yes in its confirmation.
		static void Upgrade(GameRun run, TutorialPopup tutorial)
		{
			TapHighlighted(run, tutorial);
			TapHighlighted(run, tutorial);
			run.Until(() => PopupController.GetCurrentTopPupup() is ConfirmPopup);
			PlayerLoop.RunSeconds(0.5f);
			// No is off during the tutorial, so yes is the only way on.
			Assert.False(PopupController.GetCurrentTopPupup().InternalButtonAry[(int)ConfirmPopup.e_InternalButton.No].Btn.interactable);
			PopupController.GetCurrentTopPupup().InternalButtonAry[(int)ConfirmPopup.e_InternalButton.Yes].Btn.onClick.Invoke();
		}

		[Fact]
		public void TheTutorialsGarageSectionsResumeThroughTheCustomizeButtonToTheParts()
		{
			// the former run stopped in the second upgrade's section (steps 31-38): it goes on from the main page to the
			// parts, where the fitted motor's Modify is highlighted
			using var run = new GameRun();
			var tutorial = StartTutorialRun(run, 33);
			var ui = MainUIController.Instance;
			Assert.Equal(31, TutorialController.Instance.TutorialStep);
			Dialog(run, tutorial, "CONTINUE_TUTORIAL");
			run.Until(() => ui.UIFsm.ActiveStateName == "CustomizeCarSelect");
			Assert.Equal("Edit(Clone)", TapHighlighted(run, tutorial).name);
			run.Until(() => ui.UIFsm.ActiveStateName == "TypeSelect");
			TapHighlighted(run, tutorial);
			run.Until(() => ui.UIFsm.ActiveStateName == "PartSelect");
			run.Until(() => tutorial.btnHolder.GetComponentsInChildren<Button>().LastOrDefault()?.name == "Modify(Clone)");
		}

		// The garage's sections, from the parts (step 31) with two spare motors won, the newer marked new: the second
		// upgrade, the decompose and the mod; then home, where the shop's button is highlighted.
		static void GarageSections(GameRun run, TutorialPopup tutorial)
		{
			var ui = MainUIController.Instance;
			var fitted = ((PartSelectPanel)ui.GetPanelView(MainUIController.PanelViewID.PartSelect)).partIDEquipped;

			// the second upgrade, with the new spare as the material; then back to the parts
			Assert.Equal("Modify(Clone)", TapHighlighted(run, tutorial).name);
			run.Until(() => ui.UIFsm.ActiveStateName == "PartDetail" && GameLocalSaveManager.LoadTutorialStep() == 32);
			TapHighlighted(run, tutorial);
			run.Until(() => ui.UIFsm.ActiveStateName == "PartUpgrade" && GameLocalSaveManager.LoadTutorialStep() == 33);
			Upgrade(run, tutorial);
			run.Until(() => GameLocalSaveManager.LoadTutorialStep() == 36);
			Answered(run, "POST /player/parts/" + fitted + "/upgrade 200");
			// Step 39 expects 37 at the car page and 38 at the type page.
			ToTheParts(run, tutorial, 39);

			// the decompose: the other spare, its Modify, Decompose and yes (no is off); the materials' popup
			PlayerLoop.RunSeconds(1f);   // the parts' list is in
			TapHighlighted(run, tutorial);
			Dialog(run, tutorial, "TUT_DECOMPOSE_INTRO");
			Assert.Equal("Modify(Clone)", TapHighlighted(run, tutorial).name);
			run.Until(() => ui.UIFsm.ActiveStateName == "PartDetail" && GameLocalSaveManager.LoadTutorialStep() == 42);
			TapHighlighted(run, tutorial);
			run.Until(() => PopupController.GetCurrentTopPupup() is ItemListPopup);
			PlayerLoop.RunSeconds(0.5f);
			// Here too No is off and only yes goes on.
			Assert.False(PopupController.GetCurrentTopPupup().InternalButtonAry[(int)AdvancePopup.e_InternalButton.No].Btn.interactable);
			PopupController.GetCurrentTopPupup().InternalButtonAry[(int)AdvancePopup.e_InternalButton.Yes].Btn.onClick.Invoke();
			run.Until(() => GameLocalSaveManager.LoadTutorialStep() == 44);
			run.Until(() => PopupController.GetCurrentTopPupup() is ItemListPopup);
			PlayerLoop.RunSeconds(0.5f);
			PopupController.GetCurrentTopPupup().InternalButtonAry[(int)AdvancePopup.e_InternalButton.Ok].Btn.onClick.Invoke();
			run.Until(() => ui.UIFsm.ActiveStateName == "PartSelect");
			Answered(run, "POST /player/parts 200");
			// The decompose used up the last spare motor.
			Assert.Empty(GameDataManager.PlayerDataManager.GetFreeParts(PartsType.motor));
			foreach (var line in new[] { "TUT_DECOMPOSED", "TUT_MOD_INTRO", "TUT_PART_DETAIL" })
				Dialog(run, tutorial, line);

			// the mod: Modify, Mod, the first slot and yes in its confirmation
			Assert.Equal("Modify(Clone)", TapHighlighted(run, tutorial).name);
			run.Until(() => ui.UIFsm.ActiveStateName == "PartDetail" && GameLocalSaveManager.LoadTutorialStep() == 48);
			TapHighlighted(run, tutorial);
			Dialog(run, tutorial, "TUT_MOD");
			TapHighlighted(run, tutorial);
			ModPartConfirmPopPanel confirm = null;
			run.Until(() => (confirm = ui.GetPanelView(MainUIController.PanelViewID.ModPartConfirmPopPanel) as ModPartConfirmPopPanel) != null && confirm.IsPanelShown);
			PlayerLoop.RunSeconds(0.5f);
			Assert.False(confirm.InternalButtonAry[0].Btn.interactable);
			confirm.InternalButtonAry[1].Btn.onClick.Invoke();
			run.Until(() => ui.UIFsm.ActiveStateName == "PartModdingAnim");
			Dialog(run, tutorial, "TUT_MODDED");
			run.Until(() => GameLocalSaveManager.LoadTutorialStep() == 54);
			Answered(run, "POST /player/parts/" + fitted + "/mod 200");
			// The first mod slot of the fitted motor now holds one mod.
			Assert.Equal(1, GameDataManager.PlayerDataManager.GetPartsData(fitted).modSlots[0].count);

			// the dim is off: the player closes the animation and goes home, where the shop's button is highlighted
			Assert.False(tutorial.DimBackground.gameObject.activeSelf);
			var anim = ui.GetPanelView(MainUIController.PanelViewID.PartModdingAnim);
			run.Until(() => anim.transform.Find("Success").gameObject.activeSelf);
			anim.transform.Find("Success/Ok").GetComponent<Button>().onClick.Invoke();
			run.Until(() => ui.UIFsm.ActiveStateName == "PartDetail");
			ui.GetPanelView(MainUIController.PanelViewID.ShortcutMenu).ButtonList[(int)MenuShortcut.MenuBtnIdx.MAIN_PAGE].onClick.Invoke();
			run.Until(() => ui.UIFsm.ActiveStateName == "Main");
			GameRun.PutAwayHomeScreenMessages();
			var shop = ui.GetPanelView(MainUIController.PanelViewID.ShortcutMenu).ButtonList[(int)MenuShortcut.MenuBtnIdx.SHOP];
			Assert.Equal(shop.name + "(Clone)", TapHighlighted(run, tutorial).name);
			run.Until(() => ui.UIFsm.ActiveStateName == "Shop" && GameLocalSaveManager.LoadTutorialStep() == 55);
		}

		// A run that stopped in the mod's section goes back to the decompose while a spare motor is left to decompose.
		[Theory]
		[InlineData(true, 39)]
		[InlineData(false, 47)]
		public void TheModSectionResumesAtTheDecomposeWhileASpareMotorIsLeft(bool spare, int resumedAt)
		{
			using var run = new GameRun();
			// The extra part goes to the server's player before the credentials are saved, so
			// sign-in loads it. With it a spare motor is left and the run goes back to the
			// decompose at 39; without it, it resumes at 47.
			StartTutorialRun(run, 49, player => { if (spare) run.Server.GivePart(player.Id, "m_001"); });
			Assert.Equal(resumedAt, TutorialController.Instance.TutorialStep);
		}

		[Fact]
		public void TheTutorialResumesFromItsSavedSectionAndItsEndIsLogged()
		{
			// the former run stopped in the shop's section (steps 54-59): it starts again at the section's first step
			using var run = new GameRun();
			var tutorial = StartTutorialRun(run, 57);
			var ui = MainUIController.Instance;
			Assert.Equal(54, TutorialController.Instance.TutorialStep);
			Assert.Equal(TwitchyDynamicLocalizer.Get("CONTINUE_TUTORIAL"), TutorialText(tutorial));

			// the shop button
			var shop = ui.GetPanelView(MainUIController.PanelViewID.ShortcutMenu).ButtonList[(int)MenuShortcut.MenuBtnIdx.SHOP];
			Assert.Equal(shop.name + "(Clone)", TapHighlighted(run, tutorial).name);
			run.Until(() => ui.UIFsm.ActiveStateName == "Shop" && GameLocalSaveManager.LoadTutorialStep() == 55);
			ShopToTheEnd(run, tutorial);
		}

		// The shop's section, from the shop (step 55) to the tutorial's end: the draw button, the first package's draw, then
		// its confirmation.
		static void ShopToTheEnd(GameRun run, TutorialPopup tutorial)
		{
			var ui = MainUIController.Instance;
			TapHighlighted(run, tutorial);
			run.Until(() => ui.UIFsm.ActiveStateName == "DrawMenu" && GameLocalSaveManager.LoadTutorialStep() == 56);
			TapHighlighted(run, tutorial);
			DrawConfirmPopPanel pop = null;
			run.Until(() => (pop = (DrawConfirmPopPanel)ui.GetPanelView(MainUIController.PanelViewID.DrawConfirmPopPanel)) != null && pop.transform.Find("Buttons/Confirm").gameObject.activeSelf);
			pop.transform.Find("Buttons/Confirm").GetComponent<Button>().onClick.Invoke();
			run.Until(() => pop.transform.Find("Buttons/Ok").gameObject.activeSelf);
			pop.transform.Find("Buttons/Ok").GetComponent<Button>().onClick.Invoke();

			// the draw's two dialogs; the rest is told on the main page, where the player goes next
			Dialog(run, tutorial, "TUT_DRAWN");
			Dialog(run, tutorial, "TUT_INVENTORY");
			run.Until(() => GameLocalSaveManager.LoadTutorialStep() == 60);
			Assert.False(ui.TutorialDone);
			string page = ui.UIFsm.ActiveStateName;
			// Back does nothing until the tutorial ends, so the page must not change.
			GameRun.TapBack();   // off until the tutorial's end
			PlayerLoop.RunFrames(30);
			Assert.Equal(page, ui.UIFsm.ActiveStateName);
			ui.GetPanelView(MainUIController.PanelViewID.ShortcutMenu).ButtonList[(int)MenuShortcut.MenuBtnIdx.MAIN_PAGE].onClick.Invoke();
			run.Until(() => ui.UIFsm.ActiveStateName == "Main");
			foreach (var line in new[] { "TUT_MAIN_MENU", "TUT_EVENTS", "TUT_FRIENDS", "TUT_END" })
				Dialog(run, tutorial, line);

			// its end: the analytics event, the page machine's flag, the tutorial page gone, and the player's steps all done
			run.Until(() => ui.TutorialDone);
			Assert.Contains(AetherNative.Events, e => e.Name == "tutorial" && e.Params["finished"] == "true");
			Assert.Null(ui.GetPanelView(MainUIController.PanelViewID.Tutorial));
			// Step 64 is the last step, saved when the tutorial ends.
			Assert.Equal(64, GameLocalSaveManager.LoadTutorialStep());
			Assert.True(GameDataManager.PlayerDataManager.TutorialDone);

			// now the back button works: from the shop to the main page
			GameRun.PutAwayHomeScreenMessages();
			GameRun.TapMenu(MenuShortcut.MenuBtnIdx.SHOP);
			run.Until(() => ui.UIFsm.ActiveStateName == "Shop" && !ui.AnyViewPlayingAnimation());
			GameRun.TapBack();
			run.Until(() => ui.UIFsm.ActiveStateName == "Main");
		}

		[Fact]
		public void TheDebugConsoleKeepsTheLogAndTheDictionaries()
		{
			using var run = new GameRun();
			Assert.True(run.Boot());
			PlayerLoop.RunFrames(5);

			// its "Debug" button over the game opens its menu, whose "Log" opens the log window over the game's screen: the
			// localiser logs the language it loads; the newest line comes first
			var console = TwitchyDebug.Instance;
			Assert.Contains("Debug", GUILayout.Drawn);
			GUILayout.Press("Debug");
			PlayerLoop.Frame();
			GUILayout.Press("Log");
			PlayerLoop.RunFrames(2);
			Assert.True(console.transform.Find("UntouchablePlane").gameObject.activeSelf);
			Assert.Contains(GUILayout.Drawn, l => l.Contains("GetLanguageCSV:EN"));
			TwitchyDebug.Log("after boot");
			PlayerLoop.Frame();
			// The newest line is drawn first, in white.
			Assert.Contains(GUILayout.Drawn, l => l.StartsWith("<color=#FFFFFF>after boot</color>"));

			TwitchyDebug.UpdateDictionary("GetGashaponInfo", new Dictionary<string, object> { { "packageId", "draw_1" } });
			Assert.Equal("draw_1", console.GetComponent<DictionaryDisplayer>().DictionaryCollection["GetGashaponInfo"]["packageId"]);
		}

		[Fact]
		public void NotificationsWaitWhileTheGameIsAwayAndGoWhenItComesBack()
		{
			using var run = new GameRun();
			Assert.True(run.Boot());
			// the debug page's function test switches the locked functions on (LOCAL_NOTIF among them)
			GameDataManager.SystemSettingManager.FunctionTest = true;
			GameDataManager.SystemSettingManager.TestValue = true;
			var data = UnityEngine.Object.FindObjectOfType<GameDataManager>().gameObject;

			// SendMessage calls OnApplicationPause on every component of the data object, as the
			// engine does when the app pauses.
			data.SendMessage("OnApplicationPause", true);
			// Number 4 is the come-back notice. It is set for 172800 seconds, that is 48 hours,
			// after the game goes away.
			var comeBack = Assert.Single(TwitchyNotification.NotificationPlugin.Pending, n => n.Number == 4);
			Assert.Equal(172800, comeBack.SecondsFromNow);
			Assert.Equal(TwitchyDynamicLocalizer.Get("NOTIF_BACK_TO_MINI"), comeBack.Message);

			data.SendMessage("OnApplicationPause", false);
			// Coming back cancels every pending notification, not just the come-back one.
			Assert.Empty(TwitchyNotification.NotificationPlugin.Pending);
		}
	}
}
