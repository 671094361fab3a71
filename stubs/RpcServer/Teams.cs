// Stand-in for the game's RPC server: the team requests, each answered from the teams held in memory.
// A request goes to its sender's team; every change is sent to each online member and kept in the team's history.
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Dorvivo.Minilegend;

namespace RpcServer
{
	public sealed partial class TeamServer
	{
		// Called under the lock, one request at a time.
		void Handle(Session s, RPCMsg msg)
		{
			string me = s.Player.Id;
			Team team = TeamOf(me);
			MemberState state = team == null ? MemberState.NoTeam : MemberOf(team, me).State;
			switch (msg.MsgCase)
			{
				case RPCMsg.MsgOneofCase.LoadTeam:
				{
					var list = new TeamList();
					if (team != null) list.Teams.Add(Status(team, me));
					else list.Teams.AddRange(teams.Where(t => t.Requests.Any(r => r.Id == me)).Select(t => Status(t, me)));
					if (list.Teams.Count == 0) list.Teams.Add(new TeamStatus { Status = MemberState.NoTeam, Limit = TeamLimit });
					Write(s, new RPCMsg { TeamList = list });
					break;
				}
				case RPCMsg.MsgOneofCase.CreateTeam:
				{
					if (team != null) { Error(s, TeamErrorCode.InTeam, "Already in a team"); break; }
					var t = new Team { Id = NewTeamId(), Name = msg.CreateTeam.Name, Emblem = msg.CreateTeam.Emblem, Motd = msg.CreateTeam.Motd, Approval = msg.CreateTeam.Approval };
					foreach (var other in teams) other.Requests.RemoveAll(r => r.Id == me);
					t.Members.Add(new Member { Player = s.Player, State = MemberState.Leader });
					teams.Add(t);
					Write(s, new RPCMsg { TeamStatus = Status(t, me) });
					break;
				}
				case RPCMsg.MsgOneofCase.JoinTeam:
				{
					var t = Find(msg.JoinTeam.TeamId);
					if (t == null) { Error(s, TeamErrorCode.TeamidNotfound, "No team " + msg.JoinTeam.TeamId); break; }
					if (team != null) { Error(s, TeamErrorCode.InTeam, "Already in a team"); break; }
					if (t.Members.Count >= TeamLimit) { Error(s, TeamErrorCode.TeamFull, "The team is full"); break; }
					if (t.Requests.Any(r => r.Id == me)) { Error(s, TeamErrorCode.DuplicateJoinRequest, "Already asked"); break; }
					Write(s, new RPCMsg { JoinTeamOk = new JoinTeamOk() });
					if (t.Approval)
					{
						t.Requests.Add(s.Player);
						Broadcast(t, new RPCMsg { JoinRequest = new JoinRequest { PlayerId = me, Name = s.Player.Name, AvatarId = s.Player.AvatarId, FbId = s.Player.FbId } });
					}
					else AddMember(t, s.Player);
					break;
				}
				case RPCMsg.MsgOneofCase.JoinApproval:
				{
					if (!Allowed(s, team, state == MemberState.Leader || state == MemberState.SubLeader)) break;
					string pid = msg.JoinApproval.PlayerId;
					var asker = team.Requests.Find(r => r.Id == pid);
					if (asker == null) { Error(s, TeamErrorCode.PlayeridNotfound, "No request from " + pid); break; }
					bool approved = msg.JoinApproval.Approved;
					if (approved && TeamOf(pid) != null) { team.Requests.Remove(asker); Error(s, TeamErrorCode.InTeam, pid + " is in a team"); break; }
					if (approved && team.Members.Count >= TeamLimit) { Error(s, TeamErrorCode.TeamFull, "The team is full"); break; }
					team.Requests.Remove(asker);
					Write(s, new RPCMsg { JoinApprovalOk = new JoinApprovalOk() });
					var answer = new RPCMsg { JoinApproval = new JoinApproval { PlayerId = pid, Approved = approved, ApprovedBy = me } };
					Broadcast(team, answer);
					SendTo(pid, answer);
					if (approved) AddMember(team, asker);
					break;
				}
				case RPCMsg.MsgOneofCase.SetTeamEmblem:
				{
					if (!Allowed(s, team, state == MemberState.Leader)) break;
					team.Emblem = msg.SetTeamEmblem.Emblem;
					Write(s, new RPCMsg { SetTeamEmblemOk = new SetTeamEmblemOk() });
					Broadcast(team, new RPCMsg { SetTeamEmblem = new SetTeamEmblem { Emblem = team.Emblem } });
					break;
				}
				case RPCMsg.MsgOneofCase.SetTeamMessage:
				{
					if (!Allowed(s, team, state == MemberState.Leader)) break;
					team.Motd = msg.SetTeamMessage.Message;
					Write(s, new RPCMsg { SetTeamMessageOk = new SetTeamMessageOk() });
					Broadcast(team, new RPCMsg { SetTeamMessage = new SetTeamMessage { Message = team.Motd } });
					break;
				}
				case RPCMsg.MsgOneofCase.SearchTeam:
				{
					// An empty query recommends the teams that have room; else teams by name or by id.
					string query = msg.SearchTeam.Query.Trim();
					var found = query.Length == 0
						? teams.Where(t => t.Members.Count < TeamLimit)
						: teams.Where(t => t.Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0 || t.Id == query.TrimStart('#'));
					var list = new TeamList();
					list.Teams.AddRange(found.Select(t => Status(t, me)));
					Write(s, new RPCMsg { SearchTeamOk = new SearchTeamOk() });
					Write(s, new RPCMsg { SearchTeamResult = new SearchTeamResult { Result = list } });
					break;
				}
				case RPCMsg.MsgOneofCase.LeaveTeam:
				{
					// The leader hands the team over or disbands it rather than leaving.
					if (!Allowed(s, team, state != MemberState.Leader)) break;
					team.Members.RemoveAll(m => m.Player.Id == me);
					Write(s, new RPCMsg { LeaveTeamOk = new LeaveTeamOk() });
					Broadcast(team, new RPCMsg { PlayerLeft = Left(s.Player) });
					SendOnline(team);
					break;
				}
				case RPCMsg.MsgOneofCase.KickPlayer:
				{
					var target = team == null ? null : team.Members.Find(m => m.Player.Id == msg.KickPlayer.PlayerId);
					if (team != null && target == null) { Error(s, TeamErrorCode.PlayeridNotfound, "No member " + msg.KickPlayer.PlayerId); break; }
					// A leader kicks anyone else; a sub-leader kicks members.
					if (!Allowed(s, team, target != null && target.Player.Id != me
						&& (state == MemberState.Leader || (state == MemberState.SubLeader && target.State == MemberState.Member)))) break;
					Write(s, new RPCMsg { KickPlayerOk = new KickPlayerOk() });
					Broadcast(team, new RPCMsg { PlayerKicked = Left(target.Player) });
					team.Members.Remove(target);
					SendOnline(team);
					break;
				}
				case RPCMsg.MsgOneofCase.TeamChat:
				{
					if (!Allowed(s, team, true)) break;
					Broadcast(team, new RPCMsg { TeamChatReceived = new TeamChatReceived {
						Sender = me, SenderName = s.Player.Name, Message = msg.TeamChat.Message, Timestamp = DateTime.UtcNow.ToString("s") } });
					break;
				}
				case RPCMsg.MsgOneofCase.PromoteMember:
				{
					var target = team == null ? null : team.Members.Find(m => m.Player.Id == msg.PromoteMember.PlayerId);
					if (team != null && target == null) { Error(s, TeamErrorCode.PlayeridNotfound, "No member " + msg.PromoteMember.PlayerId); break; }
					var position = (MemberState)msg.PromoteMember.Position;
					if (!Allowed(s, team, state == MemberState.Leader && target.Player.Id != me
						&& (position == MemberState.Leader || position == MemberState.SubLeader || position == MemberState.Member))) break;
					Write(s, new RPCMsg { PromoteMemberOk = new PromoteMemberOk() });
					target.State = position;
					Broadcast(team, StatusChanged(target));
					// One leader: handing the lead over makes the old leader a sub-leader.
					if (position == MemberState.Leader)
					{
						var self = MemberOf(team, me);
						self.State = MemberState.SubLeader;
						Broadcast(team, StatusChanged(self));
					}
					break;
				}
				case RPCMsg.MsgOneofCase.Disband:
				{
					if (!Allowed(s, team, state == MemberState.Leader)) break;
					Broadcast(team, new RPCMsg { Disbanded = new Disbanded() });
					teams.Remove(team);
					break;
				}
				case RPCMsg.MsgOneofCase.GetEventHistory:
				{
					if (!Allowed(s, team, true)) break;
					var history = new EventHistory();
					history.History.AddRange(team.History.Select(h => h.Clone()));
					Write(s, new RPCMsg { EventHistory = history });
					break;
				}
				case RPCMsg.MsgOneofCase.GetTeamMember:
				{
					var t = Find(msg.GetTeamMember.TeamId);
					if (t == null) { Error(s, TeamErrorCode.TeamidNotfound, "No team " + msg.GetTeamMember.TeamId); break; }
					var m = MemberOf(t, msg.GetTeamMember.PlayerId);
					if (m == null) { Error(s, TeamErrorCode.PlayeridNotfound, "No member " + msg.GetTeamMember.PlayerId); break; }
					Write(s, new RPCMsg { TeamMemberProfile = new TeamMemberProfile {
						PlayerId = m.Player.Id, AvatarId = m.Player.AvatarId, FbId = m.Player.FbId, Name = m.Player.Name, Rank = m.Player.Rank,
						Total = m.Player.Total, RankingPts = m.Player.RankingPts, Status = m.State, Exp = m.Player.Exp, Car = m.Player.Car } });
					break;
				}
				case RPCMsg.MsgOneofCase.GetTeamInfo:
				{
					var t = Find(msg.GetTeamInfo.TeamId);
					if (t == null) { Error(s, TeamErrorCode.TeamidNotfound, "No team " + msg.GetTeamInfo.TeamId); break; }
					Write(s, new RPCMsg { GetTeamInfoResult = new GetTeamInfoResult { Result = Status(t, me) } });
					break;
				}
				case RPCMsg.MsgOneofCase.GetTeamRanking:
				{
					var ranking = Rankings().FirstOrDefault(r => r.TeamId == msg.GetTeamRanking.TeamId);
					if (ranking == null) { Error(s, TeamErrorCode.RankingNotfound, "No ranking for " + msg.GetTeamRanking.TeamId); break; }
					Write(s, new RPCMsg { TeamRanking = ranking });
					break;
				}
				case RPCMsg.MsgOneofCase.GetTeamRankingTable:
				{
					var table = new TeamRankingTable();
					table.Rankings.AddRange(Rankings());
					Write(s, new RPCMsg { TeamRankingTable = table });
					break;
				}
				default:
					Write(s, new RPCMsg { RpcError = new RpcError { Code = UnexpectedMessage, Msg = "Unexpected " + msg.MsgCase } });
					break;
			}
		}

		// ----- the team state -----

		Team TeamOf(string playerId) { return teams.Find(t => t.Members.Any(m => m.Player.Id == playerId)); }

		Team Find(string teamId) { return teams.Find(t => t.Id == teamId.TrimStart('#')); }

		static Member MemberOf(Team t, string playerId) { return t.Members.Find(m => m.Player.Id == playerId); }

		bool Online(string playerId) { return sessions.Any(x => x.Player.Id == playerId); }

		// The team as a player sees it: their own place in it, who is in it and how many are online.
		TeamStatus Status(Team t, string viewer)
		{
			var m = MemberOf(t, viewer);
			var status = new TeamStatus {
				TeamId = t.Id, Name = t.Name, Emblem = t.Emblem, Motd = t.Motd, Limit = TeamLimit,
				Status = m != null ? m.State : t.Requests.Any(r => r.Id == viewer) ? MemberState.Pending : MemberState.NoTeam,
				Online = t.Members.Count(x => Online(x.Player.Id)) };
			status.Members.AddRange(t.Members.Select(ToMember));
			return status;
		}

		static TeamMember ToMember(Member m)
		{
			return new TeamMember { PlayerId = m.Player.Id, AvatarId = m.Player.AvatarId, FbId = m.Player.FbId, Name = m.Player.Name,
				Rank = m.Player.Rank, Total = m.Player.Total, RankingPts = m.Player.RankingPts, Status = m.State };
		}

		static PlayerLeft Left(Player p) { return new PlayerLeft { PlayerId = p.Id, Name = p.Name, AvatarId = p.AvatarId, FbId = p.FbId }; }

		static RPCMsg StatusChanged(Member m)
		{
			return new RPCMsg { PlayerStatusChanged = new PlayerStatusChanged { PlayerId = m.Player.Id, Name = m.Player.Name, Position = (int)m.State } };
		}

		void AddMember(Team t, Player p)
		{
			foreach (var other in teams) other.Requests.RemoveAll(r => r.Id == p.Id);
			t.Members.Add(new Member { Player = p, State = MemberState.Member });
			Broadcast(t, new RPCMsg { PlayerJoined = new PlayerJoined { PlayerId = p.Id, Name = p.Name, AvatarId = p.AvatarId, FbId = p.FbId } });
			SendOnline(t);
		}

		// Teams by their members' ranking points, best first.
		List<TeamRanking> Rankings()
		{
			var ordered = teams.OrderByDescending(t => t.Members.Sum(m => m.Player.RankingPts)).ToList();
			return ordered.Select((t, i) => {
				var r = new TeamRanking { EventId = EventId, TeamId = t.Id, Name = t.Name, Emblem = t.Emblem, Motd = t.Motd,
					RankingPts = t.Members.Sum(m => m.Player.RankingPts), Rank = i + 1 };
				r.Members.AddRange(t.Members.Select(ToMember));
				return r;
			}).ToList();
		}

		string NewTeamId()
		{
			while (true)
			{
				string id = (100000 + BitConverter.ToUInt32(RandomBytes(4), 0) % 900000).ToString();
				if (Find(id) == null) return id;
			}
		}

		// ----- sending -----

		// To every online member, kept in the team's history.
		void Broadcast(Team t, RPCMsg msg)
		{
			t.History.Add(msg);
			foreach (var m in t.Members) SendTo(m.Player.Id, msg);
		}

		void SendTo(string playerId, RPCMsg msg)
		{
			foreach (var x in sessions.Where(x => x.Player.Id == playerId)) Write(x, msg);
		}

		void SendOnline(Team t)
		{
			var msg = new RPCMsg { MembersOnline = new MembersOnline { Online = t.Members.Count(m => Online(m.Player.Id)) } };
			foreach (var m in t.Members) SendTo(m.Player.Id, msg);
		}

		// A request needs a team and the right place in it.
		bool Allowed(Session s, Team team, bool placed)
		{
			if (team == null) { Error(s, TeamErrorCode.NotInTeam, "Not in a team"); return false; }
			if (!placed) { Error(s, TeamErrorCode.InsufficientPrivileges, "Not allowed"); return false; }
			return true;
		}

		void Error(Session s, TeamErrorCode code, string text)
		{
			Write(s, new RPCMsg { TeamError = new TeamError { Code = code, Msg = text } });
		}
	}
}
