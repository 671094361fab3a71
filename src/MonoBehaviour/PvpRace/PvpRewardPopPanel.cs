/*
 * Leaderboard popup with tabs for top players, friends and teams. SetLeaderboard and
 * SetTeamLeaderboard fill their lists from dictionaries through item cell setters, and each list
 * is filled at most once per panel instance because of the ready flags. Every row is drawn by
 * SetRecordCell or SetTeamRecordCell, which choose the display by mode: TA shows a time, while PVP
 * and TEAM show points, wins and game totals. Once a player list is built, the pinned player
 * record is filled from whichever row matched the player's id. Cell button clicks are forwarded as
 * row indices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Twitchy.Localization;

public class PvpRewardPopPanel : PopPanel {

	/// <summary>
	/// The enum values are the tab indices that SwitchTab hands to the tabbed folder.
	/// </summary>
	public enum PanelTab
	{
		TopRanking = 0,
		FriendRanking = 1,
		TeamRanking = 2,
	}
    #region field
    
	[SerializeField]
	protected UITabbedFolderSeperate tabbedFolder;
	[SerializeField]
	protected ItemCellSetter topPlayerSetter;
	[SerializeField]
	protected PlayerRecordCell[] playerRecord;
	[SerializeField]
	protected ItemCellSetter frdPlayerSetter;
	[SerializeField]
	protected ItemCellSetter teamSetter;
	[SerializeField]
	protected TeamInfoCell playerTeamRecord;

    #endregion field
    #region property

	public System.Action<int> OnSwitchTab{
		get { return tabbedFolder.onSwitchTab; }
		set{ tabbedFolder.onSwitchTab = value; }
	}

    #endregion property
    #region method wrappers

	/// <summary>
	/// Each flag is set once its list has been filled; later calls for that list return early, so
	/// new data never replaces it on this instance.
	/// </summary>
	bool isLeaderboardReady = false;
	bool isFriendLeaderboardReady = false;
	bool isTeamLeaderboardReady = false;
    
	public System.Action<int> OnClickLeaderboardButton;
	public System.Action<int> OnClickTeamLeaderboardButton;

	public void SwitchTab(PanelTab tabIdx){
		tabbedFolder.SwitchTab((int)tabIdx);
	}
    
	public void SetLeaderboard(List<object> _leaderboardData, Dictionary<string, object> _playerRecord, Dictionary<string, object> _playerInfo, string mode, bool friendRecord=false)
	{
		// The friend tab (index 1) is always hidden, and the team tab (index 2) is also hidden in
		// TA mode.
		tabbedFolder.SetTabVisible(1, false);
		if (mode == "TA") {
			tabbedFolder.SetTabVisible(2, false);
		}

		if (friendRecord) {
			if (isFriendLeaderboardReady) {
				return;
			}
			isFriendLeaderboardReady = true;
			SetLeaderboardItems(_playerInfo, _playerRecord, _leaderboardData, frdPlayerSetter, mode, friendRecord);
		} else {			
			if (isLeaderboardReady) {
				return;
			}
			isLeaderboardReady = true;
			SetLeaderboardItems(_playerInfo, _playerRecord, _leaderboardData, topPlayerSetter, mode, friendRecord);
		}
	}

	/// <summary>
	/// Starts from the separately supplied player record and its total, so _playerRecord must hold
	/// "total" and _playerInfo must hold "playerId". While rows are built, a row whose playerId
	/// matches becomes the player record, and every other row overwrites total, so the last
	/// non-player row built sets it. The finish callback writes that total into the player record
	/// before drawing the pinned player cell.
	/// </summary>
	void SetLeaderboardItems(Dictionary<string, object> _playerInfo, Dictionary<string, object> _playerRecord, List<object> _leaderboardData, ItemCellSetter playerSetter, string mode, bool friendRecord)
	{
		var playerRecord = _playerRecord;
		int perTotal = Convert.ToInt32(playerRecord ["total"]);
		string playerId = _playerInfo ["playerId"].ToString ();
		int total = perTotal;

		playerSetter.SetItems (_leaderboardData.Count, 
			           (int idx, ItemCell item) => {
			var cell = (PlayerRecordCell)item;
								// Each row is a dictionary holding playerId, info and total, plus
								// the keys SetRecordCell reads.
								var oppRank = (Dictionary<string, object>)_leaderboardData [idx];
								var oppInfo = (Dictionary<string, object>)oppRank ["info"];
								string oppId = oppRank ["playerId"].ToString ();
								if (oppId == playerId) {
									playerRecord = oppRank;
									SetRecordCell (true, mode, cell, oppRank, oppInfo);
								} else {
									total = Convert.ToInt32 (oppRank ["total"]);
									SetRecordCell (false, mode, cell, oppRank, oppInfo);
								} 
								cell.SetupButtonListener (idx, handleOnClickLeaderboardCellSubBtns);
						   return true;
					   }, 
					   delegate {
							// When the player was found among the rows, this writes into that
							// row's own dictionary.
							playerRecord ["total"] = total;
					   			SetPlayerRecord(playerRecord, _playerInfo, mode, friendRecord);
					   });
	}

	void SetOtherIdAvatar(List<object> otherIds, Image avatarImage){
		// Only the first linked identity is used; an empty list leaves the avatar as it is.
		if (otherIds.Count > 0) {
			var otherId = (Dictionary<string, object>)otherIds[0];
			var identity = (string)otherId["identity"];
			FacebookManager.SetProfilePicture(identity, avatarImage);
		}
	}

	void SetRecordCell(bool isPlayer, string mode, PlayerRecordCell recordCell, Dictionary<string, object> oppRank, Dictionary<string, object> oppInfo)
	{
		string oppId = oppRank ["playerId"].ToString ();
		var rank = Convert.ToInt32 (oppRank ["rank"]);
		var total = Convert.ToInt32 (oppRank ["total"]);
		var rankPoint = Convert.ToInt32 (oppRank ["rankingPts"]);

		if (mode == "TA") {
			// In TA mode the ranking points are formatted as milliseconds, e.g. 83456 shows as
			// 01:23.456. A value of 0 or above 1800000 shows the placeholder time with the empty
			// badge.
			if (rankPoint == 0 || rankPoint > 1800000) {
				recordCell.Time = "--:--.---";
				recordCell.icon = UIResourceManager.GetTaBadgesSprite(PvpDataManager.TA_Badge.nothing);
				recordCell.Text = string.Empty;				
			} else {
				var recordTime = System.TimeSpan.FromMilliseconds (rankPoint);
				recordCell.Time = string.Format ("{0:00}:{1:00}.{2:000}", recordTime.Minutes, recordTime.Seconds, recordTime.Milliseconds);

				var targetBadge = GameDataManager.PvpDataManager.GetTaBadge (rank, total, rankPoint);
				recordCell.icon = UIResourceManager.GetTaBadgesSprite (targetBadge);

				// A negative rank hides the badge icon and leaves the rank text unchanged.
				if(rank < 0){
					recordCell.IconImage.enabled = false;
				} else {
					recordCell.IconImage.enabled = true;
					recordCell.Text = string.Format (TwitchyDynamicLocalizer.Get ("RANK_NO"), rank);
				}	
			}
		} else {
			int wins = Convert.ToInt32 (oppRank ["wins"]);
			// N0 adds digit-group separators, e.g. 12345 shows as 12,345 under an English culture.
			recordCell.Score = string.Format ("{0:N0}", rankPoint);
			recordCell.Win = wins.ToString ();
			// Total games are wins plus losses.
			recordCell.Total = (Convert.ToInt32 (oppRank ["losses"]) + wins).ToString ();
			if(mode == "PVP"){
				var targetBadge = GameDataManager.PvpDataManager.GetPvpBadge (rank, total, rankPoint);
				recordCell.icon = UIResourceManager.GetPvpBadgesSprite(targetBadge);
			} else if(mode == "TEAM"){
				var targetBadge = GameDataManager.PvpDataManager.GetTeamBadge (rank, total, rankPoint);
				recordCell.icon = UIResourceManager.GetTeamPvpBadgesSprite(targetBadge);
			}

			// The rank text is set from the rank first, then replaced by NO_RANK when points are
			// zero. A rank of 0 or less with nonzero points leaves the text unchanged.
			if (rank > 0) {
				recordCell.Text = string.Format (TwitchyDynamicLocalizer.Get ("RANK_NO"), rank);
			}
			if (rankPoint == 0) {
				recordCell.Text = TwitchyDynamicLocalizer.Get ("NO_RANK");
			}
		}

		recordCell.PlayerName = (string)oppInfo["name"];
		recordCell.AvatarImage.sprite = ResourcesManager.GetIcon((string)oppInfo["avatarId"]);
		// Every row first gets its avatarId icon. The player's own row then takes the logged-in
		// social profile picture if one arrives, while other rows use the first linked identity's
		// picture.
		if(isPlayer && FacebookManager.IsLoggedIn) {
			FacebookManager.GetPlayerProfilePicture(delegate(Sprite sp) {
				if(sp != null)
					recordCell.AvatarImage.sprite = sp;
			});
		} else if(oppInfo.ContainsKey("otherIds")){
			SetOtherIdAvatar((List<object>)oppInfo["otherIds"], recordCell.AvatarImage);			
		}
		recordCell.IsPlayer = isPlayer;
	}
	

	void SetPlayerRecord(Dictionary<string, object> _rank, Dictionary<string, object> _info, string mode, bool friendRecord=false)
	{
		// Index 0 is the pinned record for the top list and index 1 the one for the friend list.
		int idx = friendRecord ? 1 : 0;
		// With no rank or no info, the pinned record is hidden.
		if (_rank != null && _info != null) {
			playerRecord[idx].IsPlayer = true;
			playerRecord[idx].HomeButton.gameObject.SetActive(false);
			SetRecordCell (true, mode, playerRecord[idx], _rank, _info);
			playerRecord[idx].gameObject.SetActive (true);
		} else {
			playerRecord[idx].gameObject.SetActive (false);
		}
	}

	protected void handleOnClickLeaderboardCellSubBtns(int _idx, PlayerRecordCell cell)
	{
		if (OnClickLeaderboardButton != null) {
			OnClickLeaderboardButton(_idx);
		}
	}


	public void SetTeamLeaderboard(string playerTeamId, Dictionary<string, object> _playerTeamRank, List<object> _leaderboardData)
	{
		if (isTeamLeaderboardReady) {
			return;
		}
		isTeamLeaderboardReady = true;

		// Without a team rank, the pinned team cell shows the placeholder values from
		// ClearCellData.
		if (_playerTeamRank != null) {
			SetTeamRecordCell(true, playerTeamRecord, _playerTeamRank);
		} else {
			ClearCellData(playerTeamRecord);
		}
		SetTeamLeaderboardItems(playerTeamId, _leaderboardData);
	}

	void SetTeamLeaderboardItems(string playerTeamId, List<object> _leaderboardData)
	{
		teamSetter.SetItems (_leaderboardData.Count, 
							(int idx, ItemCell item) => {
								var cell = (TeamInfoCell)item;
								var teamRank = (Dictionary<string, object>)_leaderboardData [idx];
								string oppId = teamRank ["teamId"].ToString ();
								// The row whose teamId matches the player's team is marked as the
								// player's team.
								SetTeamRecordCell (oppId == playerTeamId, cell, teamRank);
								cell.SetupButtonListener (idx, handleOnClickTeamLeaderboardCell);
							    return true;
						   }, 
						   delegate {
							});
	}

	void handleOnClickTeamLeaderboardCell(int idx, ItemCell item)
	{
	    if(OnClickTeamLeaderboardButton != null) {
        	OnClickTeamLeaderboardButton(idx);
	    }
	}
	
	void SetTeamRecordCell(bool isPlayerTeam, TeamInfoCell recordCell, Dictionary<string, object> teamRank)
	{
		string oppId = teamRank ["teamId"].ToString ();
		// Missing rank, total and rankingPts default to 0, 1 and 0, so such a team shows NO_RANK.
		var rank = 0;
		if (teamRank.ContainsKey("rank"))
			rank = Convert.ToInt32 (teamRank ["rank"]);
		var total = 1;
		if (teamRank.ContainsKey("total"))
			total = Convert.ToInt32 (teamRank ["total"]);
		var rankPoint = 0;
		if (teamRank.ContainsKey("rankingPts"))
			rankPoint = Convert.ToInt32 (teamRank ["rankingPts"]);

		recordCell.PvpPoint = string.Format ("{0:N0}", rankPoint);
		var targetBadge = GameDataManager.PvpDataManager.GetTeamBadge (rank, total, rankPoint);
		recordCell.BadgeImage.sprite = UIResourceManager.GetTeamPvpBadgesSprite(targetBadge);
		if (rank > 0) {
			recordCell.TeamRank = string.Format (TwitchyDynamicLocalizer.Get ("RANK_NO"), rank);
		}
		if (rankPoint == 0) {
			recordCell.TeamRank= TwitchyDynamicLocalizer.Get ("NO_RANK");
		}

		recordCell.TeamName = (string)teamRank["name"];

		List<object> members = (List<object>)teamRank["members"];
		// The member count is capped at the limit, which defaults to 25, e.g. 27 members with no
		// limit key shows 25/25.
		var memberLimit = 25;
		if (teamRank.ContainsKey("limit"))
			memberLimit = Convert.ToInt32(teamRank["limit"]);
		recordCell.MemberCount = string.Empty + Mathf.Min(memberLimit, members.Count) + "/" + memberLimit;

		// The emblem arrives through a callback; the update is skipped if the cell is null by
		// then.
		EmblemManager.LoadEmblemSprite(oppId, (Dictionary<string, object>)teamRank["emblem"], delegate(Sprite sp) {
			if(recordCell != null)
			{
				recordCell.IconImage.enabled = true;
				recordCell.icon = sp;
			}
		}, false);

		recordCell.IsPlayerTeam = isPlayerTeam;
	}

	void ClearCellData(TeamInfoCell recordCell)
	{
		// Placeholder values for a player without a team; the badge sprite is cleared and its
		// image hidden.
		recordCell.PvpPoint = string.Format ("--");
		recordCell.BadgeImage.sprite = null;
		recordCell.TeamRank = string.Empty;
		recordCell.BadgeImage.enabled = false;
		recordCell.TeamName = TwitchyDynamicLocalizer.Get("NO_TEAM");
		recordCell.MemberCount = "--";
	}

    #endregion method wrappers
    #region method general
    
	protected override void OnEnable ()
	{
		base.OnEnable ();
		FlurryTopManager.LogEnterPage("Race Select", "Pvp Reward");
	}
    
    #endregion method general
    
}
