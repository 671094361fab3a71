// Stand-in for the game's RPC server: the teams as the REST side of the game server shows them (team/{id}, the
// rankings), read from the same state the RPC channel changes. Values are MiniJSON shapes; the emblem is its JSON object.
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Dorvivo.Minilegend;

namespace RpcServer
{
	public sealed partial class TeamServer
	{
		// A team's public record, or null when there is no such team.
		public Dictionary<string, object> TeamView(string teamId)
		{
			lock (gate)
			{
				var t = Find(teamId);
				if (t == null) return null;
				var ranking = Rankings().First(r => r.TeamId == t.Id);
				return new Dictionary<string, object> {
					{ "teamId", t.Id }, { "name", t.Name }, { "emblem", EmblemObject(t.Emblem) }, { "motd", t.Motd }, { "approval", t.Approval },
					{ "limit", TeamLimit }, { "rank", ranking.Rank }, { "rankingPts", ranking.RankingPts },
					{ "members", t.Members.Select(m => (object)MemberView(ToMember(m))).ToList() } };
			}
		}

		// The id of the team a player (by friend code) is a member of, or null.
		public string TeamIdOf(string playerId)
		{
			lock (gate)
			{
				var t = TeamOf(playerId);
				return t == null ? null : t.Id;
			}
		}

		// The team rankings, best first, out of how many teams are ranked; with a team id, only that team's row (none if there is no such team).
		public List<Dictionary<string, object>> RankingView(string teamId = null)
		{
			lock (gate)
			{
				var rankings = Rankings();
				return rankings.Where(r => teamId == null || r.TeamId == teamId.TrimStart('#')).Select(r => new Dictionary<string, object> {
					{ "eventId", r.EventId }, { "teamId", r.TeamId }, { "name", r.Name }, { "emblem", EmblemObject(r.Emblem) }, { "motd", r.Motd },
					{ "rank", r.Rank }, { "total", rankings.Count }, { "rankingPts", r.RankingPts }, { "limit", TeamLimit },
					{ "members", r.Members.Select(m => (object)MemberView(m)).ToList() } }).ToList();
			}
		}

		static Dictionary<string, object> MemberView(TeamMember m)
		{
			return new Dictionary<string, object> {
				{ "playerId", m.PlayerId }, { "name", m.Name }, { "avatarId", m.AvatarId }, { "fbId", m.FbId }, { "rank", m.Rank },
				{ "total", m.Total }, { "rankingPts", m.RankingPts }, { "status", m.Status.ToString() }, { "access", (int)m.Status } };
		}

		static Dictionary<string, object> EmblemObject(string emblem)
		{
			return (string.IsNullOrEmpty(emblem) ? null : MiniJSON.Json.Deserialize(emblem)) as Dictionary<string, object> ?? new Dictionary<string, object>();
		}
	}
}
