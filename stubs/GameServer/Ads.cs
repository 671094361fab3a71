// Stand-in for the game server's side of rewarded ads: the ad mediation tells it of an ad watched to its end (the
// player's id, the placement and the extra the game gave the ad), as the ad network's callback to a game's server does,
// and the server mails the player the reward: the placement's in SystemData's "AdRewards", else, for an extra that names
// one of the player's stage races, that race's stage's coins once more. It answers whether the ad gives a reward.
using System;
using System.Collections.Generic;
using System.IO;

namespace GameServer
{
	public partial class Server
	{
		Dictionary<string, object> adRewards;

		void InitAds()
		{
			var file = Path.Combine(BundleFolder("gameData"), "SystemData.json");
			var system = File.Exists(file) ? (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(file)) : new Dictionary<string, object>();
			adRewards = system.TryGetValue("AdRewards", out var rows) ? (Dictionary<string, object>)rows : new Dictionary<string, object>();
		}

		// The mediation's word of an ad watched to its end (AetherNative.AdWatched, set where the server starts).
		public bool AdRewarded(string playerId, string placement, string extra)
		{
			lock (gate)
			{
				Players.TryGetValue(playerId, out var player);
				List<object> rewards = null;
				if (adRewards.TryGetValue(placement, out var row)) rewards = (List<object>)DeepCopy(row);
				else if (extra != null && stageRaces.TryGetValue(extra, out var race) && race.PlayerId == playerId)
					rewards = new List<object> { new Dictionary<string, object> { { "type", "coins" }, { "qty", Stage(race.Table, race.StageId)["coins"] } } };
				if (rewards != null && player != null)
					MailTo(player, "reward", new Dictionary<string, object> { { "reason", "AD_REWARD" }, { "rewards", rewards } }, TimeSpan.FromDays(7));
				return rewards != null;
			}
		}
	}
}
