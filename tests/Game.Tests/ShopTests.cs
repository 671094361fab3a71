// Issue #10: the shop, draws, purchases, tickets, mail and daily bonus; and the rules they rest on.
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
			for (int i = 0; i < pairs.Length; i += 2) d[(string)pairs[i]] = pairs[i + 1];
			return d;
		}

		static string Stamp(DateTime t) { return t.ToString("yyyy-MM-dd HH:mm:ss.fff"); }

		static MainUIController UI { get { return MainUIController.Instance; } }
		static string State { get { return UI.UIFsm.ActiveStateName; } }
		static UIPanelView View(MainUIController.PanelViewID id) { return UI.GetPanelView(id); }
		static bool Shown(MainUIController.PanelViewID id) { var v = View(id); return v != null && v.IsPanelShown && !v.IsPlayingEnterPanelAnimation; }
		static void Until(Func<bool> condition) { Assert.True(GameRun.RunUntil(condition)); }
		static void Settle() { PlayerLoop.RunFrames(30); }
		static PopupPanel Popup { get { return PopupController.GetCurrentTopPupup(); } }
		static string PopupText { get { return Popup.transform.Find("Text").GetComponent<Text>().text; } }
		static void Tap(Component c, string path) { c.transform.Find(path).GetComponent<Button>().onClick.Invoke(); }
		static string Loc(string key) { return Twitchy.Localization.TwitchyDynamicLocalizer.Get(key); }
		static string InfoBar(string path) { return View(MainUIController.PanelViewID.PlayerInfo).transform.Find(path).GetComponent<Text>().text; }

		// Boots from StartUp to the title page and signs a player in with its stored credential, as the title's start does.
		GameServer.Player SignIn()
		{
			Assert.True(game.Boot());
			Until(() => UI != null && UI.UIFsm != null && State == "Title");
			var player = game.Server.AddPlayer("Kai", "av_02", "pack_a");
			bool? done = null;
			PlayerAPIHandler.Login(new Dictionary<string, object> { { "playerId", player.Id }, { "secret", player.Secret } }, ok => done = ok);
			Until(() => done != null);
			Assert.True(done);
			Until(() => VirtualStoreManager.GetStoreMetaData() != null);   // billing, which login sets going
			// The menu pair (info bar and shortcut menu) as the pre-main loading sets it up (that page waits for the car room).
			var infoBar = (PlayerInfoBar)UI.AddPanelView(MainUIController.PanelViewID.PlayerInfo);
			MainUIController.MenuPair.SetPlayerInfo(infoBar);
			UI.SetMenuShortcut((MenuShortcut)UI.AddPanelView(MainUIController.PanelViewID.ShortcutMenu));
			infoBar.UpdataPlayerCurrency(GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.coins), GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.gems));
			return player;
		}

		// Opens a shop category from the shop page (its button's place: draw, currency, parts, stamina, inventory).
		ShopItemsPanelView OpenCategory(StoreDataManager.PackageType category)
		{
			if (State != "Shop") { UI.MoveToAction("SHOP"); Until(() => State == "Shop" && Shown(MainUIController.PanelViewID.Shop)); }
			View(MainUIController.PanelViewID.Shop).ButtonList[(int)category].onClick.Invoke();
			Until(() => State == "ShopItems" && Shown(MainUIController.PanelViewID.ShopItems) && View(MainUIController.PanelViewID.Loader) == null);
			return (ShopItemsPanelView)View(MainUIController.PanelViewID.ShopItems);
		}

		// The shown store cell of a list of the items page (Inventory, Refill, Currency, IAP, Items) whose name reads so.
		static StoreCell Cell(ShopItemsPanelView page, string list, string name)
		{
			return page.transform.Find("Scroll/Content/" + list).GetComponentsInChildren<StoreCell>().First(x => x.gameObject.activeSelf && x.Text == name);
		}

		// Taps a cell's price and answers the confirmation "yes"; waits for the purchase to finish.
		static void Buy(StoreCell cell)
		{
			cell.BuyButton.onClick.Invoke();
			Settle();
			Tap(Popup, "Buttons/Yes");
			Until(() => View(MainUIController.PanelViewID.Loader) == null && PopupController.IsShowingPopup);
			Settle();
		}

		[Fact]
		public void ShopBuysCoinsRefillsAndInventoryAndRefusesTooFewGems()
		{
			var player = SignIn();
			((Dictionary<string, object>)player.Stamina["Stamina"])["qty"] = 5;    // spent on races
			GameDataManager.PlayerDataManager.UpdateStamina(new Dictionary<string, object>(player.Stamina));

			// Coins for gems: 2000 coins for 20 gems, on the server, in the player's data and on the info bar.
			var page = OpenCategory(StoreDataManager.PackageType.CURRENCY);
			Buy(Cell(page, "Currency", Loc("coins_s")));
			Assert.Equal((5000, 30), (Convert.ToInt32(player.Info["coins"]), Convert.ToInt32(player.Info["gems"])));
			Assert.Equal(5000, GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.coins));
			Assert.Equal(("5000", "30"), (InfoBar("Full/Coin"), InfoBar("Full/Gem")));
			Assert.Equal(Loc("PURCHASE_SUCCESSFUL"), Popup.transform.Find("Text").GetComponent<Text>().text);
			Tap(Popup, "Buttons/Yes");
			Settle();

			// A stamina refill: a full max more for 30 gems.
			UI.MoveToAction("BACK");
			page = OpenCategory(StoreDataManager.PackageType.STAMINA);
			Buy(Cell(page, "Refill", string.Format(Loc("REFILL_STAMINA"), Loc("Stamina"))));
			Assert.Equal(0, Convert.ToInt32(player.Info["gems"]));
			Assert.Equal(5 + 21, GameDataManager.PlayerDataManager.GetStamina(StaminaType.Stamina));
			Tap(Popup, "Buttons/Ok");
			Settle();

			// The roller inventory from 40 to 60 for 3000 coins.
			UI.MoveToAction("BACK");
			page = OpenCategory(StoreDataManager.PackageType.INVENTORY);
			Buy(Cell(page, "Inventory", string.Format(Loc("INVENTORY_LIMIT"), Loc("roller"))));
			Assert.Equal(60, Convert.ToInt32(player.Limits["roller"]));
			Assert.Equal(60L, GameDataManager.PlayerDataManager.InventoryData["roller"]);
			Assert.Equal(2000, GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.coins));
			Tap(Popup, "Buttons/Ok");
			Settle();

			// With no gems left, coins are refused with the code's popup, and nothing is asked of the server.
			UI.MoveToAction("BACK");
			page = OpenCategory(StoreDataManager.PackageType.CURRENCY);
			int calls = game.Server.Log.Count;
			Cell(page, "Currency", Loc("coins_m")).BuyButton.onClick.Invoke();
			Settle();
			Assert.Equal(string.Format(Loc("CURRENCY_NOT_ENOUGH"), Loc("gems")), PopupText);
			Assert.Equal(calls, game.Server.Log.Count);
			Assert.Equal(2000, Convert.ToInt32(player.Info["coins"]));
		}

		[Fact]
		public void TicketTimersRegenerateOneAtATimeUpToTheirMax()
		{
			// The server's clock is the reference; the timer keeps 10 s behind it. 1250 s after the last update at 3 of 10
			// with one ticket each 600 s: 5 tickets, the sixth in 550 s.
			var server = DateTime.UtcNow;
			var timer = new TicketTimer();
			timer.SetState(Dict("qty", 3, "max", 10, "interval", 600, "lastUpdate", Stamp(server.AddSeconds(-1260)), "serverTime", Stamp(server)));
			Assert.Equal(5, timer.CurrentValue);
			Assert.InRange(timer.SecondsToIncrement, 549, 551);
			Assert.Equal(10, timer.MaxValue);

			// Long after, it stops at its max, with nothing more to wait for; at or over the max it stays as it is.
			timer.SetState(3, 10, 600, server.AddHours(-5), server);
			Assert.Equal(10, timer.CurrentValue);
			Assert.Equal(0, timer.SecondsToIncrement);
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
			Assert.Equal((90L, 10000L, 1000L), (coins["gems"], coins["coins"], coins["extraCoins"]));
			Assert.Equal(30L, ((Dictionary<string, object>)store.GetRefillStaminaData()["Stamina"])["cost"]);
			var roller = (Dictionary<string, object>)store.GetInventoryData()["roller"];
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
			Assert.Equal((20, 10, 14, 30), (StoreDataManager.GetFragBasePrice(20, 3), StoreDataManager.GetFragBasePrice(0, 3), StoreDataManager.GetFragBasePrice(0, 4), StoreDataManager.GetFragBasePrice(-1, 1)));
		}

		[Fact]
		public void RealMoneyPurchaseFailsUnpaidAndPaysOutOnceWhenPaid()
		{
			var player = SignIn();
			// Login fetched the product list from the server and initialised billing with it.
			Assert.Equal(new[] { "gems_330", "gems_60" }, VirtualStoreManager.GetStoreProductData().Keys.OrderBy(k => k));
			Assert.Equal("com.dorvivo.minilegend.gems60", ((Dictionary<string, object>)VirtualStoreManager.GetStoreMetaData()["gems_60"])["Sku"]);

			// Billing answers unpaid: the purchase-failed path shows the store's reason and nothing is paid out.
			var page = OpenCategory(StoreDataManager.PackageType.CURRENCY);
			Cell(page, "IAP", Loc("gems_60")).BuyButton.onClick.Invoke();
			Until(() => View(MainUIController.PanelViewID.Loader) == null && PopupController.IsShowingPopup);
			Settle();
			Assert.Equal(Util.GetName(UnityEngine.Purchasing.PurchaseFailureReason.PaymentDeclined), PopupText);
			Assert.DoesNotContain(game.Server.Log, l => l.StartsWith("POST /store/google"));
			Assert.Equal(50, Convert.ToInt32(player.Info["gems"]));
			Tap(Popup, "Buttons/Ok");
			Settle();

			// Paid: the server checks the receipt, pays out 60 gems, and the pending purchase is confirmed.
			UnityEngine.Purchasing.UnityPurchasing.SetPurchasesPaid(true);
			Cell(page, "IAP", Loc("gems_60")).BuyButton.onClick.Invoke();
			Until(() => View(MainUIController.PanelViewID.Loader) == null && PopupController.IsShowingPopup);
			Settle();
			Assert.Contains("POST /store/google 200", game.Server.Log);
			Assert.Equal(110, Convert.ToInt32(player.Info["gems"]));
			Assert.Equal(110, GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.gems));
			Assert.Equal("110", InfoBar("Full/Gem"));
			Assert.IsType<ItemListPopup>(Popup);
		}
	}
}
