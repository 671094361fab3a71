// Stand-in for the game server's player service: the server list, sign-up, Facebook link, sessions, the player's data
// (info, stamina, limits, parts, cars, materials, fragments), daily bonus, avatar, name, mail, and the events list with
// the player's progress. Players live in memory. A new player's data is built from the shipped game data:
// PlayerData.json's "StartingData" and "PlayerLevel", and BeginningData.json's start packs (the chosen pack's car and parts).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace GameServer
{
	public sealed class Player
	{
		public string Id, Secret, FriendCode, FacebookId;
		// The dictionaries the game reads, in its own keys: "info", "stamina", "limits", "materials", "fragments",
		// "parts", "cars", and the stage records by event ("progress": eventId -> stageId -> {rank}).
		public Dictionary<string, object> Info = new Dictionary<string, object>();
		public Dictionary<string, object> Stamina = new Dictionary<string, object>();
		public Dictionary<string, object> Limits = new Dictionary<string, object>();
		public List<object> Materials = new List<object>();
		public List<object> Fragments = new List<object>();
		public List<object> Parts = new List<object>();
		public List<object> Cars = new List<object>();
		public List<object> Mail = new List<object>();
		public Dictionary<string, object> Progress = new Dictionary<string, object>();
		// Daily bonus: the days the player has earned (one a UTC day played) and redeemed.
		public int BonusDays, RedeemedDays;
		public DateTime LastPlayDay;
	}

	public partial class Server
	{
		const string TimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
		// Seconds for one ticket of each kind to come back.
		static readonly Dictionary<string, int> TicketIntervals = new Dictionary<string, int> { { "Stamina", 300 }, { "EventKey", 3600 }, { "PVCTicket", 1800 } };

		public readonly Dictionary<string, Player> Players = new Dictionary<string, Player>();
		Dictionary<string, object> playerSettings, beginning;
		int nextPlayerNumber = 100001, nextItemNumber = 1, nextMailNumber = 1;
		readonly Random random = new Random();

		void InitPlayers()
		{
			playerSettings = ReadGameData("PlayerData.json");
			beginning = ReadGameData("BeginningData.json");
		}

		Dictionary<string, object> ReadGameData(string file)
		{
			var path = Path.Combine(DataPath, "bundles", "gameData", file);
			return File.Exists(path) ? (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(path)) : new Dictionary<string, object>();
		}

		static string Now() { return DateTime.UtcNow.ToString(TimeFormat, CultureInfo.InvariantCulture); }

		string NewSecret(int length)
		{
			const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
			var chars = new char[length];
			for (int i = 0; i < length; i++) chars[i] = letters[random.Next(letters.Length)];
			return new string(chars);
		}

		string NewSession(Player player)
		{
			var session = Guid.NewGuid().ToString("N");
			Sessions[session] = player.Id;
			return session;
		}

		Player Caller(Request request) { return Players[request.PlayerId]; }

		static object Copy(object value) { return MiniJSON.Json.Deserialize(MiniJSON.Json.Serialize(value)); }

		// ----- sign-up -----

		// The player level a total of exp reaches, by PlayerData's "PlayerLevel" table.
		int LevelOf(int exp)
		{
			int level = 1;
			foreach (var row in (Dictionary<string, object>)playerSettings["PlayerLevel"])
			{
				int n = Convert.ToInt32(row.Key);
				if (exp >= Convert.ToInt32(((Dictionary<string, object>)row.Value)["exp"]) && n > level) level = n;
			}
			return level;
		}

		Dictionary<string, object> LevelRow(int exp) { return (Dictionary<string, object>)((Dictionary<string, object>)playerSettings["PlayerLevel"])[LevelOf(exp).ToString()]; }

		Dictionary<string, object> NewPart(Dictionary<string, object> template)
		{
			var part = (Dictionary<string, object>)Copy(template);
			part["itemId"] = "it" + (nextItemNumber++).ToString("D6");
			part["carId"] = "";
			if (!part.ContainsKey("exp")) part["exp"] = 0;
			if (!part.ContainsKey("slot")) part["slot"] = new List<object>();
			return part;
		}

		// A new player with the starting data and the chosen pack's car (its parts go in the inventory, fitted).
		Player CreatePlayer(string name, string avatarId, Dictionary<string, object> pack)
		{
			var start = (Dictionary<string, object>)playerSettings["StartingData"];
			var player = new Player { Id = (nextPlayerNumber++).ToString(), Secret = NewSecret(10), LastPlayDay = DateTime.UtcNow.Date, BonusDays = 1 };
			player.FriendCode = "F" + player.Id;
			int exp = Convert.ToInt32(start["exp"]);
			player.Info = new Dictionary<string, object> {
				{ "playerId", player.Id }, { "name", name }, { "avatarId", avatarId }, { "friendCode", player.FriendCode },
				{ "coins", Convert.ToInt32(start["coins"]) }, { "gems", Convert.ToInt32(start["gems"]) }, { "giftPoints", Convert.ToInt32(start["giftPoints"]) },
				{ "exp", exp }, { "tutorialDone", false }, { "carId", "" }, { "playDays", 1 },
				{ "friendLimit", Convert.ToInt32(LevelRow(exp)["friendLimit"]) } };
			foreach (var ticket in (Dictionary<string, object>)start["stamina"])
			{
				int qty = Convert.ToInt32(ticket.Value);
				int max = ticket.Key == "Stamina" ? Convert.ToInt32(LevelRow(exp)["stamina"]) : qty;
				player.Stamina[ticket.Key] = new Dictionary<string, object> {
					{ "qty", qty }, { "max", max }, { "interval", TicketIntervals.TryGetValue(ticket.Key, out var s) ? s : 600 }, { "lastUpdate", Now() } };
			}
			player.Limits = (Dictionary<string, object>)Copy(start["limits"]);
			player.Materials = (List<object>)Copy(start["materials"]);
			player.Fragments = (List<object>)Copy(start["fragments"]);
			if (pack != null)
			{
				var template = (Dictionary<string, object>)pack["car"];
				var car = new Dictionary<string, object> { { "carId", "car" + (nextItemNumber++).ToString("D6") }, { "name", template.ContainsKey("name") ? template["name"] : "" } };
				foreach (var slot in template)
				{
					if (!(slot.Value is Dictionary<string, object> partTemplate)) continue;
					var part = NewPart(partTemplate);
					part["carId"] = car["carId"];
					player.Parts.Add(part);
					car[slot.Key] = part;
				}
				player.Cars.Add(car);
				player.Info["carId"] = car["carId"];
			}
			Players[player.Id] = player;
			return player;
		}

		// A player as a sign-up from another device makes it, with the start pack of that id.
		public Player AddPlayer(string name, string avatarId, string packId)
		{
			lock (gate) return CreatePlayer(name, avatarId, ((List<object>)beginning["startPack"]).Cast<Dictionary<string, object>>().First(s => (string)s["packId"] == packId));
		}

		// Everything the game reads at sign-in (PlayerDataManager.SetStartingData).
		Dictionary<string, object> StartingData(Player player)
		{
			return new Dictionary<string, object> {
				{ "info", player.Info }, { "stamina", StaminaNow(player) }, { "limits", player.Limits }, { "materials", player.Materials },
				{ "fragments", player.Fragments }, { "parts", player.Parts }, { "cars", player.Cars } };
		}

		// The tickets as of now: each kind comes back one a interval up to its max, counted from its last update.
		Dictionary<string, object> StaminaNow(Player player)
		{
			var now = DateTime.UtcNow;
			foreach (var ticket in player.Stamina.Values.Cast<Dictionary<string, object>>())
			{
				var last = DateTime.ParseExact((string)ticket["lastUpdate"], TimeFormat, CultureInfo.InvariantCulture);
				int interval = Convert.ToInt32(ticket["interval"]), qty = Convert.ToInt32(ticket["qty"]), max = Convert.ToInt32(ticket["max"]);
				int back = (int)((now - last).TotalSeconds / interval);
				if (qty < max && back > 0)
				{
					ticket["qty"] = Math.Min(max, qty + back);
					ticket["lastUpdate"] = last.AddSeconds(back * interval).ToString(TimeFormat, CultureInfo.InvariantCulture);
				}
				ticket["serverTime"] = now.ToString(TimeFormat, CultureInfo.InvariantCulture);
			}
			return player.Stamina;
		}

		// A day played: one more daily bonus day, once a UTC day.
		void CountPlayDay(Player player)
		{
			var today = DateTime.UtcNow.Date;
			if (player.LastPlayDay >= today) return;
			player.LastPlayDay = today;
			player.BonusDays++;
			player.Info["playDays"] = Convert.ToInt32(player.Info["playDays"]) + 1;
		}

		// POST servers {platform, packageId, version}: the servers this client may use (this one).
		[Route("POST", "servers", Access = Access.Open)]
		Response Servers(Request request)
		{
			if (!request.Json.ContainsKey("packageId")) return Response.Error("SRVERR_INVALID", "Missing packageId");
			return Response.Json(new List<object> { new Dictionary<string, object> { { "id", "LOCAL" }, { "name", "127.0.0.1" }, { "url", Url } } });
		}

		// POST player {name, avatarId, startPack[, fbid, fbtoken][, betaKey, rsvKey]}: sign-up. Answers the new session,
		// the player's id, secret and friend code, and the starting data.
		[Route("POST", "player", Access = Access.Client)]
		Response SignUp(Request request)
		{
			string name = request.Json.TryGetValue("name", out var n) ? n as string : null;
			string avatarId = request.Json.TryGetValue("avatarId", out var a) ? a as string : null;
			string packId = request.Json.TryGetValue("startPack", out var p) ? p as string : null;
			if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(avatarId)) return Response.Error("SRVERR_INVALID", "Missing name or avatarId");
			var pack = ((List<object>)beginning["startPack"]).Cast<Dictionary<string, object>>().FirstOrDefault(s => (string)s["packId"] == packId);
			if (pack == null) return Response.Error("SRVERR_INVALID", "Unknown startPack " + packId);
			if (!((List<object>)beginning["avatar"]).Contains(avatarId)) return Response.Error("SRVERR_INVALID", "Unknown avatarId " + avatarId);
			if (request.Json.ContainsKey("betaKey")) return Response.Error("SRVERR_NOTFOUND", "Voucher code not found");
			string fbid = request.Json.TryGetValue("fbid", out var f) ? f as string : null;
			if (fbid != null && Players.Values.Any(pl => pl.FacebookId == fbid)) return Response.Error("SRVERR_DUPID", "Facebook id already in use");
			var player = CreatePlayer(name, avatarId, pack);
			player.FacebookId = fbid;
			var answer = new Dictionary<string, object> {
				{ "session", NewSession(player) }, { "playerId", player.Id }, { "friendCode", player.FriendCode }, { "startingData", StartingData(player) } };
			if (fbid == null) answer["secret"] = player.Secret;
			return Response.Json(answer);
		}

		// POST sessions {playerId, secret} or {fbid, secret: fbtoken}: login.
		[Route("POST", "sessions", Access = Access.Client)]
		Response Login(Request request)
		{
			Player player;
			if (request.Json.TryGetValue("fbid", out var fbid))
			{
				player = Players.Values.FirstOrDefault(pl => pl.FacebookId != null && pl.FacebookId == fbid as string);
				if (player == null) return Response.Error("SRVERR_IDNOTFOUND", "Facebook id not found");
			}
			else
			{
				string id = request.Json.TryGetValue("playerId", out var i) ? Convert.ToString(i) : null;
				string secret = request.Json.TryGetValue("secret", out var s) ? s as string : null;
				if (id == null || !Players.TryGetValue(id, out player) || player.Secret != secret)
					return Response.Error("SRVERR_UNAUTHORIZED", "Invalid Credentials", 401);
			}
			CountPlayDay(player);
			return Response.Json(new Dictionary<string, object> {
				{ "session", NewSession(player) }, { "playerId", player.Id }, { "friendCode", player.FriendCode }, { "startingData", StartingData(player) } });
		}

		// PUT player {fbid, fbtoken, action: link|force|unlink}: Facebook connect and disconnect.
		[Route("PUT", "player")]
		Response LinkFacebook(Request request)
		{
			var player = Caller(request);
			string fbid = request.Json.TryGetValue("fbid", out var f) ? f as string : null;
			string action = request.Json.TryGetValue("action", out var a) ? a as string : null;
			if (string.IsNullOrEmpty(fbid)) return Response.Error("SRVERR_INVALID", "Missing fbid");
			var other = Players.Values.FirstOrDefault(pl => pl != player && pl.FacebookId == fbid);
			switch (action)
			{
				case "link":
					if (other != null) return Response.Error("SRVERR_DUPID", "Facebook id already in use");
					player.FacebookId = fbid;
					return Response.Json(player.Info);
				case "force":
					if (other != null) other.FacebookId = null;
					player.FacebookId = fbid;
					return Response.Json(player.Info);
				case "unlink":
					if (player.FacebookId != fbid) return Response.Error("SRVERR_IDNOTFOUND", "Facebook id not linked");
					player.FacebookId = null;
					return Response.Json(new Dictionary<string, object> { { "playerId", player.Id }, { "secret", player.Secret } });
			}
			return Response.Error("SRVERR_INVALID", "Unknown action " + action);
		}

		// ----- the player's data -----

		[Route("GET", "player")]
		Response BasicData(Request request) { return Response.Json(Caller(request).Info); }

		[Route("GET", "player/all")]
		Response AllData(Request request) { return Response.Json(StartingData(Caller(request))); }

		[Route("GET", "player/parts")]
		Response PartsList(Request request)
		{
			var player = Caller(request);
			return Response.Json(new Dictionary<string, object> { { "limits", player.Limits }, { "partsList", player.Parts } });
		}

		[Route("GET", "player/stamina")]
		Response StaminaData(Request request) { return Response.Json(StaminaNow(Caller(request))); }

		// POST player/avatar {avatarId}: one of the avatars the player has unlocked (AvatarData's "unlock": default, or a level reached).
		[Route("POST", "player/avatar")]
		Response SetAvatar(Request request)
		{
			var player = Caller(request);
			string avatarId = request.Json.TryGetValue("avatarId", out var a) ? a as string : null;
			var avatars = ReadGameData("AvatarData.json");
			if (avatarId == null || !avatars.TryGetValue(avatarId, out var row)) return Response.Error("SRVERR_INVALID", "Unknown avatarId " + avatarId);
			var avatar = (Dictionary<string, object>)row;
			if ((string)avatar["unlock"] == "level" && LevelOf(Convert.ToInt32(player.Info["exp"])) < Convert.ToInt32(avatar["level"]))
				return Response.Error("SRVERR_INVALID", "Avatar locked");
			player.Info["avatarId"] = avatarId;
			return Response.Json(player.Info);
		}

		// POST player/name {name}: renames the player.
		[Route("POST", "player/name")]
		Response Rename(Request request)
		{
			var player = Caller(request);
			string name = request.Json.TryGetValue("name", out var n) ? n as string : null;
			if (string.IsNullOrWhiteSpace(name)) return Response.Error("SRVERR_INVALID", "Missing name");
			player.Info["name"] = name;
			return Response.Json(player.Info);
		}

		// GET player/bonus: the daily bonus record when a day is waiting to be redeemed, else an empty answer.
		[Route("GET", "player/bonus")]
		Response DailyBonus(Request request)
		{
			var player = Caller(request);
			if (player.RedeemedDays >= player.BonusDays) return Response.Text("\"\"");
			return Response.Json(new Dictionary<string, object> { { "bonusDays", player.BonusDays }, { "redeemedDays", player.RedeemedDays } });
		}

		// POST player/bonus: redeems the waiting days; each day gives PlayerData's "DailyBonus" row of that day (cycling).
		[Route("POST", "player/bonus")]
		Response RedeemDailyBonus(Request request)
		{
			var player = Caller(request);
			var table = ((List<object>)playerSettings["DailyBonus"]).Cast<Dictionary<string, object>>().ToList();
			var items = new List<object>();
			for (; player.RedeemedDays < player.BonusDays; player.RedeemedDays++)
			{
				var row = table[player.RedeemedDays % table.Count];
				items.Add(Grant(player, (Dictionary<string, object>)Copy(row)));
			}
			return Response.Json(items);
		}

		// Gives one reward ({type, qty[, id]}) to the player and answers it as the game reads it (a part's data in "data").
		Dictionary<string, object> Grant(Player player, Dictionary<string, object> reward)
		{
			string type = (string)reward["type"];
			int qty = Convert.ToInt32(reward["qty"]);
			switch (type)
			{
				case "coins": case "gems": case "giftPoints": case "exp":
					player.Info[type] = Convert.ToInt32(player.Info[type]) + qty;
					break;
				case "mat":
					var mat = player.Materials.Cast<Dictionary<string, object>>().FirstOrDefault(m => (string)m["matId"] == (string)reward["id"]);
					if (mat == null) player.Materials.Add(new Dictionary<string, object> { { "matId", reward["id"] }, { "qty", qty } });
					else mat["qty"] = Convert.ToInt32(mat["qty"]) + qty;
					break;
				case "part":
					var partsData = ReadGameData("PartsData.json");
					string partId = (string)reward["id"];
					string partType = partsData.TryGetValue(partId, out var info) && info is Dictionary<string, object> d && d.ContainsKey("partType") ? (string)d["partType"] : "";
					var part = NewPart(new Dictionary<string, object> { { "partId", partId }, { "partType", partType } });
					player.Parts.Add(part);
					reward["data"] = part;
					break;
			}
			return reward;
		}

		// ----- mail -----

		// Puts a message in a player's mailbox ({msgType, payload}); flags 0 is new, 1 read, 2 redeemed.
		public Dictionary<string, object> SendMail(Player player, string msgType, Dictionary<string, object> payload, TimeSpan lifetime)
		{
			var mail = new Dictionary<string, object> {
				{ "msgId", "msg" + (nextMailNumber++).ToString("D6") }, { "msgType", msgType }, { "payload", payload }, { "flags", 0 },
				{ "created", Now() }, { "expires", DateTime.UtcNow.Add(lifetime).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) } };
			player.Mail.Add(mail);
			return mail;
		}

		[Route("GET", "mail")]
		Response MailList(Request request)
		{
			var player = Caller(request);
			player.Mail.RemoveAll(m => DateTime.Parse((string)((Dictionary<string, object>)m)["expires"], CultureInfo.InvariantCulture) < DateTime.UtcNow);
			return Response.Json(player.Mail);
		}

		// POST mail {action: read|delete|redeem, msgIds}: redeem gives the rewards in the messages' payloads.
		[Route("POST", "mail")]
		Response MailAction(Request request)
		{
			var player = Caller(request);
			string action = request.Json.TryGetValue("action", out var a) ? a as string : null;
			var ids = request.Json.TryGetValue("msgIds", out var l) && l is List<object> list ? list.Select(Convert.ToString).ToList() : new List<string>();
			var mails = player.Mail.Cast<Dictionary<string, object>>().Where(m => ids.Contains((string)m["msgId"])).ToList();
			if (mails.Count != ids.Count) return Response.Error("SRVERR_NOTFOUND", "Message not found");
			switch (action)
			{
				case "read":
					foreach (var m in mails) m["flags"] = Convert.ToInt32(m["flags"]) | 1;
					return Response.Json(new Dictionary<string, object> { { "msgIds", ids } });
				case "delete":
					foreach (var m in mails) player.Mail.Remove(m);
					return Response.Json(new Dictionary<string, object> { { "msgIds", ids } });
				case "redeem":
					var rewards = new List<object>();
					foreach (var m in mails)
					{
						if ((Convert.ToInt32(m["flags"]) & 2) != 0) return Response.Error("SRVERR_INVALID", "Message already redeemed");
						var payload = (Dictionary<string, object>)m["payload"];
						if (payload.TryGetValue("rewards", out var r) && r is List<object> items)
							foreach (Dictionary<string, object> item in items) rewards.Add(Grant(player, (Dictionary<string, object>)Copy(item)));
						m["flags"] = Convert.ToInt32(m["flags"]) | 3;
					}
					return Response.Json(new Dictionary<string, object> { { "info", player.Info }, { "stamina", StaminaNow(player) }, { "rewards", rewards } });
			}
			return Response.Error("SRVERR_INVALID", "Unknown action " + action);
		}

		// ----- events -----

		// GET events[/story|/race]: the running events, each with its stages in order. The story is ActData's acts;
		// the race events are EventData's acts.
		[Route("GET", "events")]
		Response Events(Request request) { return Response.Json(EventList(null)); }

		[Route("GET", "events/{type}")]
		Response EventsOfType(Request request) { return Response.Json(EventList(request.Params["type"])); }

		List<object> EventList(string type)
		{
			var events = new List<object>();
			foreach (var source in new[] { new[] { "story", "ActData.json" }, new[] { "race", "EventData.json" } })
			{
				if (type != null && type != source[0]) continue;
				var path = Path.Combine(DataPath, "bundles", "stageData", source[1]);
				if (!File.Exists(path)) continue;
				var stages = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(path));
				foreach (var act in stages.Values.Cast<Dictionary<string, object>>().GroupBy(s => (string)s["act_id"]))
					events.Add(new Dictionary<string, object> {
						{ "eventId", act.Key }, { "type", source[0] },
						{ "stages", act.Select(s => (object)new Dictionary<string, object> { { "stageId", s["stage_id"] } }).ToList() } });
			}
			return events;
		}

		// GET player/events?q=id,id: the player's records in those events: eventId -> stageId -> {rank}.
		[Route("GET", "player/events")]
		Response EventProgress(Request request)
		{
			var player = Caller(request);
			var answer = new Dictionary<string, object>();
			string q = request.Query.TryGetValue("q", out var v) ? v : "";
			foreach (var id in q.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				answer[id] = player.Progress.TryGetValue(id, out var records) ? records : new Dictionary<string, object>();
			return Response.Json(answer);
		}
	}
}
