// Stand-in for the game's RPC server (the teams channel that RPCManager and TeamManager speak) on 127.0.0.1.
// Framing: each message is a length-delimited SignedRPC whose data is an RPCMsg. Handshake: the client sends
// SessionStart ("<session secret>:<nonce>"); the server answers Handshake (Diffie-Hellman p, g and its public key k,
// unsigned and most significant byte first, and a base64 challenge); the client answers HandshakeAck (its own k,
// the challenge's response, protocol version); both take k^private mod p as the session key, and from SessionReady
// on every message is signed: sig = HMAC-SHA1(key = UTF-8 of the key's upper-case hex digits, data + nonce).
// A message with a missing or bad signature is refused (RpcError AuthenticationFailed) and not acted on.
// Teams, members, join requests and each team's event history are kept in memory; every answer comes from them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Com.Dorvivo.Minilegend;
using Google.Protobuf;
using Numeric = System.Numerics.BigInteger;

namespace RpcServer
{
	// A player as the team server knows them, from the game server's record of a live session.
	public sealed class Player
	{
		public string Id = "";
		public string Name = "";
		public string AvatarId = "";
		public string FbId = "";
		public int Rank;
		public int Total;
		public int RankingPts;
		public int Exp;
		// The player's car as JSON (TeamController reads it into a dictionary).
		public string Car = "";
	}

	public sealed partial class TeamServer : IDisposable
	{
		// The error codes of the RPC layer (RPCErrorCodes in the game).
		public const int SessionNotFound = -101, ProtocolMismatch = -103, UnexpectedMessage = -104, AuthenticationFailed = -105;
		public const uint ProtocolVersion = 1;

		sealed class Member
		{
			public Player Player;
			public MemberState State;
		}

		sealed class Team
		{
			public string Id, Name, Emblem, Motd;
			public bool Approval;
			public readonly List<Member> Members = new List<Member>();
			public readonly List<Player> Requests = new List<Player>();
			public readonly List<RPCMsg> History = new List<RPCMsg>();
		}

		// One client connection; Write signs once the session key is agreed.
		sealed class Session
		{
			public TcpClient Client;
			public Stream Stream;
			public Player Player;
			public byte[] Key;
			public string Response;
			public readonly object WriteLock = new object();
		}

		readonly Func<string, Player> findSession;
		TcpListener listener;
		readonly object gate = new object();
		readonly List<Team> teams = new List<Team>();
		readonly List<Session> sessions = new List<Session>();
		readonly RandomNumberGenerator rng = RandomNumberGenerator.Create();
		readonly Numeric p, g = 2;

		// The most members a team takes (the search panel shows at least 25 places).
		public int TeamLimit = 25;
		// The event that team rankings are counted for.
		public string EventId = "";
		// Asked before a team is made: false refuses with INSUFFICIENT_FUNDS. None set: making a team is free.
		public Func<Player, bool> PayForTeam;
		public int Port { get; private set; }
		// The challenge responses the clients gave, in order (the native check is not repeated here).
		public readonly List<string> Responses = new List<string>();

		// findSession: the player of a session secret, or null when there is no such live session.
		public TeamServer(Func<string, Player> findSession)
		{
			this.findSession = findSession;
			p = RandomPrime(256);
		}

		// Listens on 127.0.0.1:port (RPCManager's port setting; 0 takes a free one).
		public TeamServer Start(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			new Thread(Accept) { IsBackground = true, Name = "RpcServer" }.Start();
			return this;
		}

		public void Dispose()
		{
			listener.Stop();
			lock (gate)
			{
				foreach (var s in sessions) s.Client.Close();
				sessions.Clear();
			}
		}

		void Accept()
		{
			while (true)
			{
				TcpClient client;
				try { client = listener.AcceptTcpClient(); }
				catch (Exception) { return; }
				new Thread(() => Serve(client)) { IsBackground = true, Name = "RpcSession" }.Start();
			}
		}

		// ----- the handshake and the message loop -----

		void Serve(TcpClient client)
		{
			var s = new Session { Client = client, Stream = client.GetStream() };
			try
			{
				var start = Read(s);
				if (start.MsgCase != RPCMsg.MsgOneofCase.SessionStart)
				{
					Write(s, new RPCMsg { RpcError = new RpcError { Code = UnexpectedMessage, Msg = "SessionStart expected" } });
					return;
				}
				string session = start.SessionStart.Session;
				int colon = session.LastIndexOf(':');
				s.Player = findSession(colon < 0 ? session : session.Substring(0, colon));
				if (s.Player == null)
				{
					Write(s, new RPCMsg { RpcError = new RpcError { Code = SessionNotFound, Msg = "Session not found" } });
					return;
				}

				Numeric secret = RandomBelow(p - 2) + 1;
				string challenge = Convert.ToHexString(RandomBytes(16));
				Write(s, new RPCMsg { Handshake = new Handshake {
					P = ByteString.CopyFrom(Bytes(p)), G = ByteString.CopyFrom(Bytes(g)), K = ByteString.CopyFrom(Bytes(Numeric.ModPow(g, secret, p))),
					Challenge = Convert.ToBase64String(Encoding.UTF8.GetBytes(challenge)) } });

				var ack = Read(s);
				if (ack.MsgCase != RPCMsg.MsgOneofCase.HandshakeAck)
				{
					Write(s, new RPCMsg { RpcError = new RpcError { Code = UnexpectedMessage, Msg = "HandshakeAck expected" } });
					return;
				}
				if (ack.HandshakeAck.Version != ProtocolVersion)
				{
					Write(s, new RPCMsg { RpcError = new RpcError { Code = ProtocolMismatch, Msg = "Protocol version " + ack.HandshakeAck.Version } });
					return;
				}
				s.Response = ack.HandshakeAck.Response;
				Numeric shared = Numeric.ModPow(new Numeric(ack.HandshakeAck.K.Span, true, true), secret, p);
				s.Key = SessionKeyBytes(shared);
				lock (gate) Responses.Add(s.Response);
				Write(s, new RPCMsg { SessionReady = new SessionReady() });

				lock (gate)
				{
					foreach (var m in teams.SelectMany(t => t.Members).Where(m => m.Player.Id == s.Player.Id)) m.Player = s.Player;
					sessions.Add(s);
					var team = TeamOf(s.Player.Id);
					if (team != null) SendOnline(team);
				}

				while (true)
				{
					RPCMsg msg;
					try { msg = Read(s); }
					catch (InvalidDataException e)
					{
						Write(s, new RPCMsg { RpcError = new RpcError { Code = AuthenticationFailed, Msg = e.Message } });
						continue;
					}
					// a new team is paid for before the teams are locked (PayForTeam may lock its game server)
					if (msg.MsgCase == RPCMsg.MsgOneofCase.CreateTeam && PayForTeam != null && TeamIdOf(s.Player.Id) == null && !PayForTeam(s.Player))
						Error(s, TeamErrorCode.InsufficientFunds, "Cannot pay for a team");
					else lock (gate) Handle(s, msg);
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			finally
			{
				client.Close();
				lock (gate)
				{
					if (sessions.Remove(s))
					{
						var team = TeamOf(s.Player.Id);
						if (team != null) SendOnline(team);
					}
				}
			}
		}

		// The next message, its signature checked once the session key is agreed (the end of the stream throws).
		RPCMsg Read(Session s)
		{
			SignedRPC frame = SignedRPC.Parser.ParseDelimitedFrom(s.Stream);
			if (s.Key != null)
			{
				if (frame.Sig.IsEmpty) throw new InvalidDataException("RPC message is not signed.");
				if (!Sign(s.Key, frame.Data, frame.Nonce).SequenceEqual(frame.Sig.ToByteArray()))
					throw new InvalidDataException("RPC message failed authentication");
			}
			return RPCMsg.Parser.ParseFrom(frame.Data);
		}

		void Write(Session s, RPCMsg msg)
		{
			var frame = new SignedRPC { Data = msg.ToByteString() };
			if (s.Key != null)
			{
				frame.Nonce = ByteString.CopyFrom(RandomBytes(4));
				frame.Sig = ByteString.CopyFrom(Sign(s.Key, frame.Data, frame.Nonce));
			}
			lock (s.WriteLock)
			{
				try
				{
					frame.WriteDelimitedTo(s.Stream);
					s.Stream.Flush();
				}
				catch (IOException) { }
				catch (ObjectDisposedException) { }
			}
		}

		static byte[] Sign(byte[] key, ByteString data, ByteString nonce)
		{
			using (var hmac = new HMACSHA1(key)) return hmac.ComputeHash(data.ToByteArray().Concat(nonce.ToByteArray()).ToArray());
		}

		// ----- the maths of the key exchange -----

		// The session key as both sides hold it: the UTF-8 bytes of its upper-case hex digits, no leading zeros.
		public static byte[] SessionKeyBytes(Numeric key)
		{
			string hex = key.ToString("X").TrimStart('0');
			return Encoding.UTF8.GetBytes(hex.Length == 0 ? "0" : hex);
		}

		// A number as the handshake carries it: unsigned, most significant byte first.
		public static byte[] Bytes(Numeric n) { return n.ToByteArray(true, true); }

		byte[] RandomBytes(int n)
		{
			var b = new byte[n];
			rng.GetBytes(b);
			return b;
		}

		Numeric RandomBelow(Numeric limit)
		{
			int bytes = limit.GetByteCount(true);
			while (true)
			{
				var n = new Numeric(RandomBytes(bytes), true, true);
				if (n < limit) return n;
			}
		}

		Numeric RandomPrime(int bits)
		{
			while (true)
			{
				var b = RandomBytes(bits / 8);
				b[0] |= 0x80;
				b[b.Length - 1] |= 1;
				var n = new Numeric(b, true, true);
				if (IsProbablePrime(n, 32)) return n;
			}
		}

		// Miller-Rabin.
		bool IsProbablePrime(Numeric n, int rounds)
		{
			foreach (int small in new[] { 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37 })
				if (n % small == 0) return n == small;
			Numeric d = n - 1;
			int r = 0;
			while (d.IsEven) { d >>= 1; r++; }
			for (int i = 0; i < rounds; i++)
			{
				Numeric a = RandomBelow(n - 3) + 2;
				Numeric x = Numeric.ModPow(a, d, n);
				if (x == 1 || x == n - 1) continue;
				bool composite = true;
				for (int j = 1; j < r && composite; j++)
				{
					x = Numeric.ModPow(x, 2, n);
					if (x == n - 1) composite = false;
				}
				if (composite) return false;
			}
			return true;
		}
	}
}
