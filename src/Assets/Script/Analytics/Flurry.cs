/*
 * Sends the game's navigation, race, upgrade, shop and stamina events to the Aether analytics
 * service from one scene-persistent singleton object. Start either initializes at once, when
 * AdManager reports it is initialized, or waits for SDK.OnSDKInitialized. Init fetches the
 * "analytics" service, sets the initialized flag and logs the game version. Every static helper
 * builds a dictionary of mostly string values and reaches the object through the inherited
 * instance member, ending in the dictionary overload of LogEventWithParams. That overload drops
 * events until Init has run. Page tracking keeps the current page and sub-page between calls so
 * that enter events fire only when one of them changes.
 */
using Aether;
using Twitchy;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Static helpers below assume the singleton object exists, because each one dereferences instance
/// without a null check.
/// </summary>
public class FlurryTopManager : TwitchySingleton<FlurryTopManager>
{
  /// <summary>
  /// Stays null until Init runs. The initialized guard in the public log methods keeps calls from
  /// reaching it earlier.
  /// </summary>
  AnalyticsService analytics;

  /// <summary>
  /// Set only in Init. While it is false, all three public log methods return without logging, so
  /// events raised before SDK startup are lost rather than queued.
  /// </summary>
  bool initialized = false;

  /// <summary>
  /// Holds the last page passed to LogEnterPage. It starts empty, so the first call with a
  /// non-empty page logs an enter event without an exit.
  /// </summary>
  string currentPage = string.Empty;
  /// <summary>
  /// Paired with currentPage. A sub-page change is detected only while the page stays the same.
  /// </summary>
  string currentSubPage = string.Empty;

  protected void Awake()
  {
    // Registers this object so the static helpers can reach it through instance. It runs in Awake
    // so the registration exists before any other component's Start can log.
    EstablishTwitchySingleton(this);
  }

  // Use this for initialization
  void Start()
  {
    // Keeps the object alive across scene loads, so the initialized flag and the page-tracking
    // state survive scene changes.
    DontDestroyOnLoad(this.gameObject);
    // Uses AdManager's initialized state as the sign that the SDK is already up. Otherwise
    // initialization waits for the SDK event.
    if (AdManager.Instance != null && AdManager.Instance.IsInitialized)
    {
      Init();
    }
    else
    {
      SDK.OnSDKInitialized += SDK_OnSDKInitialized;
    }
  }

  /// <summary>
  /// Runs Init once and then unsubscribes, so a repeated SDK event does not fetch the service or
  /// log the version a second time.
  /// </summary>
  void SDK_OnSDKInitialized()
  {
    Init();
    SDK.OnSDKInitialized -= SDK_OnSDKInitialized;
  }

  void Init()
  {
    // The service is looked up by the "analytics" key. The `as` cast yields null rather than
    // throwing when the returned object is not an AnalyticsService.
    analytics = SDK.getService("analytics") as Aether.AnalyticsService;
    // The flag must be set before LogGameVersionCode runs. That call goes through the guarded
    // LogEventWithParams and would otherwise be dropped.
    initialized = true;
    LogGameVersionCode();
  }

  /////////////////////////////////////////////////////////////////////////////

  public void LogEvent(string eventName)
  {
    // Logs a bare event name with no parameters. It is ignored before Init or when the name is
    // empty as judged by Util.IsNullOrEmpty.
    if (!initialized || Util.IsNullOrEmpty(eventName))
      return;
    analytics.LogEvent(eventName);
  }

  /// <summary>
  /// All the static helpers end here. The dictionary is handed to the service as built, including
  /// any null values from Enum.GetName or from caller strings.
  /// </summary>
  public void LogEventWithParams(string eventName, Dictionary<string, object> eventParams)
  {
    if (!initialized || Util.IsNullOrEmpty(eventName))
      return;
    analytics.LogEvent(eventName, eventParams);
  }

  /// <summary>
  /// Takes alternating key and value strings, for example ("Buy", "id", "a7", "qty", "3") logs
  /// "Buy" with {id: a7, qty: 3}.
  /// </summary>
  public void LogEventWithParams(string eventName, params string[] args)
  {
    if (!initialized || Util.IsNullOrEmpty(eventName))
      return;

    // An odd count means a key lacks its value, so the whole event is silently dropped instead of
    // being logged with a partial set of parameters.
    if ((args.Length % 2) == 1)
      return;

    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    for (int i = 0; i < args.Length; i += 2)
    {
      // A pair whose key or value is empty is skipped, so ("id", "", "qty", "3") yields only {qty:
      // 3}. A repeated key keeps the later value, because the indexer overwrites the earlier one.
      if (!Util.IsNullOrEmpty(args[i]) && !Util.IsNullOrEmpty(args[i + 1]))
        eventParams[args[i]] = args[i + 1];
    }

    LogEventWithParams(eventName, eventParams);
  }

  /////////////////////////////////////////////////////////////////////////////

  public static void LogEnterPage(string page, string subPage = "")
  {
    // Three cases follow. A new page logs its enter event and, if a sub-page is given, the
    // sub-page enter event. The same page with a different sub-page logs only the sub-page change.
    // The same page and sub-page log nothing.
    if (instance.currentPage != page)
    {
      // Worked case: with current "Shop" and no sub-page, LogEnterPage("Garage", "Paint") calls
      // logExitPage("Shop"), then logs "Enter Page" {page: Garage} and "Enter Garage" {subPage:
      // Paint}.
      if (!string.IsNullOrEmpty(instance.currentPage))
        logExitPage(instance.currentPage);
      instance.currentPage = page;
      instance.currentSubPage = subPage;

      logEnterPage(instance.currentPage);
      if (!string.IsNullOrEmpty(instance.currentSubPage))
        logEnterSubPage(instance.currentPage, instance.currentSubPage);
    }
    else if (instance.currentSubPage != subPage)
    {
      // Continuing the example, LogEnterPage("Garage", "Wheels") calls logExitSubPage for "Paint"
      // and logs "Enter Garage" {subPage: Wheels}. Passing "" here still reaches logEnterSubPage
      // with an empty subPage.
      if (!string.IsNullOrEmpty(instance.currentSubPage))
        logExitSubPage(instance.currentPage, instance.currentSubPage);
      instance.currentSubPage = subPage;
      logEnterSubPage(instance.currentPage, instance.currentSubPage);
    }
  }

  /// <summary>
  /// Every top-level page change produces the same event name, "Enter Page", with the page in its
  /// parameters.
  /// </summary>
  static void logEnterPage(string page)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["page"] = page;
    instance.LogEventWithParams("Enter Page", eventParams);
  }

  static void logExitPage(string page)
  {
  }

  /// <summary>
  /// The page name is part of the event name, so each page gets its own sub-page event, such as
  /// "Enter Garage", with the sub-page as its parameter.
  /// </summary>
  static void logEnterSubPage(string page, string subPage)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["subPage"] = subPage;
    instance.LogEventWithParams("Enter " + page, eventParams);
  }

  static void logExitSubPage(string page, string subPage)
  {
  }

  static void LogStartTimedRace()
  {
  }

  /// <summary>
  /// Builds the same Level, Mode and Stage dictionary as the race helpers below, plus a finished
  /// flag stored as "True" or "False".
  /// </summary>
  static void EndTimedRace(int playerLevel, RaceMode mode, string stageId, bool finished)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Level"] = playerLevel.ToString();
    eventParams["Mode"] = System.Enum.GetName(typeof(RaceMode), mode);
    eventParams["Stage"] = stageId;
    eventParams["finished"] = finished.ToString();
  }

  /////////////////////////////////////////////////////////////////////////////

  public static void LogEnterRace(int playerLevel, RaceMode mode, string stageId)
  {
    // Numbers are turned into strings with ToString. Mode is stored as the enum member's name, and
    // Enum.GetName returns null for a value that matches no defined member.
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Level"] = playerLevel.ToString();
    eventParams["Mode"] = System.Enum.GetName(typeof(RaceMode), mode);
    eventParams["Stage"] = stageId;
    instance.LogEventWithParams("Enter Race", eventParams);
  }

  /// <summary>
  /// startTiming is passed through as the caller formatted it; no conversion is applied here.
  /// </summary>
  public static void LogStartRace(int playerLevel, RaceMode mode, string stageId, string startTiming)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Level"] = playerLevel.ToString();
    eventParams["Mode"] = System.Enum.GetName(typeof(RaceMode), mode);
    eventParams["Stage"] = stageId;
    eventParams["Time"] = startTiming;
    instance.LogEventWithParams("Start Race", eventParams);
  }

  public static void LogFinishRace(int playerLevel, RaceMode mode, string stageId, bool isWin)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Level"] = playerLevel.ToString();
    eventParams["Mode"] = System.Enum.GetName(typeof(RaceMode), mode);
    eventParams["Stage"] = stageId;
    eventParams["Win"] = isWin.ToString();
    instance.LogEventWithParams("Finish Race", eventParams);
  }

  /// <summary>
  /// Records both the player's and the opponent's positions as strings, next to the usual level,
  /// mode and stage.
  /// </summary>
  public static void LogQuitRace(int playerLevel, RaceMode mode, string stageId, int playerPos, int oppPos)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Level"] = playerLevel.ToString();
    eventParams["Mode"] = System.Enum.GetName(typeof(RaceMode), mode);
    eventParams["Stage"] = stageId;
    eventParams["Player Pos"] = playerPos.ToString();
    eventParams["Opponent Pos"] = oppPos.ToString();
    instance.LogEventWithParams("Quit Race", eventParams);
  }

  public static void LogPauseRace(int playerLevel, RaceMode mode, string stageId)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Level"] = playerLevel.ToString();
    eventParams["Mode"] = System.Enum.GetName(typeof(RaceMode), mode);
    eventParams["Stage"] = stageId;
    instance.LogEventWithParams("Pause Race", eventParams);
  }

  public static void LogResumeRace(int playerLevel, RaceMode mode, string stageId)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Level"] = playerLevel.ToString();
    eventParams["Mode"] = System.Enum.GetName(typeof(RaceMode), mode);
    eventParams["Stage"] = stageId;
    instance.LogEventWithParams("Resume Race", eventParams);
  }

  /// <summary>
  /// Unlike the other race helpers, this one carries no player level. It only adds the error string
  /// to mode and stage.
  /// </summary>
  public static void LogRaceResult(RaceMode mode, string stageId, string error)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Mode"] = System.Enum.GetName(typeof(RaceMode), mode);
    eventParams["Stage"] = stageId;
    eventParams["Error"] = error;
    instance.LogEventWithParams("Race Result", eventParams);
  }

  public static void LogRewardDropped(string stageId, string rewardType, string rewardId)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Stage"] = stageId;
    eventParams["Reward Type"] = rewardType;
    eventParams["Reward ID"] = rewardId;
    instance.LogEventWithParams("Reward Dropped", eventParams);
  }

  /// <summary>
  /// Only STORY, ACTIVITY and PVP produce an event, named "Win Story", "Win Event" and "Win PVC".
  /// Any other mode builds the dictionary and logs nothing.
  /// </summary>
  public static void LogWin(RaceMode mode, string stageId, int star, int score, int time)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Stage"] = stageId;
    eventParams["Star Earned"] = star.ToString();
    eventParams["Score"] = score.ToString();

    // time is read as milliseconds and cut to whole seconds by integer division, so 125999 becomes
    // 125.
    int timeSec = time / 1000;
    // Values above 180 seconds collapse into one bucket. 180999 ms gives "180", while 181000 ms
    // gives "181" and so is logged as "180+".
    eventParams["Time"] = timeSec <= 180 ? timeSec.ToString() : "180+";

    if (mode == RaceMode.STORY)
    {
      instance.LogEventWithParams("Win Story", eventParams);
    }
    else if (mode == RaceMode.ACTIVITY)
    {
      instance.LogEventWithParams("Win Event", eventParams);
    }
    else if (mode == RaceMode.PVP)
    {
      instance.LogEventWithParams("Win PVC", eventParams);
    }
  }

  /// <summary>
  /// Follows the same mode-to-event mapping as LogWin, with "Lose Story", "Lose Event" and "Lose
  /// PVC". Other modes log nothing.
  /// </summary>
  public static void LogLose(RaceMode mode, string stageId, string failType, string failVal)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Stage"] = stageId;
    eventParams["Lose Type"] = failType;
    eventParams["Lose Value"] = failVal;

    if (mode == RaceMode.STORY)
    {
      instance.LogEventWithParams("Lose Story", eventParams);
    }
    else if (mode == RaceMode.ACTIVITY)
    {
      instance.LogEventWithParams("Lose Event", eventParams);
    }
    else if (mode == RaceMode.PVP)
    {
      instance.LogEventWithParams("Lose PVC", eventParams);
    }
  }

  public static void LogPowerupTypeUsed(string type)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Type"] = type;
    instance.LogEventWithParams("Use Powerup Type", eventParams);
  }

  public static void LogPowerupComboUsed(int combe)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    // The combo number is formatted as at least two uppercase hex digits, so 10 logs "0A" and 255
    // logs "FF".
    eventParams["Combo"] = combe.ToString("X2");
    instance.LogEventWithParams("Use Powerup Combo", eventParams);
  }

  public static void LogInjection(string _playerId)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["PlayerId"] = _playerId;
    instance.LogEventWithParams("Injection", eventParams);
  }
  /////////////////////////////////////////////////////////////////////////////

  public static void LogClickUpgrade(PartsType type, string id, int level)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    // Part type and level are stored as the enum name and a decimal string, matching the race
    // helpers' format.
    eventParams["Type"] = System.Enum.GetName(typeof(PartsType), type);
    eventParams["Id"] = id;
    eventParams["Level"] = level.ToString();
    instance.LogEventWithParams("Click Upgrade", eventParams);
  }

  public static void LogSuccessUpgrade(PartsType type, string id, int level, int LevelAfter)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Type"] = System.Enum.GetName(typeof(PartsType), type);
    eventParams["Id"] = id;
    eventParams["Level"] = level.ToString();
    // Logs the level both before and after the upgrade, so the difference can be read from one
    // event.
    eventParams["Level After"] = LevelAfter.ToString();
    instance.LogEventWithParams("Success Upgrade", eventParams);
  }

  public static void LogFailUpgrade(PartsType type, string id, int level, string reason)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Type"] = System.Enum.GetName(typeof(PartsType), type);
    eventParams["Id"] = id;
    eventParams["Level"] = level.ToString();
    eventParams["Reason"] = reason;
    instance.LogEventWithParams("Fail Upgrade", eventParams);
  }

  /// <summary>
  /// The decompose and sell-parts helpers below each log only the page the action came from, under
  /// separate click and success event names.
  /// </summary>
  public static void LogClickDecomposed(string page)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Page"] = page;
    instance.LogEventWithParams("Click Decomposed", eventParams);
  }

  public static void LogSuccessDecomposed(string page)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Page"] = page;
    instance.LogEventWithParams("Success Decomposed", eventParams);
  }

  public static void LogClickSellParts(string page)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Page"] = page;
    instance.LogEventWithParams("Click Sell Parts", eventParams);
  }

  public static void LogSuccessSellParts(string page)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Page"] = page;
    instance.LogEventWithParams("Success Sell Parts", eventParams);
  }

  /// <summary>
  /// Mod slot type is stored by enum name, like the part type.
  /// </summary>
  public static void LogClickMod(PartsType type, string id, ModSlotType modtype, string subType, float val)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Type"] = System.Enum.GetName(typeof(PartsType), type);
    eventParams["Id"] = id;
    eventParams["Mod Type"] = System.Enum.GetName(typeof(ModSlotType), modtype);
    eventParams["Sub Type"] = subType;
    // float.ToString uses the current culture, so the decimal separator in "Value" can differ
    // between device locales.
    eventParams["Value"] = val.ToString();
    instance.LogEventWithParams("Click Mod", eventParams);
  }

  public static void LogSuccessMod(PartsType type, string id, ModSlotType modtype, string subType, float val, int count)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Type"] = System.Enum.GetName(typeof(PartsType), type);
    eventParams["Id"] = id;
    eventParams["Mod Type"] = System.Enum.GetName(typeof(ModSlotType), modtype);
    eventParams["Sub Type"] = subType;
    eventParams["Value"] = val.ToString();
    eventParams["Count"] = count.ToString();
    instance.LogEventWithParams("Success Mod", eventParams);
  }

  public static void LogFailMod(PartsType type, string id, string reason)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Type"] = System.Enum.GetName(typeof(PartsType), type);
    eventParams["Id"] = id;
    eventParams["Reason"] = reason;
    instance.LogEventWithParams("Fail Mod", eventParams);
  }

  public static void LogClickInventoryButton(string page)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Page"] = page;
    // Logs under the short event name "Invent. Btn". Any report that matches on event names has to
    // use this exact string.
    instance.LogEventWithParams("Invent. Btn", eventParams);
  }

  /// <summary>
  /// The material sale helpers log the item id and quantity as strings, under a click event and a
  /// success event.
  /// </summary>
  public static void LogSuccessSellMaterials(string id, int qty)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Id"] = id;
    eventParams["Qty"] = qty.ToString();
    instance.LogEventWithParams("Success Sell Materials", eventParams);
  }

  public static void LogClickSellMaterials(string id, int qty)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Id"] = id;
    eventParams["Qty"] = qty.ToString();
    instance.LogEventWithParams("Click Sell Materials", eventParams);
  }

  public static void LogClickEditCarBtn(string page, bool mainCar)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Page"] = page;
    eventParams["Main Car"] = mainCar.ToString();
    instance.LogEventWithParams("Edit Car Btn", eventParams);
  }

  /// <summary>
  /// Records the current car count next to the maximum as separate strings.
  /// </summary>
  public static void LogClickCreateCar(int numOfCar, int max)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Num Of Car"] = numOfCar.ToString();
    eventParams["Max"] = max.ToString();
    instance.LogEventWithParams("Create Car", eventParams);
  }

  public static void LogClickCurrencyCategory(int gems, int coins)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Gems"] = gems.ToString();
    eventParams["Coins"] = coins.ToString();
    instance.LogEventWithParams("Click Currency Category", eventParams);
  }

  /// <summary>
  /// The IAP and MyCard helpers share one parameter shape, package id and gem count, and differ
  /// only in event name.
  /// </summary>
  public static void LogClickIAPPackage(string packageId, int gems)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Package Id"] = packageId;
    eventParams["Gems"] = gems.ToString();
    instance.LogEventWithParams("Click IAP Package", eventParams);
  }

  public static void LogClickMyCardPackage(string packageId, int gems)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Package Id"] = packageId;
    eventParams["Gems"] = gems.ToString();
    instance.LogEventWithParams("Click MyCard Package", eventParams);
  }

  public static void LogIAPSuccess(string packageId, int gems)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Package Id"] = packageId;
    eventParams["Gems"] = gems.ToString();
    instance.LogEventWithParams("IAP Success", eventParams);
  }

  public static void LogMyCardPurchaseSuccess(string packageId, int gems)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Package Id"] = packageId;
    eventParams["Gems"] = gems.ToString();
    instance.LogEventWithParams("MyCard Purchase Success", eventParams);
  }

  /// <summary>
  /// Coin packages log both sides of the exchange, the gems spent and the coins received.
  /// </summary>
  public static void LogClickCoinsPackage(string packageId, int gems, int coins)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Package Id"] = packageId;
    eventParams["Gems"] = gems.ToString();
    eventParams["Coins"] = coins.ToString();
    instance.LogEventWithParams("Click Coins Package", eventParams);
  }

  public static void LogCoinsSuccess(string packageId, int gems, int coins)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Package Id"] = packageId;
    eventParams["Gems"] = gems.ToString();
    eventParams["Coins"] = coins.ToString();
    instance.LogEventWithParams("Coins Success", eventParams);
  }

  public static void LogClickItemPackage(string packageId, int coins)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Package Id"] = packageId;
    eventParams["Coins"] = coins.ToString();
    instance.LogEventWithParams("Click Item Package", eventParams);
  }

  public static void LogPurchaseItemSuccess(string packageId, int coins)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Package Id"] = packageId;
    eventParams["Coins"] = coins.ToString();
    instance.LogEventWithParams("Purchase Item Success", eventParams);
  }

  /// <summary>
  /// This is the only helper that uses the parameterless LogEvent, so the event carries no
  /// dictionary.
  /// </summary>
  public static void LogClickInventoryCategory()
  {
    instance.LogEvent("Click Inventory Category");
  }

  public static void LogClickInventoryExpan(string type)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Type"] = type;
    instance.LogEventWithParams("Invent. Expan. Click", eventParams);
  }

  public static void LogInventoryExpanSuccess(string type)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Type"] = type;
    instance.LogEventWithParams("Invent. Expan. Success", eventParams);
  }

  /// <summary>
  /// The second value is logged under the key "EventKay" exactly as spelled. Reports must match
  /// that key.
  /// </summary>
  public static void LogClickStaminaCategory(int lastStamina, int lastEventKay)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Stamina"] = lastStamina.ToString();
    eventParams["EventKay"] = lastEventKay.ToString();
    instance.LogEventWithParams("Click Stamina Category", eventParams);
  }

  /// <summary>
  /// current and max are logged with lowercase keys, unlike most helpers, which capitalize their
  /// keys.
  /// </summary>
  public static void LogClickStaminaRestore(string type, int current, int lastMax)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Type"] = type;
    eventParams["current"] = current.ToString();
    eventParams["max"] = lastMax.ToString();
    instance.LogEventWithParams("Click Stamina Restore", eventParams);
  }

  public static void LogStaminaRestoreSuccess(string type, int current, int lastMax)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Type"] = type;
    eventParams["current"] = current.ToString();
    eventParams["max"] = lastMax.ToString();
    instance.LogEventWithParams("Stamina Restore Success", eventParams);
  }

  /// <summary>
  /// The draw helpers pair an id with a gem amount, under click and success event names.
  /// </summary>
  public static void LogClickDraw(string id, int gems)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Id"] = id;
    eventParams["Gems"] = gems.ToString();
    instance.LogEventWithParams("Click Draw", eventParams);
  }

  public static void LogSuccessDraw(string id, int gems)
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams["Id"] = id;
    eventParams["Gems"] = gems.ToString();
    instance.LogEventWithParams("Success Draw", eventParams);
  }

  /// <summary>
  /// Called from Init right after the flag is set. Public callers can also log the version again at
  /// any time.
  /// </summary>
  public static void LogGameVersionCode()
  {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    eventParams.Add("Version", GlobalSettings.bundleVersion);
    instance.LogEventWithParams("Game Version", eventParams);
  }

  public static void LogRetryApi(string error , string desc)
  {
    // This local debug line prints even before Init, when the analytics event that follows would
    // be dropped.
    TwitchyDebug.Log("Retry API Request error:" + error + " desc:" + desc, Color.green, false);

    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    // Includes the bundle version, so retry events can be grouped by build without matching them
    // to the separate "Game Version" event.
    eventParams.Add("Version", GlobalSettings.bundleVersion);
    eventParams.Add("error", error);
    eventParams.Add("desc", desc);
    instance.LogEventWithParams("Retry API Request", eventParams);
  }

}
