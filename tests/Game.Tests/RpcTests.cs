// The teams channel: RPCManager's handshake and signing, and TeamManager's flows against the RPC stand-in.
// The game's player is "Me" (ServerCommManager's session secret, empty before sign-in); "Bob" is a second
// player on his own connection (RpcPeer).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Com.Dorvivo.Minilegend;
using Google.Protobuf;
using RpcServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RpcTests : EngineTest
	{
		const int Port = 4198; // RPCManager's port setting
		const string Me = "ME000001", Bob = "BOB00002";

		readonly Dictionary<string, RpcServer.Player> sessions = new Dictionary<string, RpcServer.Player>();
		TeamServer server;
		// TeamManager's events as raised, by name, and how many of each the test has taken.
		readonly Dictionary<string, List<EventArgs>> heard = new Dictionary<string, List<EventArgs>>();
		readonly Dictionary<string, int> taken = new Dictionary<string, int>();
		readonly List<Action> unsubscribe = new List<Action>();
		RpcPeer bob;

		public RpcTests()
		{
			sessions[""] = new RpcServer.Player { Id = Me, Name = "Me", RankingPts = 120 };
			// Bob's Car is what the member-profile test reads back, and his 300 points plus Me's
			// 120 make the 420 the ranking test expects.
			sessions["bob-secret"] = new RpcServer.Player { Id = Bob, Name = "Bob", RankingPts = 300, Car = "{\"id\":\"CAR002\"}" };
			// The server takes Port because RPCManager connects to its port setting; the relay
			// test restarts it elsewhere to put a relay on Port.
			server = new TeamServer(secret => sessions.TryGetValue(secret, out var p) ? p : null).Start(Port);
			new GameObject("ServerCommManager").AddComponent<ServerCommManager>();
			ServerCommManager.SetServerURL("http://127.0.0.1:" + Port + "/");
			new GameObject("RPCManager").AddComponent<RPCManager>();
			new GameObject("TeamManager").AddComponent<TeamManager>();
			PlayerLoop.Frame();

			Listen("TeamConnected", h => TeamManager.TeamConnected += h, h => TeamManager.TeamConnected -= h);
			Listen<RPCErrorEventArgs>("TeamError", h => TeamManager.TeamError += h, h => TeamManager.TeamError -= h);
			Listen<TeamManager.TeamInfoEventArgs>("TeamLoaded", h => TeamManager.TeamLoaded += h, h => TeamManager.TeamLoaded -= h);
			Listen<TeamManager.TeamInfoEventArgs>("TeamCreated", h => TeamManager.TeamCreated += h, h => TeamManager.TeamCreated -= h);
			Listen("JoinRequestSent", h => TeamManager.JoinRequestSent += h, h => TeamManager.JoinRequestSent -= h);
			Listen<TeamManager.JoinRequestEventArgs>("JoinRequestReceived", h => TeamManager.JoinRequestReceived += h, h => TeamManager.JoinRequestReceived -= h);
			Listen<TeamManager.JoinRequestEventArgs>("PlayerJoined", h => TeamManager.PlayerJoined += h, h => TeamManager.PlayerJoined -= h);
			Listen<TeamManager.JoinApprovalEventArgs>("JoinApprovalReceived", h => TeamManager.JoinApprovalReceived += h, h => TeamManager.JoinApprovalReceived -= h);
			Listen<TeamManager.TeamInfoEventArgs>("TeamMessageChanged", h => TeamManager.TeamMessageChanged += h, h => TeamManager.TeamMessageChanged -= h);
			Listen<TeamManager.TeamInfoEventArgs>("TeamEmblemChanged", h => TeamManager.TeamEmblemChanged += h, h => TeamManager.TeamEmblemChanged -= h);
			Listen<TeamManager.TeamInfoEventArgs>("TeamSearchResultReceived", h => TeamManager.TeamSearchResultReceived += h, h => TeamManager.TeamSearchResultReceived -= h);
			Listen<TeamManager.TeamChatEventArgs>("TeamChatReceived", h => TeamManager.TeamChatReceived += h, h => TeamManager.TeamChatReceived -= h);
			Listen<TeamManager.EventHistoryEventArgs>("EventHistoryReceived", h => TeamManager.EventHistoryReceived += h, h => TeamManager.EventHistoryReceived -= h);
			Listen<TeamManager.PlayerStatusChangeEventArgs>("PlayerStatusChanged", h => TeamManager.PlayerStatusChanged += h, h => TeamManager.PlayerStatusChanged -= h);
			Listen<TeamManager.PlayerLeftEventArgs>("PlayerKicked", h => TeamManager.PlayerKicked += h, h => TeamManager.PlayerKicked -= h);
			Listen("LeaveTeamSent", h => TeamManager.LeaveTeamSent += h, h => TeamManager.LeaveTeamSent -= h);
			Listen("Disbanded", h => TeamManager.Disbanded += h, h => TeamManager.Disbanded -= h);
			Listen<TeamManager.TeamMemberProfileEventArgs>("TeamMemberProfileReceived", h => TeamManager.TeamMemberProfileReceived += h, h => TeamManager.TeamMemberProfileReceived -= h);
			Listen<TeamManager.TeamRankingEventArgs>("GetTeamRankingTableResult", h => TeamManager.GetTeamRankingTableResult += h, h => TeamManager.GetTeamRankingTableResult -= h);
		}

		public override void Dispose()
		{
			// Frames run while the handlers are still attached, so events raised by the disconnect
			// land in this test's lists.
			TeamManager.Disconnect();
			PlayerLoop.RunFrames(3);
			// TeamManager's events are static, so without this the next test's raises would still
			// call into this instance.
			foreach (var u in unsubscribe) u();
			if (bob != null) bob.Dispose();
			server.Dispose();
			base.Dispose();
		}

		[Fact]
		public void ConnectCompletesTheHandshakeAndLoadsThePlayersTeam()
		{
			Connect();
			Assert.Equal(new[] { "0" }, server.Responses); // Sentinel's answer off Android
			TeamManager.LoadTeam();
			var loaded = Heard<TeamManager.TeamInfoEventArgs>("TeamLoaded");
			Assert.Equal(TeamManager.MemberStatus.NO_TEAM, loaded.teams[0].Status);
		}

		[Fact]
		public void ALeaderApprovesAJoinRequest()
		{
			// With approval on, a join becomes a request to the leader; with it off, JoinBob sees
			// the player join at once.
			string teamId = CreateTeam(true);
			bob.Send(new RPCMsg { JoinTeam = new JoinTeam { TeamId = teamId } });
			bob.ReceiveUntil(RPCMsg.MsgOneofCase.JoinTeamOk);
			Assert.Equal("Bob", Heard<TeamManager.JoinRequestEventArgs>("JoinRequestReceived").Name);

			TeamManager.SendJoinApproval(Bob, true);
			Assert.True(Heard<TeamManager.JoinApprovalEventArgs>("JoinApprovalReceived").Approved);
			Assert.Equal(Bob, Heard<TeamManager.JoinRequestEventArgs>("PlayerJoined").PlayerId);
			Assert.Equal(Me, bob.ReceiveUntil(RPCMsg.MsgOneofCase.JoinApproval).JoinApproval.ApprovedBy);
			Assert.Equal(Bob, bob.ReceiveUntil(RPCMsg.MsgOneofCase.PlayerJoined).PlayerJoined.PlayerId);
		}

		[Fact]
		public void MembersSeeChatAndTeamMessageAndTheHistoryKeepsThem()
		{
			JoinBob(CreateTeam(false));
			TeamManager.SendTeamChat("Ready?");
			Assert.Equal(Me, Heard<TeamManager.TeamChatEventArgs>("TeamChatReceived").Sender);
			Assert.Equal("Ready?", bob.ReceiveUntil(RPCMsg.MsgOneofCase.TeamChatReceived).TeamChatReceived.Message);

			TeamManager.SetTeamMessage("Race at nine");
			Assert.Equal("Race at nine", Heard<TeamManager.TeamInfoEventArgs>("TeamMessageChanged").teams[0].Motd);
			Assert.Equal("Race at nine", bob.ReceiveUntil(RPCMsg.MsgOneofCase.SetTeamMessage).SetTeamMessage.Message);
			TeamManager.SetTeamEmblem("{\"version\":2}");
			Assert.Equal("{\"version\":2}", Heard<TeamManager.TeamInfoEventArgs>("TeamEmblemChanged").teams[0].Emblem);

			bob.Send(new RPCMsg { TeamChat = new TeamChat { Message = "Yes" } });
			Assert.Equal("Bob", Heard<TeamManager.TeamChatEventArgs>("TeamChatReceived").SenderName);

			TeamManager.GetEventHistory();
			var history = Heard<TeamManager.EventHistoryEventArgs>("EventHistoryReceived").History;
			// The history holds Bob's join first, then the changes in the order they were made,
			// including Bob's own chat.
			Assert.Equal(new[] { "PlayerJoined", "TeamChat", "SetTeamMessage", "SetTeamEmblem", "TeamChat" }, history.Select(h => h.Type));
		}

		[Fact]
		public void TheLeaderPromotesKicksAndDisbands()
		{
			string teamId = CreateTeam(false);
			JoinBob(teamId);
			TeamManager.GetMemberProfile(teamId, Bob);
			Assert.Equal("{\"id\":\"CAR002\"}", Heard<TeamManager.TeamMemberProfileEventArgs>("TeamMemberProfileReceived").Profile.Car);

			TeamManager.PromotePlayer(Bob, TeamManager.MemberStatus.SUB_LEADER);
			Assert.Equal(TeamManager.MemberStatus.SUB_LEADER, Heard<TeamManager.PlayerStatusChangeEventArgs>("PlayerStatusChanged").Position);
			TeamManager.KickPlayer(Bob);
			Assert.Equal(Bob, Heard<TeamManager.PlayerLeftEventArgs>("PlayerKicked").PlayerId);
			Assert.Equal(Bob, bob.ReceiveUntil(RPCMsg.MsgOneofCase.PlayerKicked).PlayerKicked.PlayerId);

			TeamManager.Disband();
			Heard<EventArgs>("Disbanded");
			// The team must not be found once it is disbanded.
			TeamManager.SearchTeam("");
			Assert.Empty(Heard<TeamManager.TeamInfoEventArgs>("TeamSearchResultReceived").teams);
		}

		[Fact]
		public void AMemberFindsJoinsAndLeavesAnotherPlayersTeam()
		{
			Connect();
			bob = new RpcPeer(server.Port, "bob-secret");
			bob.Send(new RPCMsg { CreateTeam = new CreateTeam { Name = "Bob's Blue Racers", Emblem = "{}", Motd = "Hi" } });
			string teamId = bob.ReceiveUntil(RPCMsg.MsgOneofCase.TeamStatus).TeamStatus.TeamId;

			// Lower-case "blue" has to find "Bob's Blue Racers".
			TeamManager.SearchTeam("blue");
			Assert.Equal(teamId, Heard<TeamManager.TeamInfoEventArgs>("TeamSearchResultReceived").teams.Single().TeamID);
			TeamManager.JoinTeam(teamId);
			Heard<EventArgs>("JoinRequestSent");
			Assert.Equal(Me, Heard<TeamManager.JoinRequestEventArgs>("PlayerJoined").PlayerId);
			TeamManager.GetTeamRankingTable();
			var ranking = Heard<TeamManager.TeamRankingEventArgs>("GetTeamRankingTableResult").rankings.Single();
			Assert.Equal(300 + 120, ranking.RankingPts);
			// The leader is listed first, then the member who joined.
			Assert.Equal(new[] { Bob, Me }, ranking.Members.Select(m => m.PlayerID));

			TeamManager.LeaveTeam();
			Heard<EventArgs>("LeaveTeamSent");
			Assert.Equal(Me, bob.ReceiveUntil(RPCMsg.MsgOneofCase.PlayerLeft).PlayerLeft.PlayerId);
		}

		[Fact]
		public void AMessageWithABadSignatureIsRefused()
		{
			Connect();
			bob = new RpcPeer(server.Port, "bob-secret");
			bob.Send(new RPCMsg { CreateTeam = new CreateTeam { Name = "Forged" } }, badSignature: true);
			Assert.Equal(TeamServer.AuthenticationFailed, bob.ReceiveUntil(RPCMsg.MsgOneofCase.RpcError).RpcError.Code);
			// The forged create must not have made a team.
			TeamManager.SearchTeam("Forged");
			Assert.Empty(Heard<TeamManager.TeamInfoEventArgs>("TeamSearchResultReceived").teams);
		}

		[Fact]
		public void RPCManagerRefusesAMessageWhoseSignatureIsSpoilt()
		{
			server.Dispose();
			// Port 0 lets the system pick a free port, so the relay can take Port and forward to
			// server.Port.
			server = new TeamServer(secret => sessions.TryGetValue(secret, out var p) ? p : null).Start(0);
			// Only the server's "spoilt" chat gets a broken signature; RPCManager must drop it, so
			// the next chat heard is "fine".
			using (new Relay(Port, server.Port, m => m.TeamChatReceived != null && m.TeamChatReceived.Message == "spoilt"))
			{
				CreateTeam(false);
				TeamManager.SendTeamChat("spoilt");
				TeamManager.SendTeamChat("fine");
				Assert.Equal("fine", Heard<TeamManager.TeamChatEventArgs>("TeamChatReceived").Message);
			}
		}

		[Fact]
		public void RefusedRequestsComeBackAsTeamErrorsWithTheirCodes()
		{
			Connect();
			TeamManager.JoinTeam("999999");
			Assert.Equal((int)TeamManager.TeamErrorCodes.TEAMID_NOTFOUND, Heard<RPCErrorEventArgs>("TeamError").code);
			TeamManager.LeaveTeam();
			Assert.Equal((int)TeamManager.TeamErrorCodes.NO_TEAM, Heard<RPCErrorEventArgs>("TeamError").code);
			CreateTeam(false);
			TeamManager.CreateTeam("Second", "{}", false, "");
			Assert.Equal((int)TeamManager.TeamErrorCodes.IN_TEAM, Heard<RPCErrorEventArgs>("TeamError").code);
			// The leader cannot leave the team it leads.
			TeamManager.LeaveTeam();
			Assert.Equal((int)TeamManager.TeamErrorCodes.INSUFFICIENT_PRIVILEGES, Heard<RPCErrorEventArgs>("TeamError").code);
		}

		// ----- steps -----

		void Connect()
		{
			// Connecting more than once is a no-op once TeamConnected has been heard.
			if (heard["TeamConnected"].Count > 0) return;
			TeamManager.Connect();
			Heard<EventArgs>("TeamConnected");
		}

		// Me makes a team; Bob comes online. Returns the team's id.
		string CreateTeam(bool approval)
		{
			Connect();
			TeamManager.CreateTeam("Speed Kings", "{\"version\":1}", approval, "Welcome");
			var created = Heard<TeamManager.TeamInfoEventArgs>("TeamCreated").teams[0];
			Assert.Equal(TeamManager.MemberStatus.LEADER, created.Status);
			Assert.Equal(Me, created.Members.Single().PlayerID);
			// Bob connects only once per test, even if a team is made twice.
			if (bob == null) bob = new RpcPeer(server.Port, "bob-secret");
			return created.TeamID;
		}

		void JoinBob(string teamId)
		{
			bob.Send(new RPCMsg { JoinTeam = new JoinTeam { TeamId = teamId } });
			Assert.Equal(Bob, Heard<TeamManager.JoinRequestEventArgs>("PlayerJoined").PlayerId);
			bob.ReceiveUntil(RPCMsg.MsgOneofCase.PlayerJoined);
		}

		void Listen(string name, Action<EventHandler> add, Action<EventHandler> remove)
		{
			heard[name] = new List<EventArgs>();
			taken[name] = 0;
			EventHandler h = (s, e) => heard[name].Add(e);
			add(h);
			unsubscribe.Add(() => remove(h));
		}

		void Listen<T>(string name, Action<EventHandler<T>> add, Action<EventHandler<T>> remove) where T : EventArgs
		{
			heard[name] = new List<EventArgs>();
			taken[name] = 0;
			EventHandler<T> h = (s, e) => heard[name].Add(e);
			add(h);
			unsubscribe.Add(() => remove(h));
		}

		// The next TeamManager event of that name, running the player loop (and giving the server real time) until it comes.
		T Heard<T>(string name) where T : EventArgs
		{
			var clock = Stopwatch.StartNew();
			// Each call takes one event, so events raised earlier wait in the list until they are
			// asked for. The loop fails after five seconds.
			while (heard[name].Count == taken[name])
			{
				Assert.True(clock.ElapsedMilliseconds < 5000, "No " + name + " event");
				PlayerLoop.Frame();
				// The sleep gives the server and relay threads time to answer.
				Thread.Sleep(1);
			}
			return (T)heard[name][taken[name]++];
		}
	}

	// Sits between RPCManager and the server, passing the frames on; spoils the signature of the server's messages that spoil picks.
	sealed class Relay : IDisposable
	{
		readonly TcpListener listener;
		readonly List<TcpClient> ends = new List<TcpClient>();

		public Relay(int port, int serverPort, Func<RPCMsg, bool> spoil)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			// The relay listens on the port the first server has just given up, so the address is
			// allowed to be reused.
			listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			listener.Start();
			new Thread(() => {
				try
				{
					// Only one connection is accepted: the game's.
					var game = listener.AcceptTcpClient();
					var server = new TcpClient("127.0.0.1", serverPort);
					ends.Add(game);
					ends.Add(server);
					// The game-to-server direction is never spoiled.
					new Thread(() => Pass(game.GetStream(), server.GetStream(), m => false)) { IsBackground = true }.Start();
					Pass(server.GetStream(), game.GetStream(), spoil);
				}
				catch (SocketException) { }	// stopped before the game connected
				catch (ObjectDisposedException) { }
			}) { IsBackground = true }.Start();
		}

		static void Pass(Stream from, Stream to, Func<RPCMsg, bool> spoil)
		{
			try
			{
				while (true)
				{
					var frame = SignedRPC.Parser.ParseDelimitedFrom(from);
					// Frames with no signature, such as the handshake before a key exists, always
					// pass unchanged.
					if (!frame.Sig.IsEmpty && spoil(RPCMsg.Parser.ParseFrom(frame.Data)))
					{
						var sig = frame.Sig.ToByteArray();
						// Flipping one byte keeps the length, so the frame still parses and only
						// the signature check fails.
						sig[0] ^= 0xFF;
						frame.Sig = ByteString.CopyFrom(sig);
					}
					frame.WriteDelimitedTo(to);
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
		}

		public void Dispose()
		{
			listener.Stop();
			foreach (var end in ends) end.Close();
		}
	}

	// A second player's client: the channel's handshake and signing, done here with System.Numerics.
	sealed class RpcPeer : IDisposable
	{
		readonly TcpClient client;
		readonly NetworkStream stream;
		readonly byte[] key;

		public RpcPeer(int port, string secret)
		{
			client = new TcpClient("127.0.0.1", port);
			stream = client.GetStream();
			// A message that never comes throws after five seconds instead of hanging the test,
			// which also bounds ReceiveUntil.
			stream.ReadTimeout = 5000;
			Send(new RPCMsg { SessionStart = new SessionStart { Session = secret + ":7" } });
			var hs = Receive().Handshake;
			// own is the fixed private exponent; the value sent is g^own mod p.
			BigInteger p = Number(hs.P), g = Number(hs.G), own = 987654321;
			// Numbers travel as unsigned big-endian bytes, as Number reads them.
			Send(new RPCMsg { HandshakeAck = new HandshakeAck { K = ByteString.CopyFrom(BigInteger.ModPow(g, own, p).ToByteArray(true, true)), Response = "0", Version = 1 } });
			// The key is the hex text of the shared value K^own mod p in UTF-8. ToString("X") adds
			// a leading 0 when the top digit is 8 or more (0xF1 gives "0F1"), and trimming gives
			// "F1".
			key = Encoding.UTF8.GetBytes(BigInteger.ModPow(Number(hs.K), own, p).ToString("X").TrimStart('0'));
			Assert.Equal(RPCMsg.MsgOneofCase.SessionReady, Receive().MsgCase);
		}

		static BigInteger Number(ByteString b) { return new BigInteger(b.Span, true, true); }

		public void Send(RPCMsg msg, bool badSignature = false)
		{
			var frame = new SignedRPC { Data = msg.ToByteString() };
			// key is set only once the handshake is done, so the handshake frames go unsigned.
			if (key != null)
			{
				byte[] nonce = { 1, 2, 3, 4 };
				// The signature is HMAC-SHA1 over the message bytes followed by the nonce.
				byte[] sig = new HMACSHA1(key).ComputeHash(frame.Data.ToByteArray().Concat(nonce).ToArray());
				// The byte is flipped after hashing, so the frame carries a wrong signature for
				// correct data.
				if (badSignature) sig[0] ^= 0xFF;
				frame.Nonce = ByteString.CopyFrom(nonce);
				frame.Sig = ByteString.CopyFrom(sig);
			}
			frame.WriteDelimitedTo(stream);
		}

		public RPCMsg Receive()
		{
			var frame = SignedRPC.Parser.ParseDelimitedFrom(stream);
			if (key != null)
				Assert.Equal(new HMACSHA1(key).ComputeHash(frame.Data.ToByteArray().Concat(frame.Nonce.ToByteArray()).ToArray()), frame.Sig.ToByteArray());
			return RPCMsg.Parser.ParseFrom(frame.Data);
		}

		public RPCMsg ReceiveUntil(RPCMsg.MsgOneofCase kind)
		{
			while (true)
			{
				var msg = Receive();
				// Messages of other kinds are skipped, not kept for a later call.
				if (msg.MsgCase == kind) return msg;
			}
		}

		public void Dispose() { client.Close(); }
	}
}
