// Stand-in for the game server's social service: players' public profiles (search by friend code, random players),
// friend requests (send, accept, refuse or withdraw), friend lists (gift points, remove), the ranked events' leaderboards
// (race/ranked/{event}/board) and the teams' REST views (team/{id}, its ranking, the ranking table).
// Accounts are the server's signed-up players (Accounts); a friendship and a request are stored once and show on both
// players' lists. A player's friend limit is their info's friendLimit (their level's, from PlayerData's PlayerLevel table).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServer
{
	// A player's PvP record: ranking points, the ranked races won and lost, and so the number run.
	public sealed class PvpRecord
	{
		public int RankingPts;
		public int Wins, Losses;
		public int Total { get { return Wins + Losses; } }
	}

	public partial class Server
	{
		sealed class Friendship
		{
			public string A, B;
			public DateTime AddTime;
			// When each side last sent the other a gift, by the sender's id.
			public readonly Dictionary<string, DateTime> GiftTime = new Dictionary<string, DateTime>();
			public string Other(string id) { return A == id ? B : A; }
		}

		sealed class FriendRequest
		{
			public string Id, From, To;
		}

		readonly List<Friendship> friendships = new List<Friendship>();
		readonly List<FriendRequest> friendRequests = new List<FriendRequest>();
		int nextRequestId = 1;
		// Accounts' PvP records by player id (none: no ranked race yet).
		public readonly Dictionary<string, PvpRecord> PvpRecords = new Dictionary<string, PvpRecord>();
		// When each player was last seen calling the server's social side, by player id.
		readonly Dictionary<string, DateTime> lastSeen = new Dictionary<string, DateTime>();
		// The most players social/random lists.
		public int RandomPlayerCount = 10;
		// The gift points a gift gives its receiver.
		public int GiftPointsPerGift = 1;

		static string SocialTime(DateTime t) { return t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }

		// Makes two players friends since the time given, as if one had accepted the other's request then.
		public void Befriend(string a, string b, DateTime since)
		{
			lock (gate) friendships.Add(new Friendship { A = a, B = b, AddTime = since });
		}

		Dictionary<string, object> InfoOf(Account a) { return Info(PlayerStates[a.Id]); }

		int FriendLimit(Account p) { return Convert.ToInt32(InfoOf(p)["friendLimit"]); }

		// The players that are friends of a player, by id.
		public List<string> FriendsOf(string id)
		{
			lock (gate) return friendships.Where(f => f.A == id || f.B == id).Select(f => f.Other(id)).ToList();
		}

		Account ByFriendCode(string code) { return Accounts.Values.FirstOrDefault(p => p.FriendCode == code); }

		PvpRecord Pvp(Account p)
		{
			PvpRecord record;
			return PvpRecords.TryGetValue(p.Id, out record) ? record : new PvpRecord();
		}

		DateTime LastSeen(Account p)
		{
			DateTime seen;
			return lastSeen.TryGetValue(p.Id, out seen) ? seen : p.LastPlayDay;
		}

		// The caller, seen now.
		Account Seen(Request request)
		{
			lastSeen[request.PlayerId] = DateTime.UtcNow;
			return Accounts[request.PlayerId];
		}

		// The player's main car, as the garage holds it.
		Dictionary<string, object> MainCar(Account p)
		{
			var car = Cars(PlayerStates[p.Id]).Cast<Dictionary<string, object>>().FirstOrDefault(c => Equals(c["carId"], InfoOf(p)["carId"]));
			return car != null ? new Dictionary<string, object>(car) : new Dictionary<string, object>();
		}

		// A player as others see them.
		Dictionary<string, object> PublicProfile(Account p)
		{
			KeepTeamId(p);
			int exp = Convert.ToInt32(InfoOf(p)["exp"]);
			var pvp = Pvp(p);
			var profile = new Dictionary<string, object> {
				{ "id", p.Id }, { "playerId", p.Id }, { "friendCode", p.FriendCode }, { "name", InfoOf(p)["name"] }, { "avatarId", InfoOf(p)["avatarId"] },
				{ "exp", exp }, { "level", LevelOfExp(exp) }, { "lastLogin", SocialTime(LastSeen(p)) }, { "car", MainCar(p) },
				{ "rankingPts", pvp.RankingPts }, { "total", pvp.Total } };
			if (InfoOf(p).ContainsKey("teamId")) profile["teamId"] = InfoOf(p)["teamId"];
			if (p.FacebookId != null) profile["otherIds"] = new List<object> { new Dictionary<string, object> { { "identity", p.FacebookId } } };
			return profile;
		}

		// GET players/{friendCode}: another player's profile.
		[Route("GET", "players/{friendCode}")]
		Response PlayerInfo(Request request)
		{
			Seen(request);
			var p = ByFriendCode(request.Params["friendCode"]);
			if (p == null) return Response.Error("SRVERR_IDNOTFOUND", "No player with friend code " + request.Params["friendCode"], 404);
			return Response.Json(PublicProfile(p));
		}

		// GET social/random: players who are neither the caller, their friends, nor in a request with them.
		[Route("GET", "social/random")]
		Response RandomPlayers(Request request)
		{
			var me = Seen(request).Id;
			var taken = new HashSet<string>(FriendsOf(me)) { me };
			foreach (var r in friendRequests.Where(r => r.From == me || r.To == me)) { taken.Add(r.From); taken.Add(r.To); }
			var others = Accounts.Values.Where(p => !taken.Contains(p.Id)).OrderByDescending(LastSeen).Take(RandomPlayerCount);
			return Response.Json(others.Select(p => (object)PublicProfile(p)).ToList());
		}

		// GET social/friends: the caller's friends, each with when they became friends and when the caller last gifted them.
		[Route("GET", "social/friends")]
		Response ListFriends(Request request)
		{
			var me = Seen(request).Id;
			var list = new List<object>();
			foreach (var f in friendships.Where(f => f.A == me || f.B == me))
			{
				Account other;
				if (!Accounts.TryGetValue(f.Other(me), out other)) continue;
				DateTime gift;
				list.Add(new Dictionary<string, object> {
					{ "friendId", other.Id }, { "profile", PublicProfile(other) }, { "addTime", SocialTime(f.AddTime) },
					{ "giftTime", SocialTime(f.GiftTime.TryGetValue(me, out gift) ? gift : DateTime.MinValue) } });
			}
			return Response.Json(list);
		}

		Friendship FriendshipOf(string me, string other)
		{
			return friendships.FirstOrDefault(f => (f.A == me && f.B == other) || (f.A == other && f.B == me));
		}

		// POST social/friends/{friendId}: sends a friend gift points, once a day.
		[Route("POST", "social/friends/{friendId}")]
		Response SendGift(Request request)
		{
			var f = FriendshipOf(request.PlayerId, request.Params["friendId"]);
			if (f == null) return Response.Error("SRVERR_NOTFOUND", "Not a friend: " + request.Params["friendId"], 404);
			DateTime last;
			if (f.GiftTime.TryGetValue(request.PlayerId, out last) && DateTime.UtcNow < last.AddDays(1))
				return Response.Error("SRVERR_INVALID", "Not eligible for a gift until " + SocialTime(last.AddDays(1)));
			f.GiftTime[request.PlayerId] = DateTime.UtcNow;
			var friend = Accounts[request.Params["friendId"]];
			InfoOf(friend)["giftPoints"] = Convert.ToInt32(InfoOf(friend)["giftPoints"]) + GiftPointsPerGift;
			return Response.Json(new Dictionary<string, object> { { "friendId", request.Params["friendId"] }, { "giftTime", SocialTime(f.GiftTime[request.PlayerId]) } });
		}

		// DELETE social/friends/{friendId}: ends the friendship, for both players.
		[Route("DELETE", "social/friends/{friendId}")]
		Response DeleteFriend(Request request)
		{
			var f = FriendshipOf(request.PlayerId, request.Params["friendId"]);
			if (f == null) return Response.Error("SRVERR_NOTFOUND", "Not a friend: " + request.Params["friendId"], 404);
			friendships.Remove(f);
			return Response.Json(new Dictionary<string, object> { { "friendId", request.Params["friendId"] }, { "friends", FriendsOf(request.PlayerId).Count } });
		}

		// GET social/requests: {sent: [...], received: [...]}, each {requestId, profile} with the other player's profile.
		[Route("GET", "social/requests")]
		Response ListRequests(Request request)
		{
			var me = Seen(request).Id;
			Func<FriendRequest, string, object> item = (r, other) => new Dictionary<string, object> {
				{ "requestId", r.Id }, { "profile", PublicProfile(Accounts[other]) } };
			return Response.Json(new Dictionary<string, object> {
				{ "sent", friendRequests.Where(r => r.From == me && Accounts.ContainsKey(r.To)).Select(r => item(r, r.To)).ToList() },
				{ "received", friendRequests.Where(r => r.To == me && Accounts.ContainsKey(r.From)).Select(r => item(r, r.From)).ToList() } });
		}

		Response FriendLimitReached(Account p)
		{
			return Response.Error("SRVERR_FRIENDLIMIT", InfoOf(p)["name"] + "'s friend list is full (" + FriendLimit(p) + ")");
		}

		// POST social/requests {friendCode}: asks that player to be friends. A request they already sent the caller
		// is accepted instead.
		[Route("POST", "social/requests")]
		Response SendFriendRequest(Request request)
		{
			var me = Seen(request);
			object code;
			request.Json.TryGetValue("friendCode", out code);
			var other = ByFriendCode(code as string ?? "");
			if (other == null) return Response.Error("SRVERR_IDNOTFOUND", "No player with friend code " + code, 404);
			if (other.Id == me.Id) return Response.Error("SRVERR_INVALID", "Cannot befriend oneself");
			if (FriendshipOf(me.Id, other.Id) != null) return Response.Error("SRVERR_DUPID", "Already friends");
			if (friendRequests.Any(r => r.From == me.Id && r.To == other.Id)) return Response.Error("SRVERR_DUPID", "Request already sent");
			var theirs = friendRequests.FirstOrDefault(r => r.From == other.Id && r.To == me.Id);
			if (theirs != null) return Accept(theirs);
			if (FriendsOf(me.Id).Count >= FriendLimit(me)) return FriendLimitReached(me);
			var made = new FriendRequest { Id = (nextRequestId++).ToString(), From = me.Id, To = other.Id };
			friendRequests.Add(made);
			return Response.Json(new Dictionary<string, object> { { "requestId", made.Id }, { "profile", PublicProfile(other) } });
		}

		FriendRequest RequestFor(Request request)
		{
			return friendRequests.FirstOrDefault(r => r.Id == request.Params["requestId"] && (r.From == request.PlayerId || r.To == request.PlayerId));
		}

		Response Accept(FriendRequest r)
		{
			foreach (var side in new[] { Accounts[r.To], Accounts[r.From] })
				if (FriendsOf(side.Id).Count >= FriendLimit(side)) return FriendLimitReached(side);
			friendRequests.RemoveAll(x => (x.From == r.From && x.To == r.To) || (x.From == r.To && x.To == r.From));
			var f = new Friendship { A = r.From, B = r.To, AddTime = DateTime.UtcNow };
			friendships.Add(f);
			return Response.Json(new Dictionary<string, object> { { "requestId", r.Id }, { "addTime", SocialTime(f.AddTime) } });
		}

		// POST social/requests/{requestId}: the receiver accepts; both players become friends if both lists have room.
		[Route("POST", "social/requests/{requestId}")]
		Response AcceptFriendRequest(Request request)
		{
			var r = RequestFor(request);
			if (r == null || r.To != request.PlayerId) return Response.Error("SRVERR_NOTFOUND", "No such request: " + request.Params["requestId"], 404);
			return Accept(r);
		}

		// DELETE social/requests/{requestId}: the receiver refuses it, or the sender withdraws it.
		[Route("DELETE", "social/requests/{requestId}")]
		Response RejectFriendRequest(Request request)
		{
			var r = RequestFor(request);
			if (r == null) return Response.Error("SRVERR_NOTFOUND", "No such request: " + request.Params["requestId"], 404);
			friendRequests.Remove(r);
			return Response.Json(new Dictionary<string, object> { { "requestId", r.Id } });
		}

		// The PvP ranking: every player with races, by ranking points (then fewer races).
		List<Account> PvpRanked()
		{
			return Accounts.Values.Where(p => Pvp(p).Total > 0).OrderByDescending(p => Pvp(p).RankingPts).ThenBy(p => Pvp(p).Total).ThenBy(p => p.Id).ToList();
		}

		// A ranked event's leaderboard (PvP's ranking, or the time attack's by best time), ranked from 1: each row the
		// player's profile with their own ranking in the event (rank, the ranked players' count, points or best time, wins
		// and losses), and the profile as its info.
		List<Dictionary<string, object>> Leaderboard(RankedEvent e)
		{
			return Ranked(e).Select(id => {
				var row = PublicProfile(Accounts[id]);
				foreach (var r in Ranking(e, id)) row[r.Key] = r.Value;
				row["info"] = PublicProfile(Accounts[id]);
				return row;
			}).ToList();
		}

		// The leaderboard of the request's event, or null (error: not found).
		List<Dictionary<string, object>> RequestedBoard(Request request, out Response error)
		{
			error = RankedEvents.TryGetValue(request.Params["eventId"], out var e) ? null : NotFound("Event " + request.Params["eventId"]);
			return e == null ? null : Leaderboard(e);
		}

		// GET race/ranked/{eventId}/board: the event's leaderboard.
		[Route("GET", "race/ranked/{eventId}/board")]
		Response RankedBoard(Request request)
		{
			var board = RequestedBoard(request, out var error);
			return board == null ? error : Response.Json(board.Cast<object>().ToList());
		}

		// POST race/ranked/{eventId}/board [ids]: the records of the players named (friend codes or ids), with their ranks.
		[Route("POST", "race/ranked/{eventId}/board")]
		Response RankRecords(Request request)
		{
			var asked = MiniJSON.Json.Deserialize(request.Body) as List<object> ?? new List<object>();
			var names = new HashSet<string>(asked.Select(a => a as string));
			var board = RequestedBoard(request, out var error);
			return board == null ? error : Response.Json(board.Where(r => names.Contains((string)r["playerId"]) || names.Contains((string)r["friendCode"])).Cast<object>().ToList());
		}

		// ----- teams -----

		// The teams' RPC server stand-in, whose state the team routes show; the host or a test starts it (TeamServerFor).
		public RpcServer.TeamServer Teams;

		// A team server whose sessions are this server's: a session secret names a player, seen through their profile.
		// On the team channel a player goes by their friend code (TeamController and the popups compare ids with it).
		// A new team costs its maker what the game's data names (SystemData's LevelLock CreateTeam).
		public RpcServer.TeamServer TeamServerFor()
		{
			Teams = new RpcServer.TeamServer(TeamPlayer) { PayForTeam = PayForTeam };
			return Teams;
		}

		bool PayForTeam(RpcServer.Player player)
		{
			var cost = (Dictionary<string, object>)((Dictionary<string, object>)ReadGameData("SystemData.json")["LevelLock"])["CreateTeam"];
			lock (gate) return Pay(PlayerStates[ByFriendCode(player.Id).Id], (string)cost["currency"], Convert.ToInt32(cost["cost"]));
		}

		RpcServer.Player TeamPlayer(string secret)
		{
			lock (gate)
			{
				string id;
				Account p;
				if (!Sessions.TryGetValue(secret, out id) || !Accounts.TryGetValue(id, out p)) return null;
				var pvp = Pvp(p);
				return new RpcServer.Player { Id = p.FriendCode, Name = (string)InfoOf(p)["name"], AvatarId = (string)InfoOf(p)["avatarId"], FbId = p.FacebookId ?? "",
					Exp = Convert.ToInt32(InfoOf(p)["exp"]), RankingPts = pvp.RankingPts, Total = pvp.Total,
					Rank = PvpRanked().IndexOf(p) + 1,
					Car = MiniJSON.Json.Serialize(MainCar(p)) };
			}
		}

		// The player's record names the team they are a member of, as the team server has it.
		void KeepTeamId(Account p)
		{
			string teamId = Teams == null ? null : Teams.TeamIdOf(p.FriendCode);
			if (teamId != null) InfoOf(p)["teamId"] = teamId;
			else InfoOf(p).Remove("teamId");
		}

		// GET team/{teamId}: the team's record with its members.
		[Route("GET", "team/{teamId}")]
		Response TeamInfo(Request request)
		{
			var team = Teams == null ? null : Teams.TeamView(request.Params["teamId"]);
			if (team == null) return Response.Error("SRVERR_NOTFOUND", "No team " + request.Params["teamId"], 404);
			return Response.Json(team);
		}

		// GET team/{teamId}/ranking: the team's row of the ranking table, as a list (empty for a team not ranked).
		[Route("GET", "team/{teamId}/ranking")]
		Response TeamRanking(Request request)
		{
			return Response.Json(Teams == null ? new List<object>() : Teams.RankingView(request.Params["teamId"]).Cast<object>().ToList());
		}

		// GET team/rankings: every team by its members' ranking points.
		[Route("GET", "team/rankings")]
		Response TeamRankingTable(Request request)
		{
			return Response.Json(Teams == null ? new List<object>() : Teams.RankingView().Cast<object>().ToList());
		}
	}
}
