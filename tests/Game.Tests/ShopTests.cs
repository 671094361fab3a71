// The shop, draws, purchases, tickets, mail and daily bonus; and the rules they rest on.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class ShopTests : EngineTest
	{
		readonly GameRun game = new GameRun();

		public override void Dispose() { base.Dispose(); game.Dispose(); }

		static Dictionary<string, object> Dict(params object[] pairs)
		{
			var d = new Dictionary<string, object>();
			// Pairs are key then value. An odd count throws on the missing value, a non-string key
			// throws on the cast, and a repeated key keeps the last value.
			for (int i = 0; i < pairs.Length; i += 2) d[(string)pairs[i]] = pairs[i + 1];
			return d;
		}

		/// <summary>
		/// Millisecond, 24-hour stamp of the time as passed in. The tests pass UTC times.
		/// </summary>
		static string Stamp(DateTime t) { return t.ToString("yyyy-MM-dd HH:mm:ss.fff"); }

		static MainUIController UI { get { return MainUIController.Instance; } }
		static string State { get { return UI.UIFsm.ActiveStateName; } }
		static UIPanelView View(MainUIController.PanelViewID id) { return UI.GetPanelView(id); }
		/// <summary>
		/// Shown also needs the enter animation to have ended, so taps never land on a half-entered
		/// panel.
		/// </summary>
		static bool Shown(MainUIController.PanelViewID id) { var v = View(id); return v != null && v.IsPanelShown && !v.IsPlayingEnterPanelAnimation; }
		/// <summary>
		/// A false return from RunUntil fails the test here, instead of letting the next step run
		/// against a page that is not there.
		/// </summary>
		static void Until(Func<bool> condition) { Assert.True(GameRun.RunUntil(condition)); }
		static void Settle() { PlayerLoop.RunFrames(30); }
		static PopupPanel Popup { get { return PopupController.GetCurrentTopPupup(); } }
		static string PopupText { get { return Popup.transform.Find("Text").GetComponent<Text>().text; } }
		static void Tap(Component c, string path) { c.transform.Find(path).GetComponent<Button>().onClick.Invoke(); }
		static string Loc(string key) { return Twitchy.Localization.TwitchyDynamicLocalizer.Get(key); }
		static string InfoBar(string path) { return View(MainUIController.PanelViewID.PlayerInfo).transform.Find(path).GetComponent<Text>().text; }

		static Dictionary<string, object> D(object value) { return (Dictionary<string, object>)value; }
		GameServer.Player account;

		// Boots from StartUp to the title page and signs a new player in with its credential, as the title's start does;
		// returns the player's state on the server (before: a change to it before the sign-in).
		Dictionary<string, object> SignIn(Action<Dictionary<string, object>> before = null)
		{
			Assert.True(game.Boot());
			Until(() => UI != null && UI.UIFsm != null && State == "Title");
			account = game.Server.AddPlayer("Kai", "av_02", "pack_a");
			var player = game.Server.PlayerStates[account.Id];
			if (before != null) before(player);
			bool? done = null;
			// done stays null until the callback answers, so the wait below is for any answer.
			PlayerAPIHandler.Login(new Dictionary<string, object> { { "playerId", account.Id }, { "secret", account.Secret } }, ok => done = ok);
			Until(() => done != null);
			Assert.True(done);
			// The shop's real-money cells need this data, so it must be loaded before any shop
			// page opens.
			Until(() => VirtualStoreManager.GetStoreMetaData() != null);   // billing, which login sets going
			// The menu pair (info bar and shortcut menu) as the pre-main loading sets it up (that page waits for the car room).
			var infoBar = (PlayerInfoBar)UI.AddPanelView(MainUIController.PanelViewID.PlayerInfo);
			MainUIController.MenuPair.SetPlayerInfo(infoBar);
			UI.SetMenuShortcut((MenuShortcut)UI.AddPanelView(MainUIController.PanelViewID.ShortcutMenu));
			// The info bar starts from the signed-in player's currency, which the InfoBar checks
			// compare against.
			infoBar.UpdataPlayerCurrency(GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.coins), GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.gems));
			return player;
		}

		// Signs a player who has done the tutorial and had the day's bonus in with its stored credential, as the title's
		// start does, and waits for the main page (before: a change to the player before the sign-in).
		GameServer.Player ReachMainPage(Action<GameServer.Player> before = null, bool putAway = true)
		{
			Assert.True(game.Boot());
			Until(() => UI != null && UI.UIFsm != null && State == "Title" && Shown(MainUIController.PanelViewID.Title));
			account = game.Server.AddPlayer("Kai", "av_02", "pack_a");
			account.Info["tutorialDone"] = true;
			// The bonus counts as redeemed, so none is claimed on the way in. The before action
			// runs after this, so a test can undo it (RedeemedDays = 0).
			account.RedeemedDays = account.BonusDays;
			if (before != null) before(account);
			// A stored credential and the accepted terms version let the title's start sign in
			// without asking.
			GameLocalSaveManager.SetPlayerCredential(account.Id, account.Secret);
			GameLocalSaveManager.SavePlayerLocalData("TOS_VERSION", GlobalSettings.tosVersion);
			View(MainUIController.PanelViewID.Title).ButtonList[0].onClick.Invoke();
			game.Until(() => State == "Main" && Shown(MainUIController.PanelViewID.Main) && View(MainUIController.PanelViewID.Loader) == null);
			// With putAway false, the bonus, offers and other home-screen messages stay up for the
			// test to handle.
			if (putAway) GameRun.PutAwayHomeScreenMessages();
			return account;
		}

		// Opens a shop category from the shop page (its button's place: draw, currency, parts, stamina, inventory).
		ShopItemsPanelView OpenCategory(StoreDataManager.PackageType category)
		{
			// The shop menu is tapped only when not already on the shop page, as after BackToShop.
			if (State != "Shop") { GameRun.TapMenu(MenuShortcut.MenuBtnIdx.SHOP); Until(() => State == "Shop" && Shown(MainUIController.PanelViewID.Shop)); }
			// The button list is indexed by the PackageType value, so the shop page's button order
			// must match that enum.
			View(MainUIController.PanelViewID.Shop).ButtonList[(int)category].onClick.Invoke();
			Until(() => State == "ShopItems" && Shown(MainUIController.PanelViewID.ShopItems) && View(MainUIController.PanelViewID.Loader) == null);
			return (ShopItemsPanelView)View(MainUIController.PanelViewID.ShopItems);
		}

		// The back button, from a shop category to the shop page.
		static void BackToShop() { GameRun.TapBack(); Until(() => State == "Shop" && Shown(MainUIController.PanelViewID.Shop)); }

		// The shown store cell of a list of the items page (Inventory, Refill, Currency, IAP, Items) whose name reads so.
		static StoreCell Cell(ShopItemsPanelView page, string list, string name)
		{
			// Only active cells count, since hidden ones may still carry an old name. First throws
			// when no shown cell has that name.
			return page.transform.Find("Scroll/Content/" + list).GetComponentsInChildren<StoreCell>().First(x => x.gameObject.activeSelf && x.Text == name);
		}

		// Taps a cell's price and answers the confirmation "yes"; waits for the purchase to finish.
		static void Buy(StoreCell cell)
		{
			cell.BuyButton.onClick.Invoke();
			// Frames are run so the confirmation popup exists before its yes is tapped.
			Settle();
			Tap(Popup, "Buttons/Yes");
			// Both conditions together: the loader gone and the result popup up. The loader alone
			// may go before the result shows.
			Until(() => View(MainUIController.PanelViewID.Loader) == null && PopupController.IsShowingPopup);
			Settle();
		}

		[Fact]
		public void ShopBuysCoinsRefillsAndInventoryAndRefusesTooFewGems()
		{
			// Stamina is lowered on the server and then pushed to the player's data as a new
			// dictionary. The refill below is then measured from 5.
			var player = game.Server.PlayerStates[ReachMainPage().Id];
			((Dictionary<string, object>)D(player["stamina"])["Stamina"])["qty"] = 5;    // spent on races
			GameDataManager.PlayerDataManager.UpdateStamina(new Dictionary<string, object>(D(player["stamina"])));

			// Coins for gems: 2000 coins for 20 gems, on the server, in the player's data and on the info bar.
			var page = OpenCategory(StoreDataManager.PackageType.CURRENCY);
			Buy(Cell(page, "Currency", Loc("coins_s")));
			// Starting from 3000 coins and 50 gems: 3000 + 2000 = 5000 coins and 50 − 20 = 30
			// gems.
			Assert.Equal((5000, 30), (Convert.ToInt32(D(player["info"])["coins"]), Convert.ToInt32(D(player["info"])["gems"])));
			Assert.Equal(5000, GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.coins));
			Assert.Equal(("5000", "30"), (InfoBar("Full/Coin"), InfoBar("Full/Gem")));
			Assert.Equal(Loc("PURCHASE_SUCCESSFUL"), PopupText);
			Tap(Popup, "Buttons/No");   // its ok
			Settle();

			// A stamina refill: a full max more for 30 gems.
			BackToShop();
			page = OpenCategory(StoreDataManager.PackageType.STAMINA);
			Buy(Cell(page, "Refill", string.Format(Loc("REFILL_STAMINA"), Loc("Stamina"))));
			// 30 gems left less the refill's 30.
			Assert.Equal(0, Convert.ToInt32(D(player["info"])["gems"]));
			// The refill adds a whole max to the 5 already there, going over the max.
			Assert.Equal(5 + StaminaTimer.MaxValue, GameDataManager.PlayerDataManager.GetStamina(StaminaType.Stamina));
			Tap(Popup, "Buttons/Ok");
			Settle();

			// The roller inventory from 40 to 60 for 3000 coins.
			BackToShop();
			page = OpenCategory(StoreDataManager.PackageType.INVENTORY);
			Buy(Cell(page, "Inventory", string.Format(Loc("INVENTORY_LIMIT"), Loc("roller"))));
			// From 40 to the next listed size, 60. 5000 − 3000 leaves 2000 coins.
			Assert.Equal(60, Convert.ToInt32(D(player["limits"])["roller"]));
			Assert.Equal(60L, GameDataManager.PlayerDataManager.InventoryData["roller"]);
			Assert.Equal(2000, GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.coins));
			Tap(Popup, "Buttons/Ok");
			Settle();

			// With no gems left, coins are refused with the code's popup, and nothing is asked of the server.
			BackToShop();
			page = OpenCategory(StoreDataManager.PackageType.CURRENCY);
			// The server's log length before the tap. Unchanged afterwards, it shows the refusal
			// came from the client.
			int calls = game.Server.Log.Count;
			Cell(page, "Currency", Loc("coins_m")).BuyButton.onClick.Invoke();
			Settle();
			Assert.Equal(string.Format(Loc("CURRENCY_NOT_ENOUGH"), Loc("gems")), PopupText);
			Assert.Equal(calls, game.Server.Log.Count);
			Assert.Equal(2000, Convert.ToInt32(D(player["info"])["coins"]));

			// back: the popup, the category, then the shop for the main page
			GameRun.TapBack();
			Settle();
			BackToShop();
			GameRun.TapBack();
			Until(() => State == "Main");
		}

		[Fact]
		public void TicketTimersRegenerateOneAtATimeUpToTheirMax()
		{
			// The server's clock is the reference; the timer keeps 10 s behind it. 1250 s after the last update at 3 of 10
			// with one ticket each 600 s: 5 tickets, the sixth in 550 s.
			var server = DateTime.UtcNow;
			var timer = new TicketTimer();
			// 1260 s before the server's time, less the timer's 10 s lag, is 1250 s. That is two
			// whole 600 s steps (3 + 2 = 5) with 50 s into the next, so the sixth comes in 600 −
			// 50 = 550 s.
			timer.SetState(Dict("qty", 3, "max", 10, "interval", 600, "lastUpdate", Stamp(server.AddSeconds(-1260)), "serverTime", Stamp(server)));
			Assert.Equal(5, timer.CurrentValue);
			Assert.InRange(timer.SecondsToIncrement, 549, 551);
			Assert.Equal(10, timer.MaxValue);

			// Long after, it stops at its max, with nothing more to wait for; at or over the max it stays as it is.
			timer.SetState(3, 10, 600, server.AddHours(-5), server);
			Assert.Equal(10, timer.CurrentValue);
			Assert.Equal(0, timer.SecondsToIncrement);
			// A value already over the max is left at 12, not cut down to it.
			timer.SetState(12, 10, 600, server.AddHours(-5), server);
			Assert.Equal(12, timer.CurrentValue);

			// A refill fills it now.
			timer.SetState(0, 10, 600, server.AddSeconds(-10), server);
			Assert.Equal(0, timer.CurrentValue);
			timer.Refill();
			Assert.Equal(10, timer.CurrentValue);

			// The info bar's clock: minutes and seconds, with hours past the hour.
			Assert.Equal("09:10", TicketTimer.RetrieveTimeRepresentation(550));
			Assert.Equal("01:00:05", TicketTimer.RetrieveTimeRepresentation(3605));
		}

		[Fact]
		public void StoreDataManagerLooksUpPackagesAndPrices()
		{
			Assert.True(game.Boot());
			var store = GameDataManager.StoreDataManager;
			var coins = (Dictionary<string, object>)store.GetCoinsData()["coins_m"];
			// The data holds its integers as long, so the expected values are long too. Int
			// literals would not compare equal.
			Assert.Equal((90L, 10000L, 1000L), (coins["gems"], coins["coins"], coins["extraCoins"]));
			Assert.Equal(30L, ((Dictionary<string, object>)store.GetRefillStaminaData()["Stamina"])["cost"]);
			var roller = (Dictionary<string, object>)store.GetInventoryData()["roller"];
			// The sizes in order: the inventory purchase goes from the first to the second.
			Assert.Equal(new object[] { 40L, 60L, 80L }, (List<object>)roller["size"]);
			Assert.Equal("gems", ((List<object>)roller["currency"])[2]);
			Assert.Equal("com.dorvivo.minilegend.gems60", ((Dictionary<string, object>)store.GetIAPData()["gems_60"])["sku"]);
			Assert.Equal(2, ((List<object>)store.GetItemData()["items"]).Count);

			// The item shop's list from the server replaces the shipped one.
			store.UpdateItemData(Dict("expires", "2030-01-01 00:00:00", "items", new List<object>()));
			Assert.Empty((List<object>)store.GetItemData()["items"]);

			// Fragments: each one more costs one base price more than the last (the first two base prices); a base price
			// of 0 or less is set by the part's grade.
			Assert.Equal(2 * 15, StoreDataManager.FindFragCost(1, 0, 15));
			Assert.Equal(4 * 15, StoreDataManager.FindFragCost(1, 2, 15));
			Assert.Equal((4 + 5) * 15, StoreDataManager.FindFragCost(2, 2, 15));
			// A positive base price is kept as given (20). At 0 or below it comes from the grade:
			// 10 for grade 3, 14 for grade 4, 30 for grade 1.
			Assert.Equal((20, 10, 14, 30), (StoreDataManager.GetFragBasePrice(20, 3), StoreDataManager.GetFragBasePrice(0, 3), StoreDataManager.GetFragBasePrice(0, 4), StoreDataManager.GetFragBasePrice(-1, 1)));
		}

		[Fact]
		public void RealMoneyPurchaseFailsUnpaidAndPaysOutOnceWhenPaid()
		{
			var player = SignIn();
			// Login fetched the product list from the server and initialised billing with it.
			Assert.Equal(new[] { "gems_330", "gems_60", "starter_pack" }, VirtualStoreManager.GetStoreProductData().Keys.OrderBy(k => k));
			Assert.Equal("com.dorvivo.minilegend.gems60", ((Dictionary<string, object>)VirtualStoreManager.GetStoreMetaData()["gems_60"])["Sku"]);

			// The price is the store's (its catalogue's $0.99). Billing answers unpaid: the purchase-failed path shows the
			// store's reason and nothing is paid out.
			var page = OpenCategory(StoreDataManager.PackageType.CURRENCY);
			Assert.Equal("0.99 USD", Cell(page, "IAP", Loc("gems_60")).CostText.text);
			Cell(page, "IAP", Loc("gems_60")).BuyButton.onClick.Invoke();
			Until(() => View(MainUIController.PanelViewID.Loader) == null && PopupController.IsShowingPopup);
			Settle();
			Assert.Equal(Util.GetName(UnityEngine.Purchasing.PurchaseFailureReason.PaymentDeclined), PopupText);
			// An unpaid purchase never sends a receipt to the server.
			Assert.DoesNotContain(game.Server.Log, l => l.StartsWith("POST /store/google"));
			Assert.Equal(50, Convert.ToInt32(D(player["info"])["gems"]));
			Tap(Popup, "Buttons/Ok");
			Settle();

			// Paid: the server checks the receipt, pays out 60 gems, and the pending purchase is confirmed.
			UnityEngine.Purchasing.UnityPurchasing.SetPurchasesPaid(true);
			Cell(page, "IAP", Loc("gems_60")).BuyButton.onClick.Invoke();
			Until(() => View(MainUIController.PanelViewID.Loader) == null && PopupController.IsShowingPopup);
			Settle();
			Assert.Contains("POST /store/google 200", game.Server.Log);
			// 50 gems + 60 paid out.
			Assert.Equal(110, Convert.ToInt32(D(player["info"])["gems"]));
			Assert.Equal(110, GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.gems));
			Assert.Equal("110", InfoBar("Full/Gem"));
			Assert.IsType<ItemListPopup>(Popup);
		}

		[Fact]
		public void DrawListsThePackagesDrawsAPartAndRefusesTooLittleCurrency()
		{
			var player = SignIn();
			GameRun.TapMenu(MenuShortcut.MenuBtnIdx.SHOP);
			Until(() => State == "Shop" && Shown(MainUIController.PanelViewID.Shop));
			View(MainUIController.PanelViewID.Shop).ButtonList[(int)StoreDataManager.PackageType.DRAW].onClick.Invoke();
			DrawPanelView page = null;
			// The page is assigned inside the condition so it can be used once it is ready.
			Until(() => State == "DrawMenu" && (page = (DrawPanelView)View(MainUIController.PanelViewID.Draw)) != null && page.IsDrawPackageReady);

			// The active packages from the server, each with its price.
			var cells = page.transform.Find("Scroll/Content").GetComponentsInChildren<SelectableCell>();
			Assert.Equal(new[] { Loc("draw_normal"), Loc("draw_gold") }, cells.Select(x => x.Txts[0].text));
			Assert.Equal(new[] { "1000", "300" }, cells.Select(x => x.Txts[1].text));

			// Confirm the normal draw (1000 coins): it plays, shows the part won and adds it to the player's parts.
			int parts = GameDataManager.PlayerDataManager.GetPartsList().Count;
			Tap(cells[0], "Draw");
			var pop = (DrawConfirmPopPanel)null;
			Until(() => (pop = (DrawConfirmPopPanel)View(MainUIController.PanelViewID.DrawConfirmPopPanel)) != null && pop.transform.Find("Buttons/Confirm").gameObject.activeSelf);
			Assert.Equal("1000", pop.transform.Find("Cost").GetComponent<Text>().text);
			Tap(pop, "Buttons/Confirm");
			Until(() => pop.transform.Find("Buttons/Ok").gameObject.activeSelf);
			var won = pop.transform.Find("Items").GetComponentsInChildren<PartItemCell>().Where(x => x.gameObject.activeSelf).ToList();
			Assert.Single(won);
			Assert.Equal(parts + 1, GameDataManager.PlayerDataManager.GetPartsList().Count);
			// The part won is one of this draw's possible parts and is the last one added on the
			// server.
			Assert.Contains((string)((Dictionary<string, object>)((List<object>)player["parts"]).Last())["partId"], new[] { "sh_001", "m_001", "gr_002" });
			// 3000 − 1000.
			Assert.Equal(2000, Convert.ToInt32(D(player["info"])["coins"]));
			Assert.Equal("2000", InfoBar("Full/Coin"));

			// Beside ok, the draw's coupon: the next normal draw at its discount, 500 coins; that one gives no coupon.
			Assert.Equal("500", pop.transform.Find("Cost").GetComponent<Text>().text);
			Tap(pop, "Buttons/Confirm");
			// The wait is first for ok to hide, then to show again. Without the first wait, ok
			// still showing from the first draw would pass at once and the second result would be
			// read too early.
			Until(() => !pop.transform.Find("Buttons/Ok").gameObject.activeSelf);
			Until(() => pop.transform.Find("Buttons/Ok").gameObject.activeSelf);
			// 2000 − 500 at the coupon's price, with one more part.
			Assert.Equal((1500, parts + 2), (Convert.ToInt32(D(player["info"])["coins"]), GameDataManager.PlayerDataManager.GetPartsList().Count));
			Assert.Single(pop.transform.Find("Items").GetComponentsInChildren<PartItemCell>().Where(x => x.gameObject.activeSelf));   // its own part only
			Assert.False(pop.transform.Find("Buttons/Confirm").gameObject.activeSelf);
			Tap(pop, "Buttons/Ok");
			Until(() => View(MainUIController.PanelViewID.DrawConfirmPopPanel) == null);

			// The gold draw (300 gems) is refused with 50 gems, with the code's popup, before the server is asked.
			Tap(cells[1], "Draw");
			Until(() => (pop = (DrawConfirmPopPanel)View(MainUIController.PanelViewID.DrawConfirmPopPanel)) != null && pop.transform.Find("Buttons/Confirm").gameObject.activeSelf);
			int calls = game.Server.Log.Count;
			Tap(pop, "Buttons/Confirm");
			Settle();
			Assert.Equal(string.Format(Loc("CURRENCY_NOT_ENOUGH"), Loc("gems")), PopupText);
			Assert.Equal(calls, game.Server.Log.Count);
			// 50 gems is below 300, and the gems stay as they were.
			Assert.Equal(50, Convert.ToInt32(D(player["info"])["gems"]));
		}

		[Fact]
		public void TicketsRegenerateFromTheServersTimesAndTheInfoBarCountsDown()
		{
			// 3 stamina, last updated 700 s ago, one each 300 s: 5 now, the sixth in 200 s (the timer keeps 10 s behind).
			var player = SignIn(p =>
			{
				var stamina = (Dictionary<string, object>)D(p["stamina"])["Stamina"];
				stamina["qty"] = 3;
				stamina["interval"] = 300;
				stamina["lastUpdate"] = Stamp(DateTime.UtcNow.AddSeconds(-700));
			});
			int max = Convert.ToInt32(D(D(player["stamina"])["Stamina"])["max"]);
			Assert.Equal((5, max), (StaminaTimer.Value, StaminaTimer.MaxValue));
			// 700 s less the 10 s lag is 690 s: two tickets (3 + 2 = 5) and 90 s into the third.
			// So the sixth comes in about 210 s, and each ticket from the sixth to max takes 300 s
			// more. Time spent signing in only lowers the first figure, hence the range from 200.
			Assert.InRange(StaminaTimer.SecondsToFull, 200 + (max - 6) * 300, 215 + (max - 6) * 300);

			// The story's info bar shows stamina and counts down to the next one.
			UI.CurrentDisplayedRaceGroup = RaceMode.TOUR;
			Settle();
			Assert.Equal("5/" + max, InfoBar("Full/Energy"));
			string first = InfoBar("Full/ReplenishTime");
			// About 210 s is 03:30; the range allows the seconds spent since the stamp.
			Assert.Matches("^03:[23][0-9]$", first);
			// Over a second, so the shown countdown has surely moved. The ordinal compare works
			// only because both strings are fixed-width mm:ss digits.
			System.Threading.Thread.Sleep(1100);
			Settle();
			Assert.True(string.CompareOrdinal(InfoBar("Full/ReplenishTime"), first) < 0);

			// Event keys are full: nothing to wait for beyond the timer's 10 s lag. PvP tickets are full too; one spent starts
			// the count again.
			UI.CurrentDisplayedRaceGroup = RaceMode.ACTIVITY;
			Settle();
			Assert.Equal("3/3", InfoBar("Full/Energy"));
			// Either no countdown at all or one within the 10 s lag.
			Assert.Matches("^(|00:(0[0-9]|10))$", InfoBar("Full/ReplenishTime"));
			UI.CurrentDisplayedRaceGroup = RaceMode.PVP;
			Settle();
			Assert.Equal("5/5", InfoBar("Full/Energy"));
			// One ticket used takes PvP below its max, so a countdown appears.
			GameDataManager.PlayerDataManager.UsePvcTicket();
			Settle();
			Assert.NotEqual("5/5", InfoBar("Full/Energy"));
			Assert.Matches("^[0-9]{2}:[0-9]{2}$", InfoBar("Full/ReplenishTime"));
		}

		[Fact]
		public void DailyBonusShowsTheDaysRewardClaimingAddsItAndASecondClaimIsRefused()
		{
			// A player with the day's bonus waiting: the pre-main loading claims it; the main page then shows the week with
			// the day's reward, and what was got.
			ReachMainPage(p => p.RedeemedDays = 0, false);
			// 3000 plus the first day's 500.
			Assert.Equal(3000 + 500, Convert.ToInt32(account.Info["coins"]));
			DailyBonusPanel panel = null;
			game.Until(() => (panel = (DailyBonusPanel)View(MainUIController.PanelViewID.DailyBonus)) != null && panel.IsPanelShown);
			Assert.Equal(new[] { "x500", "x10", "x10" }, new[] { 1, 2, 3 }.Select(d => panel.transform.Find("Week/Day" + d + "/Value").GetComponent<Text>().text));
			Assert.Equal((true, false), (panel.transform.Find("Week/Day1/Got/Mark").gameObject.activeSelf, panel.transform.Find("Week/Day2/Got/Mark").gameObject.activeSelf));
			// Other popups that come first are closed until the bonus's item list is on top.
			game.Until(() => { if (PopupController.IsShowingPopup && !(Popup is ItemListPopup)) PopupController.RemoveTopPopup(); return Popup is ItemListPopup; });
			Assert.Equal(Loc("GOT_DAILYBONUS"), PopupText);
			Tap(Popup, "Buttons/No");   // its ok: the player's info is reloaded
			game.Until(() => InfoBar("Full/Coin") == "3500");
			Assert.Equal(3500, GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.coins));
			// The dim background behind the panel carries the closing tap.
			View(MainUIController.PanelViewID.PopPanelDimBackground).InternalButtonAry[0].Btn.onClick.Invoke();   // a tap beside it closes it
			game.Until(() => View(MainUIController.PanelViewID.DailyBonus) == null);
			GameRun.PutAwayHomeScreenMessages();

			// The main page's bonus button shows the week again, with nothing more to get.
			Assert.True(View(MainUIController.PanelViewID.Main).ButtonList[1].gameObject.activeSelf);
			View(MainUIController.PanelViewID.Main).ButtonList[1].onClick.Invoke();
			game.Until(() => (panel = (DailyBonusPanel)View(MainUIController.PanelViewID.DailyBonus)) != null && panel.IsPanelShown);
			Settle();
			Assert.True(panel.transform.Find("Week/Day1/Got/Mark").gameObject.activeSelf);
			Assert.False(PopupController.IsShowingPopup);

			// A second claim the same day is refused by the server.
			bool? again = null;
			ServerCommManager.GetDailyBonusItem((ok, data) => again = ok);
			game.Until(() => again != null);
			Assert.False(again);
			Assert.Equal(3500, Convert.ToInt32(account.Info["coins"]));
		}

		[Fact]
		public void MailPageListsTheMailReadsRedeemsAndDeletesIt()
		{
			Dictionary<string, object> reward = null, note = null, old = null;
			ReachMainPage(p =>
			{
				reward = game.Server.MailTo(p, "reward", Dict("reason", "pvp", "rewards", new List<object> { Dict("type", "gems", "qty", 20) }), TimeSpan.FromDays(7));
				note = game.Server.MailTo(p, "message", Dict("title", "WELCOME", "message", "Welcome"), TimeSpan.FromDays(7));
				old = game.Server.MailTo(p, "message", Dict("title", "WELCOME", "message", "Old news"), TimeSpan.FromDays(7));
			});
			var main = View(MainUIController.PanelViewID.Main);
			// All three mails are unread at sign-in.
			Assert.Equal("3", main.transform.Find("Buttons/News/Badge/Count").GetComponent<Text>().text);   // three unread

			// The mail list: one cell a mail, each new.
			main.ButtonList[0].onClick.Invoke();
			game.Until(() => Shown(MainUIController.PanelViewID.News) && View(MainUIController.PanelViewID.Loader) == null);
			var cells = View(MainUIController.PanelViewID.News).GetComponentsInChildren<MailCell>().Where(c => c.gameObject.activeSelf).ToList();
			Assert.Equal(new[] { Loc("pvp"), Loc("WELCOME"), Loc("WELCOME") }, cells.Select(c => c.Title));
			Assert.All(cells, c => Assert.True(c.transform.Find("New").gameObject.activeSelf));

			// Reading a message shows it and marks it read on the device only; its "ok" leaves it.
			cells[1].Button.onClick.Invoke();
			Settle();
			Assert.Equal(Loc("Welcome"), PopupText);
			Assert.True(GameLocalSaveManager.IsMailRead((string)note["msgId"]));
			Assert.False(cells[1].transform.Find("New").gameObject.activeSelf);
			// Read on the device only: the server's flags stay 0.
			Assert.Equal(0, Convert.ToInt32(note["flags"]));
			Tap(Popup, "Buttons/Yes");
			Settle();

			// Redeeming the reward adds it, shows what was got and takes the mail off the list.
			cells[0].Button.onClick.Invoke();
			game.Until(() => View(MainUIController.PanelViewID.Loader) == null && PopupController.IsShowingPopup && Popup is ItemListPopup);
			// 50 + the mail's 20 gems, on the server and in the player's data.
			Assert.Equal((70, 70), (Convert.ToInt32(D(account.State["info"])["gems"]), GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.gems)));
			Assert.Equal("70", InfoBar("Full/Gem"));
			Assert.False(cells[0].gameObject.activeSelf);
			Assert.True(GameLocalSaveManager.IsMailRead((string)reward["msgId"]));
			Tap(Popup, "Buttons/No");   // its ok
			Settle();
			// Redeeming again must fail and leave the gems as they are.
			bool? again = null;   // (once only: the server refuses a second redeem)
			ServerCommManager.MailAction("redeem", new List<string> { (string)reward["msgId"] }, (ok, data) => again = ok);
			game.Until(() => again != null);
			Assert.False(again);

			// Deleting a message asks the server and takes it off the list.
			cells[2].Button.onClick.Invoke();
			Settle();
			Assert.Equal(Loc("Old news"), PopupText);
			// On a message popup "No" is the delete button.
			Tap(Popup, "Buttons/No");   // delete
			game.Until(() => !cells[2].gameObject.activeSelf);
			Assert.DoesNotContain(old, account.Mail);
			Assert.Contains(note, account.Mail);
		}

		[Fact]
		public void OffersShowWithTheirTimersAreRememberedAndBoughtThroughTheServer()
		{
			Dictionary<string, object> offer = null;
			ReachMainPage(p => offer = game.Server.MailTo(p, "offer", Dict("offerType", "starterpack", "productId", "starter_pack", "limit", 1, "total", 1), TimeSpan.FromHours(5)), false);
			string id = (string)offer["msgId"];
			Func<string, string> text = path => Popup.transform.Find(path).GetComponent<Text>().text;
			Func<List<OfferCell>> offers = () => View(MainUIController.PanelViewID.Main).transform.Find("Offers/Grid").GetComponentsInChildren<OfferCell>().Where(c => c.gameObject.activeSelf).ToList();

			// After the day's bonus the main page shows its new offers once: the offer's picture from the server, price,
			// limit and time left; the page keeps a button for the offers of its kind.
			game.Until(() => { if (PopupController.IsShowingPopup && !(Popup is PromoPackagePopup)) PopupController.RemoveTopPopup(); return Popup is PromoPackagePopup; });
			Settle();
			Assert.Equal("starter_pack", Popup.transform.Find("Image").GetComponent<RawImage>().texture.name);
			// The store's price with a trailing ".00" dropped.
			Assert.Equal(((string)VirtualStoreManager.GetProductMetaData("starter_pack")["Price"]).Replace(".00", ""), text("Price"));
			Assert.Equal(string.Format(Loc("OFFER_LIMIT"), "1/1"), text("Limit"));
			// An offer of 5 h, shown just after, has just under 5 h left and reads as 4 hours.
			Assert.Equal(string.Format(Loc("HOURS_FORMAT"), 4), text("Timer"));
			Assert.Single(offers());
			// (and its banner, the shipped one of the player's language)
			Assert.All(View(MainUIController.PanelViewID.Main).transform.Find("Banner/Holder").GetComponentsInChildren<Image>().Where(b => b.gameObject.activeSelf), b => Assert.Equal("banner_pvp", b.sprite.name));
			Tap(Popup, "Buttons/Close");
			GameRun.PutAwayHomeScreenMessages();   // the others that come after
			// Reloaded from what was saved, so the check reads the device's copy.
			PlayerPrefs.Reload();   // the checked offers were saved on the device
			Assert.True(GameLocalSaveManager.IsOfferChecked(id));

			// Its button opens it again; bought, billing answers unpaid and nothing is paid out.
			offers()[0].CellButton.onClick.Invoke();
			Settle();
			Tap(Assert.IsType<PromoPackagePopup>(Popup), "Buttons/Buy");
			game.Until(() => View(MainUIController.PanelViewID.Loader) == null && Popup is MessagePopup && !(Popup is PromoPackagePopup));
			Assert.Equal(Util.GetName(UnityEngine.Purchasing.PurchaseFailureReason.PaymentDeclined), text("Text"));
			Assert.DoesNotContain(game.Server.Log, l => l.StartsWith("POST /store/google"));
			Tap(Popup, "Buttons/Ok");
			Settle();

			// Paid: the server checks the receipt, pays out the package and uses the offer up; its button goes.
			UnityEngine.Purchasing.UnityPurchasing.SetPurchasesPaid(true);
			offers()[0].CellButton.onClick.Invoke();
			Settle();
			Tap(Assert.IsType<PromoPackagePopup>(Popup), "Buttons/Buy");
			game.Until(() => View(MainUIController.PanelViewID.Loader) == null && Popup is MessagePopup && !(Popup is PromoPackagePopup));
			Assert.Equal(Loc("PURCHASE_SUCCESSFUL"), text("Text"));
			// The package adds 100 gems to 50 and 5000 coins to 3000.
			Assert.Equal((150, 8000), (Convert.ToInt32(account.Info["gems"]), Convert.ToInt32(account.Info["coins"])));
			Assert.Equal(("8000", "150"), (InfoBar("Full/Coin"), InfoBar("Full/Gem")));
			Assert.DoesNotContain(offer, account.Mail);
			Assert.Empty(offers());
		}

		[Fact]
		public void ItemShopSellsFragmentsByCountAndAnExpiredListIsToldAndRenewed()
		{
			var player = game.Server.PlayerStates[ReachMainPage().Id];
			var page = OpenCategory(StoreDataManager.PackageType.ITEM);
			Until(() => page.transform.Find("Scroll/Content/Items").GetComponentsInChildren<StorePartCell>().Any(x => x.gameObject.activeSelf));
			var cell = page.transform.Find("Scroll/Content/Items").GetComponentsInChildren<StorePartCell>().First(x => x.gameObject.activeSelf && x.Currency == StoreDataManager.Currency.coins);
			// Base price 200: the first lot of the day is 2 × 200.
			Assert.Equal(400, cell.Cost);   // the first of the day: two base prices (200)

			// The fragment popup: one lot, its price; ok buys it.
			cell.BuyButton.onClick.Invoke();
			Settle();
			var popup = Assert.IsType<BuyFragPopup>(Popup);
			Assert.Equal("400", popup.transform.Find("Price").GetComponent<Text>().text);
			Tap(popup, "Buttons/No");   // its ok
			Until(() => View(MainUIController.PanelViewID.Loader) == null && Popup is ItemListPopup);
			// 3000 − 400.
			Assert.Equal(2600, Convert.ToInt32(D(player["info"])["coins"]));
			Assert.Equal(1, GameDataManager.PlayerDataManager.GetFragmentsCount("sh_003"));
			Assert.Equal("2600", InfoBar("Full/Coin"));
			Tap(Popup, "Buttons/No");
			Settle();
			// the next one costs a base price more
			cell = page.transform.Find("Scroll/Content/Items").GetComponentsInChildren<StorePartCell>().First(x => x.gameObject.activeSelf && x.Currency == StoreDataManager.Currency.coins);
			// The second lot is three base prices: 3 × 200.
			Assert.Equal(600, cell.Cost);

			// The list ends in a moment: the page says the time is up, and shows the list anew.
			game.Server.ItemShopEnds = DateTime.UtcNow.AddSeconds(2);
			BackToShop();
			page = OpenCategory(StoreDataManager.PackageType.ITEM);
			Until(() => PopupController.IsShowingPopup && Popup is MessagePopup);
			Assert.Equal(Loc("ITEM_TIME_EXPIRED"), PopupText);
			Tap(Popup, "Buttons/Ok");
			Settle();
			// After the notice the renewed list shows its two items.
			Assert.Equal(2, page.transform.Find("Scroll/Content/Items").GetComponentsInChildren<StoreCell>().Count(x => x.gameObject.activeSelf));
		}
	}
}
