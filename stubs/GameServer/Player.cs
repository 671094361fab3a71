// Stand-in for the game server's player store: each player's state in memory (the "info" the game reads, the
// regenerating tickets, limits, parts, materials, fragments and mail), made from the shipped starting data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace GameServer
{
	// A regenerating ticket (stamina, event key, PvP ticket): one more each interval up to max, counted from lastUpdate.
	public sealed class Ticket
	{
		public double Qty;
		public int Max;
		public int Interval;
		public DateTime LastUpdate;

		// Brings the count up to a time, keeping the part of an interval already run.
		public void Settle(DateTime now)
		{
			if (Qty >= Max) { Qty = Math.Floor(Qty); LastUpdate = now; return; }
			double gained = Math.Floor((now - LastUpdate).TotalSeconds / Interval);
			if (Qty + gained >= Max) { Qty = Max; LastUpdate = now; return; }
			Qty += gained;
			LastUpdate = LastUpdate.AddSeconds(gained * Interval);
		}

		public Dictionary<string, object> ToJson(DateTime now)
		{
			return new Dictionary<string, object> {
				{ "qty", Qty }, { "max", Max }, { "interval", Interval },
				{ "lastUpdate", Server.Stamp(LastUpdate) }, { "serverTime", Server.Stamp(now) } };
		}
	}

	public sealed class Player
	{
		public string Id;
		// The player's "info" as the game reads it: playerId, name, coins, gems, giftPoints, exp, tutorialDone, avatarId,
		// carId, friendLimit, playDays.
		public Dictionary<string, object> Info = new Dictionary<string, object>();
		public Dictionary<string, Ticket> Tickets = new Dictionary<string, Ticket>();
		public Dictionary<string, object> Limits = new Dictionary<string, object>();
		public List<Dictionary<string, object>> Parts = new List<Dictionary<string, object>>();
		public Dictionary<string, int> Materials = new Dictionary<string, int>();
		public Dictionary<string, int> Fragments = new Dictionary<string, int>();
		public List<Dictionary<string, object>> Mail = new List<Dictionary<string, object>>();
		int nextItem;

		public int Get(string currency) { object v; return Info.TryGetValue(currency, out v) ? Convert.ToInt32(v) : 0; }
		public void Add(string currency, int amount) { Info[currency] = Get(currency) + amount; }

		public string NewItemId() { return Id + "_it" + (++nextItem); }

		public Dictionary<string, object> TicketsJson(DateTime now)
		{
			return Tickets.ToDictionary(t => t.Key, t => (object)t.Value.ToJson(now));
		}
	}

	public partial class Server
	{
		public readonly Dictionary<string, Player> Players = new Dictionary<string, Player>();
		// The server's clock (UTC); a test may move it.
		public Func<DateTime> Now = () => DateTime.UtcNow;
		// Seconds for one more of each ticket.
		public static readonly Dictionary<string, int> TicketIntervals = new Dictionary<string, int> { { "Stamina", 360 }, { "EventKey", 3600 }, { "PVCTicket", 1800 } };

		public static string Stamp(DateTime t) { return t.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture); }

		// A table of the shipped game data (bundles/<bundle>/<name>.json), read as MiniJSON shapes.
		public object GameTable(string name, string bundle = "gameData")
		{
			return MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(DataPath, "bundles", bundle, name + ".json")));
		}

		// A new player from PlayerData's StartingData, with a live session; returns the player.
		public Player NewPlayer(string name, string session)
		{
			var playerData = (Dictionary<string, object>)GameTable("PlayerData");
			var start = (Dictionary<string, object>)playerData["StartingData"];
			var levelOne = (Dictionary<string, object>)((Dictionary<string, object>)playerData["PlayerLevel"])["1"];
			var player = new Player { Id = "p" + (Players.Count + 1) };
			player.Info = new Dictionary<string, object> {
				{ "playerId", player.Id }, { "name", name }, { "coins", Convert.ToInt32(start["coins"]) }, { "gems", Convert.ToInt32(start["gems"]) },
				{ "giftPoints", Convert.ToInt32(start["giftPoints"]) }, { "exp", Convert.ToInt32(start["exp"]) }, { "tutorialDone", true },
				{ "avatarId", "av_01" }, { "carId", "" }, { "friendLimit", Convert.ToInt32(levelOne["friendLimit"]) }, { "playDays", 1 } };
			var now = Now();
			foreach (var t in (Dictionary<string, object>)start["stamina"])
			{
				int qty = Convert.ToInt32(t.Value);
				player.Tickets[t.Key] = new Ticket { Qty = qty, Max = t.Key == "Stamina" ? Convert.ToInt32(levelOne["stamina"]) : qty, Interval = TicketIntervals[t.Key], LastUpdate = now };
			}
			player.Limits = new Dictionary<string, object>((Dictionary<string, object>)start["limits"]);
			foreach (Dictionary<string, object> m in (List<object>)start["materials"]) player.Materials[(string)m["matId"]] = Convert.ToInt32(m["qty"]);
			Players[player.Id] = player;
			Sessions[session] = player.Id;
			return player;
		}

		// The caller's player (the route's session is live), or null.
		public Player PlayerOf(Request request)
		{
			Player player;
			return request.PlayerId != null && Players.TryGetValue(request.PlayerId, out player) ? player : null;
		}

		// The part type of a shipped part id, from PartsData.
		public string PartTypeOf(string partId)
		{
			foreach (var type in (Dictionary<string, object>)GameTable("PartsData"))
				if (((Dictionary<string, object>)type.Value).ContainsKey(partId)) return type.Key;
			return null;
		}

		// Gives a part: a new item of the player's; returns it as the game reads it.
		public Dictionary<string, object> GivePart(Player player, string partId)
		{
			var item = new Dictionary<string, object> {
				{ "itemId", player.NewItemId() }, { "partId", partId }, { "partType", PartTypeOf(partId) }, { "exp", 0 }, { "slot", new List<object>() } };
			player.Parts.Add(item);
			return item;
		}

		// Gives a reward ({type, id, qty}: coins, gems, giftPoints, exp, part, mat, frag, or a ticket: Stamina, EventKey or
		// eventTicket, PVCTicket or pvpTicket) and returns
		// the reward as the game reads it (a part's with its new item under "data").
		public Dictionary<string, object> Give(Player player, string type, string id, int qty)
		{
			var reward = new Dictionary<string, object> { { "type", type }, { "qty", qty } };
			if (id != null) reward["id"] = id;
			var now = Now();
			switch (type)
			{
				case "coins": case "gems": case "giftPoints": case "exp": player.Add(type, qty); break;
				case "part": reward["data"] = GivePart(player, id); break;
				case "mat": player.Materials[id] = (player.Materials.TryGetValue(id, out var m) ? m : 0) + qty; break;
				case "frag": player.Fragments[id] = (player.Fragments.TryGetValue(id, out var f) ? f : 0) + qty; break;
				case "Stamina": case "EventKey": case "PVCTicket": case "eventTicket": case "pvpTicket":
					var ticket = player.Tickets[type == "eventTicket" ? "EventKey" : type == "pvpTicket" ? "PVCTicket" : type];
					ticket.Settle(now);
					ticket.Qty += qty;
					break;
			}
			return reward;
		}
	}
}
