/*
 * Builds the friends screen: players this user has sent requests to, then current friends, each
 * under a localized divider. Player codes from both dictionaries are collected into friendCodeList
 * in that order, so one index names a player in both sections. The second section is only added
 * from the first section's completion callback, which keeps the cells in order. Scroll items are
 * enabled and the caller's callback runs only after both sections are filled. Later calls find
 * cells by code to hide them or to reset their gift timers.
 */
using System;
using System.Collections.Generic;
using Twitchy;
using Twitchy.Localization;
using UnityEngine;
using UnityEngine.UI;

public class SocialFriendPanel : UIPanelView
{
    [SerializeField]
    protected DividedItemCellSetter friendCellSetter;
    [SerializeField]
    protected ScrollRectItemListener scrollRectItemListener;

    public Action<string> OnClickPlayerHome;
    public Action<string> OnClickRemovePlayer;
    public Action<string> OnClickGiftPlayer;    

    private List<string> friendCodeList;

    /// <summary>
    /// Set to true once SetData has started building cells, before any cell is filled. It stays
    /// false if friendCellSetter is missing.
    /// </summary>
    private bool dataReady = false;
    public bool DataReady
    {
        get { return dataReady; }
    }
    
    /// <summary>
    /// Both dictionaries must be non-null, since .Count is read on them without checks. A missing
    /// friendCellSetter returns early, so callback never runs and friendCodeList is left as it was.
    /// </summary>
    public void SetData(Dictionary<string, object> sentRequestsList,
        Dictionary<string, object> currentFriendList, Action callback)
    {
        if (friendCellSetter == null)
        {
            return;
        }
        
        friendCodeList = new List<string>();

        if (sentRequestsList.Count > 0)
        {
            friendCodeList.AddRange(sentRequestsList.Keys);
        }

        if (currentFriendList.Count > 0)
        {
            friendCodeList.AddRange(currentFriendList.Keys);
        }

        // The sent-requests divider is added only when there are sent requests. The friends
        // divider is always added.
        if (sentRequestsList.Count > 0)
        {
            friendCellSetter.AddDivider((idx, item) =>
            {
                var divider = (ItemTextCell)item;

                divider.Text = TwitchyDynamicLocalizer.Get("SENT_REQ");
                
                return true;
            });
        }

        dataReady = true;

        // Sent requests get inFrdList false, so Waiting buttons and no gift timer.
        friendCellSetter.SetItems(sentRequestsList.Count, (idx, item) =>
        {
            var recordData = (Dictionary<string, object>)sentRequestsList[friendCodeList[idx]];
            
            SetFrdItem(recordData, idx, (FriendInfoCell)item, false);

            var scrollRectItem = item.GetComponent<ScrollRectItem>();

            scrollRectItem.HideContent();

            scrollRectItemListener.AddItem(scrollRectItem);

            return true;
        }, () =>
        {
            // Runs after every sent-request cell is filled, so the friends divider and cells come
            // after them.
            friendCellSetter.AddDivider((idx, item) =>
            {
                var divider = (ItemTextCell)item;

                divider.Text = TwitchyDynamicLocalizer.Get("FRIEND");

                return true;
            });

            friendCellSetter.AddItems(currentFriendList.Count, (idx, item) =>
            {
                // Shifts the index past the sent requests. With 2 sent requests, friend idx 0 maps
                // to friendCodeList[2].
                var offsetted = idx + sentRequestsList.Count;

                var recordData = (Dictionary<string, object>)currentFriendList[friendCodeList[offsetted]];

                SetFrdItem(recordData, offsetted, (FriendInfoCell)item, true);

                var scrollRectItem = item.GetComponent<ScrollRectItem>();

                scrollRectItem.HideContent();

                scrollRectItemListener.AddItem(scrollRectItem);

                return true;
            }, () =>
            {
                // Every cell was hidden with HideContent, and this reveals the tracked items
                // before notifying the caller.
                scrollRectItemListener.EnableItems();
                
                callback();
            });
        });
    }

    /// <summary>
    /// Reads the player from the record's "profile" entry, and, for friends, "giftTime" from the
    /// record itself. idx is stored on the buttons as the friendCodeList position.
    /// </summary>
    private void SetFrdItem(Dictionary<string, object> recordData, int idx, FriendInfoCell infoCell, bool inFrdList=true)
    {
        var friendProfile = (Dictionary<string, object>) recordData["profile"];

        infoCell.PlayerName = (string) friendProfile["name"];
        infoCell.Level = GameDataManager.PlayerDataManager.GetLevel(Convert.ToInt32(friendProfile["exp"])).ToString();
        infoCell.icon = ResourcesManager.GetIcon((string)friendProfile["avatarId"]);

        var lastLogin = Convert.ToDateTime((string)friendProfile["lastLogin"]);
        // Picks the largest unit that reaches 1, rounded by "0" formatting. A 30-hour gap gives
        // TotalDays 1.25, shown as "1" with the days text.
        var dayDiff = DateTime.UtcNow - lastLogin;

        if (dayDiff.TotalDays >= 1)
        {
            infoCell.LastLogin = string.Format(TwitchyDynamicLocalizer.Get("LAST_LOGIN_D"), dayDiff.TotalDays.ToString("0"));
        }
        else if (dayDiff.TotalHours >= 1)
        {
            infoCell.LastLogin = string.Format(TwitchyDynamicLocalizer.Get("LAST_LOGIN_H"), dayDiff.TotalHours.ToString("0"));
        }
        else if (dayDiff.TotalMinutes >= 1)
        {
            infoCell.LastLogin = string.Format(TwitchyDynamicLocalizer.Get("LAST_LOGIN_M"), dayDiff.TotalMinutes.ToString("0"));
        }
        else
        {
            infoCell.LastLogin = string.Format(TwitchyDynamicLocalizer.Get("LAST_LOGIN_S"), dayDiff.TotalSeconds.ToString("0"));
        }

        if (friendProfile.ContainsKey("otherIds"))
        {
            SetOtherIdAvatar((List<object>)friendProfile["otherIds"], infoCell.IconImage);
        }
        
        if (inFrdList)
        {
            infoCell.SetButtonListener(FriendInfoCell.ButtonMode.InList, idx, HandeleOnClickPlayerButton);

            // The timer ends one day after the stored giftTime. A giftTime of 10:00 counts down to
            // 10:00 the next day.
            var expireDt = Convert.ToDateTime((string)recordData["giftTime"]);

            infoCell.SetGiftTimer(expireDt.AddDays(1));
        }
        else
        {
            infoCell.SetButtonListener(FriendInfoCell.ButtonMode.Waiting, idx, HandeleOnClickPlayerButton);   
        }
    }

    private void SetOtherIdAvatar (List<object> otherIds, Image avatarImage)
    {
        if (otherIds.Count > 0)
        {
            var idData = (Dictionary<string, object>)otherIds[0];

            var id = (string)idData["identity"];
                            
            FacebookManager.SetProfilePicture(id, avatarImage);
        }
    }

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
    /// Unlike SetFrdItem, no day is added here, so expireTime is used as given. An unknown code is
    /// ignored, and the item is cast to FriendInfoCell.
    /// </summary>
    public void SetGiftExpireTime(string code, DateTime expireTime)
    {
        var idx = friendCodeList.IndexOf(code);

        if (idx != -1)
        {
            var itemCell = friendCellSetter.GetItem(idx);

            ((FriendInfoCell)itemCell).SetGiftTimer(expireTime);
        }
    }

    /// <summary>
    /// Maps the button's stored index back to a player code. Any button kind other than Home,
    /// Remove or Gift throws.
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
            case FriendInfoCell.ButtonIdx.Remove:
                if (OnClickRemovePlayer != null)
                {
                    OnClickRemovePlayer(friendCodeList[idx]);
                }
                break;
            case FriendInfoCell.ButtonIdx.Gift:
                if (OnClickGiftPlayer != null)
                {
                    OnClickGiftPlayer(friendCodeList[idx]);
                }
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
