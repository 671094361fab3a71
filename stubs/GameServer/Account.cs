// Stand-in for the game server's account service: the server list, sign-up, sessions (login by credential or Facebook),
// Facebook link and unlink, the player's info, all data, stamina, avatar and name, the daily bonus, mail, and the events
// list with the player's progress. A player's game state is the garage's (PlayerStates, made by NewPlayerState from the
// shipped PlayerData and BeginningData); a Player adds the id, secret, friend code and Facebook id, and reads the state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace GameServer
{
	// A signed-up player: an account of the server.
	public class Account
	{
		public string Id, Secret, FriendCode, FacebookId;
		// The game state, in the garage's PlayerStates, and its parts in the game's keys.
		public Dictionary<string, object> State;
		public Dictionary<string, object> Info { get { return (Dictionary<string, object>)State["info"]; } }
		public Dictionary<string, object> Stamina { get { return (Dictionary<string, object>)State["stamina"]; } }
		public Dictionary<string, object> Limits { get { return (Dictionary<string, object>)State["limits"]; } }
		public List<object> Materials { get { return (List<object>)State["materials"]; } }
		public List<object> Fragments { get { return (List<object>)State["fragments"]; } }
		public List<object> Parts { get { return (List<object>)State["parts"]; } }
		public List<object> Cars { get { return (List<object>)State["cars"]; } }
		// Mail: {msgId, msgType, payload, flags (0 new, 1 read, 2 redeemed), created, expires}.
		public List<object> Mail = new List<object>();
		// The stage records by event: eventId -> stageId -> {rank}.
		public Dictionary<string, object> Progress = new Dictionary<string, object>();
		// Daily bonus: the days the player has earned (one a UTC day played) and redeemed.
		public int BonusDays = 1, RedeemedDays;
		public DateTime LastPlayDay = DateTime.UtcNow.Date;
		// The tutorial's races the player has finished.
		public int TutorialRaces;
	}

	// The name the economy routes give an account.
	public sealed class Player : Account { }

	public partial class Server
	{
		const string TimeFormat = "yyyy-MM-dd HH:mm:ss.fff";

		// The accounts by player id, under both names the routes use.
		public readonly Dictionary<string, Player> Players = new Dictionary<string, Player>();
		public readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
		int nextAccountNumber = 100001, nextMessageNumber = 1;
		readonly Random random = new Random();

		static string Stamp(DateTime time) { return time.ToString(TimeFormat, CultureInfo.InvariantCulture); }

		string NewSecret(int length)
		{
			const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
			var chars = new char[length];
			for (int i = 0; i < length; i++) chars[i] = letters[random.Next(letters.Length)];
			return new string(chars);
		}

		string OpenSession(Player account)
		{
			var session = Guid.NewGuid().ToString("N");
			Sessions[session] = account.Id;
			return session;
		}

		Player Caller(Request request) { return Players[request.PlayerId]; }
		Account CallerAccount(Request request) { return Accounts[request.PlayerId]; }
		Dictionary<string, object> CallerState(Request request) { return PlayerStates[request.PlayerId]; }

		// A table of the shipped game data (bundles/gameData/<file>).
		Dictionary<string, object> ReadGameData(string file)
		{
			return (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(DataPath, "bundles", "gameData", file)));
		}

		static object DeepCopy(object value) { return MiniJSON.Json.Deserialize(MiniJSON.Json.Serialize(value)); }

		// A player signs up: a new account and its state with the start pack's car.
		public Player AddPlayer(string name, string avatarId, string packId)
		{
			lock (gate)
			{
				var player = new Player { Id = (nextAccountNumber++).ToString(), Secret = NewSecret(10) };
				player.FriendCode = player.Id;   // one id space: the client compares a player's id, friend code and team member id as one
				player.State = NewPlayerState(player.Id, name, avatarId, packId);
				player.Info["friendCode"] = player.FriendCode;
				// stamina goes up to the player level's "stamina"
				var level = ((Dictionary<string, object>)playerTable["PlayerLevel"])[LevelOfExp(Convert.ToInt32(player.Info["exp"])).ToString()];
				((Dictionary<string, object>)player.Stamina["Stamina"])["max"] = Convert.ToInt32(((Dictionary<string, object>)level)["stamina"]);
				Players[player.Id] = player;
				Accounts[player.Id] = player;
				return player;
			}
		}

		// The level a total of exp reaches, by PlayerData's "PlayerLevel" table.
		int LevelOfExp(int exp)
		{
			int level = 1;
			foreach (var row in (Dictionary<string, object>)playerTable["PlayerLevel"])
				if (exp >= Convert.ToInt32(((Dictionary<string, object>)row.Value)["exp"])) level = Math.Max(level, Convert.ToInt32(row.Key));
			return level;
		}

		// The best rank the player has won a stage with (0 for none), from its progress of the stage's act or event.
		static int StageRank(Player player, string stageId)
		{
			foreach (Dictionary<string, object> records in player.Progress.Values)
				if (records.TryGetValue(stageId, out var record)) return Convert.ToInt32(((Dictionary<string, object>)record)["rank"]);
			return 0;
		}

		// The tickets as of now: each kind comes back one an interval up to its max, counted from its last update.
		Dictionary<string, object> StaminaNow(Dictionary<string, object> state)
		{
			var now = DateTime.UtcNow;
			foreach (var ticket in ((Dictionary<string, object>)state["stamina"]).Values.Cast<Dictionary<string, object>>())
			{
				var last = DateTime.ParseExact((string)ticket["lastUpdate"], TimeFormat, CultureInfo.InvariantCulture);
				int interval = Convert.ToInt32(ticket["interval"]), qty = Convert.ToInt32(ticket["qty"]), max = Convert.ToInt32(ticket["max"]);
				int back = (int)((now - last).TotalSeconds / interval);
				if (qty >= max) ticket["lastUpdate"] = Stamp(now);
				else if (back > 0)
				{
					ticket["qty"] = Math.Min(max, qty + back);
					ticket["lastUpdate"] = Stamp(qty + back >= max ? now : last.AddSeconds(back * interval));
				}
				ticket["serverTime"] = Stamp(now);
			}
			return (Dictionary<string, object>)state["stamina"];
		}

		Dictionary<string, object> StaminaNow(Player player) { return StaminaNow(player.State); }

		// Everything the game reads at sign-in (PlayerDataManager.SetStartingData).
		Dictionary<string, object> StartingData(Player player)
		{
			KeepTeamId(player);
			StaminaNow(player.State);
			return player.State;
		}

		// A day played: one more daily bonus day and play day, once a UTC day.
		static void CountPlayDay(Player account, Dictionary<string, object> state)
		{
			var today = DateTime.UtcNow.Date;
			if (account.LastPlayDay >= today) return;
			account.LastPlayDay = today;
			account.BonusDays++;
			Info(state)["playDays"] = Convert.ToInt32(Info(state)["playDays"]) + 1;
		}

		static string Text(Request request, string key) { return request.Json.TryGetValue(key, out var v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : null; }

		// ----- sign-up and sign-in -----

		// POST servers {platform, packageId, version}: the servers this client may use (this one).
		[Route("POST", "servers", Access = Access.Open)]
		Response Servers(Request request)
		{
			if (Text(request, "packageId") == null) return Response.Error("SRVERR_INVALID", "Missing packageId");
			return Response.Json(new List<object> { new Dictionary<string, object> { { "id", "LOCAL" }, { "name", "127.0.0.1" }, { "url", Url } } });
		}

		// POST player {name, avatarId, startPack[, fbid, fbtoken][, betaKey, rsvKey]}: sign-up. Answers the session, the
		// player's id, secret (not for a Facebook sign-up) and friend code, and the starting data.
		[Route("POST", "player", Access = Access.Client)]
		Response SignUp(Request request)
		{
			string name = Text(request, "name"), avatarId = Text(request, "avatarId"), packId = Text(request, "startPack"), fbid = Text(request, "fbid");
			if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(avatarId)) return Response.Error("SRVERR_INVALID", "Missing name or avatarId");
			if (!((List<object>)beginningTable["startPack"]).Cast<Dictionary<string, object>>().Any(p => (string)p["packId"] == packId))
				return Response.Error("SRVERR_INVALID", "Unknown startPack " + packId);
			if (!((List<object>)beginningTable["avatar"]).Contains(avatarId)) return Response.Error("SRVERR_INVALID", "Unknown avatarId " + avatarId);
			if (request.Json.ContainsKey("betaKey")) return Response.Error("SRVERR_NOTFOUND", "Voucher code not found");
			if (fbid != null && Players.Values.Any(a => a.FacebookId == fbid)) return Response.Error("SRVERR_DUPID", "Facebook id already in use");
			var account = AddPlayer(name, avatarId, packId);
			account.FacebookId = fbid;
			var answer = new Dictionary<string, object> {
				{ "session", OpenSession(account) }, { "playerId", account.Id }, { "friendCode", account.FriendCode }, { "startingData", StartingData(account) } };
			if (fbid == null) answer["secret"] = account.Secret;
			return Response.Json(answer);
		}

		// POST sessions {playerId, secret} or {fbid, secret: fbtoken}: login. Answers the session, the player's credential
		// (id and secret), friend code and starting data.
		[Route("POST", "sessions", Access = Access.Client)]
		Response Login(Request request)
		{
			Player account;
			string fbid = Text(request, "fbid");
			if (fbid != null)
			{
				account = Players.Values.FirstOrDefault(a => a.FacebookId == fbid);
				if (account == null) return Response.Error("SRVERR_IDNOTFOUND", "Facebook id not found");
			}
			else
			{
				string id = Text(request, "playerId");
				if (id == null || !Players.TryGetValue(id, out account) || account.Secret != Text(request, "secret"))
					return Response.Error("SRVERR_UNAUTHORIZED", "Invalid Credentials", 401);
			}
			CountPlayDay(account, PlayerStates[account.Id]);
			// the credential comes back with the session, for the device to keep
			return Response.Json(new Dictionary<string, object> {
				{ "session", OpenSession(account) }, { "playerId", account.Id }, { "secret", account.Secret }, { "friendCode", account.FriendCode },
				{ "startingData", StartingData(account) } });
		}

		// PUT player {fbid, fbtoken, action: link|force|unlink}: Facebook connect and disconnect.
		[Route("PUT", "player")]
		Response LinkFacebook(Request request)
		{
			var account = Caller(request);
			string fbid = Text(request, "fbid"), action = Text(request, "action");
			if (string.IsNullOrEmpty(fbid)) return Response.Error("SRVERR_INVALID", "Missing fbid");
			var other = Players.Values.FirstOrDefault(a => a != account && a.FacebookId == fbid);
			switch (action)
			{
				case "link":
					if (other != null) return Response.Error("SRVERR_DUPID", "Facebook id already in use");
					account.FacebookId = fbid;
					return Response.Json(Info(CallerState(request)));
				case "force":
					if (other != null) other.FacebookId = null;
					account.FacebookId = fbid;
					return Response.Json(Info(CallerState(request)));
				case "unlink":
					if (account.FacebookId != fbid) return Response.Error("SRVERR_IDNOTFOUND", "Facebook id not linked");
					account.FacebookId = null;
					return Response.Json(new Dictionary<string, object> { { "playerId", account.Id }, { "secret", account.Secret } });
			}
			return Response.Error("SRVERR_INVALID", "Unknown action " + action);
		}

		// ----- the player's data -----

		[Route("GET", "player")]
		Response BasicData(Request request) { return Response.Json(Info(CallerState(request))); }

		[Route("GET", "player/all")]
		Response AllData(Request request) { return Response.Json(StartingData(Caller(request))); }

		[Route("GET", "player/stamina")]
		Response StaminaData(Request request) { return Response.Json(StaminaNow(CallerState(request))); }

		// POST player/avatar {avatarId}: one the player has unlocked (AvatarData's "unlock_level" reached, or its
		// "unlock_stage_id" won with rank 3; "NONE" for neither).
		[Route("POST", "player/avatar")]
		Response SetAvatar(Request request)
		{
			var info = Info(CallerState(request));
			string avatarId = Text(request, "avatarId");
			var path = Path.Combine(DataPath, "bundles", "gameData", "AvatarData.json");
			var avatars = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(path));
			if (avatarId == null || !avatars.TryGetValue(avatarId, out var row)) return Response.Error("SRVERR_INVALID", "Unknown avatarId " + avatarId);
			var avatar = (Dictionary<string, object>)row;
			if (avatar["unlock_level"].ToString() != "NONE" && LevelOfExp(Convert.ToInt32(info["exp"])) < Convert.ToInt32(avatar["unlock_level"])
				|| avatar["unlock_stage_id"].ToString() != "NONE" && StageRank(Caller(request), (string)avatar["unlock_stage_id"]) < 3)
				return Response.Error("SRVERR_INVALID", "Avatar locked");
			info["avatarId"] = avatarId;
			return Response.Json(info);
		}

		// POST player/name {name}: renames the player.
		[Route("POST", "player/name")]
		Response Rename(Request request)
		{
			var info = Info(CallerState(request));
			string name = Text(request, "name");
			if (string.IsNullOrWhiteSpace(name)) return Response.Error("SRVERR_INVALID", "Missing name");
			info["name"] = name;
			return Response.Json(info);
		}

		// ----- daily bonus -----

		// GET player/bonus: the daily bonus record when days wait to be redeemed, else an empty answer.
		[Route("GET", "player/bonus")]
		Response DailyBonus(Request request)
		{
			var account = Caller(request);
			if (account.RedeemedDays >= account.BonusDays) return Response.Text("\"\"");
			return Response.Json(new Dictionary<string, object> { { "bonusDays", account.BonusDays }, { "redeemedDays", account.RedeemedDays } });
		}

		// POST player/bonus: redeems the waiting days; each day gives PlayerData's "DailyBonus" row of that day (weeks of
		// days {type, value}, a part's value its part id; cycling). With no day waiting it is refused.
		[Route("POST", "player/bonus")]
		Response RedeemDailyBonus(Request request)
		{
			var player = Caller(request);
			if (player.RedeemedDays >= player.BonusDays) return Response.Error("SRVERR_INVALID", "Daily bonus already redeemed today");
			var table = ((List<object>)playerTable["DailyBonus"]).SelectMany(week => (List<object>)week).Cast<Dictionary<string, object>>().ToList();
			var items = new List<object>();
			for (; player.RedeemedDays < player.BonusDays; player.RedeemedDays++)
			{
				var row = (Dictionary<string, object>)DeepCopy(table[player.RedeemedDays % table.Count]);
				bool part = (string)row["type"] == "part";
				row["qty"] = part ? 1 : row["value"];
				if (part) row["id"] = row["value"];
				items.Add(Grant(player, row));
			}
			return Response.Json(items);
		}

		// Gives a reward ({type, qty[, id]}) and answers it as the game reads it (a part's new item in "data"); the
		// economy gives the others (GrantMore).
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
					AddQuantity(player.Materials, "matId", (string)reward["id"], qty);
					break;
				case "part":
					reward["data"] = NewPart(player.State, (string)reward["id"]);
					break;
				default: GrantMore(player, type, reward, qty); break;
			}
			return reward;
		}

		// ----- mail -----

		// Puts a message ({msgType, payload}) in a player's mailbox.
		public Dictionary<string, object> MailTo(Player account, string msgType, Dictionary<string, object> payload, TimeSpan lifetime)
		{
			lock (gate)
			{
				var mail = new Dictionary<string, object> {
					{ "msgId", "msg" + (nextMessageNumber++).ToString("D6") }, { "msgType", msgType }, { "payload", payload }, { "flags", 0 },
					{ "created", Stamp(DateTime.UtcNow) }, { "expires", DateTime.UtcNow.Add(lifetime).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) } };
				account.Mail.Add(mail);
				return mail;
			}
		}

		// GET mail: the player's messages that have not expired.
		[Route("GET", "mail")]
		Response MailList(Request request)
		{
			var account = Caller(request);
			account.Mail.RemoveAll(m => DateTime.Parse((string)((Dictionary<string, object>)m)["expires"], CultureInfo.InvariantCulture) < DateTime.UtcNow);
			return Response.Json(account.Mail);
		}

		// POST mail {action: read|delete|redeem, msgIds}: redeem gives the rewards in the messages' payloads.
		[Route("POST", "mail")]
		Response MailAction(Request request)
		{
			var account = Caller(request);
			var state = CallerState(request);
			string action = Text(request, "action");
			var ids = request.Json.TryGetValue("msgIds", out var l) && l is List<object> list ? list.Select(Convert.ToString).ToList() : new List<string>();
			var mails = account.Mail.Cast<Dictionary<string, object>>().Where(m => ids.Contains((string)m["msgId"])).ToList();
			if (mails.Count != ids.Count) return Response.Error("SRVERR_NOTFOUND", "Message not found");
			switch (action)
			{
				case "read":
					foreach (var m in mails) m["flags"] = Convert.ToInt32(m["flags"]) | 1;
					return Response.Json(new Dictionary<string, object> { { "msgIds", ids } });
				case "delete":
					foreach (var m in mails) account.Mail.Remove(m);
					return Response.Json(new Dictionary<string, object> { { "msgIds", ids } });
				case "redeem":
					if (mails.Any(m => (Convert.ToInt32(m["flags"]) & 2) != 0)) return Response.Error("SRVERR_INVALID", "Message already redeemed");
					var rewards = new List<object>();
					foreach (var m in mails)
					{
						var payload = (Dictionary<string, object>)m["payload"];
						if (payload.TryGetValue("rewards", out var r) && r is List<object> items)
							foreach (Dictionary<string, object> item in items) rewards.Add(Grant(account, (Dictionary<string, object>)DeepCopy(item)));
						m["flags"] = Convert.ToInt32(m["flags"]) | 3;
					}
					return Response.Json(new Dictionary<string, object> { { "info", Info(state) }, { "stamina", StaminaNow(state) }, { "rewards", rewards } });
			}
			return Response.Error("SRVERR_INVALID", "Unknown action " + action);
		}

		// ----- events -----

		// GET events[/story|/race]: the running events (an ended one is left out), each with its stages in order: the story is ActData's acts,
		// the race events EventData's acts; the whole list adds the ranked ones (Pvp.cs).
		[Route("GET", "events")]
		Response Events(Request request) { return Response.Json(EventList(null)); }

		[Route("GET", "events/{type}")]
		Response EventsOfType(Request request) { return Response.Json(EventList(request.Params["type"])); }

		// When the story and race events run: from the server's start for a week, unless a test sets an event's end.
		readonly DateTime eventsStart = DateTime.UtcNow;
		public readonly Dictionary<string, DateTime> EventEnds = new Dictionary<string, DateTime>();
		DateTime EventEnd(string eventId) { return EventEnds.TryGetValue(eventId, out var end) ? end : eventsStart.AddDays(7); }

		List<object> EventList(string type)
		{
			var events = new List<object>();
			foreach (var source in new[] { new[] { "story", "ActData.json" }, new[] { "race", "EventData.json" } })
			{
				if (type != null && type != source[0]) continue;
				var path = Path.Combine(DataPath, "bundles", "stageData", source[1]);
				if (!File.Exists(path)) continue;
				var stages = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(path));
				foreach (var act in stages.Values.Cast<Dictionary<string, object>>().GroupBy(s => (string)s["act_id"]).Where(a => EventEnd(a.Key) > DateTime.UtcNow))
					events.Add(new Dictionary<string, object> {
						{ "eventId", act.Key }, { "type", source[0] }, { "startDate", Stamp(eventsStart) }, { "endDate", Stamp(EventEnd(act.Key)) },
						{ "stages", act.Select(s => (object)StageActivation(source[0], stages.Values.Cast<Dictionary<string, object>>().ToList(), s)).ToList() } });
			}
			if (type == null) events.AddRange(RankedEventList(null));
			return events;
		}

		// A stage as its event lists it: its cost in Stamina (EventKey for a race event), its rewards (one group: the stage's
		// coins and exp), and, in the story, the stage before it in the story's table as the one to clear first.
		static Dictionary<string, object> StageActivation(string type, List<Dictionary<string, object>> table, Dictionary<string, object> stage)
		{
			var activation = new Dictionary<string, object> { { "stageId", stage["stage_id"] }, { "cost", stage["stam_value"] }, { "costType", type == "story" ? "Stamina" : "EventKey" },
				{ "rewards", new List<object> { new List<object> {
					new Dictionary<string, object> { { "rewardType", "coins" }, { "qty", stage["coins"] } }, new Dictionary<string, object> { { "rewardType", "exp" }, { "qty", stage["exp"] } } } } } };
			int index = table.IndexOf(stage);
			if (type == "story" && index > 0) activation["prereqId"] = table[index - 1]["stage_id"];
			return activation;
		}

		// GET player/events?q=id,id: the player's records in those events: eventId -> stageId -> {rank}.
		[Route("GET", "player/events")]
		Response EventProgress(Request request)
		{
			var account = Caller(request);
			var answer = new Dictionary<string, object>();
			string q = request.Query.TryGetValue("q", out var v) ? v : "";
			foreach (var id in q.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				answer[id] = account.Progress.TryGetValue(id, out var records) ? records : new Dictionary<string, object>();
			return Response.Json(answer);
		}
	}
}
