// Stand-in for the game server's economy routes: the store (real-money products and receipts, coin packs, the item
// shop), ticket refills and inventory upgrades, the gashapon draws and vouchers. Prices, packages
// and draw lists are the shipped game data (StoreData, DrawList, PartsData); each answer is computed from the caller's
// player and that data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace GameServer
{
	public partial class Server
	{
		// Receipts already paid out (order ids), single-use draw coupons (coupon -> draw id and cost), voucher codes
		// (code -> reservation key once reserved), each player's buys of the day in the item shop, and refills of the day.
		readonly HashSet<string> paidOrders = new HashSet<string>();
		readonly Dictionary<string, Dictionary<string, object>> coupons = new Dictionary<string, Dictionary<string, object>>();
		public readonly Dictionary<string, string> Vouchers = new Dictionary<string, string>();
		readonly Dictionary<string, Dictionary<string, int>> itemBuys = new Dictionary<string, Dictionary<string, int>>();
		readonly Dictionary<string, int> refills = new Dictionary<string, int>();

		readonly Random draws = new Random();

		// A table of the shipped game data, read as it is now.
		Dictionary<string, object> ShopTable(string name)
		{
			return (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(BundleFolder("gameData"), name + ".json")));
		}

		Dictionary<string, object> StoreTable(string key) { return (Dictionary<string, object>)ShopTable("StoreData")[key]; }

		static Response NotFound(string what) { return Response.Error("SRVERR_NOTFOUND", what + " not found", 404); }
		static Response Insufficient(string currency) { return Response.Error("SRVERR_NSF", "Not enough " + currency); }

		// Takes a price off the player's currency; false if there is too little.
		static bool Pay(Dictionary<string, object> player, string currency, int cost)
		{
			if (Convert.ToInt32(Info(player)[currency]) < cost) return false;
			Info(player)[currency] = Convert.ToInt32(Info(player)[currency]) - cost;
			return true;
		}

		Dictionary<string, object> Give(Dictionary<string, object> player, string type, string id, int qty)
		{
			var reward = new Dictionary<string, object> { { "type", type }, { "qty", qty } };
			if (id != null) reward["id"] = id;
			return Grant(Players[(string)Info(player)["playerId"]], reward);
		}

		// The rewards Grant leaves to the economy: fragments ({fragId, qty} in the player's list) and tickets (Stamina,
		// EventKey or eventTicket, PVCTicket or pvpTicket: that many more now).
		void GrantMore(Player player, string type, Dictionary<string, object> reward, int qty)
		{
			if (type == "frag")
			{
				AddQuantity(player.Fragments, "fragId", (string)reward["id"], qty);
				return;
			}
			string kind = type == "eventTicket" ? "EventKey" : type == "pvpTicket" ? "PVCTicket" : type;
			var tickets = StaminaNow(player.State);
			if (!tickets.TryGetValue(kind, out var t)) return;
			var ticket = (Dictionary<string, object>)t;
			ticket["qty"] = Convert.ToInt32(ticket["qty"]) + qty;
		}

		// ----- store -----

		// GET store/<storeId>: the real-money products, each with its store sku and what it gives; an offer's images
		// (data.img, paths of this server's offers/) are answered with this server's address.
		[Route("GET", "store/{storeId}")]
		Response StoreList(Request request)
		{
			var products = StoreTable("iapPackages").Values.Cast<Dictionary<string, object>>().ToList();
			foreach (var product in products)
				if (product.TryGetValue("data", out var d) && ((Dictionary<string, object>)d).TryGetValue("img", out var images))
					foreach (Dictionary<string, object> image in (List<object>)images) image["url"] = Url + (string)image["url"];
			return Response.Json(products);
		}

		// GET offers/<file>: an offer's image, from the data folder's offers/.
		[Route("GET", "offers/{file}", Access = Access.Open)]
		Response OfferImage(Request request)
		{
			var path = Path.Combine(DataPath, "offers", Path.GetFileName(request.Params["file"]));
			return File.Exists(path) ? Response.Bytes(File.ReadAllBytes(path), "image/png") : NotFound("Image " + request.Params["file"]);
		}

		// POST store/<storeId> {payload, signature}: checks the receipt (the signature is Base64 of SHA-256 of the payload),
		// pays out its product once per order, and answers with the player's info and the rewards.
		[Route("POST", "store/{storeId}")]
		Response StoreReceipt(Request request)
		{
			var player = CallerState(request);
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
			// A buy uses one of the player's offers of the product that has a limit; one used up is gone from the mail.
			var account = Players[(string)Info(player)["playerId"]];
			foreach (Dictionary<string, object> offer in account.Mail.Cast<Dictionary<string, object>>().Where(m => (string)m["msgType"] == "offer").ToList())
			{
				var terms = (Dictionary<string, object>)offer["payload"];
				if ((string)terms["productId"] != (string)package["productId"] || !terms.ContainsKey("limit")) continue;
				terms["limit"] = Convert.ToInt32(terms["limit"]) - 1;
				if (Convert.ToInt32(terms["limit"]) <= 0) account.Mail.Remove(offer);
				break;
			}
			return Response.Json(new Dictionary<string, object> { { "info", Info(player) }, { "rewards", rewards } });
		}

		// POST store/coins/<packageId>: coins for gems.
		[Route("POST", "store/coins/{packageId}")]
		Response BuyCoins(Request request)
		{
			var player = CallerState(request);
			var packages = StoreTable("CoinsPackages");
			if (!packages.TryGetValue(request.Params["packageId"], out var value)) return NotFound("Package " + request.Params["packageId"]);
			var package = (Dictionary<string, object>)value;
			if (!Pay(player, "gems", Convert.ToInt32(package["gems"]))) return Insufficient("gems");
			var coins = Give(player, "coins", null, Convert.ToInt32(package["coins"]) + Convert.ToInt32(package["extraCoins"]));
			return Response.Json(new Dictionary<string, object> { { "info", Info(player) }, { "rewards", new List<object> { coins } } });
		}

		// The item shop runs for a day (UTC), or until ItemShopEnds when that is set (as an operator may end it early);
		// its list is the shipped one, each item with the player's buys of the day.
		public DateTime? ItemShopEnds;
		DateTime ItemShopExpiry() { return ItemShopEnds ?? DateTime.UtcNow.Date.AddDays(1); }

		Dictionary<string, int> ItemBuys(Dictionary<string, object> player)
		{
			string key = (string)Info(player)["playerId"] + "/" + DateTime.UtcNow.Date.ToString("yyyyMMdd");
			if (!itemBuys.TryGetValue(key, out var buys)) itemBuys[key] = buys = new Dictionary<string, int>();
			return buys;
		}

		// GET store/itemshop: {expires, items}.
		[Route("GET", "store/itemshop")]
		Response ItemShop(Request request)
		{
			var player = CallerState(request);
			var buys = ItemBuys(player);
			var items = new List<object>();
			foreach (Dictionary<string, object> item in (List<object>)StoreTable("itemPackages")["items"])
				items.Add(new Dictionary<string, object>(item) { ["buyCount"] = buys.TryGetValue((string)item["sku"], out var n) ? n : 0 });
			return Response.Json(new Dictionary<string, object> { { "expires", Stamp(ItemShopExpiry()) }, { "items", items } });
		}

		// POST store/itemshop/<sku> {count}: count more of an item; each buy of the day costs one base price more than the
		// last (the first two base prices). A base price of 0 or less is set by the part's grade.
		[Route("POST", "store/itemshop/{sku}")]
		Response BuyItem(Request request)
		{
			var player = CallerState(request);
			var sku = request.Params["sku"];
			var item = ((List<object>)StoreTable("itemPackages")["items"]).Cast<Dictionary<string, object>>().FirstOrDefault(x => (string)x["sku"] == sku);
			if (item == null) return NotFound("Item " + sku);
			var buys = ItemBuys(player);
			int bought = buys.TryGetValue(sku, out var n) ? n : 0;
			int unit = Convert.ToInt32(item["baseCost"]);
			if (unit <= 0)
			{
				int grade = Convert.ToInt32(PartRow((string)item["itemId"])["grade"]);
				unit = grade == 3 ? 10 : grade == 4 ? 14 : 30;
			}
			int count = request.Json.TryGetValue("count", out var c) ? Math.Max(1, Convert.ToInt32(c)) : 1;
			int price = 0;
			for (int k = bought + 1; k <= bought + count; k++) price += unit * (k + 1);
			var currency = (string)item["costType"];
			if (!Pay(player, currency, price)) return Insufficient(currency);
			buys[sku] = bought + count;
			var reward = Give(player, (string)item["itemType"], (string)item["itemId"], Convert.ToInt32(item["qty"]) * count);
			return Response.Json(new Dictionary<string, object> { { "info", Info(player) }, { "stamina", StaminaNow(player) }, { "rewards", new List<object> { reward } } });
		}

		// ----- tickets and limits -----

		// POST player/stamina/<type>: a refill (a full max more) for its price, at most "repeat" times a day when set.
		[Route("POST", "player/stamina/{type}")]
		Response RefillStamina(Request request)
		{
			var player = CallerState(request);
			var type = request.Params["type"];
			var prices = StoreTable("StaminaRefill");
			if (!prices.TryGetValue(type, out var value) || !((Dictionary<string, object>)player["stamina"]).ContainsKey(type)) return NotFound("Refill " + type);
			var price = (Dictionary<string, object>)value;
			string key = (string)Info(player)["playerId"] + "/" + type + "/" + DateTime.UtcNow.Date.ToString("yyyyMMdd");
			int done = refills.TryGetValue(key, out var r) ? r : 0;
			if (price["repeat"].ToString() != "" && done >= Convert.ToInt32(price["repeat"])) return Response.Error("SRVERR_INVLIMIT", "No refills left today");
			if (!Pay(player, (string)price["currency"], Convert.ToInt32(price["cost"]))) return Insufficient((string)price["currency"]);
			refills[key] = done + 1;
			var tickets = StaminaNow(player);
			var ticket = (Dictionary<string, object>)tickets[type];
			ticket["qty"] = Convert.ToInt32(ticket["qty"]) + Convert.ToInt32(ticket["max"]);
			ticket["lastUpdate"] = ticket["serverTime"];
			ticket["refills"] = done + 1;
			return Response.Json(new Dictionary<string, object> { { "info", Info(player) }, { "stamina", tickets } });
		}

		// POST player/limits/parts/<type>: the next size of a part type's inventory for its price; answers the limits.
		[Route("POST", "player/limits/parts/{type}")]
		Response UpgradeLimit(Request request)
		{
			var player = CallerState(request);
			var type = request.Params["type"];
			var costs = StoreTable("LimitCost");
			if (!costs.TryGetValue(type, out var value) || !((Dictionary<string, object>)player["limits"]).ContainsKey(type)) return NotFound("Limit " + type);
			var steps = (Dictionary<string, object>)value;
			var sizes = ((List<object>)steps["size"]).Select(Convert.ToInt32).ToList();
			int at = sizes.IndexOf(Convert.ToInt32(((Dictionary<string, object>)player["limits"])[type]));
			if (at < 0 || at >= sizes.Count - 1) return Response.Error("SRVERR_INVLIMIT", "No larger size");
			var currency = (string)((List<object>)steps["currency"])[at + 1];
			if (!Pay(player, currency, Convert.ToInt32(((List<object>)steps["cost"])[at + 1]))) return Insufficient(currency);
			((Dictionary<string, object>)player["limits"])[type] = sizes[at + 1];
			return Response.Json(((Dictionary<string, object>)player["limits"]));
		}

		// ----- draws -----

		// GET draw/gashapons: the draw packages, by id.
		[Route("GET", "draw/gashapons")]
		Response Gashapons(Request request)
		{
			return Response.Json(ShopTable("DrawList"));
		}

		// POST draw/gashapons/<id>[?coupon=]: pays the package's price (a coupon of the player's for it sets the price),
		// draws its count of parts by their rates and gives them. A package with a "discount" hands a coupon for the next
		// draw of it at the discount's cost.
		[Route("POST", "draw/gashapons/{id}")]
		Response Draw(Request request)
		{
			var player = CallerState(request);
			var id = request.Params["id"];
			if (!((Dictionary<string, object>)ShopTable("DrawList")).TryGetValue(id, out var value)) return NotFound("Draw " + id);
			var draw = (Dictionary<string, object>)value;
			if (!Convert.ToBoolean(draw["active"])) return Response.Error("SRVERR_INVALID", "Draw not active");
			int cost = Convert.ToInt32(draw["cost"]);
			request.Query.TryGetValue("coupon", out var coupon);
			if (!string.IsNullOrEmpty(coupon))
			{
				if (!coupons.TryGetValue(coupon, out var c) || (string)c["player"] != (string)Info(player)["playerId"] || (string)c["draw"] != id) return Response.Error("SRVERR_INVALID", "Coupon not valid");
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
				int roll = draws.Next(total);
				var won = items.First(x => (roll -= Convert.ToInt32(x["rate"])) < 0);
				rewards.Add(Give(player, "part", (string)won["partId"], 1));
			}
			var data = new Dictionary<string, object> { { "info", Info(player) }, { "rewards", rewards } };
			if (draw.TryGetValue("discount", out var discount) && string.IsNullOrEmpty(coupon))
			{
				var code = "cp_" + Guid.NewGuid().ToString("N").Substring(0, 12);
				int discounted = Convert.ToInt32(((Dictionary<string, object>)discount)["cost"]);
				coupons[code] = new Dictionary<string, object> { { "player", (string)Info(player)["playerId"] }, { "draw", id }, { "cost", discounted } };
				data["discountInfo"] = new Dictionary<string, object> { { "coupon", code }, { "cost", discounted } };
			}
			return Response.Json(data);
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
			return Response.Json(new Dictionary<string, object> { { "code", code }, { "rsvkey", Vouchers[code] } });
		}
	}
}
