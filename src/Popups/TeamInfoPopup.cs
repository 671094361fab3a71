using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using Twitchy.Localization;

/// <summary>
/// The Popup UI for team info panel, which is based on <see cref="PopupPanel"/>class.
/// The UI will be used to show all member and team status for one team.
/// </summary>
public class TeamInfoPopup : MessagePopup
{
    /// <summary>
    /// The button index in <see cref="PopupPanel"/> button list.
    /// </summary>
    public enum ButtonIdx
    {
        /// <summary>
        /// These are positions in ButtonList; setPopupData toggles the buttons by these same
        /// positions.
        /// </summary>
        Join = 0,
        Quit = 1,
        Edit = 2,
        Disband = 3,
    }

    /// <summary>
    /// Triggers when a member is selected. 
    /// </summary>
    public Action<string, TeamManager.TeamMemberInfo> OnSelectMember;

    /// <summary>
	/// The container of team member setter. 
	/// </summary>
    [SerializeField]
    protected ItemCellSetter memberInfoSetter;

    /// <summary>
    /// The team emblem image.
    /// </summary>
    [SerializeField]
    protected Image teamEmblemImage;

    /// <summary>
    /// The team level image.
    /// </summary>
    [SerializeField]
    protected Image teamLevelImage;

    /// <summary>
    /// TeamInfo should know the list of member to do sorting by pvp points.
    /// </summary>
    private List<TeamManager.TeamMemberInfo> memberList;

    /// <summary>
    /// Storing the id of team.
    /// </summary>
    private string teamID;

    /// <summary>
    /// This is set when DISABLE_PVP_POINT is present. It hides the point group and keeps members in
    /// their incoming order.
    /// </summary>
    private bool disablePvpPoint;

    /// <summary>
    /// The emblen image, you can set local image or remote image is up to you.
    /// </summary>
	public Sprite TeamEmblem
	{
		set
		{
            teamEmblemImage.sprite = value;

            // A null sprite is still assigned, but the image's enabled state is then left as it
            // was.
            if(value != null)
            {
                teamEmblemImage.enabled = true;
            }
		}

        get
        {
            return teamEmblemImage.sprite;
        }
	}

    /// <summary>
    /// Store the id of team from <see cref="TeamManager.TeamInfo"/>class.
    /// </summary>
    public string TeamID
    {
        get
        {
            return teamID;
        }
    }

    /// <summary>
	/// Initialize the internal data. Two way to open Team info setting, one is <see cref="TeamManager.TeamInfo"/>class while player search for different teams.
    /// Another one is designed in <see cref="Twitchy.UIController.MainUIController"/> while player in the team.
	/// </summary>
    /// <param name="_originalData">
    /// Original data information. Or class.
    /// Mode show different control buttons in this popup. For example, in team quit join, player can <see cref="ButtonIdx.Join"/> while team leader can <see cref="ButtonIdx.Edit"/> and <see cref="ButtonIdx.Disband"/>.
    /// </param>
	public override void setPopupData( Dictionary<string, object> _originalData )
	{
        this.disablePvpPoint = _originalData.ContainsKey("DISABLE_PVP_POINT");
        // Without TEAM_INFO nothing is set, not even the buttons.
        if (_originalData.ContainsKey("TEAM_INFO"))
        {
            // CLASS_DATA marks TEAM_INFO as a TeamManager.TeamInfo. Otherwise it is a dictionary
            // with teamId, name, emblem, members and limit, plus an optional motd.
            if (_originalData.ContainsKey("CLASS_DATA"))
            {
                TeamManager.TeamInfo teamInfo = (TeamManager.TeamInfo)_originalData["TEAM_INFO"];
                EmblemManager.LoadEmblemSprite(teamInfo.TeamID, MiniJsonTools.JsonToDictionary(teamInfo.Emblem),delegate (Sprite sp)
                {
                    teamEmblemImage.enabled = true;
                    teamEmblemImage.sprite = sp;
                }, false);
                SetTextValue(0, teamInfo.Name);
                SetTextValue(1, teamInfo.Motd);
                SetTextValue(3, "ID:#" + teamInfo.TeamID);
                teamID = teamInfo.TeamID;
                // With null Members, both the member list and the count text are left unset.
                if (teamInfo.Members != null)
                {
                    SetMember(teamInfo.Members);
                    // For example, 12 members with a limit of 30 shows "12/30".
                    this.SetTextValue(2, string.Empty + teamInfo.Members.Count + "/" + teamInfo.Limit);
                }
            }
            else
            {
                Dictionary<string, object> dict = (Dictionary<string, object>)_originalData["TEAM_INFO"];

                EmblemManager.LoadEmblemSprite(dict["teamId"].ToString(), (Dictionary<string, object>)dict["emblem"], delegate (Sprite sp)
                {
                    teamEmblemImage.enabled = true;
                    teamEmblemImage.sprite = sp;
                }, false);
                SetTextValue(0, (string)dict["name"]);
                if (dict.ContainsKey("motd"))
                {
                    SetTextValue(1, (string)dict["motd"]);
                }
                else
                {
                    SetTextValue(1, string.Empty);
                }
                teamID = (string)dict["teamId"];
                SetTextValue(3, "ID:#" + teamID);
                List<object> members = (List<object>)dict["members"];
                SetMember(members);
                SetTextValue(2, string.Empty + members.Count + "/" + dict["limit"].ToString());
            }

            // For different button setup.
            if (_originalData.ContainsKey("MODE"))
            {
                string mode = (string)_originalData["MODE"];
                // LEADER gets Edit and Disband, while SUB_LEADER and MEMBER get only Quit. Any
                // other mode gets only Join. Without MODE all four buttons are hidden.
                if (mode == "LEADER")
                {
                    ButtonList[0].gameObject.SetActive(false);
                    ButtonList[1].gameObject.SetActive(false);
                    ButtonList[2].gameObject.SetActive(true);
                    ButtonList[3].gameObject.SetActive(true);
                }
                else if (mode == "SUB_LEADER")
                {
                    ButtonList[0].gameObject.SetActive(false);
                    ButtonList[1].gameObject.SetActive(true);
                    ButtonList[2].gameObject.SetActive(false);
                    ButtonList[3].gameObject.SetActive(false);
                }
                else if (mode == "MEMBER")
                {
                    ButtonList[0].gameObject.SetActive(false);
                    ButtonList[1].gameObject.SetActive(true);
                    ButtonList[2].gameObject.SetActive(false);
                    ButtonList[3].gameObject.SetActive(false);
                }
                else
                {
                    ButtonList[0].gameObject.SetActive(true);
                    ButtonList[1].gameObject.SetActive(false);
                    ButtonList[2].gameObject.SetActive(false);
                    ButtonList[3].gameObject.SetActive(false);
                }
            }
            else
            {
                ButtonList[0].gameObject.SetActive(false);
                ButtonList[1].gameObject.SetActive(false);
                ButtonList[2].gameObject.SetActive(false);
                ButtonList[3].gameObject.SetActive(false);
            }
        }
	}

    /// <summary>
    /// Set the member list from raw data from Http.
    /// The raw data will be converted first and passed to the typed SetMember overload.
    /// </summary>
    /// <param name="list">Raw data from team member list.</param>
    public void SetMember(List<object> list)
    {
        List<TeamManager.TeamMemberInfo> memberList = new List<TeamManager.TeamMemberInfo>();
        for(int i = 0; i < list.Count; i++)
        {
            // Each raw member needs playerId, avatarId, name and access. fbId, rank, total and
            // rankingPts are optional and keep their defaults when missing.
            Dictionary<string, object> data = (Dictionary<string, object>)list[i];
            TeamManager.TeamMemberInfo member = new TeamManager.TeamMemberInfo();
            member.PlayerID = (string)data["playerId"];
            member.AvatarID = (string)data["avatarId"];
            if(data.ContainsKey("fbId"))
                member.FbID = (string)data["fbId"];
            member.Name = (string)data["name"];
            if(data.ContainsKey("rank"))
                member.Rank = Convert.ToInt32(data["rank"]);
            if(data.ContainsKey("total"))
                member.RankTotal = Convert.ToInt32(data["total"]);
            if(data.ContainsKey("rankingPts"))
                member.RankingPts = Convert.ToInt32(data["rankingPts"]);
            // access is cast straight to MemberStatus, so the number must match an enum value.
            member.Status = (TeamManager.MemberStatus)Convert.ToInt32(data["access"]);
            memberList.Add(member);
        }
        SetMember(memberList);
    }

    public void SetMember(List<TeamManager.TeamMemberInfo> list)
    {
        // The list is kept by reference and sorted in place, so the caller's list is reordered
        // too.
        memberList = list;
        if (!disablePvpPoint)
        {
            // Highest ranking points come first. List.Sort is unstable, so members with equal
            // points may appear in any order.
            memberList.Sort((TeamManager.TeamMemberInfo x, TeamManager.TeamMemberInfo y) =>
                y.RankingPts.CompareTo(x.RankingPts));
        }
        memberInfoSetter.SetItems(memberList.Count, (int idx, ItemCell item) =>
        {
            MemberInfoCell member = (MemberInfoCell)item;
            TeamManager.TeamMemberInfo memberInfo = memberList[idx];
            member.PlayerName = memberInfo.Name;
            member.Position = TwitchyDynamicLocalizer.Get(Util.GetName(memberInfo.Status));
            int rank = memberInfo.Rank;
            int rankTotal = memberInfo.RankTotal;
            int rankingPts = memberInfo.RankingPts;
            member.PvpPoint = string.Format("{0:N0}", rankingPts);
            member.PvpGroup.SetActive(disablePvpPoint == false);

            // Zero points mean no badge icon and empty rank text.
            if(rankingPts == 0)
            {
                member.IconImage.enabled = false;
                member.Rank = string.Empty;
            }
            else
            {
                PvpDataManager.PVP_Badge playerBadge = GameDataManager.PvpDataManager.GetPvpBadge(rank, rankTotal, rankingPts);
                member.icon = UIResourceManager.GetPvpBadgesSprite(playerBadge);
                member.Rank = "No." + rank.ToString();
            }

            if(Util.IsNullOrEmpty(memberInfo.AvatarID))
            {
                // AVA001 is the fallback icon key when a member has no avatar.
                member.AvatarImage.sprite = ResourcesManager.GetIcon("AVA001");
            }
            else
            {
                member.AvatarImage.sprite = ResourcesManager.GetIcon(memberInfo.AvatarID);
            }

            // The local icon is assigned first, so the cell has an image whether or not a Facebook
            // id exists.
            if(!Util.IsNullOrEmpty(memberInfo.FbID))
            {
                FacebookManager.SetProfilePicture(memberInfo.FbID, member.AvatarImage);
            }

            // The local player's row is found by comparing each member's id with the player's
            // friend code.
            if(memberInfo.PlayerID == GameDataManager.PlayerDataManager.FriendCode)
            {
                member.IsPlayer = true;
            }
            else
            {
                member.IsPlayer = false;
            }

            member.SetupButtonListener(idx, HandleOnClickMember);

            return true;
        });
    }

    private void HandleOnClickMember(int idx, ItemCell arg2)
    {
        if(OnSelectMember != null)
        {
            // idx indexes the stored, sorted list, which is the same order the cells were built
            // in.
            OnSelectMember(teamID, memberList[idx]);
        }
    }
}
