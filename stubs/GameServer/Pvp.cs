// Stand-in for the game server's ranked races (PvP and time attack): the running ranked events (the events list's
// "pvp" and "ta" entries, each on a stage of PvpData with an end date and a badge table), the register (a PvP session of
// numRaces races against up to two other players' main cars, or a time-attack entry bought with the join cost), the
// race (a PvP race uses a race of the session; a time-attack run costs the stage's stamina) and its finish: a PvP win
// gives ranking points and coins and a loss takes points, into the player's PvpRecord; a time-attack run keeps the
// player's best time (in ms) and ranks the players by it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	// A ranked event as the server runs it.
	public sealed class RankedEvent
	{
		public string Id, Type, StageId;
		public DateTime EndDate;
		// PvP: the races of one register and the points a win gives (a loss takes half); time attack: the run's cost
		// in stamina and the entry's cost in currency.
		public int NumRaces = 10, WinPoints = 20, WinCoins = 100;
		public string RaceCostType = "Stamina", JoinCostType = "coins";
		public int RaceCost = 1, JoinCost = 500;
	}

	public partial class Server
	{
		sealed class RankedSession { public string EventId; public DateTime StartTime; public int RacesLeft; public List<string> Opponents; }
		sealed class RankedRace { public string PlayerId, EventId; }
		sealed class TimeRecord { public int Best = int.MaxValue, Wins, Losses; }

		// The running ranked events by id; a test may move an end date.
		public readonly Dictionary<string, RankedEvent> RankedEvents = new Dictionary<string, RankedEvent>();
		// Open registers by "eventId/playerId", open races by race id, time-attack bests by "eventId/playerId".
		readonly Dictionary<string, RankedSession> rankedSessions = new Dictionary<string, RankedSession>();
		readonly Dictionary<string, RankedRace> rankedRaces = new Dictionary<string, RankedRace>();
		readonly Dictionary<string, TimeRecord> timeRecords = new Dictionary<string, TimeRecord>();

		void InitPvp()
		{
			RankedEvents["pvp_s1"] = new RankedEvent { Id = "pvp_s1", Type = "pvp", StageId = "pvp_001", EndDate = DateTime.UtcNow.AddDays(7) };
			RankedEvents["ta_s1"] = new RankedEvent { Id = "ta_s1", Type = "ta", StageId = "ta_001", EndDate = DateTime.UtcNow.AddDays(7) };
		}

		// The badge table, worst badge first as the game expects it (it reverses the list and reads it by badge): the top
		// ten by place, then ranges of places, then "nothing" (no points yet; the game shows its points from it).
		static List<object> BadgeTable(string prefix, int[] ranges)
		{
			var rows = new List<object>();
			for (int i = 1; i <= 10; i++) rows.Add(Badge(prefix + i, "rank", i, i));
			for (int i = 0; i + 1 < ranges.Length; i++) rows.Add(Badge(prefix + (ranges[i] + 1) + "_" + ranges[i + 1], "rankrange", ranges[i] + 1, ranges[i + 1] + 1));
			rows.Add(Badge("nothing", "points", 0, 1));
			rows.Reverse();
			return rows;
		}

		// A badge with its season-end reward: the top places gems by place, the ranges coins by their best place, none for no points.
		static Dictionary<string, object> Badge(string name, string type, int lo, int hi)
		{
			var reward = new List<object>();
			if (type == "rank") reward.Add(new Dictionary<string, object> { { "type", "gems" }, { "qty", 110 - 10 * lo } });
			else if (type == "rankrange") reward.Add(new Dictionary<string, object> { { "type", "coins" }, { "qty", Math.Max(100, 50000 / lo) } });
			return new Dictionary<string, object> { { "name", name }, { "type", type }, { "lo", lo }, { "hi", hi }, { "rankReward", reward } };
		}

		// The events list's entries of the ranked events of a type ("pvp", "ta"; null for all).
		List<object> RankedEventList(string type)
		{
			var list = new List<object>();
			foreach (var e in RankedEvents.Values.Where(e => (type == null || type == e.Type) && e.EndDate > DateTime.UtcNow))
			{
				var data = new Dictionary<string, object> { { "stageId", e.StageId }, { "numRaces", e.NumRaces },
					{ "ranks", e.Type == "pvp" ? BadgeTable("p", new[] { 10, 20, 50, 100, 150, 200, 500, 1000, 2000, 4000, 99999 }) : BadgeTable("ta", new[] { 10, 20, 50, 100, 150, 200, 500, 1000, 2000, 4000, 99999 }) },
					{ "teamRanks", BadgeTable("t", new[] { 10, 20, 50, 100, 150, 200, 99999 }) },
					{ "costType", e.JoinCostType }, { "cost", e.JoinCost } };
				list.Add(new Dictionary<string, object> { { "eventId", e.Id }, { "type", e.Type }, { "endDate", Stamp(e.EndDate) }, { "eventData", data },
					{ "stages", new List<object> { new Dictionary<string, object> { { "stageId", e.StageId }, { "costType", e.RaceCostType }, { "cost", e.RaceCost } } } } });
			}
			return list;
		}

		[Route("GET", "events/pvp")]
		Response PvpEvents(Request request) { lock (gate) return Response.Json(RankedEventList("pvp")); }

		[Route("GET", "events/ta")]
		Response TimeAttackEvents(Request request) { lock (gate) return Response.Json(RankedEventList("ta")); }

		// A running event, or the error the game shows.
		RankedEvent OpenEvent(Request request, out Response error)
		{
			RankedEvent e;
			error = null;
			if (!RankedEvents.TryGetValue(request.Params["eventId"], out e)) error = Response.Error("SRVERR_NOTFOUND", "No event " + request.Params["eventId"], 404);
			else if (e.EndDate <= DateTime.UtcNow) { error = Response.Error("SRVERR_EVENTENDED", "The event " + e.Id + " has ended"); e = null; }
			return e;
		}

		// The ids of the players ranked in an event, best first: PvP's ranking, or the time attack's by best time.
		List<string> Ranked(RankedEvent e)
		{
			return e.Type == "pvp"
				? PvpRanked().Select(p => p.Id).ToList()
				: timeRecords.Where(t => t.Key.StartsWith(e.Id + "/")).OrderBy(t => t.Value.Best).Select(t => t.Key.Substring(e.Id.Length + 1)).ToList();
		}

		// The player's ranking in an event: {rank, total, eventId, playerId, name, rankingPts, wins, losses} (rank -1: unranked).
		Dictionary<string, object> Ranking(RankedEvent e, string playerId)
		{
			var board = Ranked(e);
			var pvp = Pvp(Accounts[playerId]);
			timeRecords.TryGetValue(e.Id + "/" + playerId, out var time);
			int rank = board.IndexOf(playerId);
			return new Dictionary<string, object> { { "rank", rank < 0 ? -1 : rank + 1 }, { "total", board.Count }, { "eventId", e.Id }, { "playerId", playerId },
				{ "name", InfoOf(Accounts[playerId])["name"] }, { "rankingPts", e.Type == "pvp" ? pvp.RankingPts : (time == null ? 0 : time.Best) },
				{ "wins", e.Type == "pvp" ? pvp.Wins : (time == null ? 0 : time.Wins) }, { "losses", e.Type == "pvp" ? pvp.Losses : (time == null ? 0 : time.Losses) } };
		}

		// The register as the game reads it: {eventId, playerId, startTime, racesLeft, opponents [{info, friendCode, car, rank}]}.
		Dictionary<string, object> Register(RankedEvent e, string playerId, RankedSession s)
		{
			var answer = new Dictionary<string, object> { { "eventId", e.Id }, { "playerId", playerId }, { "startTime", Stamp(s.StartTime) }, { "racesLeft", s.RacesLeft } };
			if (e.Type == "pvp")
				answer["opponents"] = s.Opponents.Select(id => (object)new Dictionary<string, object> {
					{ "info", PublicProfile(Accounts[id]) }, { "friendCode", Accounts[id].FriendCode }, { "car", MainCar(Accounts[id]) }, { "rank", Ranking(e, id) } }).ToList();
			return answer;
		}

		// GET race/ranked/{eventId}/register: the player's open register (PvP: within ticket_time of its start).
		[Route("GET", "race/ranked/{eventId}/register")]
		Response RankedRegister(Request request)
		{
			lock (gate)
			{
				RankedSession s;
				var e = OpenEvent(request, out var error);
				if (e == null) return error;
				if (!rankedSessions.TryGetValue(e.Id + "/" + request.PlayerId, out s) || (e.Type == "pvp" && (s.RacesLeft <= 0 || s.StartTime.AddSeconds(TicketTime()) <= DateTime.UtcNow)))
					return Response.Error("SRVERR_NOTFOUND", "Tournament Record Not Found.", 404);
				return Response.Json(Register(e, request.PlayerId, s));
			}
		}

		int TicketTime()
		{
			var pvp = (Dictionary<string, object>)MiniJSON.Json.Deserialize(System.IO.File.ReadAllText(System.IO.Path.Combine(DataPath, "bundles", "stageData", "PvpData.json")));
			return Convert.ToInt32(((Dictionary<string, object>)((Dictionary<string, object>)pvp["setting"])["DEFAULT"])["ticket_time"]);
		}

		// POST race/ranked/{eventId}/register: PvP takes a PVCTicket and draws up to two other players with a main car;
		// time attack takes the join cost from the player's currency.
		[Route("POST", "race/ranked/{eventId}/register")]
		Response RegisterRanked(Request request)
		{
			lock (gate)
			{
				var e = OpenEvent(request, out var error);
				if (e == null) return error;
				var state = CallerState(request);
				var info = (Dictionary<string, object>)state["info"];
				var s = new RankedSession { EventId = e.Id, StartTime = DateTime.UtcNow, RacesLeft = e.NumRaces, Opponents = new List<string>() };
				if (e.Type == "pvp")
				{
					var stamina = StaminaNow(state);
					var ticket = (Dictionary<string, object>)stamina["PVCTicket"];
					int qty = Convert.ToInt32(ticket["qty"]);
					if (qty < 1) return Response.Error("SRVERR_NOSTAMINA", "No PVCTicket left");
					if (qty >= Convert.ToInt32(ticket["max"])) ticket["lastUpdate"] = Stamp(DateTime.UtcNow);
					ticket["qty"] = qty - 1;
					s.Opponents = Accounts.Values.Where(a => a.Id != request.PlayerId && MainCar(a).Count > 0).OrderBy(a => random.Next()).Take(2).Select(a => a.Id).ToList();
				}
				else
				{
					int money = Convert.ToInt32(info[e.JoinCostType]);
					if (money < e.JoinCost) return Response.Error("SRVERR_NOTENOUGHMONEY", "Not enough " + e.JoinCostType + ": " + money + " of " + e.JoinCost);
					info[e.JoinCostType] = money - e.JoinCost;
				}
				rankedSessions[e.Id + "/" + request.PlayerId] = s;
				var answer = Register(e, request.PlayerId, s);
				answer["info"] = info;
				return Response.Json(answer);
			}
		}

		// POST race/ranked/{eventId}/race: a race of the register (PvP), or a run for the stage's stamina (time attack).
		[Route("POST", "race/ranked/{eventId}/race")]
		Response StartRanked(Request request)
		{
			lock (gate)
			{
				RankedSession s;
				var e = OpenEvent(request, out var error);
				if (e == null) return error;
				if (!rankedSessions.TryGetValue(e.Id + "/" + request.PlayerId, out s) || (e.Type == "pvp" && s.RacesLeft <= 0))
					return Response.Error("SRVERR_NOTFOUND", "Tournament Record Not Found.", 404);
				var stamina = StaminaNow(CallerState(request));
				if (e.Type == "pvp") s.RacesLeft--;
				else
				{
					var ticket = (Dictionary<string, object>)stamina[e.RaceCostType];
					int qty = Convert.ToInt32(ticket["qty"]);
					if (qty < e.RaceCost) return Response.Error("SRVERR_NOSTAMINA", "Not enough " + e.RaceCostType + ": " + qty + " of " + e.RaceCost);
					if (qty >= Convert.ToInt32(ticket["max"])) ticket["lastUpdate"] = Stamp(DateTime.UtcNow);
					ticket["qty"] = qty - e.RaceCost;
				}
				var raceId = "r" + (nextRaceNumber++);
				rankedRaces[raceId] = new RankedRace { PlayerId = request.PlayerId, EventId = e.Id };
				return Response.Json(new Dictionary<string, object> { { "raceId", raceId }, { "stamina", stamina } });
			}
		}

		// POST race/ranked/{eventId}/race/{raceId} {rank (the stars), pos (the place), data (the race's JSON)}, each finish of the
		// race (the game's Repeat races again on the same race): PvP: a win
		// (first place) gives WinPoints and WinCoins, a loss takes half the points (not below 0); time attack: the run's
		// time in ms (data's "time") is kept when best, for a finished run only (rank above 0: a run that left the track has none).
		[Route("POST", "race/ranked/{eventId}/race/{raceId}")]
		Response FinishRanked(Request request)
		{
			lock (gate)
			{
				RankedRace race;
				if (!rankedRaces.TryGetValue(request.Params["raceId"], out race) || race.PlayerId != request.PlayerId || race.EventId != request.Params["eventId"])
					return Response.Error("SRVERR_NOTFOUND", "No race " + request.Params["raceId"], 404);
				var e = RankedEvents[race.EventId];
				var info = (Dictionary<string, object>)CallerState(request)["info"];
				int pos = request.Json.TryGetValue("pos", out var p) ? Convert.ToInt32(p) : 0;
				int rank = request.Json.TryGetValue("rank", out var k) ? Convert.ToInt32(k) : 0;
				var data = request.Json.TryGetValue("data", out var d) && d is string ? MiniJSON.Json.Deserialize((string)d) as Dictionary<string, object> : null;
				int time = data != null && data.TryGetValue("time", out var t) ? Convert.ToInt32(t) : 0;
				var rewards = new List<object>();
				if (e.Type == "pvp")
				{
					PvpRecord record;
					if (!PvpRecords.TryGetValue(request.PlayerId, out record)) PvpRecords[request.PlayerId] = record = new PvpRecord();
					if (pos == 1)
					{
						record.Wins++;
						record.RankingPts += e.WinPoints;
						info["coins"] = Convert.ToInt32(info["coins"]) + e.WinCoins;
						rewards.Add(new Dictionary<string, object> { { "type", "coins" }, { "qty", e.WinCoins } });
					}
					else
					{
						record.Losses++;
						record.RankingPts = Math.Max(0, record.RankingPts - e.WinPoints / 2);
					}
				}
				else
				{
					TimeRecord best;
					if (!timeRecords.TryGetValue(e.Id + "/" + request.PlayerId, out best)) timeRecords[e.Id + "/" + request.PlayerId] = best = new TimeRecord();
					if (rank > 0 && time > 0 && time < best.Best) best.Best = time;
					best.Wins++;
				}
				return Response.Json(new Dictionary<string, object> { { "info", info }, { "stamina", StaminaNow(CallerState(request)) }, { "rewards", rewards }, { "ranking", Ranking(e, request.PlayerId) } });
			}
		}
	}
}
