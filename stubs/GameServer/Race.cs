// Stand-in for the game server's story and event races: a race starts on a stage of ActData (the story) or of an
// event's EventData act, costing the stage's "stam_value" of the player's Stamina tickets (EventKey tickets for an
// event), and finishes with the rank the game sends: a won race (rank > 0) gives the stage's exp and coins and keeps
// the stage's best rank in the player's progress of its act or event. The tutorial's races (a player's first stage races
// while their tutorial isn't done) give, won or not, the parts of BeginningData's "tutorialRewards", one entry a race.
using System;
using System.Collections.Generic;
using System.IO;

namespace GameServer
{
	public partial class Server
	{
		sealed class StageRace { public string PlayerId, StageId, Table; }

		readonly Dictionary<string, StageRace> stageRaces = new Dictionary<string, StageRace>();
		int nextRaceNumber = 1;

		// A stage of a stage table (ActData or EventData), or null.
		Dictionary<string, object> Stage(string table, string stageId)
		{
			var path = Path.Combine(DataPath, "bundles", "stageData", table + ".json");
			var stages = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(path));
			return stageId != null && stages.TryGetValue(stageId, out var stage) ? (Dictionary<string, object>)stage : null;
		}

		// Takes the stage's cost from the player's tickets of that kind and opens the race: its id and the tickets.
		Response StartStageRace(Request request, string table, Dictionary<string, object> stage, string ticketKind)
		{
			var stamina = StaminaNow(CallerState(request));
			var ticket = (Dictionary<string, object>)stamina[ticketKind];
			int cost = Convert.ToInt32(stage["stam_value"]), qty = Convert.ToInt32(ticket["qty"]);
			if (qty < cost) return Response.Error("SRVERR_NOSTAMINA", "Not enough " + ticketKind + ": " + qty + " of " + cost);
			if (qty >= Convert.ToInt32(ticket["max"])) ticket["lastUpdate"] = Stamp(DateTime.UtcNow);
			ticket["qty"] = qty - cost;
			var raceId = "r" + (nextRaceNumber++);
			stageRaces[raceId] = new StageRace { PlayerId = request.PlayerId, StageId = (string)stage["stage_id"], Table = table };
			return Response.Json(new Dictionary<string, object> { { "raceId", raceId }, { "stamina", stamina } });
		}

		// POST race/story {stageId}: a story race, for the stage's stamina.
		[Route("POST", "race/story")]
		Response StartStoryRace(Request request)
		{
			lock (gate)
			{
				var stage = Stage("ActData", Text(request, "stageId"));
				if (stage == null) return Response.Error("SRVERR_NOTFOUND", "No stage " + Text(request, "stageId"), 404);
				return StartStageRace(request, "ActData", stage, "Stamina");
			}
		}

		// POST race/events/{eventId} {stageId, level}: an event race on one of the event's stages, for its event keys.
		[Route("POST", "race/events/{eventId}")]
		Response StartEventRace(Request request)
		{
			lock (gate)
			{
				var stage = Stage("EventData", Text(request, "stageId"));
				if (stage == null || (string)stage["act_id"] != request.Params["eventId"])
					return Response.Error("SRVERR_NOTFOUND", "No stage " + Text(request, "stageId") + " in event " + request.Params["eventId"], 404);
				if (EventEnd(request.Params["eventId"]) <= DateTime.UtcNow) return Response.Error("SRVERR_EVENTENDED", "The event " + request.Params["eventId"] + " has ended");
				return StartStageRace(request, "EventData", stage, "EventKey");
			}
		}

		[Route("POST", "race/story/{raceId}")]
		Response FinishStoryRace(Request request) { lock (gate) return FinishStageRace(request); }

		[Route("POST", "race/events/{eventId}/{raceId}")]
		Response FinishEventRace(Request request) { lock (gate) return FinishStageRace(request); }

		// {rank, data}: the race's end, its first or a repeat's (the game's Repeat races again on the same race). A win gives the
		// stage's exp and coins and records the rank.
		Response FinishStageRace(Request request)
		{
			if (!stageRaces.TryGetValue(request.Params["raceId"], out var race) || race.PlayerId != request.PlayerId)
				return Response.Error("SRVERR_NOTFOUND", "No race " + request.Params["raceId"], 404);
			var stage = Stage(race.Table, race.StageId);
			var state = CallerState(request);
			var info = (Dictionary<string, object>)state["info"];
			int rank = request.Json.TryGetValue("rank", out var r) ? Convert.ToInt32(r) : 0;
			var rewards = new List<object>();
			if (rank > 0)
			{
				int exp = Convert.ToInt32(stage["exp"]), coins = Convert.ToInt32(stage["coins"]);
				info["exp"] = Convert.ToInt32(info["exp"]) + exp;
				info["coins"] = Convert.ToInt32(info["coins"]) + coins;
				rewards.Add(new Dictionary<string, object> { { "type", "exp" }, { "qty", exp } });
				rewards.Add(new Dictionary<string, object> { { "type", "coins" }, { "qty", coins } });
				var progress = Caller(request).Progress;
				var actId = (string)stage["act_id"];
				if (!progress.ContainsKey(actId)) progress[actId] = new Dictionary<string, object>();
				var records = (Dictionary<string, object>)progress[actId];
				int best = records.TryGetValue(race.StageId, out var old) ? Convert.ToInt32(((Dictionary<string, object>)old)["rank"]) : 0;
				records[race.StageId] = new Dictionary<string, object> { { "rank", Math.Max(best, rank) } };
			}
			var player = Caller(request);
			var tutorialRewards = beginningTable.TryGetValue("tutorialRewards", out var t) ? (List<object>)t : new List<object>();
			if (!Convert.ToBoolean(info["tutorialDone"]) && player.TutorialRaces < tutorialRewards.Count)
				foreach (Dictionary<string, object> reward in (List<object>)tutorialRewards[player.TutorialRaces++])
					rewards.Add(Grant(player, (Dictionary<string, object>)DeepCopy(reward)));
			return Response.Json(new Dictionary<string, object> { { "info", info }, { "stamina", StaminaNow(state) }, { "rewards", rewards } });
		}
	}
}
