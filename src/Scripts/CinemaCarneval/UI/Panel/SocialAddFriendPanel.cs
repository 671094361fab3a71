/*
 * Builds the add-friend screen: a list of received friend requests followed by a list of
 * recommended players, each section under its own divider. SetData flattens both dictionaries'
 * keys into friendCodeList so that a single index identifies a player across both sections, and
 * each cell's buttons report that index back through HandeleOnClickPlayerButton. The handler turns
 * the index into a player code and raises one of the public Action events. RemoveFriendInfo uses
 * the same index to hide a cell. A shared flag waits for both sections to finish filling before
 * the caller's callback runs.
 */
using System;
using System.Collections.Generic;
using Twitchy;
using Twitchy.Localization;
using UnityEngine;
using UnityEngine.UI;

public class SocialAddFriendPanel : UIPanelView
{
    [SerializeField]
    protected DividedItemCellSetter friendCellSetter;
    [SerializeField]
    protected ScrollRectItemListener scrollRectItemListener;

    public Action<string> OnClickPlayerHome;
    public Action<string> OnClickAddPlayer;
    public Action<string> OnClickRemovePlayer;
    public Action<string> OnClickAcceptPlayer;

    /// <summary>
    /// Keys of the received requests come first, then keys of the recommended players, so a
    /// recommended player at section index i sits at i plus the received count.
    /// </summary>
    private List<string> friendCodeList;

    /// <summary>
    /// Either dictionary may be null to skip that section's cells, though both dividers are always
    /// added. Received records hold the player under a "profile" sub-dictionary, while recommended
    /// records are flat.
    /// </summary>
    public void SetData(Dictionary<string, object> receivedRequestsList, Dictionary<string, object> randomPlayerList, Action callback)
    {
        friendCodeList = new List<string>();

        if (receivedRequestsList != null)
        {
            friendCodeList.AddRange(receivedRequestsList.Keys);
        }

        if (randomPlayerList != null)
        {
            friendCodeList.AddRange(randomPlayerList.Keys);
        }

        friendCellSetter.AddDivider((idx, item) =>
        {
            var divider = (ItemTextCell) item;

            divider.Text = TwitchyDynamicLocalizer.Get("RECEIVED_REQ");

            return true;
        });

        // Completion counter for the two asynchronous fills. If one list is null, the flag starts
        // true and the single fill's completion calls callback straight away. If both lists are
        // present, the first completion only sets the flag, and the second one calls callback.
        var anotherReady = receivedRequestsList == null || randomPlayerList == null;
        if (receivedRequestsList != null)
        {
            friendCellSetter.SetItems(receivedRequestsList.Count, (idx, item) =>
            {
                // The lookup goes through friendCodeList rather than the dictionary's own order,
                // so the same index later resolves to the same code in the click handler and in
                // RemoveFriendInfo.
                var friendRecord = (Dictionary<string, object>) receivedRequestsList[friendCodeList[idx]];
                var friendProfile = (Dictionary<string, object>) friendRecord["profile"];

                var cell = (FriendInfoCell) item;

                cell.PlayerName = (string) friendProfile["name"];
                cell.Level = GameDataManager.PlayerDataManager.GetLevel(Convert.ToInt32(friendProfile["exp"])).ToString();
                cell.icon = ResourcesManager.GetIcon((string)friendProfile["avatarId"]);

                // The gap is measured against DateTime.UtcNow. The largest unit that is at least 1
                // wins, and "0" formatting rounds to a whole number. A 100-minute gap fails the
                // days test (about 0.07) and passes the hours test (about 1.67), so the hours
                // format gets "2". A future time gives a negative gap and falls through to
                // seconds.
                var lastLogin = Convert.ToDateTime((string)friendProfile["lastLogin"]);
                var dayDiff = DateTime.UtcNow - lastLogin;

                if (dayDiff.TotalDays >= 1)
                {
                    cell.LastLogin = string.Format(TwitchyDynamicLocalizer.Get("LAST_LOGIN_D"), dayDiff.TotalDays.ToString("0"));
                }
                else if (dayDiff.TotalHours >= 1)
                {
                    cell.LastLogin = string.Format(TwitchyDynamicLocalizer.Get("LAST_LOGIN_H"), dayDiff.TotalHours.ToString("0"));
                }
                else if (dayDiff.TotalMinutes >= 1)
                {
                    cell.LastLogin = string.Format(TwitchyDynamicLocalizer.Get("LAST_LOGIN_M"), dayDiff.TotalMinutes.ToString("0"));
                }
                else
                {
                    cell.LastLogin = string.Format(TwitchyDynamicLocalizer.Get("LAST_LOGIN_S"), dayDiff.TotalSeconds.ToString("0"));
                }

                // The home button is only clickable when the profile has a "car" entry.
                cell.SetButtonInteractable(FriendInfoCell.ButtonIdx.Home, friendProfile.ContainsKey("car"));

                if (friendProfile.ContainsKey("otherIds"))
                {
                    // A linked identity in otherIds replaces the avatar icon set above with a
                    // profile picture.
                    SetOtherIdAvatar((List<object>)friendProfile["otherIds"], cell.IconImage);
                }

                // Received requests use Pending mode. For this section, idx already equals the
                // player's position in friendCodeList.
                cell.SetButtonListener(FriendInfoCell.ButtonMode.Pending, idx,
                    HandeleOnClickPlayerButton);

                scrollRectItemListener.AddItem(item.GetComponent<ScrollRectItem>());

                // When the last received cell is filled, tracked items are enabled. These cells
                // are never hidden with HideContent, unlike the recommended ones.
                if (idx == receivedRequestsList.Count - 1)
                {
                    scrollRectItemListener.EnableItems();
                }

                return true;
            }, () =>
            {
                if (anotherReady)
                {
                    callback();
                    return;
                }
                
                anotherReady = true;
            });
        }
        

        friendCellSetter.AddDivider((idx, item) =>
        {
            var divider = (ItemTextCell) item;

            divider.Text = TwitchyDynamicLocalizer.Get("RECOMMEND");

            return true;
        });

        if (randomPlayerList != null)
        {
            friendCellSetter.AddItems(randomPlayerList.Count, (idx, item) =>
            {
                // Shifts the section index past the received entries. With 3 received requests,
                // recommended idx 0 reads friendCodeList[3].
                var offsetted = idx + (receivedRequestsList != null ? receivedRequestsList.Count : 0);
                
                var friendRecord = (Dictionary<string, object>)randomPlayerList[friendCodeList[offsetted]];

                var cell = (FriendInfoCell)item;

                cell.PlayerName = (string)friendRecord["name"];
                cell.Level = GameDataManager.PlayerDataManager.GetLevel(Convert.ToInt32(friendRecord["exp"])).ToString();
                cell.icon = ResourcesManager.GetIcon((string)friendRecord["avatarId"]);

                cell.SetButtonInteractable(FriendInfoCell.ButtonIdx.Home,
                    friendRecord.ContainsKey("car"));

                var lastLogin = Convert.ToDateTime((string)friendRecord["lastLogin"]);
                var dayDiff = DateTime.UtcNow - lastLogin;

                if (dayDiff.TotalDays >= 1)
                {
                    cell.LastLogin = string.Format(TwitchyDynamicLocalizer.Get("LAST_LOGIN_D"), dayDiff.TotalDays .ToString("0"));
                }
                else if (dayDiff.TotalHours >= 1)
                {
                    cell.LastLogin = string.Format(TwitchyDynamicLocalizer.Get("LAST_LOGIN_H"), dayDiff.TotalHours .ToString("0"));
                }
                else if (dayDiff.TotalMinutes >= 1)
                {
                    cell.LastLogin = string.Format(TwitchyDynamicLocalizer.Get("LAST_LOGIN_M"), dayDiff.TotalMinutes .ToString("0"));
                }
                else
                {
                    cell.LastLogin = string.Format(TwitchyDynamicLocalizer.Get("LAST_LOGIN_S"), dayDiff.TotalSeconds .ToString("0"));
                }
                
                if (friendRecord.ContainsKey("otherIds"))
                {
                    SetOtherIdAvatar((List<object>)friendRecord["otherIds"], cell.IconImage);
                }

                // The shifted index is passed, so the click handler resolves the right code from
                // the combined list.
                cell.SetButtonListener(FriendInfoCell.ButtonMode.New, offsetted,
                    HandeleOnClickPlayerButton);

                var scrollRectItem = item.GetComponent<ScrollRectItem>();

                // Content stays hidden until scrollRectItemListener.EnableItems runs after the
                // last recommended cell.
                scrollRectItem.HideContent();

                scrollRectItemListener.AddItem(scrollRectItem);

                if (idx == randomPlayerList.Count - 1)
                {
                    scrollRectItemListener.EnableItems();
                }

                return true;
            }, () =>
            {
                if (anotherReady)
                {
                    callback();
                    return;
                }
                
                anotherReady = true;
            });
        }
    }

    /// <summary>
    /// Only the first entry of otherIds is used. Its "identity" string goes to FacebookManager to
    /// load the picture into the given image, and an empty list changes nothing.
    /// </summary>
    private void SetOtherIdAvatar (List<object> otherIds, Image avatarImage)
    {
        if (otherIds.Count > 0)
        {
            var idData = (Dictionary<string, object>)otherIds[0];

            var id = (string)idData["identity"];
                            
            FacebookManager.SetProfilePicture(id, avatarImage);
        }
    }

    /// <summary>
    /// Hides the cell and stops the scroll listener from tracking it. An unknown code is ignored.
    /// The position in friendCodeList is what GetItem receives.
    /// </summary>
    public void RemoveFriendInfo(string code)
    {
        var idx = friendCodeList.IndexOf(code);
        if (idx != -1)
        {
            var itemCell = friendCellSetter.GetItem(idx);

            itemCell.gameObject.SetActive(false);

            scrollRectItemListener.RemoveItem(itemCell.GetComponent<ScrollRectItem>());
        }
    }

    /// <summary>
    /// idx is a position in friendCodeList, as set by SetButtonListener. Each button raises its
    /// matching event only if a listener is attached.
    /// </summary>
    private void HandeleOnClickPlayerButton(int idx, FriendInfoCell.ButtonIdx btnIdx)
    {
        switch (btnIdx)
        {
            case FriendInfoCell.ButtonIdx.Home:
                if (OnClickPlayerHome != null)
                {
                    OnClickPlayerHome(friendCodeList[idx]);
                }
                break;
            case FriendInfoCell.ButtonIdx.Add:
                if (OnClickAddPlayer != null)
                {
                    OnClickAddPlayer(friendCodeList[idx]);
                }
                break;
            case FriendInfoCell.ButtonIdx.Remove:
                if (OnClickRemovePlayer != null)
                {
                    OnClickRemovePlayer(friendCodeList[idx]);
                }
                break;
            case FriendInfoCell.ButtonIdx.Accept:
                if (OnClickAcceptPlayer != null)
                {
                    OnClickAcceptPlayer(friendCodeList[idx]);
                }
                break;
            // Any button kind other than Home, Add, Remove or Accept throws.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
