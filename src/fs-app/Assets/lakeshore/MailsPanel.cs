/*
 * Fills a scrolling list of system-mail cells from a list of mail ids and a per-id data
 * dictionary, and passes taps on a cell to a public callback. SetStartingData resets the scroll
 * listener, then fills each cell through a callback. The callback marks unread mails, arms expiry,
 * and sets icon and title by message type. Reward mails also fill their reward sub-cells through
 * SetItems. Each filled cell is registered with the scroll listener, which is enabled once every
 * cell is set. RemoveMail hides one cell and unregisters it.
 */
using System;
using System.Collections.Generic;
using Twitchy;
using Twitchy.UI;
using UnityEngine;
using UnityEngine.UI;
using Twitchy.Localization;

public class MailsPanel : UIPanelView {
	[SerializeField]
	protected UITabbedFolder tabbedFolder;

	[SerializeField]
	protected ItemCellSetter systemMailSetter;

	[SerializeField]
	protected ScrollRectItemListener scrollRectItemListener;

	/// <summary>
	/// Invoked with the cell's position in the id list given to SetStartingData, and with the cell
	/// itself.
	/// </summary>
	public Action<int, ItemCell> OnClickSystemMail;

	protected override void OnEnable () {
		base.OnEnable ();
		// Logs entering the mail page; OnDisable logs the main page, since closing this panel
		// returns there.
		FlurryTopManager.LogEnterPage ("Main", "Mails");
	}

	protected override void OnDisable () {
		base.OnDisable ();
		FlurryTopManager.LogEnterPage ("Main", "Main");
	}

	/// <summary>
	/// Every id in systemMail must be a key of mailData, and each entry needs "msgType" and
	/// "payload", or the lookups and casts throw.
	/// </summary>
	public void SetStartingData (List<string> systemMail, Dictionary<string, Dictionary<string, object>> mailData) {
		// Reset comes first so that cells from an earlier fill are not still registered when new
		// ones are added.
		scrollRectItemListener.Reset ();
		// Set up the mail list
		systemMailSetter.SetItems (systemMail.Count, (itemIdx, item) => {
			var mail = (MailCell)item;
			var data = mailData[systemMail[itemIdx]];
			// Is it new
			var guid = systemMail[itemIdx];
			string msgType = (string)data["msgType"];
			// Read state is stored locally under the mail id; this code only ever passes true.
			if (!GameLocalSaveManager.IsMailRead (guid)) {
				mail.SetNew (true);
			}
			if (data.ContainsKey ("expires")) {
				// The expiry arrives as a date string; when it passes, the cell removes itself by
				// its captured index.
				mail.SetExpireTime (Convert.ToDateTime ((string)data["expires"]), () => RemoveMail (itemIdx));
			}
			var payload = (Dictionary<string, object>)data["payload"];
			// Stays empty unless a "sender" key is present, which decides which title format is
			// used below.
			string senderName = string.Empty;
			if (msgType == "reward") {
				if (payload.ContainsKey ("avatar")) {
					// A payload avatar is set first, so a known friend's profile avatar below
					// replaces it.
					mail.icon = ResourcesManager.GetIcon ((string)payload["avatar"]);
				}
				if (data.ContainsKey ("sender")) {
					var sender = (string)data["sender"];
					if (GameDataManager.SocialManager.HasFriendData (sender)) {
						var friendData = GameDataManager.SocialManager.GetFriendData (sender);
						var currentPlayerData = (Dictionary<string, object>)friendData["profile"];
						senderName = (string)currentPlayerData["name"];
						mail.icon = ResourcesManager.GetIcon ((string)currentPlayerData["avatarId"]);
						if (currentPlayerData.ContainsKey ("otherIds")) {
							SetOtherIdAvatar ((List<object>)currentPlayerData["otherIds"], mail.IconImage);
						}
					} else {
						// For a sender with no friend data, the raw sender string is used as the
						// display name.
						senderName = sender;
					}
				}
				// The title is only set when rewards exist. "reason" is a localization key used as
				// a format string. "reasonValue", if present, fills {0}; otherwise the sender name
				// fills it, or the plain text is used when there is no name.
				if (payload.ContainsKey ("rewards")) {
					var rewardItems = (List<object>)payload["rewards"];
					SetItems (mail, rewardItems);
					if (payload.ContainsKey ("reasonValue")) {
						mail.Title = string.Format (TwitchyDynamicLocalizer.Get ((string)payload["reason"]), (string)payload["reasonValue"]);
					} else {
						if (Util.IsNullOrEmpty (senderName)) {
							mail.Title = TwitchyDynamicLocalizer.Get ((string)payload["reason"]);
						} else {
							mail.Title = string.Format (TwitchyDynamicLocalizer.Get ((string)payload["reason"]), senderName);
						}
					}
				}
			} else if (msgType == "message") {
				// Set the avatar
				if (data.ContainsKey ("sender")) {
					var sender = (string)data["sender"];
					if (GameDataManager.SocialManager.HasFriendData (sender)) {
						var friendData = GameDataManager.SocialManager.GetFriendData (sender);
						var currentPlayerData = (Dictionary<string, object>)friendData["profile"];
						mail.icon = ResourcesManager.GetIcon ((string)currentPlayerData["avatarId"]);

						if (currentPlayerData.ContainsKey ("otherIds")) {
							SetOtherIdAvatar ((List<object>)currentPlayerData["otherIds"], mail.IconImage);
						}
					}
				} else if (payload.ContainsKey ("avatar")) {
					mail.icon = ResourcesManager.GetIcon ((string)payload["avatar"]);
				}

				if (payload.ContainsKey ("title")) {
					if (payload["title"].IsType<List<object>> ()) {
						var titleList = (List<object>)payload["title"];
						// Picks a title by the localized IMAGE_KEY number modulo the list length,
						// e.g. a value of 7 with 3 titles selects index 1.
						var index = Convert.ToInt32 (TwitchyDynamicLocalizer.Get ("IMAGE_KEY")) % titleList.Count;
						mail.Title = (string)titleList[index];
					} else if (payload["title"].IsType<string> ()) {
						// A plain string title is treated as a localization key. A missing title
						// clears the text, and another value type leaves it unchanged.
						mail.Title = TwitchyDynamicLocalizer.Get ((string)payload["title"]);
					}
				} else {
					mail.Title = string.Empty;
				}
			}
			// The listener receives the same index that OnClickSystemMail later reports.
			mail.SetupButtonListener(itemIdx, handleOnClickSystemMailBtn);

			var system_mail_item = mail.GetComponent<ScrollRectItem> ();
			// Content is hidden while the cell is registered; the completion callback calls
			// EnableItems only after every cell is added.
			system_mail_item.HideContent ();
			scrollRectItemListener.AddItem (system_mail_item);
			return true;

		}, () => { scrollRectItemListener.EnableItems (); });

	}

	/// <summary>
	/// Fills one sub-cell per reward dictionary, choosing icon and text by the "type" string. A
	/// type not listed leaves the cell untouched and still returns true.
	/// </summary>
	static void SetItems (MailCell rankCell, List<object> rewardItems) {
		rankCell.SetItems (rewardItems.Count, (itemIdx, rewardItem) => {
			var reward = (Dictionary<string, object>)rewardItems[itemIdx];
			var itemCell = (PartItemCell)rewardItem;
			string itemType = (string)reward["type"];
			if (itemType == "gems") {
				itemCell.icon = UIResourceManager.GetCurrencyIcon (StoreDataManager.Currency.gems);
				// Currency icons switch the image on explicitly; the stamina-style types below do
				// not.
				itemCell.IconImage.enabled = true;
				itemCell.Text = reward["qty"].ToString ();
			} else if (itemType == "coins") {
				itemCell.icon = UIResourceManager.GetCurrencyIcon (StoreDataManager.Currency.coins);
				itemCell.IconImage.enabled = true;
				itemCell.Text = reward["qty"].ToString ();
			} else if (itemType == "giftpoints") {
				itemCell.icon = UIResourceManager.GetCurrencyIcon (StoreDataManager.Currency.giftpoints);
				itemCell.IconImage.enabled = true;
				itemCell.Text = reward["qty"].ToString ();
			} else if (itemType == "Stamina") {
				itemCell.icon = UIResourceManager.GetStaminaIcon (StaminaType.Stamina);
				itemCell.Text = reward["qty"].ToString ();
			} else if (itemType == "EventKey") {
				itemCell.icon = UIResourceManager.GetStaminaIcon (StaminaType.EventKey);
				itemCell.Text = reward["qty"].ToString ();
			} else if (itemType == "PVCTicket") {
				itemCell.icon = UIResourceManager.GetStaminaIcon (StaminaType.PVCTicket);
				itemCell.Text = reward["qty"].ToString ();
			} else if (itemType == "part" || itemType == "frag") {
				string partId = string.Empty;

				// "id" is read first; the nested "data.partId" form is only read when "id" is
				// absent.
				if (reward.ContainsKey ("id")) {
					partId = reward["id"].ToString ();
				} else {
					// should not reach here, retro compat with old mails
					var data = (Dictionary<string, object>)reward["data"];
					partId = data["partId"].ToString ();
				}

				if (!GameDataManager.PartsDataManager.HasPartsDict (partId)) {
					// An unknown part returns false before the cell is changed at all.
					return false;
				}
				if (reward.ContainsKey ("qty")) {
					// Part quantities get an "x" prefix, unlike the plain numbers of the other
					// types.
					itemCell.Text = "x" + reward["qty"].ToString ();
				}
				var partsDict = GameDataManager.PartsDataManager.GetPartsDict (partId);
				// The icon uses the part's modelId when the part data has one, and the part id
				// otherwise.
				var modelId = partId;
				if (partsDict.ContainsKey ("modelId")) {
					modelId = (string)partsDict["modelId"];
				}

				PartsType type = PartsDataManager.GetPartsTypeByPartId (partId);
				UIResourceManager.SetPartIcon (modelId, itemCell.IconImage, type);
				// The type string "part" or "frag" is parsed straight into the cell's item type.
				itemCell.Type = Util.ParseTo<PartItemCell.ItemType> (itemType);
				int grade = Convert.ToInt32 (partsDict["grade"]);
				itemCell.rank = UIResourceManager.GetGradeIcon ((GradeStar)grade);
				// Body parts are tinted with the stored integer colour, and their sticker is drawn
				// on the cover image.
				if (type == PartsType.body) {
					var sticker = partsDict["sticker"].ToString ();
					int color = Convert.ToInt32 (partsDict["color"]);
					itemCell.IconImage.color = Util.IntToColor (color);
					UIResourceManager.SetPartIcon (sticker, itemCell.IconCoverImg, type);
				}
			} else if (itemType == "mat") {
				itemCell.Type = PartItemCell.ItemType.mat;
				UIResourceManager.SetMaterialIcon ((string)reward["id"], itemCell.IconImage);
				itemCell.Text = reward["qty"].ToString ();
				var matId = (string)reward["id"];
				var matDict = GameDataManager.PartsDataManager.GetMaterialData (matId);
				int grade = Convert.ToInt32 (matDict["grade"]);
				itemCell.rank = UIResourceManager.GetGradeIcon ((GradeStar)grade);
				
			} else if (itemType == "draw") {
				// "draw" and "drawticket" are handled identically.
				UIResourceManager.SetDrawTicketIcon ((string)reward["id"], itemCell.IconImage);
				itemCell.Text = reward["qty"].ToString();
			} else if (itemType == "drawticket") {
				UIResourceManager.SetDrawTicketIcon ((string)reward["id"], itemCell.IconImage);
				itemCell.Text = reward["qty"].ToString();
			}
			return true;
		});
	}

	/// <summary>
	/// Only hides and unregisters the cell; the setter still holds it, so other mails keep their
	/// indices.
	/// </summary>
	public void RemoveMail (int idx) {
		var item = systemMailSetter.GetItem (idx);
		item.gameObject.SetActive (false);
		scrollRectItemListener.RemoveItem (item.GetComponent<ScrollRectItem> ());
	}


	void handleOnClickSystemMailBtn (int idx, ItemCell cell) {
		OnClickSystemMail?.Invoke (idx, cell);
	}


	/// <summary>
	/// Only the first entry's identity is used; an empty list leaves the avatar as already set.
	/// </summary>
	void SetOtherIdAvatar (List<object> otherIds, Image avatarImage) {
		if (otherIds.Count > 0) {
			var firstId = (Dictionary<string, object>)otherIds[0];
			var identity = (string)firstId["identity"];
			FacebookManager.SetProfilePicture (identity, avatarImage);
		}
	}
}
