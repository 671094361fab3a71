// Stand-in for the game server's story races: a race starts on a stage of ActData, costing the stage's stamina
// ("stam_value" of the player's Stamina tickets), and finishes with the rank the game sends: a won race (rank > 0)
// gives the stage's exp and coins and keeps the stage's best rank in the player's story progress.
using System;
using System.Collections.Generic;
using System.IO;

namespace GameServer
{
	public partial class Server
	{
		sealed class StoryRace { public string PlayerId, StageId; }

		readonly Dictionary<string, StoryRace> storyRaces = new Dictionary<string, StoryRace>();
		int nextRaceNumber = 1;

		Dictionary<string, object> StoryStage(string stageId)
		{
			var path = Path.Combine(DataPath, "bundles", "stageData", "ActData.json");
			var stages = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(path));
			return stageId != null && stages.TryGetValue(stageId, out var stage) ? (Dictionary<string, object>)stage : null;
		}

		// POST race/story {stageId}: the race's id and the player's tickets after the stage's stamina is taken.
		[Route("POST", "race/story")]
		Response StartStoryRace(Request request)
		{
			lock (gate)
			{
				var stage = StoryStage(Text(request, "stageId"));
				if (stage == null) return Response.Error("SRVERR_NOTFOUND", "No stage " + Text(request, "stageId"), 404);
				var state = CallerState(request);
				var stamina = StaminaNow(state);
				var ticket = (Dictionary<string, object>)stamina["Stamina"];
				int cost = Convert.ToInt32(stage["stam_value"]), qty = Convert.ToInt32(ticket["qty"]);
				if (qty < cost) return Response.Error("SRVERR_NOSTAMINA", "Not enough stamina: " + qty + " of " + cost);
				if (qty >= Convert.ToInt32(ticket["max"])) ticket["lastUpdate"] = Stamp(DateTime.UtcNow);
				ticket["qty"] = qty - cost;
				var raceId = "sr" + (nextRaceNumber++);
				storyRaces[raceId] = new StoryRace { PlayerId = request.PlayerId, StageId = (string)stage["stage_id"] };
				return Response.Json(new Dictionary<string, object> { { "raceId", raceId }, { "stamina", stamina } });
			}
		}

		// POST race/story/{raceId} {rank, data}: the race's end. A win gives the stage's exp and coins and records the rank.
		[Route("POST", "race/story/{raceId}")]
		Response FinishStoryRace(Request request)
		{
			lock (gate)
			{
				if (!storyRaces.TryGetValue(request.Params["raceId"], out var race) || race.PlayerId != request.PlayerId)
					return Response.Error("SRVERR_NOTFOUND", "No race " + request.Params["raceId"], 404);
				storyRaces.Remove(request.Params["raceId"]);
				var stage = StoryStage(race.StageId);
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
					var progress = CallerAccount(request).Progress;
					var actId = (string)stage["act_id"];
					if (!progress.ContainsKey(actId)) progress[actId] = new Dictionary<string, object>();
					var records = (Dictionary<string, object>)progress[actId];
					int best = records.TryGetValue(race.StageId, out var old) ? Convert.ToInt32(((Dictionary<string, object>)old)["rank"]) : 0;
					records[race.StageId] = new Dictionary<string, object> { { "rank", Math.Max(best, rank) } };
				}
				return Response.Json(new Dictionary<string, object> { { "info", info }, { "stamina", StaminaNow(state) }, { "rewards", rewards } });
			}
		}
	}
}
