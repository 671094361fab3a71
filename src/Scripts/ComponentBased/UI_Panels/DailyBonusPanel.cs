/*
 * Shows the current week of a daily reward track and then the items just granted. SetStartingData
 * reads a dictionary, picks the week and day from the bonus-day count and fills the day slots of
 * interfaces[1]. If items were granted, it flashes today's slot and then opens an item popup;
 * otherwise it reports at once. OnGotItem(false) means nothing was granted, and OnGotItem(true) is
 * raised once that popup has left. SetAutoLocalization labels the seven day headers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class DailyBonusPanel : UIPanelView {
  #region actions

  /// <summary>
  /// Raised with false when the starting data carries no granted items, and with true after the
  /// got-items popup closes.
  /// </summary>
  public System.Action<bool> OnGotItem;

  #endregion
  #region serializable

  /// <summary>
  /// Indexed by reward type: 0 for Stamina, 1 for eventTicket and 2 for pvpTicket, so at least
  /// three sprites are needed.
  /// </summary>
  [SerializeField]
  private Sprite[] staminaIcons;
  [SerializeField]
  private Sprite premiumTicketIcon;
  #endregion

  #region run time property

  private int bonusDays;
  private int weekIdx;
  private int dayIdx;

  #endregion

  #region uiPanelView method

  /// <summary>
  /// Logs entering the Daily Bonus page; OnDisable logs a return to Main.
  /// </summary>
  protected override void OnEnable() {
    base.OnEnable();
    FlurryTopManager.LogEnterPage("Main", "Daily Bonus");
  }

  protected override void OnDisable() {
    base.OnDisable();
    FlurryTopManager.LogEnterPage("Main", "Main");
  }

  #endregion

  #region method

  /// <summary>
  /// Needs three keys: data (a list of weeks, each a list of item dictionaries with type and
  /// value), record (holding bonusDays) and items (the granted list). A missing key or a wrong type
  /// throws.
  /// </summary>
  public void SetStartingData(Dictionary<string, object> _startingData) {
    List<object> data = (List<object>)_startingData["data"];
    Dictionary<string, object> record = (Dictionary<string, object>)_startingData["record"];
    List<object> gotItems = (List<object>)_startingData["items"];

    bonusDays = Convert.ToInt32(record["bonusDays"]);
    // The integer math works on zero-based days: bonusDays 9 gives (9-1)/7 = 1 for the week and 8
    // % 7 = 1 for the day, and bonusDays 0 or 1 both give week 0, day 0. The week wraps by
    // data.Count, so with two weeks bonusDays 15 lands back on week 0; an empty data list throws
    // on the modulo.
    weekIdx = Mathf.FloorToInt(Mathf.Max(bonusDays - 1, 0) / 7) % data.Count;
    dayIdx = Mathf.FloorToInt(Mathf.Max(bonusDays - 1, 0) % 7);

    List<object> currentWeek = (List<object>)data[weekIdx];

    // Slot i of interfaces[1] shows day i of the week, so a week must not hold more items than
    // there are slots. An unrecognised type leaves that slot's image and text as they were.
    for (int i = 0; i < currentWeek.Count; i++) {
      Dictionary<string, object> itemData = (Dictionary<string, object>)currentWeek[i];
      string type = (string)itemData["type"];
      string value = itemData["value"].ToString();

      if (type == "coins") {
        interfaces[1].Imgs[i].sprite = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.coins);
        interfaces[1].Txts[i].text = "x" + value;
      }
      else if (type == "gems") {
        interfaces[1].Imgs[i].sprite = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.gems);
        interfaces[1].Txts[i].text = "x" + value;
      }
      else if (type == "giftPoints" || type == "giftpoints") {
        interfaces[1].Imgs[i].sprite = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.giftpoints);
        interfaces[1].Txts[i].text = "x" + value;
      }
      else if (type == "Stamina") {
        interfaces[1].Imgs[i].sprite = staminaIcons[0];
        interfaces[1].Txts[i].text = "x" + value;
      }
      else if (type == "eventTicket") {
        interfaces[1].Imgs[i].sprite = staminaIcons[1];
        interfaces[1].Txts[i].text = "x" + value;
      }
      else if (type == "pvpTicket") {
        interfaces[1].Imgs[i].sprite = staminaIcons[2];
        interfaces[1].Txts[i].text = "x" + value;
      }
      else if (type == "part") {
        // For parts, the icon uses the part's modelId when its dictionary has one and falls back
        // to the part id; the label is the localized part id.
        PartsType _partType = PartsDataManager.GetPartsTypeByPartId(value);
        string modelId = value;
        Dictionary<string, object> partsDict = GameDataManager.PartsDataManager.GetPartsDict(value);
        if (partsDict.ContainsKey("modelId")) {
          modelId = (string)partsDict["modelId"]; 
        }
        UIResourceManager.SetPartIcon(modelId, interfaces[1].Imgs[i], _partType, true);
        interfaces[1].Txts[i].text = Twitchy.Localization.TwitchyDynamicLocalizer.Get(value);
      }
      else if (type == "premiumTicket") {
        interfaces[1].Imgs[i].sprite = premiumTicketIcon;
        interfaces[1].Txts[i].text = Twitchy.Localization.TwitchyDynamicLocalizer.Get("PREMIUMDRAW");
      }

      // Days up to and including today get state 0, and later days get state 1.
      interfaces[1].Changers[i].CurrentStateIndex = dayIdx >= i ? 0 : 1;
    }

    if (gotItems.Count != 0) {
      Color fadeOutColor = new Color(1, 1, 1, 0f);
      Color fadeInColor = new Color(1, 1, 1, 1f);
      // The alpha fade from 0 to 1 over 0.5 repeats three times, and setOnCompleteOnRepeat(false)
      // limits the completion handler to one call after the last run. The handlers read the dayIdx
      // field at the moment they run.
      Tweener fadeTweener = TweenBridge.value(interfaces[1].Imgs[dayIdx].gameObject, (Color color) => {
        interfaces[1].Imgs[dayIdx].color = color;
      }, fadeOutColor, fadeInColor, 0.5f);
      fadeTweener.setRepeat(3);
      fadeTweener.setOnCompleteOnRepeat(false);
      fadeTweener.setOnComplete(()=> {
        interfaces[1].Changers[dayIdx].CurrentStateIndex = 0;
        ShowGotItemPopup(gotItems);
      });
    }
    else {
      if (OnGotItem != null)
        OnGotItem(false);
    }
  }

  private void ShowDrawItemPopup(List<object> gotItems) {
  }

  private void ShowGotItemPopup(List<object> gotItems) {
    ItemListPopup itemListPopup = ((ItemListPopup)PopupController.AddPopup(new Dictionary<string, object>() {
      {"TYPE","Items"},
      {"MSG",Twitchy.Localization.TwitchyDynamicLocalizer.Get("GOT_DAILYBONUS")}
    }));

    itemListPopup.OnLeaveAnimComplete = HandleOnClosePopup;

    itemListPopup.SetItems(gotItems.Count, (int idx, PartItemCell item) => {
      Dictionary<string, object> itemData = (Dictionary<string, object>)gotItems[idx];

      string type = (string)itemData["type"];
      string value = string.Empty;

      // The id or amount shown comes from id when present, otherwise from qty, otherwise it is an
      // empty string.
      if (itemData.ContainsKey("id")) {
        value = itemData["id"].ToString();
      }
      else if (itemData.ContainsKey("qty")) {
        value = itemData["qty"].ToString();
      }

      item.rank = null;

      if (type == "coins") {
        item.icon = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.coins);
        item.Text = "x" + value;
      }
      else if (type == "gems") {
        item.icon = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.gems);
        item.Text = "x" + value;
      }
      else if (type == "giftPoints" || type == "giftpoints") {
        item.icon = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.giftpoints);
        item.Text = "x" + value;
      }
      else if (type == "Stamina") {
        item.icon = staminaIcons[0];
        item.Text = "x" + value;
      }
      else if (type == "eventTicket") {
        item.icon = staminaIcons[1];
        item.Text = "x" + value;
      }
      else if (type == "pvpTicket") {
        item.icon = staminaIcons[2];
        item.Text = "x" + value;
      }
      else if (type == "part") {
        
        PartsType _partType = PartsDataManager.GetPartsTypeByPartId(value);
        string modelId = value;
        Dictionary<string, object> partsDict = GameDataManager.PartsDataManager.GetPartsDict(value);
        if (partsDict.ContainsKey("modelId")) {
          modelId = (string)partsDict["modelId"];
        }

        UIResourceManager.SetPartIcon(modelId, item.IconImage, _partType, true);

        // Body parts also need sticker and color in their dictionary: the icon is tinted from the
        // colour integer, and the sticker is drawn on IconCoverImg.
        if ((int)_partType == (int)PartsType.body) {
          string iconCoverKey = partsDict["sticker"].ToString();
          int colorInt = Convert.ToInt32(partsDict["color"]);
          item.IconImage.color = (Color)Util.IntToColor(colorInt);
          UIResourceManager.SetPartIcon(iconCoverKey, item.IconCoverImg, _partType, true);
        }

        item.Text = Twitchy.Localization.TwitchyDynamicLocalizer.Get(value);
      }
      else if (type == "premiumTicket") {
        item.icon = premiumTicketIcon;
        string name = Twitchy.Localization.TwitchyDynamicLocalizer.Get(value);
      }

      return true;
    });
  }

  private void HandleOnClosePopup() {
    if (OnGotItem != null)
      OnGotItem(true);
  }

  protected override void SetAutoLocalization() {
    base.SetAutoLocalization();

    // interfaces[0] must have at least seven texts; each one is DAY_NAME formatted with the
    // localized number one to seven.
    Text[] dayNameTxts = interfaces[0].Txts;
    string dayNameFormat = Twitchy.Localization.TwitchyDynamicLocalizer.Get("DAY_NAME");
    dayNameTxts[0].text = string.Format(dayNameFormat, Twitchy.Localization.TwitchyDynamicLocalizer.Get("NUM_ONE"));
    dayNameTxts[1].text = string.Format(dayNameFormat, Twitchy.Localization.TwitchyDynamicLocalizer.Get("NUM_TWO"));
    dayNameTxts[2].text = string.Format(dayNameFormat, Twitchy.Localization.TwitchyDynamicLocalizer.Get("NUM_THREE"));
    dayNameTxts[3].text = string.Format(dayNameFormat, Twitchy.Localization.TwitchyDynamicLocalizer.Get("NUM_FOUR"));
    dayNameTxts[4].text = string.Format(dayNameFormat, Twitchy.Localization.TwitchyDynamicLocalizer.Get("NUM_FIVE"));
    dayNameTxts[5].text = string.Format(dayNameFormat, Twitchy.Localization.TwitchyDynamicLocalizer.Get("NUM_SIX"));
    dayNameTxts[6].text = string.Format(dayNameFormat, Twitchy.Localization.TwitchyDynamicLocalizer.Get("NUM_SEVEN"));
  }
  #endregion
}
