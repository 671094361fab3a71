/*
 * Runs the team (guild) screen. While the component is enabled it listens to the static
 * TeamManager events, and it connects in Init. The connect handler asks for the player's team, and
 * the load handler builds the first view, choosing CHAT when the player is in a team and SEARCH
 * otherwise. The player's own team is mirrored in currentTeamInfo and in the teamMembers
 * dictionary. Server events (join, leave, kick, status change, emblem, message, disband) update
 * these two and push the result to the chat panel, menu shortcut, player data and any open team or
 * player popup. History entries, loaded in bulk or pushed live, go into eventHistory and are drawn
 * by index through SetEventHistoryCell. Most popup actions show a loading popup before calling
 * TeamManager, and the matching reply handler removes it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Twitchy.Localization;

/// <summary>
/// Screen controller for the team content; the view flow is driven through FSM events such as
/// "SWITCH" and the completion event passed to Init or SwitchUI.
/// </summary>
public class TeamContentController : DLPContentController {
    /// <summary>
    /// Inspector-set tint for the icon of events shown as positive: emblem or message change,
    /// approved join, player joined and status change.
    /// </summary>
    [SerializeField]
    private Color POSI_EVENT_COLOR;

    /// <summary>
    /// Inspector-set tint for the icon of events shown as negative: rejected join, player left and
    /// player kicked.
    /// </summary>
    [SerializeField]
    private Color NEGA_EVENT_COLOR;

    /// <summary>
    /// The player's own team record, null until the first TeamLoaded. After leaving, being kicked
    /// or a disband it is kept with Status NO_TEAM rather than set back to null, so later handlers
    /// can still read it.
    /// </summary>
    private TeamManager.TeamInfo currentTeamInfo;

    /// <summary>
    /// Profile shown in the current player info popup. HandleTeamMemberProfileReceived sets it and
    /// the popup's response clears it; the member popup buttons act on it.
    /// </summary>
    private TeamManager.TeamMemberProfile currentPlayerProfile;

    /// <summary>
    /// History entries in the order the chat panel shows them. Cell setters read eventHistory[idx],
    /// so the list order must match the panel's cell indexes.
    /// </summary>
    private List<TeamManager.EventHistory> eventHistory;

    /// <summary>
    /// Members of the player's team keyed by PlayerID. After each membership change
    /// currentTeamInfo.Members is rebuilt from its Values.
    /// </summary>
    private Dictionary<string, TeamManager.TeamMemberInfo> teamMembers;

    /// <summary>
    /// Search results keyed by TeamID. Several result batches merge here until the next search
    /// clears it.
    /// </summary>
    private Dictionary<string, TeamManager.TeamInfo> teamSearchResult;


    /// <summary>
    /// Current view: "CHAT", "SEARCH", "CREATE", or empty before the first setup.
    /// </summary>
    private string currentUiName = string.Empty;

    /// <summary>
    /// FSM event sent once a view has been set up; Init and SwitchUI supply it.
    /// </summary>
    private string nextEventName = string.Empty;

    /// <summary>
    /// TargetContent cast to TeamContent in Init; it gives access to the search panel, the chat
    /// panel and the switch button.
    /// </summary>
    private TeamContent guildContent;

    /// <summary>
    /// Parsed emblem of the player's team. The team edit popup is prefilled from it, and
    /// HandleOnCreateTeam compares against it to detect an emblem edit.
    /// </summary>
    private Dictionary<string, object> emblemSetting;

    /// <summary>
    /// TeamID of the TeamInfo popup that is open, or empty when none is. Join requests and member
    /// profile requests use it, and the profile handler uses it to find the matching team data.
    /// </summary>
    private string currentTeamIdInPopup = string.Empty;

    /// <summary>
    /// Join requester PlayerId mapped to display name, filled as JoinRequest cells are drawn. This
    /// lets approval messages name players who are not yet in teamMembers.
    /// </summary>
    private Dictionary<string, string> requestPlayerName;

    /// <summary>
    /// PlayerId mapped to its drawn JoinRequest cell, so an approval entry can hide that request.
    /// SetEventHistory recreates it.
    /// </summary>
    private Dictionary<string, EventHistoryCell> joinRequestCell;

    public TeamContentController() {
    }

    /// <summary>
    /// True when team data is loaded and the status is neither NO_TEAM nor PENDING, so any other
    /// status counts as being in a team.
    /// </summary>
    public bool IsPlayerTeamExists() {
        if (currentTeamInfo == null) return false;
        if (currentTeamInfo.Status == TeamManager.MemberStatus.NO_TEAM
            || currentTeamInfo.Status == TeamManager.MemberStatus.PENDING)
            return false;

        return true;
    }

    /// <summary>
    /// Every handler subscribed here is removed in OnDisable; a new event needs a line in both
    /// methods, or the handler stays attached after the screen is disabled.
    /// </summary>
    protected override void OnEnable() {
        TeamManager.TeamConnected += HandleTeamConnected;
        TeamManager.TeamDisconnected += HandleTeamDisconnected;
        TeamManager.TeamConnectionError += HandleTeamConnectionError;
        TeamManager.TeamError += HandleTeamError;
        TeamManager.TeamLoaded += HandleTeamLoaded;
        TeamManager.TeamCreated += HandleTeamCreated;
        TeamManager.JoinRequestSent += HandleJoinRequestSent;
        TeamManager.JoinRequestReceived += HandleJoinRequestReceived;
        TeamManager.PlayerJoined += HandlePlayerJoined;
        TeamManager.JoinApprovalReceived += HandleJoinApprovalReceived;
        TeamManager.JoinApprovalSent += HandleJoinApprovalSent;
        TeamManager.TeamEmblemChanged += HandleTeamEmblemChanged;
        TeamManager.TeamMessageChanged += HandleTeamMessageChanged;
        TeamManager.TeamSearchSent += HandleTeamSearchSent;
        TeamManager.TeamSearchResultReceived += HandleTeamSearchResultReceived;
        TeamManager.KickPlayerSent += HandleKickPlayerSent;
        TeamManager.PlayerKicked += HandlePlayerKicked;
        TeamManager.LeaveTeamSent += HandleLeaveTeamSent;
        TeamManager.PlayerLeft += HandlePlayerLeft;
        TeamManager.TeamChatReceived += HandleTeamChatReceived;
        TeamManager.EventHistoryReceived += HandleEventHistoryReceived;
        TeamManager.PromoteMemberSent += HandlePromoteMemberSent;
        TeamManager.PlayerStatusChanged += HandlePlayerStatusChanged;
        TeamManager.TeamMemberProfileReceived += HandleTeamMemberProfileReceived;
        TeamManager.GetTeamInfoResult += HandleGetTeamInfoResult;
        TeamManager.DisbandSent += HandleDisbandSent;
        TeamManager.Disbanded += HandleDisbanded;
        TeamManager.MembersOnlineUpdated += HandleMembersOnlineUpdated;
        base.OnEnable();
    }

    protected override void OnDisable() {
        TeamManager.TeamConnected -= HandleTeamConnected;
        TeamManager.TeamDisconnected -= HandleTeamDisconnected;
        TeamManager.TeamConnectionError -= HandleTeamConnectionError;
        TeamManager.TeamError -= HandleTeamError;
        TeamManager.TeamLoaded -= HandleTeamLoaded;
        TeamManager.TeamCreated -= HandleTeamCreated;
        TeamManager.JoinRequestSent -= HandleJoinRequestSent;
        TeamManager.JoinRequestReceived -= HandleJoinRequestReceived;
        TeamManager.PlayerJoined -= HandlePlayerJoined;
        TeamManager.JoinApprovalReceived -= HandleJoinApprovalReceived;
        TeamManager.JoinApprovalSent -= HandleJoinApprovalSent;
        TeamManager.TeamEmblemChanged -= HandleTeamEmblemChanged;
        TeamManager.TeamMessageChanged -= HandleTeamMessageChanged;
        TeamManager.TeamSearchSent -= HandleTeamSearchSent;
        TeamManager.TeamSearchResultReceived -= HandleTeamSearchResultReceived;
        TeamManager.KickPlayerSent -= HandleKickPlayerSent;
        TeamManager.PlayerKicked -= HandlePlayerKicked;
        TeamManager.LeaveTeamSent -= HandleLeaveTeamSent;
        TeamManager.PlayerLeft -= HandlePlayerLeft;
        TeamManager.TeamChatReceived -= HandleTeamChatReceived;
        TeamManager.EventHistoryReceived -= HandleEventHistoryReceived;
        TeamManager.PromoteMemberSent -= HandlePromoteMemberSent;
        TeamManager.PlayerStatusChanged -= HandlePlayerStatusChanged;
        TeamManager.TeamMemberProfileReceived -= HandleTeamMemberProfileReceived;
        TeamManager.GetTeamInfoResult -= HandleGetTeamInfoResult;
        TeamManager.DisbandSent -= HandleDisbandSent;
        TeamManager.Disbanded -= HandleDisbanded;
        TeamManager.MembersOnlineUpdated -= HandleMembersOnlineUpdated;
        base.OnDisable();
    }

    /// <summary>
    /// Sets up per-session collections and starts the connection. The chain continues in
    /// HandleTeamConnected (LoadTeam), then HandleTeamLoaded and SetupTeamUI, which finally sends
    /// completeEvent. The completion event therefore fires only after the team has loaded.
    /// </summary>
    public override void Init(string completeEvent) {

        teamSearchResult = new Dictionary<string, TeamManager.TeamInfo>();
        requestPlayerName = new Dictionary<string, string>();
        joinRequestCell = new Dictionary<string, EventHistoryCell>();
        nextEventName = completeEvent;
        // The cast throws if TargetContent is not a TeamContent.
        guildContent = (TeamContent)TargetContent;
        guildContent.SearchPanel.onSearchTeam += HandleOnSearchTeam;
        TeamManager.Connect();
    }

    public override void InitComplete() {
        base.InitComplete();
    }

    /// <summary>
    /// Undoes Init: removes the search callback and disconnects before the base exit runs.
    /// </summary>
    public override void StartExit() {
        guildContent.SearchPanel.onSearchTeam -= HandleOnSearchTeam;
        TeamManager.Disconnect();
        base.StartExit();
    }

    /// <summary>
    /// Refreshes the contents of the view that is now active. CREATE has nothing to load.
    /// </summary>
    public override void OnWaitForActions() {
        switch(currentUiName) {
            case "CHAT":
                LoadChat();
            break;
            case "SEARCH":
                LoadSearch();
            break;
            case "CREATE":
            break;
        }
        base.OnWaitForActions();
    }

    /// <summary>
    /// Menu button: with a team it sends SWITCH to cycle views. Without a team it opens the edit
    /// popup, which has no MODE entry because the status is not LEADER, and routes its result to
    /// HandleOnCreateTeam.
    /// </summary>
    public override void OnClickMenuOption() {
        if (IsPlayerTeamExists()) {
            SendFsmEvent("SWITCH");
        } else {
            TeamEditPopup popup = AddTeamEditPopup();
            popup.createCallback = HandleOnCreateTeam;
        }

    }

    /// <summary>
    /// Cycles the views: CHAT goes to SEARCH; SEARCH goes to CHAT when in a team, else CREATE;
    /// CREATE goes to CHAT when in a team, else SEARCH. For example, from CREATE while in a team
    /// the button becomes "SEARCH" and the view becomes CHAT. With an empty currentUiName no case
    /// matches, and only the event is sent.
    /// </summary>
    public void SwitchUI(string completeEvent) {
        nextEventName = completeEvent;
        guildContent.SetSwitchButtonText(currentUiName, false);
        switch (currentUiName) {
            case "CHAT":
                guildContent.SetSwitchButtonText(currentUiName, false);
                currentUiName = "SEARCH";
                guildContent.SetupUI(currentUiName);
            break;
            case "SEARCH":
                guildContent.SetSwitchButtonText(currentUiName, false);
                if (IsPlayerTeamExists()) {
                    currentUiName = "CHAT";
                } else {
                    currentUiName = "CREATE";
                }
                guildContent.SetupUI(currentUiName);
            break;
            case "CREATE":
                if (IsPlayerTeamExists()) {
                    guildContent.SetSwitchButtonText("SEARCH", false);
                    currentUiName = "CHAT";
                } else {
                    guildContent.SetSwitchButtonText("CREATE", false);
                    currentUiName = "SEARCH";
                }
                guildContent.SetupUI(currentUiName);
            break;
        }
        SendFsmEvent(nextEventName);
    }

    /// <summary>
    /// Chooses the first view after load. In a team it shows CHAT with a "SEARCH" button; otherwise
    /// it shows SEARCH with a "CREATE" button. Both branches then send nextEventName.
    /// </summary>
    private void SetupTeamUI() {
        if (IsPlayerTeamExists()) {
            currentUiName = "CHAT";
            guildContent.SetSwitchButtonText("SEARCH", false);
            guildContent.SetupUI(currentUiName);
            SendFsmEvent(nextEventName);
        } else {
            currentUiName = "SEARCH";
            guildContent.SetSwitchButtonText("CREATE", false);
            guildContent.SetupUI(currentUiName);
            SendFsmEvent(nextEventName);
        }
    }

    /// <summary>
    /// Fills one history cell according to entry.Type. Data is cast to the args type that the
    /// handlers pair with each Type string, so a new entry type needs a matching branch here and in
    /// the cell-type selectors. It returns false only for a join request from a player who is
    /// already a non-pending member; unknown types leave the cell unchanged and return true.
    /// </summary>
    private bool SetEventHistoryCell(int idx, TeamManager.EventHistory entry, ItemCell item) {
        EventHistoryCell cell = (EventHistoryCell)item;
        cell.name = "EventHistory " + idx + " " + entry.Type;
        if (entry.Type == "TeamChat") {
            
            TeamManager.TeamChatEventArgs data = (TeamManager.TeamChatEventArgs)entry.Data;
            // A sender still in teamMembers shows as "YOU" or their name, plus a localized rank. A
            // sender no longer in the team shows "HAS_LEFT" in place of the rank.
            if (teamMembers.ContainsKey(data.Sender)) {
                if (data.Sender == GameDataManager.PlayerDataManager.FriendCode) {
                    cell.PlayerName = TwitchyDynamicLocalizer.Get("YOU");
                } else {
                    cell.PlayerName = data.SenderName;
                }
                cell.Position = TwitchyDynamicLocalizer.Get(Util.GetName(teamMembers[data.Sender].Status));
            } else {
                cell.PlayerName = data.SenderName;
                cell.Position =  TwitchyDynamicLocalizer.Get("HAS_LEFT");
            }
            
            // The timestamp is parsed, marked as UTC, then converted to local time. If parsing
            // throws, cell.Time keeps whatever it held.
            try {
                DateTime time = DateTime.SpecifyKind(DateTime.Parse(data.Timestamp), DateTimeKind.Utc);
                DateTime localTime = time.ToLocalTime();
                cell.Time = localTime.ToString();
            } catch (Exception) {}
            cell.Message = data.Message;
        } else if (entry.Type == "SetTeamEmblem") {
            cell.IconImage.color = POSI_EVENT_COLOR;
            cell.Message = TwitchyDynamicLocalizer.Get("EMBLEM_CHANGED");
        } else if (entry.Type == "SetTeamMessage") {
            cell.IconImage.color = POSI_EVENT_COLOR;
            cell.Message = TwitchyDynamicLocalizer.Get("MESSAGE_CHANGED");
        } else if (entry.Type == "JoinRequest") {
            TeamManager.JoinRequestEventArgs data = (TeamManager.JoinRequestEventArgs)entry.Data;

            // A request from someone who is already a full member is stale, so the cell is
            // reported as not set.
            if (teamMembers.ContainsKey(data.PlayerId) && teamMembers[data.PlayerId].Status != TeamManager.MemberStatus.PENDING) {
                return false;
            }

            // Plain members may see requests but not act on them: buttons 1 and 2 are approve and
            // reject in HandleOnClickJoinRequestCellBtn.
            if (currentTeamInfo.Status == TeamManager.MemberStatus.MEMBER) {
                cell.CellButtons[1].gameObject.SetActive(false);
                cell.CellButtons[2].gameObject.SetActive(false);
            }
            
            // The name is remembered so a later approval entry can show it before the player
            // appears in teamMembers.
            requestPlayerName[data.PlayerId] = data.Name;
            cell.PlayerName = data.Name;
            cell.Message = TwitchyDynamicLocalizer.Get("JOIN_REQUEST_MSG");
            // Uses the default avatar icon when none is given. A Facebook id additionally loads
            // the profile picture into the icon image.
            if (Util.IsNullOrEmpty(data.AvatarId)) {
                cell.icon = ResourcesManager.GetIcon("AVA001");
            } else {
                cell.icon = ResourcesManager.GetIcon(data.AvatarId);
            }
            if (!Util.IsNullOrEmpty(data.FbId)) {
                FacebookManager.SetProfilePicture(data.FbId, cell.IconImage);
            }
            
            // The listener receives idx, which the click handler uses to index eventHistory and
            // read the requester.
            cell.SetButtonListener(idx, HandleOnClickJoinRequestCellBtn);
            // Kept so an approval entry for this player can hide the request.
            joinRequestCell[data.PlayerId] = cell;
        } else if (entry.Type == "JoinApproval" || entry.Type == "JoinApprovalReceived") {
            TeamManager.JoinApprovalEventArgs data = (TeamManager.JoinApprovalEventArgs)entry.Data;
            string approvedBy = data.ApprovedBy;
            if (teamMembers.ContainsKey(data.ApprovedBy)) {
                approvedBy = teamMembers[data.ApprovedBy].Name;
            }
            string playerName = data.PlayerId;
            if (teamMembers.ContainsKey(data.PlayerId)) {
                playerName = teamMembers[data.PlayerId].Name;
            } else if (requestPlayerName.ContainsKey(data.PlayerId)) {
                playerName = requestPlayerName[data.PlayerId];
            }
            if (data.Approved) {
                cell.IconImage.color = POSI_EVENT_COLOR;
                cell.Message = string.Format(TwitchyDynamicLocalizer.Get("JOIN_APPROVED"), approvedBy, playerName);
            } else {
                cell.IconImage.color = NEGA_EVENT_COLOR;
                cell.Message = string.Format(TwitchyDynamicLocalizer.Get("JOIN_REJECTED"), approvedBy, playerName);
            }

            // Once a decision is shown, the matching pending request cell is hidden.
            if (joinRequestCell.ContainsKey(data.PlayerId)) {
                joinRequestCell[data.PlayerId].gameObject.SetActive(false);
            }

        } else if (entry.Type == "PlayerJoined") {
            TeamManager.JoinRequestEventArgs data = (TeamManager.JoinRequestEventArgs)entry.Data;
            cell.IconImage.color = POSI_EVENT_COLOR;
            cell.Message = string.Format(TwitchyDynamicLocalizer.Get("JOIN_TEAM_MSG"), data.Name);
            // PlayerJoined data has the JoinRequestEventArgs shape, so the same click handler can
            // open the joiner's profile.
            cell.SetButtonListener(idx, HandleOnClickJoinRequestCellBtn);
        } else if (entry.Type == "PlayerLeft") {
            TeamManager.PlayerLeftEventArgs data = (TeamManager.PlayerLeftEventArgs)entry.Data;
            cell.IconImage.color = NEGA_EVENT_COLOR;
            cell.Message = string.Format(TwitchyDynamicLocalizer.Get("LEFT_TEAM_MSG"), data.Name);
        } else if (entry.Type == "PlayerStatusChanged") {
            TeamManager.PlayerStatusChangeEventArgs data = (TeamManager.PlayerStatusChangeEventArgs)entry.Data;
            cell.IconImage.color = POSI_EVENT_COLOR;
            cell.Message = string.Format(TwitchyDynamicLocalizer.Get("STATUS_CHANGED"), data.Name, TwitchyDynamicLocalizer.Get(Util.GetName(data.Position)));
        } else if (entry.Type == "PlayerKicked") {
            TeamManager.PlayerLeftEventArgs data = (TeamManager.PlayerLeftEventArgs)entry.Data;
            cell.IconImage.color = NEGA_EVENT_COLOR;
            cell.Message = string.Format(TwitchyDynamicLocalizer.Get("PLAYER_KICKED"), data.Name);
        } else {
            // ignore;
        }
        return true;
    }

    /// <summary>
    /// Replaces the whole history. The received list is reversed in place, so the caller's list is
    /// changed too: for [a, b, c], index 0 becomes c. The panel gets the count, a selector that
    /// picks a cell template per index, and a setter that fills it.
    /// </summary>
    private void SetEventHistory(List<TeamManager.EventHistory> history) {
        
        // Old request cells belong to the previous list, so the map starts empty.
        joinRequestCell = new Dictionary<string, EventHistoryCell>();
        eventHistory = history;
        eventHistory.Reverse();
        guildContent.TeamChatPanel.SetEventHistory(eventHistory.Count, (idx) => {
            // Same template rules as AddEventHistory: own chat is PlayerChat, others' chat is
            // MemberChat, requests are JoinRequest, and everything else is TextEvent.
            if (eventHistory[idx].Type == "TeamChat") {
                TeamManager.TeamChatEventArgs data = (TeamManager.TeamChatEventArgs)eventHistory[idx].Data;
                if (data.Sender == GameDataManager.PlayerDataManager.FriendCode) {
                    return EventHistoryItemCellSetter.ItemCellIdx.PlayerChat;
                } else {
                    return EventHistoryItemCellSetter.ItemCellIdx.MemberChat;
                }
            } else if (eventHistory[idx].Type == "JoinRequest") {
                return EventHistoryItemCellSetter.ItemCellIdx.JoinRequest;
            } else {
                return EventHistoryItemCellSetter.ItemCellIdx.TextEvent;
            }
        }, (idx, item) => { return SetEventHistoryCell(idx, eventHistory[idx], item); });
    }

    /// <summary>
    /// Appends one live entry and adds a matching cell. The new cell's idx is expected to equal the
    /// entry's position in eventHistory, which the setter uses. The list is created here when no
    /// history has been loaded yet.
    /// </summary>
    private void AddEventHistory(TeamManager.EventHistory entry) {
        if (eventHistory == null) {
            eventHistory = new List<TeamManager.EventHistory>();
        }
        eventHistory.Add(entry);
        EventHistoryItemCellSetter.ItemCellIdx cellIdx = EventHistoryItemCellSetter.ItemCellIdx.TextEvent;
        // Keep these template rules in step with the selector in SetEventHistory.
        if (entry.Type == "TeamChat") {
            TeamManager.TeamChatEventArgs data = (TeamManager.TeamChatEventArgs)entry.Data;
            if (data.Sender == GameDataManager.PlayerDataManager.FriendCode) {
                cellIdx = EventHistoryItemCellSetter.ItemCellIdx.PlayerChat;
            } else {
                cellIdx = EventHistoryItemCellSetter.ItemCellIdx.MemberChat;
            }
        } else if (entry.Type == "JoinRequest") {
            cellIdx = EventHistoryItemCellSetter.ItemCellIdx.JoinRequest;
        }

        guildContent.TeamChatPanel.AddEventHistory(cellIdx, (idx, item) => { return SetEventHistoryCell(idx, eventHistory[idx], item); });
        guildContent.TeamChatPanel.EnableHistoryItems();
    }

    /// <summary>
    /// Fills the chat view. The panel is emptied only when there is no history. Name, message and
    /// the info and chat-input callbacks are attached only after the emblem sprite has loaded.
    /// </summary>
    private void LoadChat() {
        if (eventHistory == null || eventHistory.Count == 0) {
            guildContent.TeamChatPanel.ClearHistoryItems();
        }
        
        // Re-parses the emblem each time so that emblemSetting matches the loaded team before an
        // edit popup reads it.
        emblemSetting = MiniJsonTools.JsonToDictionary(currentTeamInfo.Emblem);
        guildContent.TeamChatPanel.SetOnline(currentTeamInfo.Online, currentTeamInfo.Members.Count);
        EmblemManager.LoadEmblemSprite(currentTeamInfo.TeamID, emblemSetting, (t2d) => {
            guildContent.TeamChatPanel.SetTeamInfo(t2d, currentTeamInfo.Name);
            guildContent.TeamChatPanel.SetTeamMessage(currentTeamInfo.Motd);
            guildContent.TeamChatPanel.infoCallback = HandleOnClickTeamInfo;
            guildContent.TeamChatPanel.inputMsgCallback = HandleOnInputChat;
        });
    }
    private void LoadCreate() {}
    /// <summary>
    /// The search view only relabels the switch button: "CHAT" when in a team, else "CREATE".
    /// </summary>
    private void LoadSearch() {
        if (IsPlayerTeamExists()) {
            guildContent.SetSwitchButtonText("CHAT", false);
        } else {
            guildContent.SetSwitchButtonText("CREATE", false);
        }
    }

    /// <summary>
    /// Builds and opens the team edit popup. Only a leader gets MODE "EDIT" with the current name
    /// and message; otherwise the popup opens without a mode. The emblem is the team's parsed
    /// emblem, or EmblemManager.TempEmblemSetting when none has been parsed.
    /// </summary>
    private TeamEditPopup AddTeamEditPopup() {
        Dictionary<string, object> popupData = new Dictionary<string, object>();
        popupData.Add("TYPE", "TeamEdit");
        // Reads currentTeamInfo without a null check, so this runs only after the team has loaded.
        if (currentTeamInfo.Status == TeamManager.MemberStatus.LEADER) {
            popupData.Add("MODE", "EDIT");
            popupData.Add("TEAM_NAME", currentTeamInfo.Name);
            popupData.Add("TEAM_MSG", currentTeamInfo.Motd);
            popupData.Add("TEAM_PUBLIC", true);
        } 
        if (emblemSetting != null) {
            popupData.Add("EMBLEM", emblemSetting);
        } else {
            popupData.Add("EMBLEM", EmblemManager.TempEmblemSetting);
        }
        TeamEditPopup popup = (TeamEditPopup)PopupController.AddPopup(popupData, PopupController.PopupActionEnum.Overlap);
        return popup;
    }



    /// <summary>
    /// Clamps every "&lt;size=N&gt;" tag value into [min, max]. For example, with min 20 and max
    /// 50, "&lt;size=10&gt;hi" becomes "&lt;size=20&gt;hi" and "&lt;size=80&gt;" becomes
    /// "&lt;size=50&gt;". Values in range are left alone. A tag without '&gt;' or with a
    /// non-numeric value is skipped, and the scan resumes after "&lt;size=".
    /// </summary>
    private string ValidateChatMsgSize(string msg, float min = 20f, float max = 50f) {
        string retMsg = msg;
        int searchIdx = 0;
        int idx = 0;
        while(idx != -1) {
            // The loop ends when no further "<size=" is found after searchIdx.
            idx = retMsg.IndexOf("<size=", searchIdx);
            if (idx != -1) {
                // 6 is the length of "<size=", so searchIdx points at the first digit.
                searchIdx = idx + 6;
                int end = retMsg.IndexOf(">", searchIdx);
                if (end != -1) {
                    string szStr = retMsg.Substring(searchIdx, end - searchIdx);
                    float sz = 0f;
                    if (float.TryParse(szStr, out sz)) {
                        if (sz < min) {
                            retMsg = retMsg.Remove(searchIdx, (end - searchIdx));
                            retMsg = retMsg.Insert(searchIdx, min.ToString());
                            // Moves past the inserted value and its '>' so the rewritten tag is
                            // not scanned again.
                            searchIdx = searchIdx + min.ToString().Length + 1;
                        } else if (sz > max) {
                            retMsg = retMsg.Remove(searchIdx, (end - searchIdx));
                            retMsg = retMsg.Insert(searchIdx, max.ToString());
                            searchIdx = searchIdx + max.ToString().Length + 1;
                        } else {
                            // The value is in range, so scanning continues after the tag's '>'.
                            searchIdx = end + 1;
                        }
                    }
                }
            }
        }

        return retMsg;
    }

    /// <summary>
    /// Parses the team's emblem JSON and shows it on the menu shortcut.
    /// </summary>
    private static void UpdateMenuEmblem(TeamManager.TeamInfo info) {
        Dictionary<string, object> emblemSetting = MiniJsonTools.JsonToDictionary(info.Emblem);
        MainUIController.MenuPair.MenuShortcut.SetTeamIcon(emblemSetting);
    }

    /// <summary>
    /// Replaces the team record and rebuilds teamMembers. In a team, it also syncs player data, the
    /// menu emblem and the online count. Any other status clears the stored team data and the car
    /// emblem, leaving teamMembers empty.
    /// </summary>
    private void UpdateTeamInfo(TeamManager.TeamInfo info) {
        currentTeamInfo = info;
        teamMembers = new Dictionary<string, TeamManager.TeamMemberInfo>();
        if (currentTeamInfo.Status == TeamManager.MemberStatus.LEADER
            || currentTeamInfo.Status == TeamManager.MemberStatus.SUB_LEADER
            || currentTeamInfo.Status == TeamManager.MemberStatus.MEMBER) {
            GameDataManager.PlayerDataManager.UpdateTeamBasicData(currentTeamInfo);
            UpdateMenuEmblem(currentTeamInfo);
            // Duplicate PlayerIDs keep the last entry.
            for(int i = 0; i < currentTeamInfo.Members.Count; ++i) {
                Debug.Log("teamMembers:" + currentTeamInfo.Members[i].PlayerID);
                teamMembers[currentTeamInfo.Members[i].PlayerID] = currentTeamInfo.Members[i];
            }
            guildContent.TeamChatPanel.SetOnline(currentTeamInfo.Online, currentTeamInfo.Members.Count);
        } else {
            GameDataManager.PlayerDataManager.ClearTeamData();
            CarRoomController.Instance.CustomModelCar.SetEmblem(null);
        }
    }

    /// <summary>
    /// Starts a TEST_TA race against a team member. It does nothing without a changeActionCallback.
    /// It resets and hides the showroom car and builds two racers: the player, using BasicData with
    /// the main car, and the opponent's car drawn with a shadow. It then sets the FSM stage and
    /// race group to the current PvP stage, configures RaceManager and asks for "TEST_RACE".
    /// </summary>
    protected void startTestRace(TeamManager.TeamMemberInfo info, RaceCarData targetRaceCarData) {
        if (changeActionCallback != null) {
            
            CarRoomController.Instance.CustomModelCar.transform.localEulerAngles = Vector3.zero;
            CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.transform.localEulerAngles = Vector3.zero;
            CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.gameObject.SetActive(false);
            CarRoomController.Instance.SetCustomCarVisible(false);

            Dictionary<string, object> carData = GameDataManager.PlayerDataManager.BasicData;
            // Writes the main car into the dictionary returned by BasicData.
            carData["car"] = GameDataManager.PlayerDataManager.GetCar(GameDataManager.PlayerDataManager.MainCarId);
            List<Dictionary<string, object>> mCarInfo = new List<Dictionary<string, object>>();
            mCarInfo.Add(carData);
            
            Dictionary<string, object> carData2 = new Dictionary<string, object>();
            carData2["name"] = info.Name;
            carData2["FbID"] = info.FbID;
            targetRaceCarData.shadow = true;
            carData2["carName"] = targetRaceCarData.Name;
            carData2["RaceCarData"] = targetRaceCarData;
            mCarInfo.Add(carData2);

            
            MainUIController.Instance.UIFsm.FsmVariables.FindFsmString("stageIDSelected").Value = GameDataManager.PvpDataManager.GetCurrentPvpStageId();
            MainUIController.Instance.UIFsm.FsmVariables.FindFsmInt("raceGroup").Value = (int)RaceMode.TEST_TA;
            RaceManager.Instance.SetupData(RaceMode.TEST_TA, mCarInfo, GameDataManager.PvpDataManager.GetCurrentPvpStageData(), false);
            changeActionCallback("TEST_RACE");

        }
    }

    /// <summary>
    /// Asks for confirmation, then sends a status change. Promote turns SUB_LEADER into LEADER and
    /// anything else into SUB_LEADER; demote always sets MEMBER. The loading popup added on Yes is
    /// removed by HandlePlayerStatusChanged.
    /// </summary>
    private void PromotePlayer(TeamManager.TeamMemberProfile info, bool promote) {
        TeamManager.MemberStatus targetStatus = TeamManager.MemberStatus.SUB_LEADER;
        string msg = string.Empty;
        if (promote) {
            if (info.Status == TeamManager.MemberStatus.SUB_LEADER) {
                targetStatus = TeamManager.MemberStatus.LEADER;
                msg = string.Format(TwitchyDynamicLocalizer.Get("PROMOTE_TO_LEADER"), info.Name);
            } else {
                targetStatus = TeamManager.MemberStatus.SUB_LEADER;
                msg = string.Format(TwitchyDynamicLocalizer.Get("PROMOTE_TO_SUB_LEADER"), info.Name);
            }
        } else {
            targetStatus = TeamManager.MemberStatus.MEMBER; 
            msg = string.Format(TwitchyDynamicLocalizer.Get("DEMOTE_TO_MEMBER"), info.Name);
        }
        PopupPanel confirmPopup = PopupController.AddConfirmPopup(string.Empty, msg, TwitchyDynamicLocalizer.Get("YES"), TwitchyDynamicLocalizer.Get("CANCEL"), PopupController.PopupActionEnum.Overlap, (respond) => {
            if (respond == PopupPanel.ResponseEnum.Yes) {
                PopupController.AddLoadingPopup();
                TeamManager.PromotePlayer(info.PlayerID, targetStatus);
            }
        });
    }

    /// <summary>
    /// Confirms a kick by name and sends it; HandleKickPlayerSent removes the loading popup.
    /// </summary>
    private void KickPlayer(TeamManager.TeamMemberProfile info) {
        PopupPanel confirmPopup = PopupController.AddConfirmPopup(string.Empty, string.Format(TwitchyDynamicLocalizer.Get("KICK_OUT_MEMBER"), info.Name), TwitchyDynamicLocalizer.Get("YES"), TwitchyDynamicLocalizer.Get("CANCEL"), PopupController.PopupActionEnum.Overlap, (respond) => {
            if (respond == PopupPanel.ResponseEnum.Yes) {
                PopupController.AddLoadingPopup();
                TeamManager.KickPlayer(info.PlayerID);
            }
        });
    }
    

    /// <summary>
    /// Handles the edit popup's result. With no team it creates one; the last-but-one argument is
    /// the inverse of isPublic. As leader it sends only the changed parts: a new message with every
    /// size tag forced to 24, and a new emblem. Other statuses only close the loader.
    /// </summary>
    private void HandleOnCreateTeam(string title, string msg, bool isPublic, Dictionary<string, object> emblemData) {
        
        PopupPanel loadingPopup = PopupController.AddLoadingPopup();

        if (currentTeamInfo.Status == TeamManager.MemberStatus.NO_TEAM) {
            // The emblem dictionary is sent as JSON.
            TeamManager.CreateTeam(title, MiniJsonTools.ToJson(emblemData), !isPublic, msg);
        } else if (currentTeamInfo.Status == TeamManager.MemberStatus.LEADER) {
            // A sent message keeps the loader until HandleTeamMessageChanged removes it; when only
            // the emblem or nothing changed, the loader is removed here.
            bool cancelRemoveloader = true;
            if (msg != currentTeamInfo.Motd) {
                TeamManager.SetTeamMessage(ValidateChatMsgSize(msg, 24f, 24f));
                cancelRemoveloader = false;
            }
            
            if (!EmblemManager.CompareEmblemSetting(emblemSetting, emblemData)) {
                // Bumps the emblem version before sending, for example 3 to 4.
                int emblemVer = System.Convert.ToInt32(emblemData["version"]);
                emblemVer++;
                emblemData["version"] = emblemVer;
                TeamManager.SetTeamEmblem(MiniJsonTools.ToJson(emblemData));
            }
            
            if (cancelRemoveloader) {
                // Close Loading Popup;
                PopupController.RemoveLoadingPopup();
            }
        } else {
            PopupController.RemoveLoadingPopup();
        }

    }

    /// <summary>
    /// Requests details for a tapped search result; HandleGetTeamInfoResult opens the popup and
    /// removes the loader. Cells without a TeamId are ignored.
    /// </summary>
    private void HandleOnClickTeamCell(int idx, ItemCell item) {
        TeamInfoCell cell = (TeamInfoCell)item;
        if (!Util.IsNullOrEmpty(cell.TeamId)) {
            PopupController.AddLoadingPopup();
            TeamManager.GetTeamInfo(cell.TeamId);
        }
    }

    /// <summary>
    /// Opens the info popup for the player's own team, with MODE set to the status name. The
    /// popup's team id is remembered for member lookups and cleared when the popup responds.
    /// </summary>
    private void HandleOnClickTeamInfo() {
        if (currentTeamInfo == null) {
            return;
        }
        currentTeamIdInPopup = currentTeamInfo.TeamID;
        Dictionary<string, object> popupData = new Dictionary<string, object>();
        popupData.Add("TYPE", "TeamInfo");
        popupData.Add("MODE", Util.GetName(currentTeamInfo.Status));
        popupData.Add("TEAM_INFO", currentTeamInfo);
        popupData.Add("CLASS_DATA", true);
        TeamInfoPopup teamInfoPopup = (TeamInfoPopup)PopupController.AddPopup(popupData, PopupController.PopupActionEnum.Overlap);
        teamInfoPopup.OnSelectMember = HandleOnSelectPopupMember;
        teamInfoPopup.OnClickPanelButton = HandleTeamInfoPopupButton;
        teamInfoPopup.onResponded = (PopupPanel.ResponseEnum respond) => {
            currentTeamIdInPopup = string.Empty;
        };
    }

    /// <summary>
    /// Ignores empty input and limits size tags to 20–50 before sending the chat. The message
    /// appears through HandleTeamChatReceived.
    /// </summary>
    private void HandleOnInputChat(string msg) {
        Debug.Log("HandleOnInputChat:" + msg);
        if (!Util.IsNullOrEmpty(msg)) {
            string evalMsg = ValidateChatMsgSize(msg, 20f, 50f);
            TeamManager.SendTeamChat(evalMsg);
        }
    }

    /// <summary>
    /// Starts a new search. Old results and panel items are cleared first, because
    /// HandleTeamSearchResultReceived merges into teamSearchResult.
    /// </summary>
    private void HandleOnSearchTeam(string text) {
        if (teamSearchResult == null) {
            teamSearchResult = new Dictionary<string, TeamManager.TeamInfo>();
        } else {
            teamSearchResult.Clear();
        }
        guildContent.SearchPanel.ClearTeamItem();
        MainUIController.Instance.SetLoaderVisible(true);
        TeamManager.SearchTeam(text);
        guildContent.SearchPanel.PanelTitle = TwitchyDynamicLocalizer.Get("SEARCH_RESULT");
    }

    /// <summary>
    /// Buttons on join-request and joined cells. Button 0 looks up the player by id and shows their
    /// profile popup. Buttons 1 and 2 approve or reject, but only for a leader or sub-leader, and
    /// hide the cell right away.
    /// </summary>
    private void HandleOnClickJoinRequestCellBtn(EventHistoryCell cell, int btnIdx) {
        Debug.Log("HandleOnClickJoinRequestCellBtn:" + cell.Index + " btnIdx:" + btnIdx);
        // cell.Index must still point at the same entry in eventHistory. The cast matches both
        // JoinRequest and PlayerJoined data.
        TeamManager.JoinRequestEventArgs args = (TeamManager.JoinRequestEventArgs)eventHistory[cell.Index].Data;
        Debug.Log("PlayerId:" + args.PlayerId + " Name:" + args.Name);
        if (btnIdx == 0) {
            MainUIController.Instance.SetLoaderVisible(true);
            // Each failure path hides the loader before returning; on success the loader is hidden
            // once the friend mode is known.
            GameDataManager.SocialManager.SearchPlayerByFriendCode(args.PlayerId, (success, data) => {

                TwitchyDebug.UpdateDictionary("SearchPlayerByFriendCode", data);
                if (!success) {
                    MainUIController.Instance.SetLoaderVisible(false);
                    return;
                }

                data["friendCode"] = args.PlayerId;
                GameDataManager.SocialManager.CheckFirendMode(data["friendCode"].ToString(), (mode) => {
                    MainUIController.Instance.SetLoaderVisible(false);
                    PopupController.AddPlayerInfoPopup(data, null, true, mode,
                        HandleMemberInfoPopupButton, (reponse) => {
                            LightingController.SetPvcPreview();
                        });
                });
            });
        } else if (currentTeamInfo.Status == TeamManager.MemberStatus.LEADER
            || currentTeamInfo.Status == TeamManager.MemberStatus.SUB_LEADER) {
            if (btnIdx == 1) {
                cell.gameObject.SetActive(false);
                TeamManager.SendJoinApproval(args.PlayerId, true);
            } else if (btnIdx == 2) {
                cell.gameObject.SetActive(false);
                TeamManager.SendJoinApproval(args.PlayerId, false);
            }
            
        }
        
    }

    /// <summary>
    /// TeamInfo popup buttons. Join uses the team id of the open popup. Quit asks for confirmation
    /// and leaves only as MEMBER or SUB_LEADER. Edit reopens the edit popup. Any index outside
    /// these four throws.
    /// </summary>
    private void HandleTeamInfoPopupButton(int btnIdx) {
        switch((TeamInfoPopup.ButtonIdx)btnIdx) {
            case TeamInfoPopup.ButtonIdx.Join:
                PopupController.AddLoadingPopup();
                TeamManager.JoinTeam(currentTeamIdInPopup);
                break;
            case TeamInfoPopup.ButtonIdx.Quit:
                PopupPanel popup = PopupController.AddConfirmPopup(string.Empty, TwitchyDynamicLocalizer.Get("QUIT_TEAM_WARNING"), TwitchyDynamicLocalizer.Get("YES"), TwitchyDynamicLocalizer.Get("CANCEL"), PopupController.PopupActionEnum.Overlap, null);
                popup.onResponded += (PopupPanel.ResponseEnum respond) => {
                    if (respond == PopupPanel.ResponseEnum.Yes) {
                        if (currentTeamInfo.Status == TeamManager.MemberStatus.MEMBER
                            || currentTeamInfo.Status == TeamManager.MemberStatus.SUB_LEADER) {
                            PopupController.AddLoadingPopup();
                            TeamManager.LeaveTeam();
                        }
                    }
                };

                break;
            case TeamInfoPopup.ButtonIdx.Edit:
                TeamEditPopup editPopup = AddTeamEditPopup();
                editPopup.createCallback = HandleOnCreateTeam;
                break;
            // Disband takes two steps: a warning, then the team id typed back. Both the bare id
            // and the id with a leading '#' are accepted, so for TeamID "ABC" either "ABC" or
            // "#ABC" disbands.
            case TeamInfoPopup.ButtonIdx.Disband:
                PopupPanel disbandPopup = PopupController.AddConfirmPopup(string.Empty, TwitchyDynamicLocalizer.Get("DISBAND_TEAM_WARNING"), TwitchyDynamicLocalizer.Get("YES"), TwitchyDynamicLocalizer.Get("CANCEL"), PopupController.PopupActionEnum.Overlap, null);
                disbandPopup.onResponded += (PopupPanel.ResponseEnum respond) => {
                    if (respond == PopupPanel.ResponseEnum.Yes) {
                        TextInputPopup confirmpopup = (TextInputPopup)PopupController.AddTextInputPopup(string.Empty, TwitchyDynamicLocalizer.Get("DISBAND_TEAM_CONFIRM"), TwitchyDynamicLocalizer.Get("CONFIRM"), TwitchyDynamicLocalizer.Get("CANCEL"), PopupController.PopupActionEnum.Overlap);
                        confirmpopup.onResponded =  (PopupPanel.ResponseEnum _response) => {
                            if (_response == PopupPanel.ResponseEnum.Yes) {
                                if (confirmpopup.InputText == currentTeamInfo.TeamID || confirmpopup.InputText == "#" + currentTeamInfo.TeamID) {
                                    TeamManager.Disband();
                                } else {
                                    PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("TEAMID_INCORRECT"), string.Empty, PopupController.PopupActionEnum.Overlap);
                                }
                            }
                                
                        };
                    }
                };
                break;

            default: 
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Player info popup buttons, all acting on currentPlayerProfile. The popup reference is taken
    /// before RACE removes all popups, so its TargetRaceCarData can still be read. A successful
    /// friend add or remove hides the ADD_FRIEND button.
    /// </summary>
    private void HandleMemberInfoPopupButton(int idx) {
        PlayerInfoPopup popup = (PlayerInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.PlayerInfo);
        switch((PlayerInfoPopup.ButtonIdx)idx) {
            case PlayerInfoPopup.ButtonIdx.GUILD:
                PopupController.DeletePopup(popup);
            break;
            case PlayerInfoPopup.ButtonIdx.RACE:
                PopupController.RemoveAllPopup();
                startTestRace(currentPlayerProfile, popup.TargetRaceCarData);
            break;
            case PlayerInfoPopup.ButtonIdx.ADD_FRIEND:
                PopupController.AddLoadingPopup();
                GameDataManager.SocialManager.SendRequestOrAcceptFriend(currentPlayerProfile.PlayerID, (succ) => {
                    if (succ) {
                        popup.SetButtonVisible(false, PlayerInfoPopup.ButtonIdx.ADD_FRIEND);
                    }
                    PopupController.RemoveLoadingPopup();
                });      
            break;
            case PlayerInfoPopup.ButtonIdx.DEL_FRIEND:
                
                PopupController.AddConfirmPopup(string.Empty, string.Format(TwitchyDynamicLocalizer.Get("DELETE_FRIEND_COMFIRM"), currentPlayerProfile.Name),  TwitchyDynamicLocalizer.Get("Yes"), TwitchyDynamicLocalizer.Get("No"), PopupController.PopupActionEnum.Overlap, (reponse) => {
                    if (reponse == PopupPanel.ResponseEnum.Yes) {
                        PopupController.AddLoadingPopup();
                        GameDataManager.SocialManager.RejectRequesOrRemoveFriend(currentPlayerProfile.PlayerID, (succ) => {
                            if (succ) {
                                popup.SetButtonVisible(false, PlayerInfoPopup.ButtonIdx.ADD_FRIEND);
                            }
                            PopupController.RemoveLoadingPopup();
                        }); 
                    }
                });
            break;

            case PlayerInfoPopup.ButtonIdx.KICK_OUT:
                KickPlayer(currentPlayerProfile);
            break;
            case PlayerInfoPopup.ButtonIdx.PROMOTE:
                PromotePlayer(currentPlayerProfile, true);
            break;
            case PlayerInfoPopup.ButtonIdx.DEMOTE:
                PromotePlayer(currentPlayerProfile, false);
            break;
        }
    }

    /// <summary>
    /// Requests the chosen member's profile using the team id of the open popup; the reply arrives
    /// in HandleTeamMemberProfileReceived.
    /// </summary>
    private void HandleOnSelectPopupMember(string _teamID, TeamManager.TeamMemberInfo _info) {
        PopupController.AddLoadingPopup();
        TeamManager.GetMemberProfile(currentTeamIdInPopup, _info.PlayerID);
    }

    /// <summary>
    /// Second step of the startup chain: loading the team leads to HandleTeamLoaded.
    /// </summary>
    private void HandleTeamConnected(object sender, EventArgs e) {
        TeamManager.LoadTeam();
    }

    private void HandleTeamDisconnected(object sender, EventArgs e) {}
    
    /// <summary>
    /// Connection failure: closes any loader and shows a generic error.
    /// </summary>
    private void HandleTeamConnectionError(object sender, EventArgs e) {
        PopupController.RemoveLoadingPopup();
        PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("TEAM_CONNECTION_ERROR"), string.Empty, PopupController.PopupActionEnum.Overlap);
        //Failed to connect teams RPC;
    }

    /// <summary>
    /// The error code is appended to the localization key, for example code 5 reads "TEAM_ERROR_5".
    /// </summary>
    private void HandleTeamError(object sender, RPCErrorEventArgs e) {
        PopupController.RemoveLoadingPopup();
        PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("TEAM_ERROR_" + e.code), string.Empty, PopupController.PopupActionEnum.Overlap);
    }

    /// <summary>
    /// Reads e.teams[0] as the player's team. The first load (no team data yet) sets up the menu
    /// option and the first view. Later loads, such as after the player's own join, update state
    /// and send SWITCH. It then requests history when in a team, or shows recommended teams through
    /// an empty search.
    /// </summary>
    private void HandleTeamLoaded(object sender, TeamManager.TeamInfoEventArgs e) {
        if (currentTeamInfo == null) {
            UpdateTeamInfo(e.teams[0]);
            MainUIController.Instance.SetMenuOption(string.Empty, true, true, false, OnClickMenuOption);
            SetupTeamUI();
        } else {
            UpdateTeamInfo(e.teams[0]);
            MainUIController.Instance.SetLoaderVisible(false);
            Fsm.SendEvent("SWITCH");
        }
        if (currentTeamInfo.Status == TeamManager.MemberStatus.LEADER
            || currentTeamInfo.Status == TeamManager.MemberStatus.SUB_LEADER
            || currentTeamInfo.Status == TeamManager.MemberStatus.MEMBER) {
            TeamManager.GetEventHistory();
            guildContent.SearchPanel.PanelTitle = TwitchyDynamicLocalizer.Get("SEARCH_RESULT");
        } else {
            guildContent.SearchPanel.PanelTitle = TwitchyDynamicLocalizer.Get("RECOMMEND_TEAM");
            TeamManager.SearchTeam(string.Empty);
        }

        // The queued TeamInfo popup is checked first, then the top one. If it shows this team, it
        // gets the new member list with button 0 hidden and button 1 shown.
        TeamInfoPopup pendingPopup = (TeamInfoPopup)PopupController.GetPupupInQueue(PopupPanel.PopupTypeEnum.TeamInfo);
        if (pendingPopup == null) {
            pendingPopup = (TeamInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.TeamInfo);
        }

        if (pendingPopup != null && pendingPopup.TeamID == currentTeamInfo.TeamID) {
            pendingPopup.SetMember(currentTeamInfo.Members);
            pendingPopup.ButtonList[0].gameObject.SetActive(false);
            pendingPopup.ButtonList[1].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Deducts the create-team unlock cost locally from the configured currency, then resets
    /// history, stores the new team and sends SWITCH.
    /// </summary>
    private void HandleTeamCreated(object sender, TeamManager.TeamInfoEventArgs e) {

        int unlockLv = 0;
        int unlockCost = 0;
        StoreDataManager.Currency unlockCostType = StoreDataManager.Currency.gems;
        GameDataManager.SystemSettingManager.GetUnlockLevelAndCost("CreateTeam", out unlockLv, out unlockCost, out unlockCostType);
        GameDataManager.PlayerDataManager.AddCurrency(unlockCostType, -unlockCost);

        if (eventHistory != null) {
            eventHistory.Clear();
        }
        PopupController.RemoveLoadingPopup();
        UpdateTeamInfo(e.teams[0]);
        Fsm.SendEvent("SWITCH");
    }

    /// <summary>
    /// Closes the loader, hides button 0 (Join) on a TeamInfo popup on top, and confirms that the
    /// request was sent.
    /// </summary>
    private void HandleJoinRequestSent(object sender, EventArgs e) {
        PopupController.RemoveLoadingPopup();
        TeamInfoPopup infoPopup = (TeamInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.TeamInfo);
        if (infoPopup != null) {
            infoPopup.ButtonList[0].gameObject.SetActive(false);
        }
        PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("JOIN_REQUEST_SENT"), string.Empty, PopupController.PopupActionEnum.Overlap);
    }

    /// <summary>
    /// Live join request, shown with the JoinRequest template.
    /// </summary>
    private void HandleJoinRequestReceived(object sender, TeamManager.JoinRequestEventArgs e) {
        TeamManager.EventHistory evtEntry = new TeamManager.EventHistory();
        evtEntry.Type = "JoinRequest";
        evtEntry.Data = e;
        AddEventHistory(evtEntry);
    }

    /// <summary>
    /// When the joiner is the player, the whole team is reloaded. Otherwise it logs the join, adds
    /// them as MEMBER, rebuilds Members, updates the online count and refreshes their profile
    /// buttons and any popup showing this team.
    /// </summary>
    private void HandlePlayerJoined(object sender, TeamManager.JoinRequestEventArgs e) {
        if (e.PlayerId == GameDataManager.PlayerDataManager.FriendCode) {
            TeamManager.LoadTeam();
        } else {

            TeamManager.EventHistory evtEntry = new TeamManager.EventHistory();
            evtEntry.Type = "PlayerJoined";
            evtEntry.Data = e;
            AddEventHistory(evtEntry);

            TeamManager.TeamMemberInfo memberInfo = new TeamManager.TeamMemberInfo();
            memberInfo.PlayerID = e.PlayerId;
            memberInfo.FbID = e.FbId;
            memberInfo.Name = e.Name;
            memberInfo.Status = TeamManager.MemberStatus.MEMBER;
            memberInfo.AvatarID = e.AvatarId;

            teamMembers[e.PlayerId] = memberInfo;
            currentTeamInfo.Members = teamMembers.Values.ToList();
            guildContent.TeamChatPanel.SetOnline(currentTeamInfo.Online, currentTeamInfo.Members.Count);

            PlayerInfoPopup infoPopup = (PlayerInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.PlayerInfo);
            if (infoPopup != null && infoPopup.PlayerId == e.PlayerId) {
                infoPopup.SetButtonVisible(GameDataManager.PlayerDataManager.FriendCode, currentTeamInfo.Status, e.PlayerId, TeamManager.MemberStatus.MEMBER);
            }

            TeamInfoPopup pendingPopup = (TeamInfoPopup)PopupController.GetPupupInQueue(PopupPanel.PopupTypeEnum.TeamInfo);
            if (pendingPopup == null) {
                pendingPopup = (TeamInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.TeamInfo);
            }

            if (pendingPopup != null && pendingPopup.TeamID == currentTeamInfo.TeamID) {
                pendingPopup.SetMember(currentTeamInfo.Members);
            }
        }
    }

    /// <summary>
    /// Stored as "JoinApprovalReceived", which SetEventHistoryCell draws like "JoinApproval".
    /// </summary>
    private void HandleJoinApprovalReceived(object sender, TeamManager.JoinApprovalEventArgs e) {
        TeamManager.EventHistory evtEntry = new TeamManager.EventHistory();
        evtEntry.Type = "JoinApprovalReceived";
        evtEntry.Data = e;
        AddEventHistory(evtEntry);
    }

    private void HandleJoinApprovalSent(object sender, EventArgs e) {
        
    }

    /// <summary>
    /// Applies an emblem change. Anything other than exactly one team closes the loader and stops.
    /// Otherwise it stores the emblem, logs it, updates the menu and reloads the sprite. The loader
    /// is removed in the sprite callback only when a TeamInfo popup is on top.
    /// </summary>
    private void HandleTeamEmblemChanged(object sender, TeamManager.TeamInfoEventArgs e) {
        if (e.teams.Count == 1) {
            currentTeamInfo.Emblem = e.teams[0].Emblem;

            TeamManager.EventHistory evtEntry = new TeamManager.EventHistory();
            evtEntry.Type = "SetTeamEmblem";
            evtEntry.Data = e;
            AddEventHistory(evtEntry);

            UpdateMenuEmblem(e.teams[0]);
        } else {
            PopupController.RemoveLoadingPopup();
            return;
        }
        
        
        emblemSetting = MiniJsonTools.JsonToDictionary(currentTeamInfo.Emblem);
        EmblemManager.LoadEmblemSprite(currentTeamInfo.TeamID, emblemSetting, (sp) => {
            guildContent.TeamChatPanel.SetTeamInfo(sp, currentTeamInfo.Name);
            guildContent.TeamChatPanel.SetTeamMessage(currentTeamInfo.Motd);
            TeamInfoPopup infoPopup = (TeamInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.TeamInfo);
            if (infoPopup != null) {
                infoPopup.TeamEmblem = sp;
                PopupController.RemoveLoadingPopup();
            }
        });
    }

    /// <summary>
    /// Closes the loader first, then applies a single-team message change to state, history and
    /// chat panel; text slot 1 of an open TeamInfo popup is updated too.
    /// </summary>
    private void HandleTeamMessageChanged(object sender, TeamManager.TeamInfoEventArgs e) {
        PopupController.RemoveLoadingPopup();
        if (e.teams.Count == 1) {
            currentTeamInfo.Motd = e.teams[0].Motd;

            TeamManager.EventHistory evtEntry = new TeamManager.EventHistory();
            evtEntry.Type = "SetTeamMessage";
            evtEntry.Data = e;
            AddEventHistory(evtEntry);

            guildContent.TeamChatPanel.SetTeamMessage(currentTeamInfo.Motd);
        } else {
            return;
        }

        TeamInfoPopup infoPopup = (TeamInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.TeamInfo);
        if (infoPopup != null) {
            infoPopup.SetTextValue(1, currentTeamInfo.Motd);
        }
    }

    private void HandleTeamSearchSent(object sender, EventArgs e) {
        
    }

    /// <summary>
    /// Results count only while the search view is active. Each batch is merged by TeamID and the
    /// panel is rebuilt with all results so far, marked against the player's own team id. The
    /// loader hides through finishedCallback, or right away when the batch is empty.
    /// </summary>
    private void HandleTeamSearchResultReceived(object sender, TeamManager.TeamInfoEventArgs e) {
        if (currentUiName != "SEARCH") return;
        if (teamSearchResult == null) {
            teamSearchResult = new Dictionary<string, TeamManager.TeamInfo>();
        }
        
        Action<int, ItemCell> callback = HandleOnClickTeamCell;
        Action finishedCallback = ()=> { MainUIController.Instance.SetLoaderVisible(false); };

        bool restart = false;
        for (int i = 0; i < e.teams.Count; ++i) {

            teamSearchResult[e.teams[i].TeamID] = e.teams[i];
            restart = true;
        }
        if (restart) {
            guildContent.SearchPanel.SetupTeamItem(currentTeamInfo.TeamID, teamSearchResult, callback, finishedCallback);

        } else {
            MainUIController.Instance.SetLoaderVisible(false);
        }
    }

    private void HandleKickPlayerSent(object sender, EventArgs e) {
        PopupController.RemoveLoadingPopup();
    }

    /// <summary>
    /// A kick aimed at the player resets all team state. The popup check runs before TeamID is
    /// cleared, so it still matches the old team, and it swaps the popup back to showing button 0.
    /// The view then leaves chat through SWITCH, or just relabels the button when already on
    /// search.
    /// </summary>
    private void HandlePlayerKicked(object sender, TeamManager.PlayerLeftEventArgs e) {
        if (e.PlayerId == GameDataManager.PlayerDataManager.FriendCode) {
            // Self kicked

            teamMembers.Remove(e.PlayerId);
            currentTeamInfo.Members = teamMembers.Values.ToList();
            TeamInfoPopup pendingPopup = (TeamInfoPopup)PopupController.GetPupupInQueue(PopupPanel.PopupTypeEnum.TeamInfo);
            if (pendingPopup == null) {
                pendingPopup = (TeamInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.TeamInfo);
            }

            if (pendingPopup != null && pendingPopup.TeamID == currentTeamInfo.TeamID) {
                pendingPopup.SetMember(currentTeamInfo.Members);
                pendingPopup.ButtonList[1].gameObject.SetActive(false);
                pendingPopup.ButtonList[0].gameObject.SetActive(true);
            }

            if (eventHistory != null) {
                eventHistory.Clear();
            }
            currentTeamInfo.Status = TeamManager.MemberStatus.NO_TEAM;
            currentTeamInfo.TeamID = string.Empty;
            currentTeamInfo.Members.Clear();
            if (teamMembers != null) {
                teamMembers.Clear();
            }

            MainUIController.MenuPair.MenuShortcut.ClearTeamIcon();
            GameDataManager.PlayerDataManager.ClearTeamData();
            CarRoomController.Instance.CustomModelCar.SetEmblem(null);

            if (currentUiName == "SEARCH") {
                guildContent.SetSwitchButtonText("CREATE", false);
            } else {
                Fsm.SendEvent("SWITCH");
            }
        } else {
            TeamManager.EventHistory evtEntry = new TeamManager.EventHistory();
            evtEntry.Type = "PlayerKicked";
            evtEntry.Data = e;
            AddEventHistory(evtEntry);

            teamMembers.Remove(e.PlayerId);
            currentTeamInfo.Members = teamMembers.Values.ToList();
            guildContent.TeamChatPanel.SetOnline(currentTeamInfo.Online, currentTeamInfo.Members.Count);

            PlayerInfoPopup infoPopup = (PlayerInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.PlayerInfo);
            if (infoPopup != null && infoPopup.PlayerId == e.PlayerId) {
                infoPopup.ButtonList[7].gameObject.SetActive(false);
                infoPopup.ButtonList[6].gameObject.SetActive(false);
                infoPopup.ButtonList[5].gameObject.SetActive(false);
            }

            TeamInfoPopup pendingPopup = (TeamInfoPopup)PopupController.GetPupupInQueue(PopupPanel.PopupTypeEnum.TeamInfo);
            if (pendingPopup == null) {
                pendingPopup = (TeamInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.TeamInfo);
            }

            if (pendingPopup != null && pendingPopup.TeamID == currentTeamInfo.TeamID) {
                pendingPopup.SetMember(currentTeamInfo.Members);
            }
        }
    }

    /// <summary>
    /// Confirms the player left: closes the TeamInfo popup on top, sets the status to NO_TEAM,
    /// clears history, members, menu icon, player team data and car emblem, then leaves the chat
    /// view as on a kick.
    /// </summary>
    private void HandleLeaveTeamSent(object sender, EventArgs e) {
        PopupController.RemoveLoadingPopup();

        TeamInfoPopup infoPopup = (TeamInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.TeamInfo);
        if (infoPopup != null) {
            PopupController.DeletePopup(infoPopup);
        }

        if (eventHistory != null) {
            eventHistory.Clear();
        }
        currentTeamInfo.Status = TeamManager.MemberStatus.NO_TEAM;
        if (teamMembers != null) {
            teamMembers.Clear();
        }
        MainUIController.MenuPair.MenuShortcut.ClearTeamIcon();
        GameDataManager.PlayerDataManager.ClearTeamData();
        CarRoomController.Instance.CustomModelCar.SetEmblem(null);

        if (currentUiName == "SEARCH") {
            guildContent.SetSwitchButtonText("CREATE", false);
        } else {
            Fsm.SendEvent("SWITCH");
        }
        
    }

    /// <summary>
    /// Same updates as a kick of another member, logged as "PlayerLeft".
    /// </summary>
    private void HandlePlayerLeft(object sender, TeamManager.PlayerLeftEventArgs e) {
        TeamManager.EventHistory evtEntry = new TeamManager.EventHistory();
        evtEntry.Type = "PlayerLeft";
        evtEntry.Data = e;
        AddEventHistory(evtEntry);

        teamMembers.Remove(e.PlayerId);
        currentTeamInfo.Members = teamMembers.Values.ToList();
        guildContent.TeamChatPanel.SetOnline(currentTeamInfo.Online, currentTeamInfo.Members.Count);
        
        PlayerInfoPopup infoPopup = (PlayerInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.PlayerInfo);
        if (infoPopup != null && infoPopup.PlayerId == e.PlayerId) {
            infoPopup.ButtonList[7].gameObject.SetActive(false);
            infoPopup.ButtonList[6].gameObject.SetActive(false);
            infoPopup.ButtonList[5].gameObject.SetActive(false);
        }

        TeamInfoPopup pendingPopup = (TeamInfoPopup)PopupController.GetPupupInQueue(PopupPanel.PopupTypeEnum.TeamInfo);
        if (pendingPopup == null) {
            pendingPopup = (TeamInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.TeamInfo);
        }

        if (pendingPopup != null && pendingPopup.TeamID == currentTeamInfo.TeamID) {
            pendingPopup.SetMember(currentTeamInfo.Members);
        }
    }

    /// <summary>
    /// Every team chat message, including the player's own, is shown through this path.
    /// </summary>
    private void HandleTeamChatReceived(object sender, TeamManager.TeamChatEventArgs e) {
        TeamManager.EventHistory evtEntry = new TeamManager.EventHistory();
        evtEntry.Type = "TeamChat";
        evtEntry.Data = e;
        AddEventHistory(evtEntry);
    }

    /// <summary>
    /// A null history keeps the current list; the loader is hidden either way.
    /// </summary>
    private void HandleEventHistoryReceived(object sender, TeamManager.EventHistoryEventArgs e) {
        if (e.History != null) {
            SetEventHistory(e.History);
        }
        MainUIController.Instance.SetLoaderVisible(false);
    }

    private void HandlePromoteMemberSent(object sender, EventArgs e) {

    }

    /// <summary>
    /// Applies a rank change. It closes the loader, logs the change, updates the member and any
    /// open profile, and sets the player's own status when the change is theirs. A popup of this
    /// team gets new members; for the player's own change, a new leader gets buttons 2 and 3 and
    /// loses 1, and any other rank gets the reverse.
    /// </summary>
    private void HandlePlayerStatusChanged(object sender, TeamManager.PlayerStatusChangeEventArgs e) {
        PopupController.RemoveLoadingPopup();
        TeamManager.EventHistory evtEntry = new TeamManager.EventHistory();
        evtEntry.Type = "PlayerStatusChanged";
        evtEntry.Data = e;
        AddEventHistory(evtEntry);

        // Indexes teamMembers directly, so the player must already be in it.
        teamMembers[e.PlayerId].Status = e.Position;
        currentTeamInfo.Members = teamMembers.Values.ToList();
        if (currentPlayerProfile != null && currentPlayerProfile.PlayerID == e.PlayerId) {
            currentPlayerProfile.Status = e.Position;
        }
        
        PlayerInfoPopup infoPopup = (PlayerInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.PlayerInfo);
        if (infoPopup != null) {
            infoPopup.SetButtonVisible(GameDataManager.PlayerDataManager.FriendCode, currentTeamInfo.Status, e.PlayerId, e.Position);
        }

        if (GameDataManager.PlayerDataManager.FriendCode == e.PlayerId) {
            currentTeamInfo.Status = e.Position;
        }

        TeamInfoPopup pendingPopup = (TeamInfoPopup)PopupController.GetPupupInQueue(PopupPanel.PopupTypeEnum.TeamInfo);
        if (pendingPopup == null) {
            pendingPopup = (TeamInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.TeamInfo);
        }

        if (pendingPopup != null && pendingPopup.TeamID == currentTeamInfo.TeamID) {
            pendingPopup.SetMember(currentTeamInfo.Members);
            if (GameDataManager.PlayerDataManager.FriendCode == e.PlayerId) {
                if (currentTeamInfo.Status == TeamManager.MemberStatus.LEADER) {
                    pendingPopup.ButtonList[2].gameObject.SetActive(true);
                    pendingPopup.ButtonList[3].gameObject.SetActive(true);
                    pendingPopup.ButtonList[1].gameObject.SetActive(false);
                } else {
                    pendingPopup.ButtonList[2].gameObject.SetActive(false);
                    pendingPopup.ButtonList[3].gameObject.SetActive(false);
                    pendingPopup.ButtonList[1].gameObject.SetActive(true);
                }
                

            }
        }
    }

    /// <summary>
    /// Shows a member profile once the friend list has been checked. The car comes from the
    /// profile's JSON, or the player's main car when the profile has none; the player's main car is
    /// also the comparison. MODE is chosen in the order SELF, FRIEND, SENT, PENDING, PLAYER. Team
    /// info and emblem come from the player's team or from the search results.
    /// </summary>
    private void HandleTeamMemberProfileReceived(object sender, TeamManager.TeamMemberProfileEventArgs e) {

        currentPlayerProfile = e.Profile;
        GameDataManager.SocialManager.CheckFirendList((bool success) => {
            Dictionary<string, object> popupData = new Dictionary<string, object>();
            popupData.Add("TYPE", "PlayerInfo");
            popupData.Add("CLASS_DATA", true);
            popupData.Add("INFO_DATA", currentPlayerProfile);
            RaceCarData targetRaceCarData = null;
            
            if (!Util.IsNullOrEmpty(currentPlayerProfile.Car)) {
                Dictionary<string, object> carInfo = MiniJsonTools.JsonToDictionary(currentPlayerProfile.Car);
                targetRaceCarData = GameDataManager.PartsDataManager.GetRaceCarData(carInfo);
            } else {
                targetRaceCarData = GameDataManager.PlayerDataManager.GetMainRaceCarData();
            }

            popupData.Add("CAR_DATA", targetRaceCarData);
            RaceCarData compateRCData = GameDataManager.PlayerDataManager.GetMainRaceCarData();
            popupData.Add("COMPATE_DATA", compateRCData);
            if (currentPlayerProfile.PlayerID == GameDataManager.PlayerDataManager.FriendCode) {
                popupData.Add("MODE", "SELF");
            } else if (GameDataManager.SocialManager.HasFriendData(currentPlayerProfile.PlayerID)) {
                popupData.Add("MODE", "FRIEND");
            } else if (GameDataManager.SocialManager.HasSendRequestsData(currentPlayerProfile.PlayerID)) {
                popupData.Add("MODE", "SENT");
            } else if (GameDataManager.SocialManager.HasReceivedRequestsData(currentPlayerProfile.PlayerID)) {
                popupData.Add("MODE", "PENDING");
            } else {
                popupData.Add("MODE", "PLAYER");
            }
            
            if (currentTeamIdInPopup == currentTeamInfo.TeamID) {
                popupData.Add("TEAM_INFO", currentTeamInfo);
                if (!Util.IsNullOrEmpty(currentTeamInfo.Emblem)) {
                    EmblemManager.LoadEmblemMaterial(currentTeamInfo.TeamID, MiniJsonTools.JsonToDictionary(currentTeamInfo.Emblem), (mat) => {
                        CarRoomController.Instance.CustomModelCar.SetEmblem(mat);
                    });
                }
            } else if (teamSearchResult.ContainsKey(currentTeamIdInPopup)) {
                popupData.Add("TEAM_INFO", teamSearchResult[currentTeamIdInPopup]);
                if (!Util.IsNullOrEmpty(teamSearchResult[currentTeamIdInPopup].Emblem)) {
                    EmblemManager.LoadEmblemMaterial(teamSearchResult[currentTeamIdInPopup].TeamID, MiniJsonTools.JsonToDictionary(teamSearchResult[currentTeamIdInPopup].Emblem), (mat) => {
                        CarRoomController.Instance.CustomModelCar.SetEmblem(mat);
                    });
                }
            }
            // The popup opens only after the showroom car is built, replacing the current popup. A
            // leader viewing another member of their own team gets kick and promote, with demote
            // only for a sub-leader. A sub-leader can kick only plain members.
            CarManager.SetupRaceCar(CarRoomController.Instance.CustomModelCar, targetRaceCarData, (carName2) => {
                PopupController.RemoveLoadingPopup();
                PlayerInfoPopup popup = (PlayerInfoPopup)PopupController.AddPopup(popupData, PopupController.PopupActionEnum.Replace);
                popup.SetButtonVisible(false, PlayerInfoPopup.ButtonIdx.DEL_FRIEND);
                
                if (currentTeamInfo.Status != TeamManager.MemberStatus.NO_TEAM &&
                    currentTeamIdInPopup == currentTeamInfo.TeamID &&
                    currentPlayerProfile.PlayerID != GameDataManager.PlayerDataManager.FriendCode) {
                    if (currentTeamInfo.Status == TeamManager.MemberStatus.LEADER) {

                        popup.SetButtonVisible(currentPlayerProfile.PlayerID != GameDataManager.PlayerDataManager.PlayerId, PlayerInfoPopup.ButtonIdx.KICK_OUT);
                        popup.SetButtonVisible(currentPlayerProfile.PlayerID != GameDataManager.PlayerDataManager.PlayerId, PlayerInfoPopup.ButtonIdx.PROMOTE);
                        popup.SetButtonVisible(currentPlayerProfile.Status == TeamManager.MemberStatus.SUB_LEADER, PlayerInfoPopup.ButtonIdx.DEMOTE);
                    } else if (currentTeamInfo.Status == TeamManager.MemberStatus.SUB_LEADER) {
                        popup.SetButtonVisible(currentPlayerProfile.Status == TeamManager.MemberStatus.MEMBER, PlayerInfoPopup.ButtonIdx.KICK_OUT);       
                    }
                }

                popup.OnClickPanelButton = HandleMemberInfoPopupButton;
                popup.onResponded = (PopupPanel.ResponseEnum respond) => {
                    currentPlayerProfile = null;
                };
            });
        }); 
    }

    /// <summary>
    /// Opens a TeamInfo popup for the first team returned. MODE is set only when the player has no
    /// team or a pending one, or when the team is their own. The loader closes after the popup's
    /// enter animation.
    /// </summary>
    private void HandleGetTeamInfoResult(object sender, TeamManager.TeamInfoEventArgs e) {
        if (e.teams != null && e.teams.Count > 0) {
            TeamManager.TeamInfo targetTeam = e.teams[0];
            currentTeamIdInPopup = targetTeam.TeamID;

            Dictionary<string, object> popupData = new Dictionary<string, object>();
            popupData.Add("TYPE", "TeamInfo");
            popupData.Add("TEAM_INFO", targetTeam);
            popupData.Add("CLASS_DATA", true);

            if (currentTeamInfo.Status == TeamManager.MemberStatus.NO_TEAM
                || currentTeamInfo.Status == TeamManager.MemberStatus.PENDING
                || targetTeam.TeamID == currentTeamInfo.TeamID) {
                popupData.Add("MODE", Util.GetName(currentTeamInfo.Status));
            }
            TeamInfoPopup popup = (TeamInfoPopup)PopupController.AddPopup(popupData, PopupController.PopupActionEnum.Overlap);
            popup.OnEnterAnimComplete += () => {
                PopupController.RemoveLoadingPopup();
            };
            popup.onResponded = (PopupPanel.ResponseEnum respond) => {
                currentTeamIdInPopup = string.Empty;
            };
            popup.OnClickPanelButton = HandleTeamInfoPopupButton;
            popup.OnSelectMember = HandleOnSelectPopupMember;
        }
    }

    /// <summary>
    /// Closes a popup showing the disbanded team, then resets team state and the view as on
    /// leaving.
    /// </summary>
    private void HandleDisbanded(object sender, EventArgs e) {
        TeamInfoPopup pendingPopup = (TeamInfoPopup)PopupController.GetPupupInQueue(PopupPanel.PopupTypeEnum.TeamInfo);
        if (pendingPopup == null) {
            pendingPopup = (TeamInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.TeamInfo);
        }

        if (pendingPopup != null && pendingPopup.TeamID == currentTeamInfo.TeamID) {
            PopupController.DeletePopup(pendingPopup);
        }

        if (eventHistory != null) {
            eventHistory.Clear();
        }
        currentTeamInfo.Status = TeamManager.MemberStatus.NO_TEAM;
        currentTeamInfo.TeamID = string.Empty;
        if (teamMembers != null) {
            teamMembers.Clear();
        }
        MainUIController.MenuPair.MenuShortcut.ClearTeamIcon();
        GameDataManager.PlayerDataManager.ClearTeamData();
        CarRoomController.Instance.CustomModelCar.SetEmblem(null);
        
        // On search only the button is relabelled; in other views SWITCH moves away from chat.
        if (currentUiName == "SEARCH") {
            guildContent.SetSwitchButtonText("CREATE", false);
        } else {
            Fsm.SendEvent("SWITCH");
        }

    }

    /// <summary>
    /// Closes the loader after the disband request is acknowledged.
    /// </summary>
    private void HandleDisbandSent(object sender, EventArgs e) {
        PopupController.RemoveLoadingPopup();
    }

    /// <summary>
    /// Skipped until both the content and the team data exist; shows the pushed online count
    /// against the known member count.
    /// </summary>
    private void HandleMembersOnlineUpdated(object sender, TeamManager.MembersOnlineEventArgs e) {
        if (guildContent != null && currentTeamInfo != null) {
            guildContent.TeamChatPanel.SetOnline(e.Online, currentTeamInfo.Members.Count);
        }
    }
}
