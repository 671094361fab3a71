/*
 * Shows a single searched player in one FriendInfoCell and turns its button clicks into events
 * carrying the searched code.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SocialSearchFriendResultPopPanel : UIPanelView
{
    [SerializeField] protected FriendInfoCell friendInfoCell;

    public Action<string> OnClickPlayerHome;
    public Action<string> OnClickAddPlayer;
    public Action<string> OnClickRemovePlayer;
    public Action<string> OnClickAcceptPlayer;

    /// <summary>
    /// The code given to SetFriendData is the one every event reports, whatever index the cell
    /// sends.
    /// </summary>
    protected string friendToSearch;

    /// <summary>
    /// playerData is a flat record, so "name", "exp" and "avatarId" sit at the top level, unlike
    /// the nested "profile" records in the list panels.
    /// </summary>
    public void SetFriendData(string _friendToSearch, Dictionary<string, object> playerData)
    {
        friendToSearch = _friendToSearch;
        TwitchyDebug.UpdateDictionary("AddFriendData:",playerData);
        friendInfoCell.PlayerName = (string) playerData["name"];
        friendInfoCell.Level = GameDataManager.PlayerDataManager.GetLevel(Convert.ToInt32(playerData["exp"])).ToString();
        friendInfoCell.icon = ResourcesManager.GetIcon((string)playerData["avatarId"]);

        // New mode with index 0. The handler ignores the index and uses friendToSearch.
        friendInfoCell.SetButtonListener(FriendInfoCell.ButtonMode.New, 0, HandeleOnClickPlayerButton);

        // If a linked identity exists, the first one's "identity" replaces the avatar with a
        // profile picture.
        if (playerData.ContainsKey("otherIds"))
        {
            var otherIds = (List<object>) playerData["otherIds"];
            
            if (otherIds.Count > 0)
            {
                var idData = (Dictionary<string, object>) otherIds[0];

                var id = (string) idData["identity"];
                                        
                FacebookManager.SetProfilePicture(id, friendInfoCell.IconImage);
            }
        }
    }

    private void HandeleOnClickPlayerButton(int idx, FriendInfoCell.ButtonIdx btnIdx)
    {
        switch (btnIdx)
        {
            case FriendInfoCell.ButtonIdx.Home:
                if (OnClickPlayerHome != null)
                {
                    OnClickPlayerHome(friendToSearch);
                }
                break;
            case FriendInfoCell.ButtonIdx.Add:
                if (OnClickAddPlayer != null)
                {
                    OnClickAddPlayer(friendToSearch);
                }
                break;
            case FriendInfoCell.ButtonIdx.Remove:
                if (OnClickRemovePlayer != null)
                {
                    OnClickRemovePlayer(friendToSearch);
                }
                break;
            case FriendInfoCell.ButtonIdx.Accept:
                if (OnClickAcceptPlayer != null)
                {
                    OnClickAcceptPlayer(friendToSearch);
                }
                break;
            // Any button kind other than Home, Add, Remove or Accept throws.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
