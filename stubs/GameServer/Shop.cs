// Stand-in for the game server's economy routes: the store (real-money products and receipts, coin packs, the item
// shop), ticket refills and inventory upgrades, the gashapon draws, vouchers, mail and the daily bonus. Prices, packages
// and draw lists are the shipped game data (StoreData, DrawList, PlayerData); each answer is computed from the caller's
// player and that data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace GameServer
{
	public partial class Server
	{
		// Receipts already paid out (order ids), single-use draw coupons (coupon -> draw id and cost), voucher codes
		// (code -> reservation key once reserved), and each player's day of the item shop's buys and of the bonus.
		readonly HashSet<string> paidOrders = new HashSet<string>();
		readonly Dictionary<string, Dictionary<string, object>> coupons = new Dictionary<string, Dictionary<string, object>>();
		public readonly Dictionary<string, string> Vouchers = new Dictionary<string, string>();
		readonly Dictionary<string, Dictionary<string, int>> itemBuys = new Dictionary<string, Dictionary<string, int>>();
		readonly Dictionary<string, int> refills = new Dictionary<string, int>();
		readonly Dictionary<string, DateTime> bonusClaimed = new Dictionary<string, DateTime>();
		readonly Dictionary<string, int> bonusDays = new Dictionary<string, int>();
		readonly Random random = new Random();
		int nextMail;

		Dictionary<string, object> StoreTable(string key) { return (Dictionary<string, object>)((Dictionary<string, object>)GameTable("StoreData"))[key]; }

		static Response Data(object data) { return Response.Json(new Dictionary<string, object> { { "data", data } }); }
		static Response NotFound(string what) { return Response.Error("SRVERR_NOTFOUND", what + " not found", 404); }
		static Response NoSession() { return Response.Error("SRVERR_UNAUTHORIZED", "No player", 401); }
		static Response Insufficient(string currency) { return Response.Error("SRVERR_NSF", "Not enough " + currency); }

		// Takes a price off the player's currency; false if there is too little.
		static bool Pay(Player player, string currency, int cost)
		{
			if (player.Get(currency) < cost) return false;
			player.Add(currency, -cost);
			return true;
		}

		// ----- store -----

		// GET store/<storeId>: the real-money products, each with its store sku and what it gives.
		[Route("GET", "store/{storeId}")]
		Response StoreList(Request request)
		{
			return Data(StoreTable("iapPackages").Values.ToList());
		}

		// POST store/<storeId> {payload, signature}: checks the receipt (the signature is Base64 of SHA-256 of the payload),
		// pays out its product once per order, and answers with the player's info and the rewards.
		[Route("POST", "store/{storeId}")]
		Response StoreReceipt(Request request)
		{
			var player = PlayerOf(request);
			if (player == null) return NoSession();
			var payload = request.Json.TryGetValue("payload", out var p) ? p as string : null;
			var signature = request.Json.TryGetValue("signature", out var s) ? s as string : null;
			if (string.IsNullOrEmpty(payload) || string.IsNullOrEmpty(signature)) return Response.Error("SRVERR_INVALID", "Missing receipt");
			string expected;
			using (var sha = SHA256.Create()) expected = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(payload)));
			if (expected != signature) return Response.Error("SRVERR_INVALID", "Receipt signature does not match");
			var receipt = MiniJSON.Json.Deserialize(payload) as Dictionary<string, object>;
			if (receipt == null || !receipt.ContainsKey("orderId") || !receipt.ContainsKey("productId")) return Response.Error("SRVERR_INVALID", "Receipt unreadable");
			var orderId = (string)receipt["orderId"];
			if (paidOrders.Contains(orderId)) return Response.Error("SRVERR_DUPID", "Order already completed");
			var package = StoreTable("iapPackages").Values.Cast<Dictionary<string, object>>().FirstOrDefault(x => (string)x["sku"] == (string)receipt["productId"]);
			if (package == null) return NotFound("Product " + receipt["productId"]);
			paidOrders.Add(orderId);
			var rewards = new List<object>();
			foreach (Dictionary<string, object> r in (List<object>)package["rewards"])
				rewards.Add(Give(player, (string)r["type"], r.TryGetValue("id", out var id) ? (string)id : null, Convert.ToInt32(r["qty"])));
			return Data(new Dictionary<string, object> { { "info", player.Info }, { "rewards", rewards } });
		}

		// POST store/coins/<packageId>: coins for gems.
		[Route("POST", "store/coins/{packageId}")]
		Response BuyCoins(Request request)
		{
			var player = PlayerOf(request);
			if (player == null) return NoSession();
			var packages = StoreTable("CoinsPackages");
			if (!packages.TryGetValue(request.Params["packageId"], out var value)) return NotFound("Package " + request.Params["packageId"]);
			var package = (Dictionary<string, object>)value;
			if (!Pay(player, "gems", Convert.ToInt32(package["gems"]))) return Insufficient("gems");
			var coins = Give(player, "coins", null, Convert.ToInt32(package["coins"]) + Convert.ToInt32(package["extraCoins"]));
			return Data(new Dictionary<string, object> { { "info", player.Info }, { "rewards", new List<object> { coins } } });
		}

		// The item shop runs for a day (UTC); its list is the shipped one, each item with the player's buys of the day.
		DateTime ItemShopExpiry() { return Now().Date.AddDays(1); }

		Dictionary<string, int> ItemBuys(Player player)
		{
			string key = player.Id + "/" + Now().Date.ToString("yyyyMMdd");
			if (!itemBuys.TryGetValue(key, out var buys)) itemBuys[key] = buys = new Dictionary<string, int>();
			return buys;
		}

		// GET store/itemshop: {expires, items}.
		[Route("GET", "store/itemshop")]
		Response ItemShop(Request request)
		{
			var player = PlayerOf(request);
			if (player == null) return NoSession();
			var buys = ItemBuys(player);
			var items = new List<object>();
			foreach (Dictionary<string, object> item in (List<object>)StoreTable("itemPackages")["items"])
				items.Add(new Dictionary<string, object>(item) { ["buyCount"] = buys.TryGetValue((string)item["sku"], out var n) ? n : 0 });
			return Data(new Dictionary<string, object> { { "expires", Stamp(ItemShopExpiry()) }, { "items", items } });
		}

		// POST store/itemshop/<sku>: one more of an item; each buy of the day costs one base price more than the last
		// (the first two base prices). A base price of 0 or less is set by the part's grade.
		[Route("POST", "store/itemshop/{sku}")]
		Response BuyItem(Request request)
		{
			var player = PlayerOf(request);
			if (player == null) return NoSession();
			var sku = request.Params["sku"];
			var item = ((List<object>)StoreTable("itemPackages")["items"]).Cast<Dictionary<string, object>>().FirstOrDefault(x => (string)x["sku"] == sku);
			if (item == null) return NotFound("Item " + sku);
			var buys = ItemBuys(player);
			int bought = buys.TryGetValue(sku, out var n) ? n : 0;
			int unit = Convert.ToInt32(item["baseCost"]);
			if (unit <= 0)
			{
				var partId = (string)item["itemId"];
				var parts = (Dictionary<string, object>)((Dictionary<string, object>)GameTable("PartsData"))[PartTypeOf(partId)];
				int grade = Convert.ToInt32(((Dictionary<string, object>)parts[partId])["grade"]);
				unit = grade == 3 ? 10 : grade == 4 ? 14 : 30;
			}
			var currency = (string)item["costType"];
			if (!Pay(player, currency, unit * (bought + 2))) return Insufficient(currency);
			buys[sku] = bought + 1;
			var type = (string)item["itemType"];
			var reward = Give(player, type, (string)item["itemId"], Convert.ToInt32(item["qty"]));
			return Data(new Dictionary<string, object> { { "info", player.Info }, { "stamina", player.TicketsJson(Now()) }, { "rewards", new List<object> { reward } } });
		}

		// ----- tickets and limits -----

		// GET player/stamina: the tickets with their regeneration state and the server's time.
		[Route("GET", "player/stamina")]
		Response Stamina(Request request)
		{
			var player = PlayerOf(request);
			if (player == null) return NoSession();
			return Data(player.TicketsJson(Now()));
		}

		// POST player/stamina/<type>: a refill (a full max more) for its price, at most "repeat" times a day when set.
		[Route("POST", "player/stamina/{type}")]
		Response RefillStamina(Request request)
		{
			var player = PlayerOf(request);
			if (player == null) return NoSession();
			var type = request.Params["type"];
			var prices = StoreTable("StaminaRefill");
			if (!prices.TryGetValue(type, out var value) || !player.Tickets.ContainsKey(type)) return NotFound("Refill " + type);
			var price = (Dictionary<string, object>)value;
			string key = player.Id + "/" + type + "/" + Now().Date.ToString("yyyyMMdd");
			int done = refills.TryGetValue(key, out var r) ? r : 0;
			if (price["repeat"].ToString() != "" && done >= Convert.ToInt32(price["repeat"])) return Response.Error("SRVERR_INVLIMIT", "No refills left today");
			if (!Pay(player, (string)price["currency"], Convert.ToInt32(price["cost"]))) return Insufficient((string)price["currency"]);
			refills[key] = done + 1;
			var ticket = player.Tickets[type];
			ticket.Settle(Now());
			ticket.Qty += ticket.Max;
			var tickets = player.TicketsJson(Now());
			((Dictionary<string, object>)tickets[type])["refills"] = done + 1;
			return Data(new Dictionary<string, object> { { "info", player.Info }, { "stamina", tickets } });
		}

		// POST player/limits/parts/<type>: the next size of a part type's inventory for its price; answers the limits.
		[Route("POST", "player/limits/parts/{type}")]
		Response UpgradeLimit(Request request)
		{
			var player = PlayerOf(request);
			if (player == null) return NoSession();
			var type = request.Params["type"];
			var costs = StoreTable("LimitCost");
			if (!costs.TryGetValue(type, out var value) || !player.Limits.ContainsKey(type)) return NotFound("Limit " + type);
			var steps = (Dictionary<string, object>)value;
			var sizes = ((List<object>)steps["size"]).Select(Convert.ToInt32).ToList();
			int at = sizes.IndexOf(Convert.ToInt32(player.Limits[type]));
			if (at < 0 || at >= sizes.Count - 1) return Response.Error("SRVERR_INVLIMIT", "No larger size");
			var currency = (string)((List<object>)steps["currency"])[at + 1];
			if (!Pay(player, currency, Convert.ToInt32(((List<object>)steps["cost"])[at + 1]))) return Insufficient(currency);
			player.Limits[type] = sizes[at + 1];
			return Data(player.Limits);
		}

		// ----- draws -----

		// GET draw/gashapons: the draw packages, by id.
		[Route("GET", "draw/gashapons")]
		Response Gashapons(Request request)
		{
			return Data(GameTable("DrawList"));
		}

		// POST draw/gashapons/<id>[?coupon=]: pays the package's price (a coupon of the player's for it sets the price),
		// draws its count of parts by their rates and gives them. A package with a "discount" hands a coupon for the next
		// draw of it at the discount's cost.
		[Route("POST", "draw/gashapons/{id}")]
		Response Draw(Request request)
		{
			var player = PlayerOf(request);
			if (player == null) return NoSession();
			var id = request.Params["id"];
			if (!((Dictionary<string, object>)GameTable("DrawList")).TryGetValue(id, out var value)) return NotFound("Draw " + id);
			var draw = (Dictionary<string, object>)value;
			if (!Convert.ToBoolean(draw["active"])) return Response.Error("SRVERR_INVALID", "Draw not active");
			int cost = Convert.ToInt32(draw["cost"]);
			request.Query.TryGetValue("coupon", out var coupon);
			if (!string.IsNullOrEmpty(coupon))
			{
				if (!coupons.TryGetValue(coupon, out var c) || (string)c["player"] != player.Id || (string)c["draw"] != id) return Response.Error("SRVERR_INVALID", "Coupon not valid");
				cost = Convert.ToInt32(c["cost"]);
			}
			var currency = (string)draw["currency"];
			if (!Pay(player, currency, cost)) return Insufficient(currency);
			if (!string.IsNullOrEmpty(coupon)) coupons.Remove(coupon);

			var items = ((List<object>)draw["items"]).Cast<Dictionary<string, object>>().ToList();
			int total = items.Sum(x => Convert.ToInt32(x["rate"]));
			var rewards = new List<object>();
			for (int i = 0; i < Convert.ToInt32(draw["count"]); i++)
			{
				int roll = random.Next(total);
				var won = items.First(x => (roll -= Convert.ToInt32(x["rate"])) < 0);
				rewards.Add(Give(player, "part", (string)won["partId"], 1));
			}
			var data = new Dictionary<string, object> { { "info", player.Info }, { "rewards", rewards } };
			if (draw.TryGetValue("discount", out var discount) && string.IsNullOrEmpty(coupon))
			{
				var code = "cp_" + Guid.NewGuid().ToString("N").Substring(0, 12);
				int discounted = Convert.ToInt32(((Dictionary<string, object>)discount)["cost"]);
				coupons[code] = new Dictionary<string, object> { { "player", player.Id }, { "draw", id }, { "cost", discounted } };
				data["discountInfo"] = new Dictionary<string, object> { { "coupon", code }, { "cost", discounted } };
			}
			return Data(data);
		}

		// ----- vouchers -----

		// POST voucher/reserve {code}: reserves a known voucher code once; answers the code with its reservation key.
		[Route("POST", "voucher/reserve", Access = Access.Client)]
		Response ReserveVoucher(Request request)
		{
			var code = request.Json.TryGetValue("code", out var c) ? c as string : null;
			if (code == null || !Vouchers.TryGetValue(code, out var reserved)) return Response.Error("SRVERR_NOTFOUND", "Voucher code not found", 404);
			if (reserved != null) return Response.Error("SRVERR_DUPID", "Voucher already reserved");
			Vouchers[code] = "rsv_" + Guid.NewGuid().ToString("N").Substring(0, 12);
			return Data(new Dictionary<string, object> { { "code", code }, { "rsvkey", Vouchers[code] } });
		}

		// ----- mail -----

		// Mail flags: 0 new, 1 read, 2 redeemed.
		// Sends a player a mail: msgType "reward" (payload {reason, rewards: [{type, id, qty}]}), "message" (payload
		// {message}) or "offer"; returns its id.
		public string SendMail(string playerId, string msgType, Dictionary<string, object> payload)
		{
			var msgId = "msg" + (++nextMail);
			Players[playerId].Mail.Add(new Dictionary<string, object> {
				{ "msgId", msgId }, { "msgType", msgType }, { "flags", 0 }, { "payload", payload }, { "created", Stamp(Now()) } });
			return msgId;
		}

		// GET mail: the player's mail.
		[Route("GET", "mail")]
		Response Mail(Request request)
		{
			var player = PlayerOf(request);
			if (player == null) return NoSession();
			return Data(player.Mail.Cast<object>().ToList());
		}

		// POST mail {action: read|redeem|delete, msgIds}: redeeming gives a reward mail's rewards once.
		[Route("POST", "mail")]
		Response MailAction(Request request)
		{
			var player = PlayerOf(request);
			if (player == null) return NoSession();
			var action = request.Json.TryGetValue("action", out var a) ? a as string : null;
			var ids = request.Json.TryGetValue("msgIds", out var m) && m is List<object> list ? list.Select(x => x.ToString()).ToList() : player.Mail.Select(x => (string)x["msgId"]).ToList();
			var mails = player.Mail.Where(x => ids.Contains((string)x["msgId"])).ToList();
			switch (action)
			{
				case "read":
					foreach (var mail in mails) mail["flags"] = Math.Max(1, Convert.ToInt32(mail["flags"]));
					return Data(new Dictionary<string, object> { { "msgIds", ids.Cast<object>().ToList() } });
				case "delete":
					player.Mail.RemoveAll(mails.Contains);
					return Data(new Dictionary<string, object> { { "msgIds", ids.Cast<object>().ToList() } });
				case "redeem":
					var rewards = new List<object>();
					foreach (var mail in mails.Where(x => (string)x["msgType"] == "reward" && Convert.ToInt32(x["flags"]) < 2))
					{
						var payload = (Dictionary<string, object>)mail["payload"];
						foreach (Dictionary<string, object> r in (List<object>)payload["rewards"])
							rewards.Add(Give(player, (string)r["type"], r.TryGetValue("id", out var id) ? (string)id : null, Convert.ToInt32(r["qty"])));
						mail["flags"] = 2;
					}
					return Data(new Dictionary<string, object> { { "info", player.Info }, { "stamina", player.TicketsJson(Now()) }, { "rewards", rewards } });
			}
			return Response.Error("SRVERR_INVALID", "Unknown mail action " + action);
		}

		// ----- daily bonus -----

		// The bonus record: bonusDays counts the days with a bonus (today's included once the player comes back on a new
		// day), redeemedDays those claimed.
		Dictionary<string, object> BonusRecord(Player player)
		{
			int redeemed = bonusDays.TryGetValue(player.Id, out var d) ? d : 0;
			bool claimedToday = bonusClaimed.TryGetValue(player.Id, out var day) && day == Now().Date;
			return new Dictionary<string, object> { { "bonusDays", claimedToday ? redeemed : redeemed + 1 }, { "redeemedDays", redeemed } };
		}

		// GET player/bonus: the record.
		[Route("GET", "player/bonus")]
		Response Bonus(Request request)
		{
			var player = PlayerOf(request);
			if (player == null) return NoSession();
			return Data(BonusRecord(player));
		}

		// POST player/bonus: claims the day's reward (from PlayerData's DailyBonus weeks: day n is item (n-1)%7 of week
		// ((n-1)/7) % weeks); a second claim the same day is refused. Answers what was given.
		[Route("POST", "player/bonus")]
		Response ClaimBonus(Request request)
		{
			var player = PlayerOf(request);
			if (player == null) return NoSession();
			if (bonusClaimed.TryGetValue(player.Id, out var day) && day == Now().Date) return Response.Error("SRVERR_DUPID", "Daily bonus already claimed today");
			int n = Convert.ToInt32(BonusRecord(player)["bonusDays"]);
			var weeks = (List<object>)((Dictionary<string, object>)GameTable("PlayerData"))["DailyBonus"];
			var week = (List<object>)weeks[((n - 1) / 7) % weeks.Count];
			var item = (Dictionary<string, object>)week[(n - 1) % 7 % week.Count];
			var type = (string)item["type"];
			// a part's value is its part id; any other's is its quantity
			var given = type == "part" ? Give(player, type, (string)item["value"], 1) : Give(player, type, null, Convert.ToInt32(item["value"]));
			given["value"] = item["value"];
			bonusClaimed[player.Id] = Now().Date;
			bonusDays[player.Id] = n;
			return Data(new List<object> { given });
		}
	}
}
