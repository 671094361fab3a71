/*
 * Runs the add-friends screen as a PlayMaker action. On first entry it takes the add-friend panel
 * view, hooks its click events to the handlers below and starts its enter animation. When that
 * animation ends, it fills the panel with received requests and random players, loading random
 * players first only if none are cached. The add, reject and accept handlers share one pattern:
 * push the Loader page, call the SocialManager API, drop the row from the panel on success, then
 * pop the Loader. Panel button 0 opens a search popup; submitting a code closes it, searches, and
 * on success opens a player-info popup whose buttons lead back into those same handlers.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Twitchy.Localization;
using UnityEngine;

[ActionCategory("GameUI")]
public class AddFriendsAction : SocialGroupAction
{
    /// <summary>
    /// Set only in firstPageEntering; every handler dereferences it, so none of them may run before
    /// first entry.
    /// </summary>
    SocialAddFriendPanel addFriendPanel;

    //========================================
    // PRIVATE base
    //========================================
    protected void searchingFriend(string _friendToSearch)
    {
        // 避免加上自己
        if (_friendToSearch == GameDataManager.PlayerDataManager.FriendCode)
        {
            // The check is exact, case-sensitive string equality against the player's own friend
            // code. On a match it queues a localized error and returns before any Loader or API
            // call.
            PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("ADD_SELF_ERROR"), string.Empty, PopupController.PopupActionEnum.Queue);
            return;
        }

        // The search call is made inside the last callback given to addPage, with the Loader page
        // already requested.
        addPage(MainUIController.PageEnum.Loader, null, () =>
        {
            // 搜好友 API
            GameDataManager.SocialManager.SearchPlayerByFriendCode(_friendToSearch, (bool success, Dictionary<string, object> infoData) =>
            {
                if (success)
                {
                    // 更新搜尋好友玩家資料，並打開彈跳視窗
                    AddPlayerInfoPopup(_friendToSearch, infoData, "PLAYER");
                }

                // Runs on success and on failure alike, so a failed search only closes the Loader
                // and shows nothing from here.
                removePage(MainUIController.PageEnum.Loader,null ,ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
            });

        }, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);

    }


    // 跳出 -- Search Friend 
    protected void popSearchFriendPopPanel()
    {

        // One close action shared by both ways of dismissing the popup.
        System.Action popPanelBack = () =>
        {
            removePage(MainUIController.PageEnum.SocialSearchFriendPopPanel, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        };

        // 打開彈跳視窗
        addPage(MainUIController.PageEnum.SocialSearchFriendPopPanel, () =>
        {
            // Init.
            var mySearchFriendPopPanel = (SocialSearchFriendPopPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.SocialSearchFriendPopPanel);
            var popPanelDimBackgroundPanel = (PopPanelDimBackgroundPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PopPanelDimBackground);

            // 關閉彈跳視窗( 兩種方式，一種按下 Close，一種點擊背景 Bg )
            popPanelDimBackgroundPanel.OnClickDimBackground += popPanelBack;
            // Tapping the dim background and pressing Back both end in the same removePage call.
            mySearchFriendPopPanel.OnClickBackButton += popPanelBack;

            // 開始搜尋
            mySearchFriendPopPanel.OnSearch = (_friendToSearch) =>
            {
                // 關閉彈跳視窗
                removePage(MainUIController.PageEnum.SocialSearchFriendPopPanel, () =>
                {
                    // The search starts only from the callback of removing the search popup, so
                    // its Loader is pushed after the popup is gone.
                    searchingFriend(_friendToSearch);

                }, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
            };
        }, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
    }

    // 搜尋結果，彈出 搜尋好友頁面
    protected void popSearchFriendResultPopPanel(string _friendToSearch, Dictionary<string, object> infoData)
    {

        // Shared close action for the result popup, also run after an add or a home visit.
        System.Action popPanelBack = () =>
        {
            removePage(MainUIController.PageEnum.SocialSearchFriendResultPopPanel, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        };


        addPage(MainUIController.PageEnum.SocialSearchFriendResultPopPanel, () =>
        {
            // Init.
            var mySearchFriendResultPopPanel = (SocialSearchFriendResultPopPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.SocialSearchFriendResultPopPanel);
            var popPanelDimBackgroundPanel = (PopPanelDimBackgroundPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PopPanelDimBackground);

            // Resets the popup's animation before wiring; the enter animation plays only after
            // SetFriendData has filled in the data.
            mySearchFriendResultPopPanel.PlayAnimation(0, true);

            // 關閉彈跳視窗(兩種方式，一種按下 Close，一種點擊背景 Bg)
            popPanelDimBackgroundPanel.OnClickDimBackground += popPanelBack;
            mySearchFriendResultPopPanel.OnClickBackButton += popPanelBack;

            // 開始 Add Friend
            mySearchFriendResultPopPanel.OnClickAddPlayer = (code) =>
            {
                // Add Friend
                HandleOnClickAddFriend(code);

                popPanelBack.Invoke();
            };

            // Go to Player's Page
            mySearchFriendResultPopPanel.OnClickPlayerHome = (code) =>
            {
                // Reuses the captured _friendToSearch and infoData rather than the code the view
                // passes in.
                AddPlayerInfoPopup(_friendToSearch, infoData, "PLAYER");
                popPanelBack.Invoke();
            };

            // 最後設定搜尋到的數值
            mySearchFriendResultPopPanel.SetFriendData(_friendToSearch, infoData);
            mySearchFriendResultPopPanel.PlayViewEnterAnimation();

        }, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);

    }


    //========================================
    // Override
    //========================================

    protected override void firstPageEntering()
    {
        // Caches the panel that the event handlers below update.
        addFriendPanel = (SocialAddFriendPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.SocialAddFriend);

        addFriendPanel.OnEnterAnimComplete += HandleOnPanelEnterAnimationEnd;
        addFriendPanel.OnClickAddPlayer += HandleOnClickAddFriend;
        addFriendPanel.OnClickPlayerHome += HandleOnClickFriendHome;
        addFriendPanel.OnClickRemovePlayer += HandleOnClickRemoveFriend;
        addFriendPanel.OnClickAcceptPlayer += HandleOnClickAcceptFriend;

        // + add friend 的功能
        addFriendPanel.OnClickPanelButton += HandleOnClickPanelButton;

        // Resets the animation, then plays the enter animation; its completion fires
        // HandleOnPanelEnterAnimationEnd, which loads the list data.
        addFriendPanel.PlayAnimation(0, true);
        addFriendPanel.PlayViewEnterAnimation();
        base.firstPageEntering();

    }



    // Stat Player Info Popup
    protected void AddPlayerInfoPopup(string friendCode, Dictionary<string, object> targetPlayerInfo, string mode)
    {
        // Shown callers pass mode "PLAYER" for random or searched players and "PENDING" for
        // received requests.
        PopupController.AddPlayerInfoPopup(
        targetPlayerInfo,
        true, mode,
        (btnIdx) => {

            // GUILD and any unlisted index do nothing and leave the popup open. RACE, ADD_FRIEND
            // and DEL_FRIEND act first and then remove the top popup.
            switch ((PlayerInfoPopup.ButtonIdx)btnIdx)
            {
                case PlayerInfoPopup.ButtonIdx.GUILD: break;
                case PlayerInfoPopup.ButtonIdx.RACE:
					startTestRace( targetPlayerInfo );
                    PopupController.RemoveTopPopup();
                    break;

                case PlayerInfoPopup.ButtonIdx.ADD_FRIEND:
                    HandleOnClickAddFriend( friendCode );
                    PopupController.RemoveTopPopup();
                    break;

                case PlayerInfoPopup.ButtonIdx.DEL_FRIEND:
                    HandleOnClickRemoveFriend( friendCode );
                    PopupController.RemoveTopPopup();
                    break;
            }

        });
    }



    // ---------------------------------------------------------------
    // Event
    // ---------------------------------------------------------------
    void HandleOnPanelEnterAnimationEnd()
    {

        MainUIController.Instance.SetLoaderVisible(true);
        // The server is asked only when the random list is null or empty (for example, 0 entries).
        // A non-empty list from an earlier visit is reused as it is.
        if ( GameDataManager.SocialManager.RandomPlayerList == null || GameDataManager.SocialManager.RandomPlayerList.Count == 0)
        {
            GameDataManager.SocialManager.GetRandomPlayer(
                (bool _isSuccess) =>
                {
                    // The success flag is ignored: the panel is filled and the loader hidden even
                    // if the fetch failed.
                    addFriendPanel.SetData(GameDataManager.SocialManager.ReceivedRequestsList, GameDataManager.SocialManager.RandomPlayerList, () =>
                    {
                        MainUIController.Instance.SetLoaderVisible(false);
                    });
                }
            );

        }
        else
        {
            addFriendPanel.SetData(GameDataManager.SocialManager.ReceivedRequestsList, GameDataManager.SocialManager.RandomPlayerList, () =>
            {
                MainUIController.Instance.SetLoaderVisible(false);
            });
        }
    }


    // --------------------------------------------------------------- 

    void HandleOnClickAddFriend(string friendCode)
    {

        // A null or empty code is ignored without showing the Loader.
        if (!Util.IsNullOrEmpty(friendCode))
        {

            addPage(MainUIController.PageEnum.Loader, null, () =>
            {
                GameDataManager.SocialManager.SendFriendRequest(friendCode, success =>
                {

                    if (success)
                    {
                        addFriendPanel.RemoveFriendInfo(friendCode);
                    }
                    // The Loader is popped whatever the result; a failed request leaves the row in
                    // place.
                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                });

            }, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);

        }
    }

    void HandleOnClickRemoveFriend(string friendCode)
    {

        // Removal means rejecting a received request. Codes that are not pending requests are
        // ignored.
        if (GameDataManager.SocialManager.IsRequestReceived(friendCode))
        {

            addPage(MainUIController.PageEnum.Loader, null, () =>
            {
                GameDataManager.SocialManager.RejectFriendRequest(friendCode, success =>
                {

                    if (success)
                    {
                        addFriendPanel.RemoveFriendInfo(friendCode);
                    }

                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                });

            }, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);

        }
    }

    /// <summary>
    /// Pending requests are checked first, so a code that is also in the random list opens in
    /// "PENDING" mode. A code in neither list does nothing.
    /// </summary>
    void HandleOnClickFriendHome(string friendCode)
    {

        if (GameDataManager.SocialManager.IsRequestReceived(friendCode))
        {

            Dictionary<string, object> request = GameDataManager.SocialManager.GetReceivedRequest(friendCode);
            // The request dictionary must carry a "profile" entry; the indexer throws
            // KeyNotFoundException otherwise.
            Dictionary<string, object> profile = (Dictionary<string, object>)request["profile"];

            AddPlayerInfoPopup(friendCode, profile, "PENDING");
        }
        else if (GameDataManager.SocialManager.HasRandomPlayerInList(friendCode))
        {

            Dictionary<string, object> randomPlayer = GameDataManager.SocialManager.GetRandomPlayerData(friendCode);

            AddPlayerInfoPopup(friendCode, randomPlayer, "PLAYER");
        }
    }

    void HandleOnClickAcceptFriend(string friendCode)
    {

        if (GameDataManager.SocialManager.IsRequestReceived(friendCode))
        {

            addPage(MainUIController.PageEnum.Loader, null, () =>
            {

                GameDataManager.SocialManager.AcceptFriendRequest(
                friendCode,

                success =>
                {

                    if (success)
                    {
                        // On success the accepted request's row is removed from the panel.
                        addFriendPanel.RemoveFriendInfo(friendCode);

                        Dictionary<string, object> basicData = GameDataManager.PlayerDataManager.BasicData;
                        int finalFriendLimit = Convert.ToInt32(basicData["friendLimit"]);
                    }

                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                }
            );

        }, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        }
    }

    protected void HandleOnClickPanelButton(int _idx)
    {
        // Only index 0 (open search) is handled; other indexes do nothing.
        switch (_idx) {
        
            case 0: // 跳出 -- Search Friend 的彈跳視窗
                popSearchFriendPopPanel();
                break;
        }
    }
}
