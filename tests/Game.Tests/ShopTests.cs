// Issue #10: the shop, draws, purchases, tickets, mail and daily bonus; and the rules they rest on.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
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
	}
}
