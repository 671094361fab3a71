/*
 * Runs the friends tab of the social screen. On first entry it hooks the friend panel's gift,
 * home, remove and panel-button events and plays the panel's enter animation. When that animation
 * ends, it refreshes the friend list from the social manager and fills the panel. Sending a gift
 * or removing a friend adds a Loader page, makes the server call inside it, and removes the Loader
 * in the call's callback. Gift-all walks the friend codes one at a time through recursive
 * callbacks and skips friends gifted within the last day. Removal first asks for confirmation and
 * is refused for a day after a friend is added.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using Google.Protobuf;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Newtonsoft.Json;
using UnityEngine;
using Random = UnityEngine.Random;

[ActionCategory("GameUI")]
public class FriendsAction : SocialGroupAction
{
	protected Dictionary<string, Dictionary<string, object>> playerPartDictDict;
	protected Dictionary<PartsType, List<string>> playerPartsTypeList;
	/// <summary>
	/// Set in firstPageEntering; the handlers and callbacks below write gift timers and removed
	/// entries into this panel.
	/// </summary>
	private SocialFriendPanel friendPanel;

	protected override void firstPageEntering()
	{
		friendPanel = (SocialFriendPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.SocialFriend);
		// Subscribed before the enter animation plays, because HandleOnPanelEnterAnimationEnd is
		// what loads the friend data into the panel.
		friendPanel.OnEnterAnimComplete += HandleOnPanelEnterAnimationEnd;
		friendPanel.PlayAnimation(0, true);
		friendPanel.PlayViewEnterAnimation();
		friendPanel.OnClickGiftPlayer += HandleOnClickGiftFriend;
		friendPanel.OnClickPlayerHome += HandleOnClickFriendHome;
		friendPanel.OnClickRemovePlayer += HandleOnClickRemoveFriend;
		friendPanel.OnClickPanelButton += HandleOnClickPanelButton;
		// The base call also subscribes the tab handler on the shared social group panel.
		base.firstPageEntering();
	}

	protected override void atBeginLeave(string _executingEvent)
	{
		// Hides the loader turned on by HandleOnPanelEnterAnimationEnd, in case the page is left
		// before SetData finishes.
		MainUIController.Instance.SetLoaderVisible(false);
		base.atBeginLeave(_executingEvent);
	}

	/// <summary>
	/// Opens the player info popup in FRIEND mode for a profile and maps its buttons. DEL_FRIEND
	/// reuses the normal remove flow, and RACE starts a test race against this profile and closes
	/// the popup. The last delegate receives the created popup and calls SetButtonVisible for
	/// DEL_FRIEND on it.
	/// </summary>
	protected void AddPlayerInfoPopup(string friendCode, Dictionary<string, object> targetPlayerInfo)
	{
		PopupController.AddPlayerInfoPopup(targetPlayerInfo, true, "FRIEND", delegate(int btnIdx)
		{
			switch ((PlayerInfoPopup.ButtonIdx)btnIdx)
			{
				case PlayerInfoPopup.ButtonIdx.ADD_FRIEND:
					break;
				case PlayerInfoPopup.ButtonIdx.DEL_FRIEND:
					HandleOnClickRemoveFriend(friendCode);
					break;
				case PlayerInfoPopup.ButtonIdx.GUILD:
					break;
				case PlayerInfoPopup.ButtonIdx.RACE:
					// startTestRace writes a shadow flag into this profile's car dictionary before
					// racing.
					startTestRace(targetPlayerInfo);
					PopupController.RemoveTopPopup();
					break;
			}
		}, delegate {}, delegate(PopupPanel popup)
		{
			((PlayerInfoPopup)popup).SetButtonVisible(PlayerInfoPopup.ButtonIdx.DEL_FRIEND);
		});
	}

	private void HandleOnClickPanelButton(int _idx)
	{
		// Only button 0, gift all, is handled; other indexes do nothing.
		if (_idx == 0) HandleOnClickGiftAll();
	}

	private void HandleOnClickGiftAll()
	{
		// Copies the codes into a list so StartSendGift can step through a fixed list by index
		// across asynchronous callbacks. An empty list returns before the loading popup is shown,
		// so nothing has to be removed.
		List<string> friendList = new List<string>(GameDataManager.SocialManager.FriendList.Keys);
		if (friendList.Count == 0) return;
		PopupController.AddLoadingPopup();
		StartSendGift(friendList, 0, delegate
		{
			PopupController.RemoveLoadingPopup();
		});
	}

	/// <summary>
	/// Sends gifts one friend at a time. Each step either skips the friend or sends and then
	/// recurses from the send callback, so requests never overlap. The callback runs exactly once,
	/// when startIdx passes the end of the list.
	/// </summary>
	private void StartSendGift(List<string> list, int startIdx, Action callback)
	{
		if (startIdx >= list.Count)
		{
			callback();
			return;
		}
		string friendCode = list[startIdx];
		Dictionary<string, object> friendData = GameDataManager.SocialManager.GetFriendData(friendCode);
		string friendId = (string)friendData["friendId"];
		// Skips friends gifted less than a day ago. For example, if giftTime is 2 hours before
		// now, giftTime plus 1 day minus now leaves about 22 hours, which is positive, so no gift
		// is sent.
		if ((Convert.ToDateTime(friendData["giftTime"]).AddDays(1) - DateTime.UtcNow).TotalSeconds > 0)
		{
			StartSendGift(list, startIdx + 1, callback);
		}
		else
		{
			GameDataManager.SocialManager.SendGiftPoints(friendCode, friendId, delegate(bool success)
			{
				if (success && friendPanel != null)
				{
					// Shows the next allowed gift one day from now, matching the one-day window
					// checked above.
					friendPanel.SetGiftExpireTime(friendCode, DateTime.UtcNow.AddDays(1));
				}

				// Continues whether or not the send succeeded, so one failure does not stop the
				// remaining friends.
				StartSendGift(list, startIdx + 1, callback);
			}, true);
		}
	}


	/// <summary>
	/// Codes with no friend data are ignored.
	/// </summary>
	private void HandleOnClickGiftFriend(string friendCode)
	{
		if (GameDataManager.SocialManager.HasFriendData(friendCode))
		{
			Dictionary<string, object> data = GameDataManager.SocialManager.GetFriendData(friendCode);
			string friendId = (string)data["friendId"];
			// The send starts only from the Loader page callback, and the Loader is removed in the
			// send callback whether or not the send succeeded.
			addPage(MainUIController.PageEnum.Loader, null, delegate
			{
				GameDataManager.SocialManager.SendGiftPoints(friendCode, friendId, delegate(bool success)
				{
					if (success)
					{
						friendPanel.SetGiftExpireTime(friendCode, DateTime.UtcNow.AddDays(1));
					}
					removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
				}, false);
			}, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
		}
	}

	/// <summary>
	/// Takes the profile from the friend data, or from a pending sent request if there is no friend
	/// data; any other code opens nothing.
	/// </summary>
	private void HandleOnClickFriendHome(string friendCode)
	{
		if (GameDataManager.SocialManager.HasFriendData(friendCode))
		{
			Dictionary<string, object> data = GameDataManager.SocialManager.GetFriendData(friendCode);
			Dictionary<string, object> friendInfo = (Dictionary<string, object>)data["profile"];
			AddPlayerInfoPopup(friendCode, friendInfo);
		}
		else if (GameDataManager.SocialManager.IsRequestSent(friendCode))
		{
			Dictionary<string, object> data = GameDataManager.SocialManager.GetSentRequest(friendCode);
			Dictionary<string, object> friendInfo = (Dictionary<string, object>)data["profile"];
			AddPlayerInfoPopup(friendCode, friendInfo);
		}
	}

	/// <summary>
	/// A pending sent request is checked first, so its code is rejected through RejectFriendRequest
	/// rather than removed as a friend. Both paths confirm first and update the panel only when the
	/// server call succeeds.
	/// </summary>
	private void HandleOnClickRemoveFriend(string friendCode)
	{
		if (GameDataManager.SocialManager.IsRequestSent(friendCode))
		{
			Dictionary<string, object> data = GameDataManager.SocialManager.GetSentRequest(friendCode);
			Dictionary<string, object> friendInfo = (Dictionary<string, object>)data["profile"];
			PopupPanel confirmPopup = PopupController.AddConfirmPopup(string.Empty, string.Format(Twitchy.Localization.TwitchyDynamicLocalizer.Get("DELETE_FRIEND_COMFIRM"), (string)friendInfo["name"]), Twitchy.Localization.TwitchyDynamicLocalizer.Get("Yes"), Twitchy.Localization.TwitchyDynamicLocalizer.Get("No"), PopupController.PopupActionEnum.Overlap, null);
			confirmPopup.onResponded = delegate(PopupPanel.ResponseEnum _response)
			{
				if (_response == PopupPanel.ResponseEnum.Yes)
				{
					addPage(MainUIController.PageEnum.Loader, null, delegate
					{
						GameDataManager.SocialManager.RejectFriendRequest(friendCode, delegate(bool success)
						{
							PopupController.RemoveTopPopup();
							if (success)
							{
								friendPanel.RemoveFriendInfo(friendCode);
							}
							removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
						});
					}, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
				}
			};
		}
		else if (GameDataManager.SocialManager.HasFriendData(friendCode))
		{
			Dictionary<string, object> data = GameDataManager.SocialManager.GetFriendData(friendCode);
			// Friends added within the last day cannot be removed. For example, if addTime is 5
			// hours ago, about 19 hours remain, so a message popup is shown and no request is
			// sent.
			if ((Convert.ToDateTime(data["addTime"]).AddDays(1) - DateTime.UtcNow).TotalSeconds > 0)
			{
				PopupController.AddMessagePopup(string.Empty, Twitchy.Localization.TwitchyDynamicLocalizer.Get("DELETE_FRIEND_TIME_LIMIT"), string.Empty, PopupController.PopupActionEnum.Overlap, null);
			}
			else
			{
				string friendId = (string)data["friendId"];
				Dictionary<string, object> friendInfo = (Dictionary<string, object>)data["profile"];
				PopupPanel confirmPopup = PopupController.AddConfirmPopup(string.Empty, string.Format(Twitchy.Localization.TwitchyDynamicLocalizer.Get("DELETE_FRIEND_COMFIRM"), (string)friendInfo["name"]), Twitchy.Localization.TwitchyDynamicLocalizer.Get("Yes"), Twitchy.Localization.TwitchyDynamicLocalizer.Get("No"), PopupController.PopupActionEnum.Overlap, null);
				confirmPopup.onResponded = delegate(PopupPanel.ResponseEnum _response)
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						addPage(MainUIController.PageEnum.Loader, null, delegate
						{
							GameDataManager.SocialManager.RemoveFriend(friendCode, friendId, delegate(bool success)
							{
								PopupController.RemoveTopPopup();
								if (success)
								{
									friendPanel.RemoveFriendInfo(friendCode);
									Dictionary<string, object> basicData = GameDataManager.PlayerDataManager.BasicData;
									int friendLimitCount = Convert.ToInt32(basicData["friendLimit"]);
								}
								removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
							});
						}, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
					}
				};
			}
		}
	}

	/// <summary>
	/// Shows the loader, refreshes the friend list, then fills the panel even if the refresh
	/// failed, using whatever lists are cached. The counter reads friends over limit; for example,
	/// 12 friends with friendLimit 50 shows "12/50". The loader is hidden only in SetData's
	/// completion callback.
	/// </summary>
	private void HandleOnPanelEnterAnimationEnd()
	{
		MainUIController.Instance.SetLoaderVisible(true);
		GameDataManager.SocialManager.UpdateFirendList(delegate(bool _isSuccess)
		{
			TwitchyDebug.Log("UpdateFirendList:" + (_isSuccess ? "Success" : "Unsuccess"));

			Dictionary<string, object> basicData = GameDataManager.PlayerDataManager.BasicData;
			int friendLimitCount = Convert.ToInt32(basicData["friendLimit"]);

			friendPanel.SetTextValue(0, string.Empty + GameDataManager.SocialManager.FriendList.Count + "/" + friendLimitCount);
			friendPanel.SetData(GameDataManager.SocialManager.SentRequestsList, GameDataManager.SocialManager.FriendList, delegate
			{
				MainUIController.Instance.SetLoaderVisible(false);

			});
		});
	}
}
