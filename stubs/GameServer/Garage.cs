// Stand-in for the game server's garage: a player's cars, parts, materials and fragments, and the work on them
// (car create, edit, delete and main car; part upgrade, mod, paint and sticker, sale and decomposition; parts made
// from fragments; material sale). Each answer is computed from the request, the player's state and the game data
// in data/bundles/gameData (PartsData, ModData, RaceData, PlayerData, BeginningData).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GameServer
{
	public partial class Server
	{
		// The players' state by player id, in the shape of the game's "startingData":
		// info, stamina, limits, materials [{matId, qty}], fragments [{fragId, qty}], parts [part], cars [car].
		// A part is {itemId, partId, partType, exp, slot, carId, locked (, color, sticker)}; a car is {carId, name, <mount>: part or null}.
		public readonly Dictionary<string, Dictionary<string, object>> PlayerStates = new Dictionary<string, Dictionary<string, object>>();

		Dictionary<string, object> partsTable = new Dictionary<string, object>();
		Dictionary<string, object> modTable = new Dictionary<string, object>();
		Dictionary<string, object> raceTable = new Dictionary<string, object>();
		Dictionary<string, object> playerTable = new Dictionary<string, object>();
		Dictionary<string, object> beginningTable = new Dictionary<string, object>();
		int nextItemId = 1, nextCarId = 1;
		readonly Random dice = new Random();

		static readonly string[] MountTypes = { "body", "chassis", "motor", "gearset", "wheel", "tire", "frontstay", "midstay", "rearstay", "frontroller", "midroller", "rearroller", "battery" };
		static readonly string[] SlotTypes = { "spd", "sta", "fun" };

		void InitGarage()
		{
			Dictionary<string, object> Table(string name)
			{
				var file = Path.Combine(BundleFolder("gameData"), name + ".json");
				return File.Exists(file) ? (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(file)) : new Dictionary<string, object>();
			}
			partsTable = Table("PartsData");
			modTable = Table("ModData");
			raceTable = Table("RaceData");
			playerTable = Table("PlayerData");
			beginningTable = Table("BeginningData");
		}

		// ----- the player's state -----

		// The state of the player who calls, or null.
		Dictionary<string, object> PlayerState(Request req)
		{
			Dictionary<string, object> state;
			return req.PlayerId != null && PlayerStates.TryGetValue(req.PlayerId, out state) ? state : null;
		}

		// A new player's state: PlayerData's StartingData, with the start pack's car built from new parts.
		public Dictionary<string, object> NewPlayerState(string playerId, string name, string avatarId, string startPackId)
		{
			var start = (Dictionary<string, object>)playerTable["StartingData"];
			var levels = (Dictionary<string, object>)playerTable["PlayerLevel"];
			var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff");
			var stamina = new Dictionary<string, object>();
			foreach (var ticket in (Dictionary<string, object>)start["stamina"])
				stamina[ticket.Key] = new Dictionary<string, object> { { "qty", ticket.Value }, { "max", ticket.Value }, { "interval", 300 }, { "lastUpdate", now }, { "serverTime", now } };
			var state = new Dictionary<string, object>
			{
				{ "info", new Dictionary<string, object> {
					{ "playerId", playerId }, { "name", name }, { "avatarId", avatarId }, { "carId", "" },
					{ "coins", Convert.ToInt32(start["coins"]) }, { "gems", Convert.ToInt32(start["gems"]) }, { "giftPoints", Convert.ToInt32(start["giftPoints"]) },
					{ "exp", Convert.ToInt32(start["exp"]) }, { "tutorialDone", false }, { "playDays", 1 },
					{ "friendLimit", Convert.ToInt32(((Dictionary<string, object>)levels["1"])["friendLimit"]) } } },
				{ "stamina", stamina },
				{ "limits", new Dictionary<string, object>((Dictionary<string, object>)start["limits"]) },
				{ "materials", ((List<object>)start["materials"]).Select(m => (object)new Dictionary<string, object>((Dictionary<string, object>)m)).ToList() },
				{ "fragments", ((List<object>)start["fragments"]).Select(f => (object)new Dictionary<string, object>((Dictionary<string, object>)f)).ToList() },
				{ "parts", new List<object>() },
				{ "cars", new List<object>() },
			};
			var pack = ((List<object>)beginningTable["startPack"]).Cast<Dictionary<string, object>>().FirstOrDefault(p => (string)p["packId"] == startPackId);
			if (pack != null)
			{
				var packCar = (Dictionary<string, object>)pack["car"];
				var parts = new Dictionary<string, string>();
				foreach (var mount in MountTypes)
				{
					var packPart = packCar.ContainsKey(mount) ? packCar[mount] as Dictionary<string, object> : null;
					if (packPart != null && PartRow((string)packPart["partId"]) != null) parts[mount] = (string)NewPart(state, (string)packPart["partId"])["itemId"];
				}
				parts["name"] = (string)packCar["name"];
				var carId = SaveCar(state, null, parts);
				Info(state)["carId"] = carId;
			}
			PlayerStates[playerId] = state;
			return state;
		}

		// Gives a player a new part, materials or fragments, as a reward, a draw or a purchase does.
		public Dictionary<string, object> GivePart(string playerId, string partId) { lock (gate) return NewPart(PlayerStates[playerId], partId); }
		public void GiveMaterials(string playerId, string matId, int qty) { lock (gate) AddQuantity((List<object>)PlayerStates[playerId]["materials"], "matId", matId, qty); }
		public void GiveFragments(string playerId, string fragId, int qty) { lock (gate) AddQuantity((List<object>)PlayerStates[playerId]["fragments"], "fragId", fragId, qty); }

		static Dictionary<string, object> Info(Dictionary<string, object> state) { return (Dictionary<string, object>)state["info"]; }
		static List<object> Parts(Dictionary<string, object> state) { return (List<object>)state["parts"]; }
		static List<object> Cars(Dictionary<string, object> state) { return (List<object>)state["cars"]; }

		static Dictionary<string, object> FindPart(Dictionary<string, object> state, string itemId)
		{
			return Parts(state).Cast<Dictionary<string, object>>().FirstOrDefault(p => (string)p["itemId"] == itemId);
		}

		static Dictionary<string, object> FindCar(Dictionary<string, object> state, string carId)
		{
			return Cars(state).Cast<Dictionary<string, object>>().FirstOrDefault(c => (string)c["carId"] == carId);
		}

		// The part's row of PartsData, by its part id ("m_001"; a battery's id has no '_').
		Dictionary<string, object> PartRow(string partId)
		{
			foreach (var type in partsTable.Values)
				if (type is Dictionary<string, object> rows && rows.TryGetValue(partId, out var row)) return (Dictionary<string, object>)row;
			return null;
		}

		string PartType(string partId)
		{
			foreach (var type in partsTable)
				if (((Dictionary<string, object>)type.Value).ContainsKey(partId)) return type.Key;
			return null;
		}

		// A new part for the player: level 1, its mod slots empty (typed speed, stamina, fun in turn).
		Dictionary<string, object> NewPart(Dictionary<string, object> state, string partId)
		{
			var row = PartRow(partId);
			var slots = new List<object>();
			int slotCount = row.ContainsKey("slot") ? Convert.ToInt32(row["slot"]) : 0;
			for (int i = 0; i < slotCount; i++)
				slots.Add(new Dictionary<string, object> { { "type", SlotTypes[i % SlotTypes.Length] }, { "count", 0 }, { "subType", "NONE" }, { "value", 0 } });
			var part = new Dictionary<string, object>
			{
				{ "itemId", "item_" + nextItemId++ }, { "partId", partId }, { "partType", PartType(partId) }, { "exp", 0 }, { "slot", slots }, { "carId", "" }, { "locked", false },
			};
			Parts(state).Add(part);
			return part;
		}

		static int Quantity(List<object> list, string idKey, string id)
		{
			var entry = list.Cast<Dictionary<string, object>>().FirstOrDefault(e => (string)e[idKey] == id);
			return entry == null ? 0 : Convert.ToInt32(entry["qty"]);
		}

		static void AddQuantity(List<object> list, string idKey, string id, int qty)
		{
			var entry = list.Cast<Dictionary<string, object>>().FirstOrDefault(e => (string)e[idKey] == id);
			if (entry == null) list.Add(entry = new Dictionary<string, object> { { idKey, id }, { "qty", 0 } });
			entry["qty"] = Convert.ToInt32(entry["qty"]) + qty;
			if (Convert.ToInt32(entry["qty"]) <= 0) list.Remove(entry);
		}

		static int Coins(Dictionary<string, object> state) { return Convert.ToInt32(Info(state)["coins"]); }
		static void AddCoins(Dictionary<string, object> state, int coins) { Info(state)["coins"] = Coins(state) + coins; }

		// The part's level from its exp: PartsLevel's exp thresholds, capped at the part's max level.
		int PartLevel(Dictionary<string, object> part)
		{
			var levels = (List<object>)raceTable["PartsLevel"];
			int exp = Convert.ToInt32(part["exp"]), level = 0;
			for (int i = 0; i < levels.Count; i++) if (exp >= Convert.ToInt32(((Dictionary<string, object>)levels[i])["exp"])) level = i + 1;
			return Math.Min(level, Convert.ToInt32(PartRow((string)part["partId"])["maxLevel"]));
		}

		// ----- cars -----

		// Fits the parts named in the request (mount -> itemId) to the car (a new one when carId is null), taking
		// them off any other car; returns the car id, or null when a part is not the player's or is the wrong type.
		string SaveCar(Dictionary<string, object> state, string carId, Dictionary<string, string> request)
		{
			foreach (var mount in MountTypes)
			{
				if (!request.TryGetValue(mount, out var itemId) || string.IsNullOrEmpty(itemId) || itemId == "NONE") continue;
				var part = FindPart(state, itemId);
				var wanted = mount.EndsWith("roller") ? "roller" : mount;
				if (part == null || (string)part["partType"] != wanted) return null;
			}
			var car = carId == null ? null : FindCar(state, carId);
			if (car == null)
			{
				car = new Dictionary<string, object> { { "carId", carId ?? "car_" + nextCarId++ }, { "name", "" } };
				Cars(state).Add(car);
			}
			carId = (string)car["carId"];
			foreach (var mount in MountTypes)
				if (car.TryGetValue(mount, out var old) && old is Dictionary<string, object> oldPart) oldPart["carId"] = "";
			if (request.TryGetValue("name", out var name) && name != null) car["name"] = name;
			foreach (var mount in MountTypes)
			{
				car[mount] = null;
				if (!request.TryGetValue(mount, out var itemId) || string.IsNullOrEmpty(itemId) || itemId == "NONE") continue;
				var part = FindPart(state, itemId);
				var other = FindCar(state, (string)part["carId"]);
				if (other != null && other != car)
					foreach (var m in MountTypes) if (other.TryGetValue(m, out var p) && p == part) other[m] = null;
				part["carId"] = carId;
				car[mount] = part;
			}
			return carId;
		}

		static Dictionary<string, string> CarRequest(Request req)
		{
			var result = new Dictionary<string, string>();
			foreach (var pair in req.Json) result[pair.Key] = pair.Value == null ? null : pair.Value.ToString();
			return result;
		}

		[Route("GET", "player/cars")]
		Response GetCars(Request req)
		{
			var state = PlayerState(req);
			return state == null ? NoPlayer() : Response.Json(Cars(state));
		}

		// A new car: its id. Refused when the car slots are full.
		[Route("POST", "player/cars")]
		Response CreateCar(Request req)
		{
			var state = PlayerState(req);
			if (state == null) return NoPlayer();
			if (Cars(state).Count >= Convert.ToInt32(((Dictionary<string, object>)state["limits"])["car"]))
				return Response.Error("SRVERR_CAR_LIMIT", "No free car slot");
			var carId = SaveCar(state, null, CarRequest(req));
			return carId == null ? Response.Error("SRVERR_INVALID_PART", "Part not owned or of the wrong type") : Response.Json(carId);
		}

		[Route("PUT", "player/cars/{carId}")]
		Response UpdateCar(Request req)
		{
			var state = PlayerState(req);
			if (state == null) return NoPlayer();
			if (FindCar(state, req.Params["carId"]) == null) return Response.Error("SRVERR_NOTFOUND", "No car " + req.Params["carId"], 404);
			var carId = SaveCar(state, req.Params["carId"], CarRequest(req));
			return carId == null ? Response.Error("SRVERR_INVALID_PART", "Part not owned or of the wrong type") : Response.Json(FindCar(state, carId));
		}

		// Deletes a car, freeing its parts; the last car stays.
		[Route("DELETE", "player/cars/{carId}")]
		Response DeleteCar(Request req)
		{
			var state = PlayerState(req);
			if (state == null) return NoPlayer();
			var car = FindCar(state, req.Params["carId"]);
			if (car == null) return Response.Error("SRVERR_NOTFOUND", "No car " + req.Params["carId"], 404);
			if (Cars(state).Count == 1) return Response.Error("SRVERR_LAST_CAR", "The last car cannot be deleted");
			foreach (var mount in MountTypes)
				if (car.TryGetValue(mount, out var part) && part is Dictionary<string, object> p) p["carId"] = "";
			Cars(state).Remove(car);
			if ((string)Info(state)["carId"] == (string)car["carId"]) Info(state)["carId"] = ((Dictionary<string, object>)Cars(state)[0])["carId"];
			return Response.Json(Info(state));
		}

		[Route("POST", "player/maincar")]
		Response SetMainCar(Request req)
		{
			var state = PlayerState(req);
			if (state == null) return NoPlayer();
			var carId = req.Json.TryGetValue("maincar", out var id) ? Convert.ToString(id) : null;
			if (FindCar(state, carId) == null) return Response.Error("SRVERR_NOTFOUND", "No car " + carId, 404);
			Info(state)["carId"] = carId;
			return Response.Json(Info(state));
		}

		// ----- parts -----

		[Route("GET", "player/parts")]
		Response GetParts(Request req)
		{
			var state = PlayerState(req);
			if (state == null) return NoPlayer();
			return Response.Json(new Dictionary<string, object> { { "limits", state["limits"] }, { "partsList", Parts(state) } });
		}

		// ?action=sell: the parts' sale prices go to the player's coins; ?action=decomp: each part gives its
		// decomposition materials (decomp_mat1 to 4), one of each a level. A part on a car or locked is refused. The body is a list of item ids.
		[Route("POST", "player/parts")]
		Response SellOrDecomposeParts(Request req)
		{
			var state = PlayerState(req);
			if (state == null) return NoPlayer();
			req.Query.TryGetValue("action", out var action);
			if (action != "sell" && action != "decomp") return Response.Error("SRVERR_INVALID", "Unknown action " + action);
			var itemIds = (MiniJSON.Json.Deserialize(req.Body) as List<object> ?? new List<object>()).Select(Convert.ToString).ToList();
			var parts = itemIds.Select(id => FindPart(state, id)).ToList();
			if (parts.Any(p => p == null)) return Response.Error("SRVERR_NOTFOUND", "Part not owned", 404);
			if (parts.Any(p => !string.IsNullOrEmpty((string)p["carId"]))) return Response.Error("SRVERR_PART_IN_USE", "A part is on a car");
			if (parts.Any(p => Convert.ToBoolean(p["locked"]))) return Response.Error("SRVERR_PART_LOCKED", "A part is locked");
			var gained = new List<object>();
			foreach (var part in parts)
			{
				var row = PartRow((string)part["partId"]);
				if (action == "sell") AddCoins(state, Convert.ToInt32(row["sell"]));
				else
					for (int i = 1; i <= 4; i++)
					{
						var matId = row.TryGetValue("decomp_mat" + i, out var m) ? m as string : null;
						if (string.IsNullOrEmpty(matId)) continue;
						AddQuantity((List<object>)state["materials"], "matId", matId, PartLevel(part));
						AddQuantity(gained, "matId", matId, PartLevel(part));
					}
				Parts(state).Remove(part);
			}
			return action == "sell" ? Response.Json(Info(state)) : Response.Json(gained);
		}

		// Feeds the listed parts to the part: it gains their fodder exp (fodderExp times their level) up to its
		// max level, for the upgrade cost of its level for each part fed.
		[Route("POST", "player/parts/{itemId}/upgrade")]
		Response UpgradePart(Request req)
		{
			var state = PlayerState(req);
			if (state == null) return NoPlayer();
			var part = FindPart(state, req.Params["itemId"]);
			if (part == null) return Response.Error("SRVERR_NOTFOUND", "Part not owned", 404);
			var fodder = (MiniJSON.Json.Deserialize(req.Body) as List<object> ?? new List<object>()).Select(id => FindPart(state, Convert.ToString(id))).ToList();
			if (fodder.Count == 0 || fodder.Any(f => f == null || f == part)) return Response.Error("SRVERR_INVALID", "Nothing to feed");
			if (fodder.Any(f => !string.IsNullOrEmpty((string)f["carId"]) || Convert.ToBoolean(f["locked"]))) return Response.Error("SRVERR_PART_IN_USE", "A part fed is on a car or locked");
			int level = PartLevel(part);
			var levels = (List<object>)raceTable["PartsLevel"];
			int cost = Convert.ToInt32(((Dictionary<string, object>)levels[Math.Max(0, level - 1)])["upgradeCost"]) * fodder.Count;
			if (Coins(state) < cost) return Response.Error("SRVERR_NOT_ENOUGH_COINS", "Not enough coins");
			int maxLevel = Convert.ToInt32(PartRow((string)part["partId"])["maxLevel"]);
			int maxExp = Convert.ToInt32(((Dictionary<string, object>)levels[Math.Min(maxLevel, levels.Count) - 1])["exp"]);
			int gain = fodder.Sum(f => Convert.ToInt32(PartRow((string)f["partId"])["fodderExp"]) * Math.Max(1, PartLevel(f)));
			part["exp"] = Math.Min(maxExp, Convert.ToInt32(part["exp"]) + gain);
			AddCoins(state, -cost);
			foreach (var f in fodder) Parts(state).Remove(f);
			return Response.Json(new Dictionary<string, object> { { "info", Info(state) }, { "part", part } });
		}

		// Mods one slot: takes ModCost's coins for the slot's next mod and the part's rank, and the materials of
		// ModMaterials for its type, slot type and rank (with the part's own material first); the slot gets a
		// mod of its type drawn at random, and a roll (above 1 is the best value).
		[Route("POST", "player/parts/{itemId}/mod")]
		Response ModPart(Request req)
		{
			var state = PlayerState(req);
			if (state == null) return NoPlayer();
			var part = FindPart(state, req.Params["itemId"]);
			if (part == null) return Response.Error("SRVERR_NOTFOUND", "Part not owned", 404);
			var slots = (List<object>)part["slot"];
			int slotNo = req.Json.TryGetValue("slot", out var s) ? Convert.ToInt32(s) : -1;
			if (slotNo < 0 || slotNo >= slots.Count) return Response.Error("SRVERR_INVALID", "No slot " + slotNo);
			var slot = (Dictionary<string, object>)slots[slotNo];
			var row = PartRow((string)part["partId"]);
			int grade = Convert.ToInt32(row["grade"]), count = Convert.ToInt32(slot["count"]);
			var modCost = (Dictionary<string, object>)raceTable["ModCost"];
			int cost = Convert.ToInt32(((Dictionary<string, object>)modCost[Math.Min(count + 1, modCost.Count).ToString()])["rank" + grade]);
			var recipe = ((Dictionary<string, object>)modTable["ModMaterials"]).Values.Cast<Dictionary<string, object>>().FirstOrDefault(m =>
				(string)m["partType"] == (string)part["partType"] && (string)m["modSlotType"] == (string)slot["type"] && Convert.ToInt32(m["rank"]) == grade);
			if (recipe == null) return Response.Error("SRVERR_INVALID", "This slot cannot be modded");
			var needs = new Dictionary<string, int>();
			if (row.ContainsKey("decomp_mat1") && Convert.ToInt32(recipe["m0qty"]) > 0) needs[(string)row["decomp_mat1"]] = Convert.ToInt32(recipe["m0qty"]);
			foreach (Dictionary<string, object> m in (List<object>)recipe["matlist"])
				needs[(string)m["mat"]] = (needs.TryGetValue((string)m["mat"], out var q) ? q : 0) + Convert.ToInt32(m["qty"]);
			var materials = (List<object>)state["materials"];
			if (needs.Any(n => Quantity(materials, "matId", n.Key) < n.Value)) return Response.Error("SRVERR_NOT_ENOUGH_MATERIALS", "Not enough materials");
			if (Coins(state) < cost) return Response.Error("SRVERR_NOT_ENOUGH_COINS", "Not enough coins");
			var mods = ((Dictionary<string, object>)modTable["Mod"]).Keys.Where(k => k.StartsWith(((string)slot["type"]).ToUpperInvariant() + "_")).ToList();
			if (mods.Count == 0) return Response.Error("SRVERR_INVALID", "No mod for this slot");
			foreach (var n in needs) AddQuantity(materials, "matId", n.Key, -n.Value);
			AddCoins(state, -cost);
			slot["subType"] = mods[dice.Next(mods.Count)];
			slot["value"] = dice.Next(20) == 0 ? 2.0 : Math.Round(dice.NextDouble(), 2);
			slot["count"] = count + 1;
			return Response.Json(new Dictionary<string, object> { { "info", Info(state) }, { "part", part }, { "materials", materials } });
		}

		// Paints a body and sets its sticker; a new sticker costs BodyEditCost's change_sticker.
		[Route("POST", "player/parts/{itemId}/edit")]
		Response EditPart(Request req)
		{
			var state = PlayerState(req);
			if (state == null) return NoPlayer();
			var part = FindPart(state, req.Params["itemId"]);
			if (part == null) return Response.Error("SRVERR_NOTFOUND", "Part not owned", 404);
			if ((string)part["partType"] != "body") return Response.Error("SRVERR_INVALID", "Only a body is painted");
			var row = PartRow((string)part["partId"]);
			string sticker = req.Json.TryGetValue("sticker", out var st) ? Convert.ToString(st) : null;
			string current = part.ContainsKey("sticker") ? (string)part["sticker"] : (string)row["sticker"];
			if (!string.IsNullOrEmpty(sticker) && sticker != current)
			{
				var price = (Dictionary<string, object>)((Dictionary<string, object>)raceTable["BodyEditCost"])["change_sticker"];
				string currency = (string)price["currency_type"];
				int cost = Convert.ToInt32(price["currency"]);
				if (Convert.ToInt32(Info(state)[currency]) < cost) return Response.Error("SRVERR_NOT_ENOUGH_" + currency.ToUpperInvariant(), "Not enough " + currency);
				Info(state)[currency] = Convert.ToInt32(Info(state)[currency]) - cost;
				part["sticker"] = sticker;
			}
			if (req.Json.TryGetValue("color", out var color)) part["color"] = Convert.ToInt32(color);
			return Response.Json(new Dictionary<string, object> { { "info", Info(state) }, { "part", part } });
		}

		// ----- fragments and materials -----

		[Route("GET", "player/fragments")]
		Response GetFragments(Request req)
		{
			var state = PlayerState(req);
			return state == null ? NoPlayer() : Response.Json(state["fragments"]);
		}

		// Makes the part whose id the fragments bear, from its "frag" count of them.
		[Route("POST", "player/fragments/{fragId}")]
		Response RedeemFragments(Request req)
		{
			var state = PlayerState(req);
			if (state == null) return NoPlayer();
			var fragId = req.Params["fragId"];
			var row = PartRow(fragId);
			if (row == null) return Response.Error("SRVERR_NOTFOUND", "No part " + fragId, 404);
			var fragments = (List<object>)state["fragments"];
			int need = Convert.ToInt32(row["frag"]);
			if (Quantity(fragments, "fragId", fragId) < need) return Response.Error("SRVERR_NOT_ENOUGH_FRAGMENTS", "Not enough fragments");
			AddQuantity(fragments, "fragId", fragId, -need);
			var part = NewPart(state, fragId);
			return Response.Json(new Dictionary<string, object> { { "fragment", new Dictionary<string, object> { { "fragId", fragId }, { "qty", Quantity(fragments, "fragId", fragId) } } }, { "part", part } });
		}

		[Route("GET", "player/materials")]
		Response GetMaterials(Request req)
		{
			var state = PlayerState(req);
			return state == null ? NoPlayer() : Response.Json(state["materials"]);
		}

		// ?action=sell, a list of {matId, qty}: each material sells for its sellCost.
		[Route("POST", "player/materials")]
		Response SellMaterials(Request req)
		{
			var state = PlayerState(req);
			if (state == null) return NoPlayer();
			var sold = (MiniJSON.Json.Deserialize(req.Body) as List<object> ?? new List<object>()).Cast<Dictionary<string, object>>().ToList();
			var materials = (List<object>)state["materials"];
			var table = (Dictionary<string, object>)modTable["Materials"];
			if (sold.Any(m => !table.ContainsKey((string)m["matId"]) || Quantity(materials, "matId", (string)m["matId"]) < Convert.ToInt32(m["qty"])))
				return Response.Error("SRVERR_NOT_ENOUGH_MATERIALS", "Not enough materials");
			foreach (var m in sold)
			{
				AddQuantity(materials, "matId", (string)m["matId"], -Convert.ToInt32(m["qty"]));
				AddCoins(state, Convert.ToInt32(((Dictionary<string, object>)table[(string)m["matId"]])["sellCost"]) * Convert.ToInt32(m["qty"]));
			}
			return Response.Json(Info(state));
		}

		static Response NoPlayer() { return Response.Error("SRVERR_NOTFOUND", "No such player", 404); }
	}
}
