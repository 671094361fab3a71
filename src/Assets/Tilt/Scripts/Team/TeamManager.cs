/*
 * Connects the game's team features to the RPC connection. Static request methods wrap one command
 * each in an RPCMsg and send it through RPCManager. Replies come back through
 * OnRPCMessageReceivedHandler, which switches on the message case, converts the protobuf payload
 * into the nested plain classes and raises the matching static event. Connect must run first so
 * the RPC events reach the singleton, and a disconnect unhooks them again. A second,
 * callback-based GetTeamInfo goes through ServerCommManager instead and keeps a per-team cache
 * that expires after teamDataExpiredLimit seconds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Twitchy;
using Com.Dorvivo.Minilegend;
using Google.Protobuf.Collections;

/// <summary>
/// The static methods reach the object's state through instance, which is inherited from
/// TwitchySingleton; Awake registers this object with that base, so the static members depend on it
/// having run.
/// </summary>
public class TeamManager : TwitchySingleton<TeamManager>
{
	/// <summary>
	/// Team list shared between message cases. TeamList replaces its whole content, and TeamStatus
	/// replaces it with a single entry. The SetTeamEmblem, SetTeamMessage and EventHistory cases
	/// read the first entry whose Status is neither NO_TEAM nor PENDING. This same list object is
	/// handed to TeamLoaded, TeamCreated, TeamEmblemChanged and TeamMessageChanged subscribers, so
	/// a list they keep will change when the next message arrives.
	/// </summary>
	protected List<TeamManager.TeamInfo> mTeamStatus = new List<TeamManager.TeamInfo>();

	/// <summary>
	/// Age in seconds after which the callback GetTeamInfo treats a cachedTeamData entry as stale.
	/// The test is strictly greater-than, so an entry exactly 60 seconds old is still served from
	/// the cache.
	/// </summary>
	private int teamDataExpiredLimit = 60;

	public class TeamInfoEventArgs : EventArgs
	{
		/// <summary>
		/// Holds the reference it is given, not a copy, so for the team events it is mTeamStatus
		/// itself.
		/// </summary>
		public List<TeamManager.TeamInfo> teams;

		public TeamInfoEventArgs(List<TeamManager.TeamInfo> teamlist)
		{
			this.teams = teamlist;
		}
	}

	/// <summary>
	/// Carried by both JoinRequestReceived and PlayerJoined, live and as history data for the
	/// "JoinRequest" and "PlayerJoined" entries.
	/// </summary>
	public class JoinRequestEventArgs : EventArgs
	{
		public string PlayerId;
        public string Name;
        public string AvatarId;
        public string FbId;
		
		public JoinRequestEventArgs(string pid, string name, string avatarId, string fbid)
		{
			this.PlayerId = pid;
            this.Name = name;
            this.AvatarId = avatarId;
            this.FbId = fbid;
		}
	}	

	/// <summary>
	/// Filled from JoinApproval messages, both live and in history; ApprovedBy is stored exactly as
	/// the server sent it.
	/// </summary>
	public class JoinApprovalEventArgs : EventArgs
	{
		public string PlayerId;
		public bool Approved;
		public string ApprovedBy;
		
		public JoinApprovalEventArgs(string pid, bool approved, string approvedBy)
		{
			this.PlayerId = pid;
			this.Approved = approved;
			this.ApprovedBy = approvedBy;
		}
	}

	/// <summary>
	/// Shared by PlayerLeft and PlayerKicked, live and in history, so one handler can serve both
	/// events.
	/// </summary>
	public class PlayerLeftEventArgs : EventArgs
	{
		public string PlayerId;
        public string Name;
        public string AvatarId;
        public string FbId;

		public PlayerLeftEventArgs(string pid, string n, string avatarid, string fbid)
		{
			this.PlayerId = pid;
            this.Name = n;
            this.AvatarId = avatarid;
            this.FbId = fbid;
		}
	}	

	/// <summary>
	/// Position is the server's integer cast to MemberStatus; a value outside 0 to 4 is kept as an
	/// unnamed enum value and is not rejected.
	/// </summary>
	public class PlayerStatusChangeEventArgs : EventArgs
	{
		public string PlayerId;
		public string Name;
		public MemberStatus Position;

		public PlayerStatusChangeEventArgs(string pid, string n, MemberStatus pos)
		{
			this.PlayerId = pid;
			this.Name = n;
			this.Position = pos;
		}
	}
	/// <summary>
	/// Timestamp stays the string the server sent; nothing here parses or orders by it.
	/// </summary>
	public class TeamChatEventArgs : EventArgs
	{
		public string Sender;
		public string Message;
        public string Timestamp;
		public string SenderName;

        public TeamChatEventArgs(string sender, string message, string timestamp, string senderName)
		{
			this.Sender = sender;
			this.Message = message;
            this.Timestamp = timestamp;
            this.SenderName = senderName;
		}
	}

	public class MembersOnlineEventArgs : EventArgs
	{
		public int Online;

		public MembersOnlineEventArgs(int o)
		{
			this.Online = o;
		}
	}

	/// <summary>
	/// One replayed entry from an EventHistory message. Type is one of the fixed strings set in
	/// OnRPCMessageReceivedHandler, for example "TeamChat" or "Disbanded". Data holds the EventArgs
	/// subclass the matching live event would carry, so a reader must pick the cast from Type.
	/// </summary>
	public class EventHistory
	{
		public string Type;
		public System.EventArgs Data;
	}
	public class EventHistoryEventArgs : EventArgs
	{
		public List<EventHistory> History;
		
		public EventHistoryEventArgs(List<EventHistory> history)
		{
			this.History = history;
		}
	}

	/// <summary>
	/// Data holder for one member. The TeamList, TeamStatus, GetTeamInfoResult and
	/// TeamMemberProfile cases fill every field, while search and ranking results fill only
	/// PlayerID and leave the rest at their defaults.
	/// </summary>
	public class TeamMemberInfo
	{
		private string _PlayerID;
		private string _AvatarID;
        private string _FbID;
		private string _Name;
		private int _Rank;
		/// <summary>
		/// Filled from the protobuf member field named Total.
		/// </summary>
		private int _RankTotal;
		private int _RankingPts;
		private MemberStatus _Status;

		public string PlayerID
		{
			get{ return _PlayerID; }
			set{ _PlayerID = value; }
		}
		public string AvatarID
		{
			get{ return _AvatarID; }
			set{ _AvatarID = value; }
		}
        public string FbID
        {
            get { return _FbID; }
            set { _FbID = value; }
        }
		public string Name
		{
			get{ return _Name; }
			set{ _Name = value; }
		}
		public int Rank
		{
			get{ return _Rank; }
			set{ _Rank = value; }
		}
		public int RankTotal
		{
			get{ return _RankTotal; }
			set{ _RankTotal = value; }
		}
		public int RankingPts
		{
			get{ return _RankingPts; }
			set{ _RankingPts = value; }
		}
		public MemberStatus Status
		{
			get{ return _Status; }
			set{ _Status = value; }
		}
	}

	/// <summary>
	/// Member data plus Exp and Car; built only in the TeamMemberProfile message case.
	/// </summary>
	public class TeamMemberProfile : TeamMemberInfo
	{
		private int _Exp;
		private string _Car;

		public int Exp
		{
			get{ return _Exp; }
			set{ _Exp = value; }
		}
		public string Car
		{
			get{ return _Car; }
			set{ _Car = value; }
		}
	}
	public class TeamMemberProfileEventArgs : EventArgs
	{
		public TeamMemberProfile Profile;
		
		public TeamMemberProfileEventArgs(TeamMemberProfile p)
		{
			this.Profile = p; 
		}
	}

    /// <summary>
    /// Client view of one team. The handlers treat an entry whose Status is NO_TEAM or PENDING as
    /// not the player's active team. GetTeamInfoResult and search results never copy Online, and
    /// search results also skip Limit, so those stay 0.
    /// </summary>
    public class TeamInfo
    {
		private MemberStatus _Status;
		private string _TeamID;
		private string _Name;
		private string _Emblem;
		private string _Motd;
		private int _Limit;
		private List<TeamMemberInfo> _Members;
        private int _Online;

		public MemberStatus Status
		{
			get{ return _Status; }
			set{ _Status = value; }
		}
		public string TeamID
		{
			get{ return _TeamID; }
			set{ _TeamID = value; }
		}
		public string Name
		{
			get{ return _Name; }
			set{ _Name = value; }
		}
		public string Emblem
		{
			get{ return _Emblem; }
			set{ _Emblem = value; }
		}
		public string Motd
		{
			get{ return _Motd; }
			set{ _Motd = value; }
		}
		public int Limit
		{
			get{ return _Limit; }
			set{ _Limit = value; }
		}
		public List<TeamMemberInfo> Members
		{
			get{ return _Members; }
			set{ _Members = value; }
		}
        public int Online
        {
            get { return _Online; }
            set { _Online = value; }
        }
    }

	/// <summary>
	/// Ranking row; its Members list holds entries with only PlayerID filled.
	/// </summary>
	public class TeamRanking
	{
		private string _EventID;
		private string _TeamID;
		private int _RankingPts;
		private int _Rank;
		private string _Name;
		private string _Emblem;
		private string _Motd;
		private List<TeamMemberInfo> _Members;
		
		public string EventID
		{
			get{ return _EventID; }
			set{ _EventID = value; }
		}
		public string TeamID
		{
			get{ return _TeamID; }
			set{ _TeamID = value; }
		}
		public int RankingPts
		{
			get{ return _RankingPts; }
			set{ _RankingPts = value; }
		}
		public int Rank
		{
			get{ return _Rank; }
			set{ _Rank = value; }
		}
		public string Name
		{
			get{ return _Name; }
			set{ _Name = value; }
		}
		public string Emblem
		{
			get{ return _Emblem; }
			set{ _Emblem = value; }
		}
		public string Motd
		{
			get{ return _Motd; }
			set{ _Motd = value; }
		}
		public List<TeamMemberInfo> Members
		{
			get{ return _Members; }
			set{ _Members = value; }
		}
	}
	public class TeamRankingEventArgs : EventArgs
	{
		public List<TeamRanking> rankings;
		
		public TeamRankingEventArgs(List<TeamRanking> r ) {
			this.rankings = r;
		}
	}

	/// <summary>
	/// Converted straight to and from the server's integers: PromotePlayer sends (int)pos and every
	/// handler casts back. Renumbering a value changes both what is sent and how replies are read.
	/// </summary>
	public enum MemberStatus
	{
		NO_TEAM = 0,
		PENDING = 1,
		LEADER = 2,
		SUB_LEADER = 3,
		MEMBER = 4
	}

	/// <summary>
	/// The TeamError case forwards the server's code as an int inside RPCErrorEventArgs, where a
	/// subscriber can compare it with these values.
	/// </summary>
	public enum TeamErrorCodes
	{
		UNKNOWN = 0,
		NO_TEAM = 1,
		IN_TEAM = 2,
		TEAMID_NOTFOUND = 3,
		INSUFFICIENT_FUNDS = 4,
		INSUFFICIENT_PRIVILEGES = 5,
		PLAYERID_NOTFOUND = 6,
		RANKING_NOTFOUND = 7,
		DUPLICATE_JOIN_REQUEST = 8,
		TEAM_FULL = 9
	}
	
	#region EventHandlers
	/// <summary>
	/// The events are static, so subscribers attach to TeamManager itself. Each one is raised by
	/// its On... method below with the singleton as sender, and those methods are called only from
	/// the RPC handlers in this class.
	/// </summary>
	public static event EventHandler TeamConnected;
	public static event EventHandler TeamDisconnected;
	public static event EventHandler<RPCErrorEventArgs> TeamConnectionError;
	public static event EventHandler<RPCErrorEventArgs> TeamError;
	public static event EventHandler<TeamInfoEventArgs> TeamLoaded;
	public static event EventHandler<TeamInfoEventArgs> TeamCreated;
	public static event EventHandler JoinRequestSent;
	public static event EventHandler<JoinRequestEventArgs> JoinRequestReceived;
	public static event EventHandler<JoinRequestEventArgs> PlayerJoined;
	public static event EventHandler<JoinApprovalEventArgs> JoinApprovalReceived;
	public static event EventHandler JoinApprovalSent;
	public static event EventHandler<TeamInfoEventArgs> TeamEmblemChanged;
	public static event EventHandler<TeamInfoEventArgs> TeamMessageChanged;
	public static event EventHandler TeamSearchSent;
	public static event EventHandler<TeamInfoEventArgs> TeamSearchResultReceived;
	public static event EventHandler KickPlayerSent;
	public static event EventHandler<PlayerLeftEventArgs> PlayerKicked;
	public static event EventHandler LeaveTeamSent;
	public static event EventHandler<PlayerLeftEventArgs> PlayerLeft;
	public static event EventHandler<TeamChatEventArgs> TeamChatReceived;
	public static event EventHandler<EventHistoryEventArgs> EventHistoryReceived;
	public static event EventHandler PromoteMemberSent;
	public static event EventHandler<PlayerStatusChangeEventArgs> PlayerStatusChanged;
	public static event EventHandler<TeamMemberProfileEventArgs> TeamMemberProfileReceived;
	public static event EventHandler DisbandSent;
	public static event EventHandler Disbanded;
	public static event EventHandler<TeamInfoEventArgs> GetTeamInfoResult;
	public static event EventHandler<TeamRankingEventArgs> GetTeamRankingResult;
	public static event EventHandler<TeamRankingEventArgs> GetTeamRankingTableResult;
	public static event EventHandler<MembersOnlineEventArgs> MembersOnlineUpdated;
	#endregion
	
	protected void Awake()
	{
		// Registers this object as the singleton that Connect and the request methods reach
		// through instance.
		this.EstablishTwitchySingleton(this);
	}

	private void Start()
	{
	}

	private void Update()
	{
	}
	
	#region core-methods
	
	/// <summary>
	/// Removes the four handlers before adding them again. Removing a delegate that is not
	/// subscribed does nothing, so repeated Connect calls never subscribe twice or raise every team
	/// event twice per message. Subscribing before RPCManager.Connect lets this attempt's
	/// RPCConnected reach OnRPCConnectedHandler.
	/// </summary>
	public static void Connect()
	{
		RPCManager.RPCConnected -= instance.OnRPCConnectedHandler;
		RPCManager.RPCDisconnected -= instance.OnRPCDisconnectedHandler;
		RPCManager.RPCConnectionError -= instance.OnRPCConnectionErrorHandler;
		RPCManager.RPCMessageReceived -= instance.OnRPCMessageReceivedHandler;
		RPCManager.RPCConnected += new EventHandler(instance.OnRPCConnectedHandler);
		RPCManager.RPCDisconnected += new EventHandler(instance.OnRPCDisconnectedHandler);
		RPCManager.RPCConnectionError += new EventHandler<RPCErrorEventArgs>(instance.OnRPCConnectionErrorHandler);
		RPCManager.RPCMessageReceived += new EventHandler<RPCMessageEventArgs>(instance.OnRPCMessageReceivedHandler);
		
		if (!RPCManager.IsConnected())
		{
			RPCManager.Connect();
		}
	}
	
	/// <summary>
	/// Only closes the connection. The handlers stay attached until RPCDisconnected arrives and
	/// OnRPCDisconnectedHandler removes them.
	/// </summary>
	public static void Disconnect()
	{
		if (RPCManager.IsConnected())
		{
			RPCManager.Disconnect();
		}
	}
	#endregion
	
	#region team-methods

	/// <summary>
	/// Each request method in this region builds an RPCMsg with one payload field set and sends it
	/// without checking the connection or waiting. Anything the server sends back arrives later as
	/// a separate message in OnRPCMessageReceivedHandler and is reported through the static events.
	/// </summary>
	public static void LoadTeam()
	{
		RPCMsg msg = new RPCMsg();
		msg.LoadTeam = new LoadTeam();
		
		RPCManager.SendRPCMessage(msg);
	}

	/// <summary>
	/// All four values go out as given; the client checks none of them.
	/// </summary>
	public static void CreateTeam(string TeamName, string Emblem, bool Approval, string Motd)
	{
		RPCMsg msg = new RPCMsg();
		CreateTeam ct = new CreateTeam();
		ct.Name = TeamName;
		ct.Emblem = Emblem;
		ct.Approval = Approval;
		ct.Motd = Motd;
		msg.CreateTeam = ct;
		
		RPCManager.SendRPCMessage(msg);
	}
	
	public static void JoinTeam(string TeamID)
	{
		RPCMsg msg = new RPCMsg();
		JoinTeam jt = new JoinTeam();
		jt.TeamId = TeamID;
		msg.JoinTeam = jt;
		
		RPCManager.SendRPCMessage(msg);	
	}

	/// <summary>
	/// Any EventHistory message that arrives is converted entry by entry and raised once as
	/// EventHistoryReceived.
	/// </summary>
	public static void GetEventHistory()
	{
		RPCMsg msg = new RPCMsg();
		GetEventHistory jt = new GetEventHistory();
		msg.GetEventHistory = jt;
		
		RPCManager.SendRPCMessage(msg);	
	}

	/// <summary>
	/// Returns nothing. A TeamMemberProfile message, whenever it arrives, is raised as
	/// TeamMemberProfileReceived.
	/// </summary>
	public static void GetMemberProfile(string TeamId, string PlayerId)
	{
		RPCMsg msg = new RPCMsg();
		GetTeamMember t = new GetTeamMember();
		t.TeamId = TeamId;
		t.PlayerId = PlayerId;
		msg.GetTeamMember = t;
		
		RPCManager.SendRPCMessage(msg);
	}

	/// <summary>
	/// This overload goes over the RPC connection and reports through the GetTeamInfoResult event.
	/// The overload with a callback near the end of the class uses ServerCommManager and the cache
	/// instead.
	/// </summary>
	public static void GetTeamInfo(string TeamId)
	{
		RPCMsg msg = new RPCMsg();
		GetTeamInfo ti = new GetTeamInfo();
		ti.TeamId = TeamId;
		msg.GetTeamInfo = ti;
		
		RPCManager.SendRPCMessage(msg);
	}


	/// <summary>
	/// The same message carries approvals and rejections; Approved false rejects the player with
	/// that id.
	/// </summary>
	public static void SendJoinApproval(string PlayerId, bool Approved)
	{
		RPCMsg msg = new RPCMsg();
		JoinApproval ja = new JoinApproval();
		ja.PlayerId = PlayerId;
		ja.Approved = Approved;
		
		msg.JoinApproval = ja;
		
		RPCManager.SendRPCMessage(msg);
	}

	/// <summary>
	/// Local state is not touched here. mTeamStatus changes only when a SetTeamEmblem message comes
	/// back in.
	/// </summary>
	public static void SetTeamEmblem(string Emblem)
	{
		RPCMsg msg = new RPCMsg();
		SetTeamEmblem ste = new SetTeamEmblem();
		ste.Emblem = Emblem;
		
		msg.SetTeamEmblem = ste;
		
		RPCManager.SendRPCMessage(msg);
	}
	
	public static void SetTeamMessage(string Message)
	{
		RPCMsg msg = new RPCMsg();
		SetTeamMessage stm = new SetTeamMessage();
		stm.Message = Message;
		
		msg.SetTeamMessage = stm;
		
		RPCManager.SendRPCMessage(msg);
	}
	
	/// <summary>
	/// A search produces two messages: SearchTeamOk raises TeamSearchSent, and SearchTeamResult
	/// raises TeamSearchResultReceived with the teams.
	/// </summary>
	public static void SearchTeam(string query)
	{
		RPCMsg msg = new RPCMsg();
		SearchTeam st = new SearchTeam();
		st.Query = query;
		
		msg.SearchTeam = st;
		
		RPCManager.SendRPCMessage(msg);
	}

	/// <summary>
	/// mTeamStatus is not cleared here or by LeaveTeamOk; it keeps the old team until a TeamList or
	/// TeamStatus message replaces it.
	/// </summary>
	public static void LeaveTeam()
	{
		RPCMsg msg = new RPCMsg();
		LeaveTeam lt = new LeaveTeam();

		msg.LeaveTeam = lt;
		
		RPCManager.SendRPCMessage(msg);
	}

	public static void KickPlayer(string pid)
	{
		RPCMsg msg = new RPCMsg();
		KickPlayer kp= new KickPlayer();
		kp.PlayerId = pid;
		
		msg.KickPlayer = kp;
		
		RPCManager.SendRPCMessage(msg);
	}	

	public static void SendTeamChat(string message)
	{
		RPCMsg msg = new RPCMsg();
		TeamChat tc = new TeamChat();
		tc.Message = message;
		
		msg.TeamChat = tc;
		
		RPCManager.SendRPCMessage(msg);
	}
	
	/// <summary>
	/// Position is sent as the enum's integer, so SUB_LEADER goes out as 3 and MEMBER as 4.
	/// </summary>
	public static void PromotePlayer(string pid, MemberStatus pos)
	{
		RPCMsg msg = new RPCMsg();
		PromoteMember pm = new PromoteMember();
		pm.PlayerId = pid;
		pm.Position = (int)pos;
		
		msg.PromoteMember = pm;
		
		RPCManager.SendRPCMessage(msg);
	}
	
	/// <summary>
	/// Disbanded messages only raise an event; nothing in this class removes the team from
	/// mTeamStatus.
	/// </summary>
	public static void Disband()
	{
		RPCMsg msg = new RPCMsg();
		Disband d = new Disband();
		
		msg.Disband = d;
		
		RPCManager.SendRPCMessage(msg);
	}

	public static void GetTeamRankingTable()
	{
		RPCMsg msg = new RPCMsg();
		GetTeamRankingTable grt = new GetTeamRankingTable();
		
		msg.GetTeamRankingTable = grt;
		
		RPCManager.SendRPCMessage(msg);
	}

	public static void GetTeamRanking(string TeamID)
	{
		RPCMsg msg = new RPCMsg();
		GetTeamRanking grt = new GetTeamRanking();
		grt.TeamId = TeamID;
		
		msg.GetTeamRanking = grt;
		
		RPCManager.SendRPCMessage(msg);
	}

	#endregion
	
	#region event-handlers
	
	/// <summary>
	/// Each On... method logs, then raises its event only when at least one subscriber exists,
	/// because invoking a null delegate throws.
	/// </summary>
	protected virtual void OnTeamConnected(EventArgs e)
	{
		Debug.Log("Team connected");
		if (TeamConnected != null)
		{
			TeamConnected(this, e);
		}
	}
	
	protected virtual void OnTeamDisconnected(EventArgs e)
	{
		Debug.Log("Team disconnected");
		if (TeamDisconnected != null)
		{
			TeamDisconnected(this, e);
		}
	}
	
	protected virtual void OnTeamConnectionError(RPCErrorEventArgs e)
	{
		Debug.Log("Team connection error");
		if (TeamConnectionError != null)
		{
			TeamConnectionError(this, e);
		}
	}
	
	protected virtual void OnTeamError(RPCErrorEventArgs e)
	{
		Debug.Log("Team error");
		if (TeamError != null)
		{
			TeamError(this, e);
		}
	}

	protected virtual void OnTeamLoaded(TeamInfoEventArgs e)
	{
		Debug.Log ("Team Loaded");
		if (TeamLoaded != null)
		{
			TeamLoaded(this, e);
		}
	}
	
	protected virtual void OnTeamCreated(TeamInfoEventArgs e)
	{
		Debug.Log ("Team Created");
		if (TeamCreated != null)
		{
			TeamCreated(this, e);
		}
	}

	protected virtual void OnTeamEmblemChanged(TeamInfoEventArgs e)
	{
		Debug.Log ("Team Emblem Changed");
		if (TeamEmblemChanged != null)
		{
			TeamEmblemChanged(this, e);
		}
	}

	protected virtual void OnTeamMessageChanged(TeamInfoEventArgs e)
	{
		Debug .Log ("Team Message Changed");
		if (TeamMessageChanged != null)
		{
			TeamMessageChanged(this, e);
		}
	}

	protected virtual void OnJoinRequestSent(EventArgs e)
	{
		Debug.Log ("JoinRequestSent");
		if (JoinRequestSent != null)
		{
			JoinRequestSent(this, e);
		}
	}
	
	protected virtual void OnJoinRequestReceived(JoinRequestEventArgs e)
	{
		Debug.Log ("JoinRequestReceived");
		if (JoinRequestReceived != null)
		{
			JoinRequestReceived(this, e);
		}
	}
	
	/// <summary>
	/// Unlike most of its neighbours this writes no log line before raising.
	/// </summary>
	protected virtual void OnPlayerJoined(JoinRequestEventArgs e)
	{
		if (PlayerJoined != null)
		{
			PlayerJoined(this, e);
		}
	}

	protected virtual void OnJoinApprovalSent(EventArgs e)
	{
		Debug.Log ("JoinApprovalSent");
		if (JoinApprovalSent != null)
		{
			JoinApprovalSent(this, e);
		}
	}

	protected virtual void OnJoinApprovalReceived(JoinApprovalEventArgs e)
	{
		Debug.Log ("JoinApprovalReceived");
		if (JoinApprovalReceived != null)
		{
			JoinApprovalReceived(this, e);
		}
	}
	
	protected virtual void OnTeamSearchResultsReceived(TeamInfoEventArgs e)
	{
		if (TeamSearchResultReceived != null)
		{
			TeamSearchResultReceived(this, e);
		}
	}
	
	protected virtual void OnTeamSearchSent(EventArgs e)
	{
		Debug.Log ("TeamSearchSent");
		if (TeamSearchSent != null)
		{
			TeamSearchSent(this, e);
		}
	}

	protected virtual void OnKickPlayerSent(EventArgs e)
	{
		Debug.Log ("KickPlayerSent");
		if (KickPlayerSent != null)
		{
			KickPlayerSent(this, e);
		}
	}

	protected virtual void OnPlayerKicked(PlayerLeftEventArgs e)
	{
		Debug.Log ("PlayerKicked");
		if (PlayerKicked != null)
		{
			PlayerKicked(this, e);
		}
	}

	protected virtual void OnLeaveTeamSent(EventArgs e)
	{
		Debug.Log ("LeaveTeam");
		if (LeaveTeamSent != null)
		{
			LeaveTeamSent(this, e);
		}
	}
	
	protected virtual void OnPlayerLeft(PlayerLeftEventArgs e)
	{
		Debug.Log ("PlayerLeft");
		if (PlayerLeft != null)
		{
			PlayerLeft(this, e);
		}
	}

	protected virtual void OnTeamChatReceived(TeamChatEventArgs e)
	{
		Debug.Log ("TeamChat");
		if (TeamChatReceived != null)
		{
			TeamChatReceived(this, e);
		}
	}

	protected virtual void OnPromoteMemberSent(EventArgs e)
	{
		Debug.Log ("PromoteMemberSent");
		if (PromoteMemberSent != null)
		{
			PromoteMemberSent(this, e);
		}
	}

	protected virtual void OnPlayerStatusChanged(PlayerStatusChangeEventArgs e)
	{
		Debug.Log ("PlayerStatusChanged");
		if (PlayerStatusChanged != null)
		{
			PlayerStatusChanged(this, e);
		}
	}

	protected virtual void OnDisbandSent(EventArgs e)
	{
		Debug.Log ("DisbandSent");
		if (DisbandSent != null)
		{
			DisbandSent(this, e);
		}
	}

	protected virtual void OnDisbanded(EventArgs e)
	{
		Debug.Log ("Disbanded");
		if (Disbanded != null)
		{
			Disbanded(this, e);
		}
	}
	
	protected virtual void OnTeamMemberProfileReceived(TeamMemberProfileEventArgs e)
	{
		Debug.Log ("TeamMemberProfileReceived");
		if (TeamMemberProfileReceived != null)
		{
			TeamMemberProfileReceived(this, e);
		}
	}
	
	protected virtual void OnEventHistoryReceived(EventHistoryEventArgs e)
	{
		Debug.Log ("EventHistoryReceived");
		if (EventHistoryReceived != null)
		{
			EventHistoryReceived(this, e);
		}
	}

	protected virtual void OnGetTeamInfoResult(TeamInfoEventArgs e)
	{
		Debug.Log ("GetTeamInfoResult");
		if (GetTeamInfoResult != null)
		{
			GetTeamInfoResult(this, e);
		}
	}

	protected virtual void OnGetTeamRankingResult(TeamRankingEventArgs e)
	{
		Debug.Log ("GetTeamRankingResult");
		if (GetTeamRankingResult != null)
		{
			GetTeamRankingResult(this, e);
		}
	}

	protected virtual void OnGetTeamRankingTableResult(TeamRankingEventArgs e)
	{
		Debug.Log ("GetTeamRankingTableResult");
		if (GetTeamRankingTableResult != null)
		{
			GetTeamRankingTableResult(this, e);
		}
	}

	protected virtual void OnMembersOnlineUpdated(MembersOnlineEventArgs e)
	{
		Debug.Log ("MembersOnlineUpdated");
		if (MembersOnlineUpdated != null)
		{
			MembersOnlineUpdated(this, e);
		}
	}
	#endregion

	#region rpc-event-handlers
	
	/// <summary>
	/// Passes the RPC layer's arguments straight through to TeamConnected.
	/// </summary>
	protected virtual void OnRPCConnectedHandler(object sender, EventArgs e)
	{
		OnTeamConnected(e);
	}
	
	/// <summary>
	/// Raises TeamDisconnected first and then detaches all four handlers. After a disconnect no
	/// team event fires until Connect subscribes again.
	/// </summary>
	protected virtual void OnRPCDisconnectedHandler(object sender, EventArgs e)
	{
		OnTeamDisconnected(e);
		RPCManager.RPCConnected -= OnRPCConnectedHandler;
		RPCManager.RPCDisconnected -= OnRPCDisconnectedHandler;
		RPCManager.RPCConnectionError -= OnRPCConnectionErrorHandler;
		RPCManager.RPCMessageReceived -= OnRPCMessageReceivedHandler;
	}
	
	protected virtual void OnRPCConnectionErrorHandler(object sender, RPCErrorEventArgs e)
	{
		OnTeamConnectionError(e);
	}
	
	/// <summary>
	/// Central dispatcher. Each RPCMsg carries one oneof case, and a case not listed here falls out
	/// of the switch and is ignored. Each listed case converts its payload into the plain classes
	/// above and raises one event.
	/// </summary>
	protected virtual void OnRPCMessageReceivedHandler(object sender, RPCMessageEventArgs e)
	{
		switch (e.message.MsgCase)
		{
			// The protobuf code is cast to int for RPCErrorEventArgs and raised as TeamError. An
			// RpcError, by contrast, is routed to TeamConnectionError below.
			case RPCMsg.MsgOneofCase.TeamError:
			{
				Debug.Log ("[Team] Error: [" + e.message.TeamError.Code + "] - " + e.message.TeamError.Msg);
				OnTeamError(new RPCErrorEventArgs(e.message.TeamError.Msg, (int)e.message.TeamError.Code));
				break;
			}
			case RPCMsg.MsgOneofCase.RpcError:
			{
				Debug.Log ("[RPC] Error: [" + e.message.RpcError.Code + "] - " + e.message.RpcError.Msg);
				OnTeamConnectionError(new RPCErrorEventArgs(e.message.RpcError.Msg, e.message.RpcError.Code));
				break;
			}
			// Clears mTeamStatus before rebuilding it, so it ends with one entry per TeamStatus in
			// message order. An empty list leaves mTeamStatus empty and still raises TeamLoaded.
			case RPCMsg.MsgOneofCase.TeamList:
			{
				Debug.Log ("[Team RPC] TeamList");
				RepeatedField<TeamStatus> teams = e.message.TeamList.Teams;
				mTeamStatus.Clear();
				
				foreach (TeamStatus ts in teams)
				{
					TeamInfo ti = new TeamInfo();
					ti.Name = ts.Name; 
					ti.TeamID = ts.TeamId;
					// Raw integer cast with no range check, as for every MemberStatus conversion
					// here.
					ti.Status = (MemberStatus) ts.Status;
					ti.Emblem = ts.Emblem;
					ti.Motd = ts.Motd;
					ti.Members = new List<TeamMemberInfo>();
					ti.Online = ts.Online;
					ti.Limit = ts.Limit;

					RepeatedField<TeamMember> members = ts.Members;
					
					foreach (TeamMember m in members)
					{
						TeamMemberInfo tmi = new TeamMemberInfo();
						
						tmi.PlayerID = m.PlayerId;
						tmi.AvatarID = m.AvatarId;
                        tmi.FbID = m.FbId;
						tmi.Name = m.Name;
						tmi.Rank = m.Rank;
						tmi.RankTotal = m.Total;
						tmi.RankingPts = m.RankingPts;
						tmi.Status = (MemberStatus) m.Status;
						
						ti.Members.Add (tmi);
					}
					
					mTeamStatus.Add(ti);
				}
				
				OnTeamLoaded (new TeamInfoEventArgs(mTeamStatus));
				break;	
			}
			
			// Builds one team, replaces the whole of mTeamStatus with it and raises TeamCreated
			// with that one-entry list; teams from an earlier TeamList are dropped.
			case RPCMsg.MsgOneofCase.TeamStatus:
			{
				Debug.Log ("[Team RPC] TeamStatus");
				TeamInfo ti = new TeamInfo();
				ti.Name = e.message.TeamStatus.Name; 
				ti.TeamID = e.message.TeamStatus.TeamId;
				ti.Status = (MemberStatus) e.message.TeamStatus.Status;
				ti.Emblem = e.message.TeamStatus.Emblem;
				ti.Motd = e.message.TeamStatus.Motd;
				ti.Members = new List<TeamMemberInfo>();
				ti.Online = e.message.TeamStatus.Online;
				ti.Limit = e.message.TeamStatus.Limit;

				RepeatedField<TeamMember> members = e.message.TeamStatus.Members;

				foreach (TeamMember m in members)
				{
					TeamMemberInfo tmi = new TeamMemberInfo();
					
					tmi.PlayerID = m.PlayerId;
					tmi.AvatarID = m.AvatarId;
                    tmi.FbID = m.FbId;
					tmi.Name = m.Name;
					tmi.Rank = m.Rank;
					tmi.RankTotal = m.Total;
					tmi.RankingPts = m.RankingPts;
					tmi.Status = (MemberStatus) m.Status;
					
					ti.Members.Add (tmi);
				}

				// Clearing after the team is fully built means mTeamStatus is never seen
				// half-filled by this case.
				mTeamStatus.Clear();
				mTeamStatus.Add(ti);

				OnTeamCreated(new TeamInfoEventArgs(mTeamStatus));
				break;
			}

			// The result goes into a fresh list rather than mTeamStatus, so looking up another
			// team leaves the stored team untouched. Online is not copied and stays 0.
			case RPCMsg.MsgOneofCase.GetTeamInfoResult:
			{
				Debug.Log ("[Team RPC] GetTeamInfoResult");
				TeamInfo ti = new TeamInfo();
				ti.Name = e.message.GetTeamInfoResult.Result.Name; 
				ti.TeamID = e.message.GetTeamInfoResult.Result.TeamId;
				ti.Status = (MemberStatus) e.message.GetTeamInfoResult.Result.Status;
				ti.Emblem = e.message.GetTeamInfoResult.Result.Emblem;
				ti.Motd = e.message.GetTeamInfoResult.Result.Motd;
				ti.Limit = e.message.GetTeamInfoResult.Result.Limit;
				ti.Members = new List<TeamMemberInfo>();
				
				RepeatedField<TeamMember> members = e.message.GetTeamInfoResult.Result.Members;
				
				foreach (TeamMember m in members)
				{
					TeamMemberInfo tmi = new TeamMemberInfo();
					
					tmi.PlayerID = m.PlayerId;
					tmi.AvatarID = m.AvatarId;
                    tmi.FbID = m.FbId;
					tmi.Name = m.Name;
					tmi.Rank = m.Rank;
					tmi.RankTotal = m.Total;
					tmi.RankingPts = m.RankingPts;
					tmi.Status = (MemberStatus) m.Status;
					
					ti.Members.Add (tmi);
				}

				// Wrapped in a one-element list so GetTeamInfoResult can reuse TeamInfoEventArgs.
				List<TeamInfo> l = new List<TeamInfo>();
				l.Add (ti);
				
				OnGetTeamInfoResult(new TeamInfoEventArgs(l));
				break;
			}

			// Raises the count only; the Online values stored in mTeamStatus are not updated.
			case RPCMsg.MsgOneofCase.MembersOnline:
			{
				Debug.Log ("[Team RPC] MembersOnline");
				OnMembersOnlineUpdated(new MembersOnlineEventArgs(e.message.MembersOnline.Online));
				break;
			}
			// The Ok acknowledgements only log. The stored emblem or message changes when the
			// SetTeamEmblem or SetTeamMessage message itself arrives.
			case RPCMsg.MsgOneofCase.SetTeamEmblemOk:
			{
				Debug.Log ("[Team RPC] SetTeamEmblemOk");
				break;
			}
			case RPCMsg.MsgOneofCase.SetTeamEmblem:
			{
				Debug.Log ("[Team RPC] Set TeamEmblem");
				// Edits the first team where the player is leader, sub-leader or member. If there
				// is no such entry, for example before any TeamList or TeamStatus or while only
				// pending, the change is dropped and no event fires.
				TeamInfo ti = mTeamStatus.Find(ti0 => ti0.Status != MemberStatus.NO_TEAM && ti0.Status != MemberStatus.PENDING);
				
				if (ti != null)
				{
					ti.Emblem = e.message.SetTeamEmblem.Emblem;
					OnTeamEmblemChanged(new TeamInfoEventArgs(mTeamStatus));
				}	
				break;
			}
			
			case RPCMsg.MsgOneofCase.SetTeamMessageOk:
			{
				Debug.Log ("[Team RPC] SetTeamMessageOk");
				break;
			}
			case RPCMsg.MsgOneofCase.SetTeamMessage:
			{
				Debug.Log ("[Team RPC] SetTeamMessage");
				// Same lookup as the emblem case, but here Motd is overwritten in place.
				TeamInfo ti = mTeamStatus.Find(ti0 => ti0.Status != MemberStatus.NO_TEAM && ti0.Status != MemberStatus.PENDING);

				if (ti != null)
				{
					ti.Motd = e.message.SetTeamMessage.Message;
					OnTeamMessageChanged(new TeamInfoEventArgs(mTeamStatus));
				}
				break;
			}

			// The acknowledgement of the player's own JoinTeam raises JoinRequestSent; joining is
			// reported separately by the PlayerJoined case.
			case RPCMsg.MsgOneofCase.JoinTeamOk:
			{
				Debug.Log ("[Team RPC] JoinTeamOk");
				OnJoinRequestSent (new EventArgs());
				break;
			}
			
			// A join request from another player, raised with that player's id, name, avatar and
			// FbId.
			case RPCMsg.MsgOneofCase.JoinRequest:
			{
				Debug.Log ("[Team RPC] JoinRequest");
				OnJoinRequestReceived(new JoinRequestEventArgs(e.message.JoinRequest.PlayerId, e.message.JoinRequest.Name, e.message.JoinRequest.AvatarId, e.message.JoinRequest.FbId));
				break;			
			}
			
			case RPCMsg.MsgOneofCase.PlayerJoined:
			{
				Debug.Log ("[Team RPC] PlayerJoined");
				OnPlayerJoined(new JoinRequestEventArgs(e.message.PlayerJoined.PlayerId, e.message.PlayerJoined.Name, e.message.PlayerJoined.AvatarId, e.message.PlayerJoined.FbId));
				break;			
			}
			
			case RPCMsg.MsgOneofCase.JoinApproval:
			{
				Debug.Log ("[Team RPC] JoinApproval");
				OnJoinApprovalReceived(new JoinApprovalEventArgs(e.message.JoinApproval.PlayerId, e.message.JoinApproval.Approved, e.message.JoinApproval.ApprovedBy));
				break;
			}
				
			// The acknowledgement of this client's own SendJoinApproval, separate from
			// JoinApproval messages about other decisions.
			case RPCMsg.MsgOneofCase.JoinApprovalOk:
			{
				Debug.Log ("[Team RPC] JoinApprovalOk");
				OnJoinApprovalSent(new EventArgs());
				break;
			}
			// Results go into a new list, so mTeamStatus is untouched. Members get only PlayerID,
			// and Limit and Online stay 0, so subscribers can count members but cannot show their
			// names.
			case RPCMsg.MsgOneofCase.SearchTeamResult:
			{
				RepeatedField<TeamStatus> teams = e.message.SearchTeamResult.Result.Teams;
				List<TeamInfo> L = new List<TeamInfo>();
				
				foreach (TeamStatus ts in teams)
				{
					TeamInfo ti = new TeamInfo();
					ti.Name = ts.Name; 
					ti.TeamID = ts.TeamId;
					ti.Status = (MemberStatus) ts.Status;
					ti.Emblem = ts.Emblem;
					ti.Motd = ts.Motd;
					ti.Members = new List<TeamMemberInfo>();
					RepeatedField<TeamMember> members = ts.Members;
					
					foreach (TeamMember m in members)
					{
						TeamMemberInfo tmi = new TeamMemberInfo();
						tmi.PlayerID = m.PlayerId;
						ti.Members.Add (tmi);
					}
					
					L.Add(ti);
				}
				
				OnTeamSearchResultsReceived(new TeamInfoEventArgs(L));
				break;
			}
			
			// Raised when the search is acknowledged, separate from the result message above.
			case RPCMsg.MsgOneofCase.SearchTeamOk:
			{
				Debug.Log ("[Team RPC] SearchTeamOk");
				OnTeamSearchSent(new EventArgs());
				break;
			}
			case RPCMsg.MsgOneofCase.LeaveTeamOk:
			{
				Debug.Log ("[Team RPC] LeaveTeamOk");
				OnLeaveTeamSent (new EventArgs());
				break;
			}
			// PlayerLeft and PlayerKicked carry the same fields and argument type; only the raised
			// event differs.
			case RPCMsg.MsgOneofCase.PlayerLeft:
			{	
				Debug.Log ("[Team RPC] PlayerLeft");
				OnPlayerLeft (new PlayerLeftEventArgs(e.message.PlayerLeft.PlayerId, e.message.PlayerLeft.Name, e.message.PlayerLeft.AvatarId, e.message.PlayerLeft.FbId));
				break;
			}

			// The acknowledgement of this client's own KickPlayer; the kick itself is reported by
			// the PlayerKicked case.
			case RPCMsg.MsgOneofCase.KickPlayerOk:
			{
				Debug.Log ("[Team RPC] KickPlayerOk");
				OnKickPlayerSent (new EventArgs());
				break;
			}
			case RPCMsg.MsgOneofCase.PlayerKicked:
			{
				Debug.Log ("[Team RPC] PlayerKicked");
				OnPlayerKicked (new PlayerLeftEventArgs(e.message.PlayerKicked.PlayerId, e.message.PlayerKicked.Name, e.message.PlayerKicked.AvatarId, e.message.PlayerKicked.FbId));
				break;
			}

			case RPCMsg.MsgOneofCase.TeamChatReceived:
			{
				Debug.Log ("[Team RPC] TeamChatReceived");
				OnTeamChatReceived (new TeamChatEventArgs(e.message.TeamChatReceived.Sender, e.message.TeamChatReceived.Message, e.message.TeamChatReceived.Timestamp, e.message.TeamChatReceived.SenderName));
				break;
			}

			case RPCMsg.MsgOneofCase.PromoteMemberOk:
			{
				Debug.Log ("[Team RPC] PromoteMemberOK");
				OnPromoteMemberSent (new EventArgs());
				break;
			}
			// Position is cast to MemberStatus here and in the history replay alike.
			case RPCMsg.MsgOneofCase.PlayerStatusChanged:
			{
				Debug.Log ("[Team RPC] PlayerStatusChanged");
				OnPlayerStatusChanged (new PlayerStatusChangeEventArgs(e.message.PlayerStatusChanged.PlayerId, e.message.PlayerStatusChanged.Name, (MemberStatus)e.message.PlayerStatusChanged.Position));
				break;		
			}

			// Unlike the list cases, every field is copied, including Exp and Car, which only this
			// class carries.
			case RPCMsg.MsgOneofCase.TeamMemberProfile:
			{
				Debug.Log ("[Team RPC] TeamMemberProfile");
				
				TeamMemberProfile profile = new TeamMemberProfile();	
				profile.AvatarID = e.message.TeamMemberProfile.AvatarId;
				profile.Car = e.message.TeamMemberProfile.Car;
				profile.Exp = e.message.TeamMemberProfile.Exp;
                profile.FbID = e.message.TeamMemberProfile.FbId;
				profile.Name = e.message.TeamMemberProfile.Name;
				profile.PlayerID = e.message.TeamMemberProfile.PlayerId;
				profile.Rank = e.message.TeamMemberProfile.Rank;
				profile.RankingPts = e.message.TeamMemberProfile.RankingPts;
				profile.RankTotal = e.message.TeamMemberProfile.Total;
				profile.Status = (MemberStatus)e.message.TeamMemberProfile.Status;
				
				OnTeamMemberProfileReceived(new TeamMemberProfileEventArgs(profile));				
				break;
			}
			

			// Only raises the event; mTeamStatus keeps the old team, so later emblem or message
			// lookups can still find it until a new TeamList or TeamStatus replaces the list.
			case RPCMsg.MsgOneofCase.Disbanded:
			{
				Debug.Log ("[Team RPC] Disbanded");
				OnDisbanded (new EventArgs());
				break;
			}
				
			// A single ranking is wrapped in a one-element list so both ranking events share
			// TeamRankingEventArgs.
			case RPCMsg.MsgOneofCase.TeamRanking:
			{
				Debug.Log ("[Team RPC] TeamRanking");
				List<TeamRanking> l = new List<TeamRanking>();
				
				TeamRanking tr = new TeamRanking();
				tr.EventID = e.message.TeamRanking.EventId;
				tr.TeamID = e.message.TeamRanking.TeamId;
				tr.RankingPts = e.message.TeamRanking.RankingPts;
				tr.Rank = e.message.TeamRanking.Rank;
				tr.Emblem = e.message.TeamRanking.Emblem;
				tr.Name = e.message.TeamRanking.Name;
				tr.Motd = e.message.TeamRanking.Motd;
				tr.Members = new List<TeamMemberInfo>();
				
				RepeatedField<TeamMember> members = e.message.TeamRanking.Members;
				
				foreach (TeamMember tm in members)
				{
					TeamMemberInfo m = new TeamMemberInfo();
					m.PlayerID = tm.PlayerId;
					tr.Members.Add(m);
				}
				
				l.Add(tr);
				
				OnGetTeamRankingResult(new TeamRankingEventArgs(l));
				break;
			}

			case RPCMsg.MsgOneofCase.TeamRankingTable:
			{
				Debug.Log ("[Team RPC] TeamRankingTable");
				List<TeamRanking> l = new List<TeamRanking>();

				// The full name is needed because the nested TeamManager.TeamRanking hides the
				// protobuf type of the same name inside this class.
				foreach (Com.Dorvivo.Minilegend.TeamRanking r in e.message.TeamRankingTable.Rankings)
				{
					TeamRanking tr = new TeamRanking();
					tr.EventID = r.EventId;
					tr.TeamID = r.TeamId;
					tr.RankingPts = r.RankingPts;
					tr.Rank = r.Rank;
					tr.Emblem = r.Emblem;
					tr.Name = r.Name;
					tr.Motd = r.Motd;
					tr.Members = new List<TeamMemberInfo>();
					
					foreach (TeamMember tm in r.Members)
					{
						TeamMemberInfo m = new TeamMemberInfo();
						m.PlayerID = tm.PlayerId;
						tr.Members.Add(m);
					}
					
					l.Add(tr);
				}
				
				OnGetTeamRankingTableResult(new TeamRankingEventArgs(l));
				break;
			}
				
				
			// Each History entry is itself an RPCMsg. It becomes the same EventArgs type the live
			// event would carry, tagged with a Type string, and is kept in server order. Entries
			// of any other case are skipped.
			case RPCMsg.MsgOneofCase.EventHistory:
			{
				Debug.Log ("[Team RPC] EventHistory");
				RepeatedField<RPCMsg> history = e.message.EventHistory.History;
				List<EventHistory> eventHistory = new List<EventHistory>();
				
				foreach (RPCMsg historyEntry in history)
				{	
					// h is created for every entry but only added inside a matched case, so
					// unmatched entries leave no gap or null in the list.
					EventHistory h = new EventHistory();
					
					switch (historyEntry.MsgCase)
					{
						case RPCMsg.MsgOneofCase.SetTeamEmblem:
						{
							h.Type = "SetTeamEmblem";
							// Builds a snapshot that copies the current team with only the emblem
							// replaced, so replay never changes mTeamStatus. Members is not copied
							// and stays null. If no active team is found, every field, the emblem
							// included, stays at its default.
							TeamInfo ti = mTeamStatus.Find(ti0 => ti0.Status != MemberStatus.NO_TEAM && ti0.Status != MemberStatus.PENDING);
							TeamInfo tinew = new TeamInfo();
							
							if (ti != null)
							{
								tinew.Emblem = historyEntry.SetTeamEmblem.Emblem;
								tinew.Limit = ti.Limit;
								tinew.Motd = ti.Motd;
								tinew.Name = ti.Name;
								tinew.Status = ti.Status;
								tinew.TeamID = ti.TeamID;
								tinew.Online = ti.Online;
							}
							
							List<TeamInfo> l = new List<TeamInfo>();
							
							l.Add (tinew);
							h.Data = new TeamInfoEventArgs (l);
							eventHistory.Add (h);
							break;
						}
						
						case RPCMsg.MsgOneofCase.SetTeamMessage:
						{
							h.Type = "SetTeamMessage";	
							// Same snapshot rule as the emblem entry, with Motd taken from the
							// history entry.
							TeamInfo ti = mTeamStatus.Find(ti0 => ti0.Status != MemberStatus.NO_TEAM && ti0.Status != MemberStatus.PENDING);
							TeamInfo tinew = new TeamInfo();
							
							if (ti != null)
							{
								tinew.Emblem = ti.Emblem;
								tinew.Limit = ti.Limit;
								tinew.Motd = historyEntry.SetTeamMessage.Message;
								tinew.Name = ti.Name;
								tinew.Status = ti.Status;
								tinew.TeamID = ti.TeamID;
								tinew.Online = ti.Online;
							}
							
							List<TeamInfo> l = new List<TeamInfo>();
							
							l.Add(tinew);
							h.Data = new TeamInfoEventArgs(l);
							eventHistory.Add (h);
							break;
						}
						
						case RPCMsg.MsgOneofCase.JoinRequest:
						{
							h.Type = "JoinRequest";
							h.Data = new JoinRequestEventArgs(historyEntry.JoinRequest.PlayerId, historyEntry.JoinRequest.Name, historyEntry.JoinRequest.AvatarId, historyEntry.JoinRequest.FbId);
							eventHistory.Add(h);
							break;
						}
						
						case RPCMsg.MsgOneofCase.JoinApproval:
						{
							h.Type = "JoinApproval";
							h.Data = new JoinApprovalEventArgs(historyEntry.JoinApproval.PlayerId, historyEntry.JoinApproval.Approved, historyEntry.JoinApproval.ApprovedBy);
							eventHistory.Add(h);
							break;
						}
						
						case RPCMsg.MsgOneofCase.PlayerJoined:
						{
							h.Type = "PlayerJoined";
							h.Data = new JoinRequestEventArgs(historyEntry.PlayerJoined.PlayerId, historyEntry.PlayerJoined.Name, historyEntry.PlayerJoined.AvatarId, historyEntry.PlayerJoined.FbId);
							eventHistory.Add(h);
							break;
						}
						
						case RPCMsg.MsgOneofCase.PlayerLeft:
						{
							h.Type = "PlayerLeft";
							h.Data = new PlayerLeftEventArgs(historyEntry.PlayerLeft.PlayerId, historyEntry.PlayerLeft.Name, historyEntry.PlayerLeft.AvatarId, historyEntry.PlayerLeft.FbId);
							eventHistory.Add(h);
							break;
						}

						case RPCMsg.MsgOneofCase.PlayerKicked:
						{
							h.Type = "PlayerKicked";
							h.Data = new PlayerLeftEventArgs(historyEntry.PlayerKicked.PlayerId, historyEntry.PlayerKicked.Name, historyEntry.PlayerKicked.AvatarId, historyEntry.PlayerKicked.FbId);							
							eventHistory.Add(h);
							break;
						}

						case RPCMsg.MsgOneofCase.TeamChatReceived:
						{
							// Tagged "TeamChat", not the oneof case name TeamChatReceived.
							h.Type = "TeamChat";
							h.Data = new TeamChatEventArgs(historyEntry.TeamChatReceived.Sender, historyEntry.TeamChatReceived.Message, historyEntry.TeamChatReceived.Timestamp, historyEntry.TeamChatReceived.SenderName);
							eventHistory.Add(h);
							break;
						}
						
						case RPCMsg.MsgOneofCase.PlayerStatusChanged:
						{
							h.Type = "PlayerStatusChanged";
							h.Data = new PlayerStatusChangeEventArgs(historyEntry.PlayerStatusChanged.PlayerId, historyEntry.PlayerStatusChanged.Name, (MemberStatus)historyEntry.PlayerStatusChanged.Position);
							eventHistory.Add(h);
							break;
						}
						
						case RPCMsg.MsgOneofCase.Disbanded:
						{
							h.Type = "Disbanded";
							// A plain EventArgs with no data, since the Disbanded payload is not
							// read.
							h.Data = new EventArgs();
							eventHistory.Add(h);
							break;
						}
					}

				}
				
				OnEventHistoryReceived(new EventHistoryEventArgs(eventHistory));
				break;
			}
		}
	}	
	#endregion

	/// <summary>
	/// Keyed by team id. Each value is the "data" dictionary from a successful
	/// ServerCommManager.GetTeamInfo reply, plus an "updateTime" key holding the UTC time it was
	/// stored. Stays null until the first fetch.
	/// </summary>
	private Dictionary<string, Dictionary<string, object>> cachedTeamData;
	
	/// <summary>
	/// Returns the live dictionary, not a copy, and null before the first fetch.
	/// </summary>
	public Dictionary<string, Dictionary<string, object>> CachedTeamData
	{
		get
		{
			return cachedTeamData;
		}
	}
	
	/// <summary>
	/// Serves team data from cachedTeamData while it is fresh and otherwise fetches it through
	/// ServerCommManager; update true forces a fetch. When Util.IsNullOrEmpty reports the id as
	/// empty, callback gets (false, null) at once and nothing is requested.
	/// </summary>
	public static void GetTeamInfo(string _teamId, Action<bool, Dictionary<string, object>> callback, bool update = false)
	{
		if (Util.IsNullOrEmpty(_teamId))
		{
			callback(false, null);
			return;
		}
		
		// need request newly data
		if (!update && (instance.cachedTeamData == null || !instance.cachedTeamData.ContainsKey(_teamId) || (DateTime.UtcNow - (DateTime)instance.cachedTeamData[_teamId]["updateTime"]).TotalSeconds > instance.teamDataExpiredLimit))
		{
			// Reached when the cache is null, has no entry for the id, or the entry is older than
			// teamDataExpiredLimit. The null test comes first, so ContainsKey and the indexer
			// never run on a null dictionary. Example: with updateTime 12:00:00 and now 12:01:05
			// UTC, 65 s > 60 and a fetch follows; at 12:00:40 the cached copy is returned.
			update = true;
		}
		
		if (update)
		{
			// The cache is created on the first fetch.
			if (instance.cachedTeamData == null)
				instance.cachedTeamData = new Dictionary<string, Dictionary<string, object>>();
			ServerCommManager.GetTeamInfo(_teamId, (_isSuccess, _data) => {
				if (_isSuccess)
				{
					TwitchyDebug.UpdateDictionary("GetTeamInfo", _data);
					// That same dictionary is stored and handed to the callback. The caller
					// therefore sees the added "updateTime" key, and any change the caller makes
					// also changes the cache.
					Dictionary<string, object> member = (Dictionary<string, object>)_data["data"];
					
					// setup update time for player data
					member["updateTime"] = DateTime.UtcNow;
					// Assigning through the indexer replaces an older entry for the same id, where
					// Add would throw on the duplicate key.
					instance.cachedTeamData[_teamId] = member;
					
					callback(true, member);
				}
				else
				{
					// show err dialog
					// create popup
					var popup = PopupController.AddErrorConfirmPopup(_data);
					// Yes retries with update at its default false, which goes back through the
					// expiry test; a missing or stale entry is fetched again, but after a forced
					// refresh a still-fresh entry is returned from the cache. Any other response
					// reports (false, null). Retries repeat for as long as the user chooses Yes.
					popup.onResponded = _response =>
					{
						if (_response == PopupPanel.ResponseEnum.Yes)
						{
							GetTeamInfo(_teamId, callback);
						}
						else
						{
							callback(false, null);
						}
					};
				}
			});
		}
		else
		{
			// Cache hit: callback runs before GetTeamInfo returns, with the stored dictionary,
			// "updateTime" included.
			callback(true, instance.cachedTeamData[_teamId]);
		}
	}
}
