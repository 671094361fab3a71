/*
 * Runs one popup stack for the UI. Popup prefabs are picked by the TYPE entry of a data
 * dictionary, cloned under the front view root, and then queued, swapped in for the current top
 * popup, or laid over it. Shown popups live in topPopup with index 0 as the topmost, while
 * popupQueue holds hidden popups waiting for that list to empty. A dim background panel is created
 * when the first popup of a session is queued, is moved to sit just beneath the topmost popup
 * whenever one is shown, and is destroyed once both lists are empty. deletePopup plays a popup's
 * leave animation, destroys it and then calls displayNextPopup, which raises the next shown popup,
 * pulls the next queued one, or ends the session.
 */
using System;
using System.Collections.Generic;
using Twitchy;
using UnityEngine;
using Localization = Twitchy.Localization;

public class PopupController : TwitchySingleton<PopupController>
{
    /// <summary>
    /// Serializable dictionary subclass mapping each popup type to the prefab that addPopup clones;
    /// a type missing from it makes addPopup return null.
    /// </summary>
    [Serializable]
    public class PopupTypeDictionary : Twitchy.Iterators.TwitchyPseudoSerializableDictionary<PopupPanel.PopupTypeEnum, PopupPanel> { }
    /// <summary>
    /// Serialized so the prefab mapping is saved, but hidden from the default inspector.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    protected PopupTypeDictionary popupTypeDict = new PopupTypeDictionary();
    /// <summary>
    /// Exposes the same dictionary instance that addPopup looks types up in, so changes made
    /// through it affect later popups.
    /// </summary>
    public PopupTypeDictionary PopupTypeDict
    {
        get
        {
            return popupTypeDict;
        }
    }
    /// <summary>
    /// Prefab that startPopupSession clones at the start of each popup session; the clone is kept
    /// in popupDimBackgroundPanel.
    /// </summary>
    [SerializeField]
    protected UIPanelView pfb_popupDimBackgroundPanel;
    /// <summary>
    /// Popups created but not yet shown, kept inactive; index 0 is displayed next once topPopup is
    /// empty.
    /// </summary>
    [SerializeField]
    protected List<PopupPanel> popupQueue = new List<PopupPanel>();
    /// <summary>
    /// Popups currently shown, topmost at index 0; displayPopup inserts at the front, so after an
    /// overlap the covered popup sits at index 1.
    /// </summary>
    [SerializeField]
    protected List<PopupPanel> topPopup = new List<PopupPanel>();
    /// <summary>
    /// Predefined popup data keyed by the upper-cased name of a PopupIDEnum value, read by addPopup
    /// when it is given no data.
    /// </summary>
    protected Dictionary<string, Dictionary<string, object>> popupsDatas;
    /// <summary>
    /// Non-null only while a session runs; endPopupSession and RemoveAllPopup clear it before the
    /// leave animation finishes, so a new session can start at once.
    /// </summary>
    protected UIPanelView popupDimBackgroundPanel;
    /// <summary>
    /// The popup returned by AddLoadingPopup, kept so repeat calls reuse it and RemoveLoadingPopup
    /// can find it; deletePopup and RemoveAllPopup clear it.
    /// </summary>
    private PopupPanel loadingPopup;
    /// <summary>
    /// Returns the current session's dim panel, or null when no session is running.
    /// </summary>
    public static UIPanelView GetDimBackground()
    {
        if (instance.popupDimBackgroundPanel != null)
        {
            return instance.popupDimBackgroundPanel;
        }
        else
        {
            return null;
        }
    }
    /// <summary>
    /// Returns index 0 of topPopup, the topmost shown popup, or null when nothing is displayed.
    /// </summary>
    public static PopupPanel GetCurrentTopPupup()
    {
        if (instance.topPopup.Count > 0)
        {
            return instance.topPopup[0];
        }
        else
        {
            return null;
        }
    }
    /// <summary>
    /// Searches from the topmost popup downward and returns the first one of the given type, or
    /// null.
    /// </summary>
    public static PopupPanel GetTopPupup(PopupPanel.PopupTypeEnum type)
    {
        for (int i = 0; i < instance.topPopup.Count; i++)
        {
            if (instance.topPopup[i].PopupType == type)
            {
                return instance.topPopup[i];
            }
        }
        return null;
    }
    /// <summary>
    /// Returns the earliest queued popup of the given type, which is the one that would be shown
    /// first.
    /// </summary>
    public static PopupPanel GetPupupInQueue(PopupPanel.PopupTypeEnum type)
    {
        for (int i = 0; i < instance.popupQueue.Count; i++)
        {
            if (instance.popupQueue[i].PopupType == type)
            {
                return instance.popupQueue[i];
            }
        }
        return null;
    }
    /// <summary>
    /// A session starts only when the queue goes from empty to one entry and no dim background
    /// exists; otherwise the popup waits until displayNextPopup reaches it after the shown popups
    /// are deleted.
    /// </summary>
    protected void addPopopToDisplayQueue(PopupPanel _popup)
    {
        popupQueue.Add(_popup);
        if (popupQueue.Count == 1)
        {
            if (popupDimBackgroundPanel != null)
            {
            }
            else
            {
                startPopupSession();
            }
        }
    }
    /// <summary>
    /// The replaced popup is hidden and put at the front of the queue rather than destroyed, but
    /// displayNextPopup pulls from the queue only once topPopup is empty, so it comes back after
    /// every popup still shown is closed. With nothing on screen the new popup is simply queued.
    /// </summary>
    protected void replaceTopPopop(PopupPanel _popup)
    {
        if (topPopup.Count > 0)
        {
            topPopup[0].gameObject.SetActive(false);
            popupQueue.Insert(0, topPopup[0]);
            topPopup.RemoveAt(0);
            displayPopup(_popup);
        }
        else
        {
            addPopopToDisplayQueue(_popup);
        }
    }
    /// <summary>
    /// Unlike replace, the covered popup stays active beneath the new one and is told through
    /// OnCovered; with nothing shown the new popup is queued instead.
    /// </summary>
    protected void overlapPopup(PopupPanel _popup)
    {
        if (topPopup.Count > 0)
        {
            topPopup[0].OnCovered();
            displayPopup(_popup);
        }
        else
        {
            addPopopToDisplayQueue(_popup);
        }
    }
    /// <summary>
    /// Expects a running session. The dim panel is moved to the end of its sibling list first and
    /// the popup after it, so the dim panel sits directly under the new popup and above everything
    /// else.
    /// </summary>
    protected void displayPopup(PopupPanel _popup)
    {
        popupDimBackgroundPanel.transform.SetAsLastSibling();
        _popup.transform.SetAsLastSibling();
        _popup.gameObject.SetActive(true);
        _popup.PlayViewEnterAnimation();
        topPopup.Insert(0, _popup);
    }
    /// <summary>
    /// Null input is ignored. The popup leaves topPopup right away, before its animation ends, so
    /// IsShowingPopup and GetCurrentTopPupup already skip it; it is destroyed and the next popup
    /// shown only after the leave animation.
    /// </summary>
    protected void deletePopup(PopupPanel _popup)
    {
        if (_popup == null) { return; }

        // Forgetting the loading popup here makes the next AddLoadingPopup create a new one
        // instead of returning this destroyed instance.
        if (loadingPopup != null && _popup == loadingPopup)
        {
            loadingPopup = null;
        }
        topPopup.Remove(_popup);
        _popup.PlayViewLeaveAnimation(() =>
        {
            {
                Destroy(_popup.gameObject);
                displayNextPopup();
            }
        });
    }
    /// <summary>
    /// Three outcomes in priority order: a popup still shown is raised back above the dim panel and
    /// told OnBackToTop; otherwise the first queued popup is shown; with both lists empty the
    /// session ends.
    /// </summary>
    protected void displayNextPopup()
    {
        if (topPopup.Count > 0)
        {
            popupDimBackgroundPanel.transform.SetAsLastSibling();
            topPopup[0].transform.SetAsLastSibling();
            topPopup[0].OnBackToTop();

            return;
        }

        if (popupQueue.Count == 0)
        {
            endPopupSession();
            return;
        }

        PopupPanel popup = popupQueue[0];
        popupQueue.RemoveAt(0);
        displayPopup(popup);
    }
    /// <summary>
    /// Passing false skips creating the dim panel, and the display steps then use whatever panel
    /// the field already holds.
    /// </summary>
    protected void startPopupSession(bool addDimBgPanel = true)
    {
        if (addDimBgPanel)
        {
            popupDimBackgroundPanel = (UIPanelView)Instantiate(pfb_popupDimBackgroundPanel);
            // The clone is parented under the front view root, and its scale, size delta and local
            // position are reset so its rect matches its anchors within that parent.
            popupDimBackgroundPanel.CacheTransform.SetParent(MainUIController.Instance.FrontViewRoot);
            popupDimBackgroundPanel.CacheTransform.localScale = Vector3.one;
            popupDimBackgroundPanel.CacheTransform.sizeDelta = Vector3.zero;
            popupDimBackgroundPanel.CacheTransform.localPosition = Vector3.zero;
            // Clicks on the dim area go to HandleOnClickDimBackground, which forwards them to the
            // topmost popup.
            popupDimBackgroundPanel.OnClickPanelButton += HandleOnClickDimBackground;
            popupDimBackgroundPanel.PlayViewEnterAnimation();
        }
        displayNextPopup();
    }
    /// <summary>
    /// Virtual so subclasses can change what a dim click does; by default only the topmost popup is
    /// told, and nothing happens when no popup is shown.
    /// </summary>
    protected virtual void HandleOnClickDimBackground(int btnIdx)
    {
        if (IsShowingPopup)
        {
            GetCurrentTopPupup().OnClickDimBackground();
        }
    }
    /// <summary>
    /// The panel is captured in a local and the field is cleared right after its leave animation
    /// starts, so a popup added during the animation can begin a new session with its own dim
    /// panel.
    /// </summary>
    protected void endPopupSession()
    {
        if (popupDimBackgroundPanel != null)
        {
            UIPanelView temp_popupDimBackgroundPanel = popupDimBackgroundPanel;
            popupDimBackgroundPanel.PlayViewLeaveAnimation(() =>
            {
                Destroy(temp_popupDimBackgroundPanel.gameObject);
                // Covers popups queued while the old panel was fading out: a new session starts
                // only if some are waiting and no newer dim panel was created meanwhile, which
                // avoids two panels.
                if (popupQueue.Count >= 1 && popupDimBackgroundPanel == null)
                {
                    startPopupSession();
                }
                else
                {
                }
            });
            popupDimBackgroundPanel = null;
        }
    }
    /// <summary>
    /// Returns the new popup even when it is only queued and still inactive, or null when its data
    /// or prefab type cannot be resolved.
    /// </summary>
    protected PopupPanel addPopup(PopupIDEnum _popupID, Dictionary<string, object> _popupData, PopupActionEnum action = PopupActionEnum.Queue)
    {
        if (_popupData == null)
        {
            // Reached only with null data; a key absent from popupsDatas throws from the
            // dictionary indexer, so the null check below catches only an entry stored as null.
            _popupData = popupsDatas[Util.GetName((Enum)_popupID).ToUpper()];
            if (_popupData == null)
            {
                return null;
            }
        }

        // TYPE must be a string naming a PopupTypeEnum value, such as the "Message" or "Confirm"
        // values the helpers below pass.
        PopupPanel.PopupTypeEnum type = Util.ParseTo<PopupPanel.PopupTypeEnum>((string)_popupData["TYPE"]);
        if (!PopupTypeDict.ContainsKey(type))
        {
            return null;
        }
        // The prefab registered for the type is cloned, given the same transform reset as the dim
        // panel, and then handed the full data dictionary.
        PopupPanel popup = (PopupPanel)Instantiate(PopupTypeDict[type]);
        popup.CacheTransform.SetParent(MainUIController.Instance.FrontViewRoot);
        popup.CacheTransform.localScale = Vector3.one;
        popup.CacheTransform.sizeDelta = Vector3.zero;
        popup.CacheTransform.localPosition = Vector3.zero;
        popup.PopupType = type;
        popup.setPopupData(_popupData);

        // Kept inactive until displayPopup activates it, so queued popups stay invisible.
        // onResponded is cleared, so handlers come only from callers that add them to the returned
        // popup, as the helpers below do.
        popup.gameObject.SetActive(false);
        popup.onResponded = null;

        // Any other action value leaves the popup created but neither queued nor shown.
        if (action == PopupActionEnum.Queue)
        {
            addPopopToDisplayQueue(popup);
        }
        else if (action == PopupActionEnum.Replace)
        {
            replaceTopPopop(popup);
        }
        else if (action == PopupActionEnum.Overlap)
        {
            overlapPopup(popup);
        }

        return popup;
    }
    /// <summary>
    /// Subscribed in Set. When other pages are moved forward, the dim panel and then the topmost
    /// popup are moved back to the end of their sibling lists so they stay in front; popups covered
    /// by an overlap are not moved.
    /// </summary>
    protected void handleOnStaticAndCoverPagesMovedForward()
    {
        if (popupDimBackgroundPanel == null)
        {
            return;
        }

        popupDimBackgroundPanel.transform.SetAsLastSibling();

        if (topPopup.Count > 0)
        {
            topPopup[0].transform.SetAsLastSibling();
        }
    }
    /// <summary>
    /// How addPopup places a new popup: Queue waits its turn, Replace hides and re-queues the
    /// current top, and Overlap stacks above the current top.
    /// </summary>
    public enum PopupActionEnum
    {
        Queue,
        Replace,
        Overlap,
    }
    /// <summary>
    /// IDs for predefined popups; the upper-cased name is the key into popupsDatas, and NONE is
    /// passed when the caller supplies the data itself.
    /// </summary>
    public enum PopupIDEnum
    {
        NONE,
        Ask,
        Tip,
        QUIT_GAME,
        DEV_SKIP_UPDATE,
    }
    /// <summary>
    /// The singleton is established before Set subscribes to page order changes.
    /// </summary>
    void Awake()
    {
        EstablishTwitchySingleton(this);
        Set();
    }
    /// <summary>
    /// Registers handleOnStaticAndCoverPagesMovedForward before the base setup runs.
    /// </summary>
    protected override void Set()
    {
        ChangePanelSubmission.OnStaticAndCoverPagesMovedForward += handleOnStaticAndCoverPagesMovedForward;
        base.Set();
    }
    /// <summary>
    /// Invokes the callback at once; nothing is loaded into popupsDatas here.
    /// </summary>
    public static void loadPopupsDatas(Action _callback)
    {
        _callback();
    }
    /// <summary>
    /// Passes null data, so the popup's data comes from popupsDatas by ID, and the popup is queued.
    /// </summary>
    public static PopupPanel AddPopup(PopupIDEnum popupID)
    {
        return instance.addPopup(popupID, null);
    }
    public static PopupPanel AddPopup(Dictionary<string, object> popupData, PopupActionEnum action = PopupActionEnum.Queue)
    {
        return instance.addPopup(PopupIDEnum.NONE, popupData, action);
    }
    /// <summary>
    /// Builds data that holds only TYPE, set to the enum's name, and queues the popup.
    /// </summary>
    public static PopupPanel AddPopup(PopupPanel.PopupTypeEnum _popupType)
    {
        return AddPopup(new Dictionary<string, object> { { "TYPE", Util.GetName(_popupType) } });
    }
    private static System.Action cachedAction;
    /// <summary>
    /// A loading popup that is still shown is reused. A new one is added with Overlap so it appears
    /// over any current popup at once, and NO_CANCEL is set in its data.
    /// </summary>
    public static PopupPanel AddLoadingPopup()
    {
        if (instance.loadingPopup != null && instance.loadingPopup.IsPanelShown)
        {
            return instance.loadingPopup;
        }

        Dictionary<string, object> loadingPopupData = new Dictionary<string, object>();
        loadingPopupData.Add("TYPE", "Loading");
        loadingPopupData.Add("NO_CANCEL", true);
        instance.loadingPopup = AddPopup(loadingPopupData, PopupActionEnum.Overlap);
        return instance.loadingPopup;
    }
    /// <summary>
    /// Does nothing unless the tracked loading popup is still shown; deletePopup then clears the
    /// reference.
    /// </summary>
    public static void RemoveLoadingPopup()
    {
        if (instance.loadingPopup != null && instance.loadingPopup.IsPanelShown)
        {
            DeletePopup(instance.loadingPopup);
        }
    }
    /// <summary>
    /// An empty okLabel leaves OK_LABEL out of the data, and DIM_BG_CANCEL is set on every message
    /// popup. onResponded is added after AddPopup because addPopup clears that event when it
    /// creates the popup.
    /// </summary>
    public static PopupPanel AddMessagePopup(string title, string msg, string okLabel = "", PopupActionEnum action = PopupActionEnum.Queue, System.Action<PopupPanel.ResponseEnum> onResponded = null)
    {
        Dictionary<string, object> colorOutMessagePopupData = new Dictionary<string, object>();
        colorOutMessagePopupData.Add("TYPE", "Message");
        colorOutMessagePopupData.Add("TITLE", title);
        colorOutMessagePopupData.Add("MSG", msg);
        if (!Util.IsNullOrEmpty(okLabel))
        {
            colorOutMessagePopupData.Add("OK_LABEL", okLabel);
        }
        colorOutMessagePopupData.Add("DIM_BG_CANCEL", true);
        PopupPanel popup = AddPopup(colorOutMessagePopupData, action);
        if (onResponded != null)
        {
            popup.onResponded += onResponded;
        }
        return popup;
    }
    /// <summary>
    /// YES and NO carry the button labels; by default they are the literal strings "YES" and "NO".
    /// </summary>
    public static PopupPanel AddConfirmPopup(string title = "", string msg = "", string positiveBtnName = "YES", string negativeBtnName = "NO", PopupActionEnum action = PopupActionEnum.Queue, System.Action<PopupPanel.ResponseEnum> onResponded = null)
    {
        PopupPanel popup = AddPopup(new Dictionary<string, object> { { "TYPE", "Confirm" }, { "TITLE", title }, { "MSG", msg }, { "YES", positiveBtnName }, { "NO", negativeBtnName } }, action);
        if (onResponded != null)
        {
            popup.onResponded += onResponded;
        }
        return popup;
    }
    public static PopupPanel AddTextInputPopup(string title, string msg, string positiveBtnName, string negativeBtnName, PopupActionEnum action = PopupActionEnum.Queue)
    {
        return AddPopup(new Dictionary<string, object> { { "TYPE", "TextInput" }, { "TITLE", title }, { "MSG", msg }, { "YES", positiveBtnName }, { "NO", negativeBtnName } }, action);
    }
    public static PopupPanel AddLoginPopup(string title, string msg, string positiveBtnName, string negativeBtnName)
    {
        return AddPopup(new Dictionary<string, object> { { "TYPE", "Login" }, { "TITLE", title }, { "MSG", msg }, { "YES", positiveBtnName }, { "NO", negativeBtnName } });
    }
    /// <summary>
    /// Joins the localized part names with the localized comma between entries and none after the
    /// last: for names A, B and C it builds A + comma + B + comma + C. The result fills the first
    /// placeholder of the MAINCAR_MISSING_PARTS text; an empty list gives an empty string.
    /// </summary>
    public static PopupPanel AddMissingPartsInMainCarPopup(List<string> missingPartList)
    {
        string missingPartStr = string.Empty;
        for (int i = 0; i < missingPartList.Count; i++)
        {
            missingPartStr += Localization.TwitchyDynamicLocalizer.Get(missingPartList[i]);
            if (i < missingPartList.Count - 1)
            {
                missingPartStr += Localization.TwitchyDynamicLocalizer.Get("LANGUAGE_COMMA");
            }
        }
        return AddConfirmPopup(string.Empty, string.Format(Localization.TwitchyDynamicLocalizer.Get("MAINCAR_MISSING_PARTS"), missingPartStr), Localization.TwitchyDynamicLocalizer.Get("REVERT_CAR"), Localization.TwitchyDynamicLocalizer.Get("BACK_MODIFY"));
    }
    /// <summary>
    /// Joins names the same way as AddMissingPartsInMainCarPopup, but each enum value's name is the
    /// localization key; the target's localized name fills placeholder {0} and the joined list
    /// fills {1}.
    /// </summary>
    public static PopupPanel AddUnablePartsInCarPopup(EditablePartTypeEnum target, List<EditablePartTypeEnum> unablePartList)
    {
        string unablePartListStr = string.Empty;
        for (int i = 0; i < unablePartList.Count; i++)
        {
            unablePartListStr += Localization.TwitchyDynamicLocalizer.Get(Util.GetName(unablePartList[i]));
            if (i < unablePartList.Count - 1)
            {
                unablePartListStr += Localization.TwitchyDynamicLocalizer.Get("LANGUAGE_COMMA");
            }
        }
        return AddConfirmPopup(string.Empty, string.Format(Localization.TwitchyDynamicLocalizer.Get("UNEQUIP_UNABLE_PARTS"), Localization.TwitchyDynamicLocalizer.Get(Util.GetName(target)), unablePartListStr), Localization.TwitchyDynamicLocalizer.Get("YES"), Localization.TwitchyDynamicLocalizer.Get("NO"));
    }
    /// <summary>
    /// Works like AddUnablePartsInCarPopup but uses the UNEQUIP_LINKED_PARTS text.
    /// </summary>
    public static PopupPanel AddUnequipLinkedPartsPopup(EditablePartTypeEnum target, List<EditablePartTypeEnum> linkedTypes)
    {
        string linkedTypesStr = string.Empty;
        for (int i = 0; i < linkedTypes.Count; i++)
        {
            linkedTypesStr += Localization.TwitchyDynamicLocalizer.Get(Util.GetName(linkedTypes[i]));
            if (i < linkedTypes.Count - 1)
            {
                linkedTypesStr += Localization.TwitchyDynamicLocalizer.Get("LANGUAGE_COMMA");
            }
        }
        return AddConfirmPopup(string.Empty, string.Format(Localization.TwitchyDynamicLocalizer.Get("UNEQUIP_LINKED_PARTS"), Localization.TwitchyDynamicLocalizer.Get(Util.GetName(target)), linkedTypesStr), Localization.TwitchyDynamicLocalizer.Get("YES"), Localization.TwitchyDynamicLocalizer.Get("NO"));
    }

    /// <summary>
    /// Each type's localized name gets a leading newline, so two types X and Y append "\nX\nY"
    /// after the INVENTORY_FULL text, one name per line.
    /// </summary>
    public static PopupPanel AddInventoryFullPopup(List<PartsType> fullType)
    {
        string str = string.Empty;
        foreach(var e in fullType)
        {
            str = str + "\n" + Localization.TwitchyDynamicLocalizer.Get(Util.GetName(e));
        }
        return AddConfirmPopup(string.Empty, Localization.TwitchyDynamicLocalizer.Get("INVENTORY_FULL") + str, Localization.TwitchyDynamicLocalizer.Get("EXPAND"), Localization.TwitchyDynamicLocalizer.Get("CANCEL"));
    }
    /// <summary>
    /// The "error" entry of _data serves as the localization key for the message; a missing entry
    /// throws from the indexer.
    /// </summary>
    public static PopupPanel AddErrorPopup(Dictionary<string, object> _data)
    {
        return AddMessagePopup(Localization.TwitchyDynamicLocalizer.Get("error"), Localization.TwitchyDynamicLocalizer.Get((string)_data["error"]));
    }
    /// <summary>
    /// Uses the same lookup as AddErrorPopup, but builds a retry/cancel confirm and adds it with
    /// Overlap so it shows over the current popup at once.
    /// </summary>
    public static PopupPanel AddErrorConfirmPopup(Dictionary<string, object> _data)
    {
        Debug.Log("AddErrorConfirmPopup");
        return AddConfirmPopup(Localization.TwitchyDynamicLocalizer.Get("error"), Localization.TwitchyDynamicLocalizer.Get((string)_data["error"]), Localization.TwitchyDynamicLocalizer.Get("retry"), Localization.TwitchyDynamicLocalizer.Get("cancel"), action: PopupActionEnum.Overlap);
    }
    /// <summary>
    /// Wraps reason as the MSG entry and forwards it with gotItems and callback to the dictionary
    /// overload.
    /// </summary>
    public static void AddItemPopup(List<object> gotItems, string reason, System.Action<ItemListPopup> callback, PopupActionEnum action = PopupActionEnum.Queue)
    {
        AddItemPopup(
            new Dictionary<string, object> { { "MSG", reason} },
            gotItems, callback);
    }
    /// <summary>
    /// Adds CONFIRM plus the NO and YES button labels next to the MSG entry before forwarding.
    /// </summary>
    public static void AddItemConfirmPopup(List<object> gotItems, string reason, string noString, string yesString,
        System.Action<ItemListPopup> callback, PopupActionEnum action = PopupActionEnum.Queue)
    {
        AddItemPopup(new Dictionary<string, object>
            {{ "MSG", reason }, { "CONFIRM", true }, { "NO", noString }, { "YES", yesString }}, gotItems, callback);
    }
    /// <summary>
    /// Adds TYPE to the caller's own dictionary, so baseData must not already hold a TYPE key,
    /// since Dictionary.Add throws on duplicates. The result is cast to ItemListPopup, so the Items
    /// type must map to that component.
    /// </summary>
    public static void AddItemPopup(Dictionary<string, object> baseData, List<object> gotItems, System.Action<ItemListPopup> callback, PopupActionEnum action = PopupActionEnum.Queue)
    {
        baseData.Add("TYPE", "Items");
        var popup = (ItemListPopup)AddPopup(baseData, action);
        // SetItems gets the item count and a filler called with an index and a cell; each gotItems
        // entry is a dictionary with a "type" string and usually a "qty".
        popup.SetItems(gotItems.Count, (idx, item) =>
        {
            var i =(Dictionary<string, object>)gotItems[idx];
            var tt = (string)i["type"];
            string id = string.Empty;
            if (i.ContainsKey("qty"))
            {
                id = i["qty"].ToString();
            }

            // The rank icon is cleared first and set again only in the part and material branches,
            // so only those cells show a grade.
            item.rank = null;

            // Currency and stamina kinds show their icon and the quantity prefixed by "x": qty 50
            // gives "x50", and with no qty the text is just "x".
            if (tt == "coins")
            {
                item.icon = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.coins);
                item.Text = "x" + id;
            }
            else if (tt == "gems")
            {
                item.icon = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.gems);
                item.Text = "x" + id;
            }
            else if (tt == "giftPoints" || tt == "giftpoints")
            {
                // Both spellings of the gift point type map to the same icon.
                item.icon = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.giftpoints);
                item.Text = "x" + id;
            }
            else if (tt == "Stamina")
            {
                item.icon = UIResourceManager.GetStaminaIcon(StaminaType.Stamina);
                item.Text = "x" + id;
            }
            else if (tt == "EventKey")
            {
                item.icon = UIResourceManager.GetStaminaIcon(StaminaType.EventKey);
                item.Text = "x" + id;
            }
            else if (tt == "PVCTicket")
            {
                item.icon = UIResourceManager.GetStaminaIcon(StaminaType.PVCTicket);
                item.Text = "x" + id;
            }
            else if(tt == "part" || tt == "frag")
            {
                // The part ID comes from "id" when present, otherwise from partId inside the
                // nested "data" dictionary.
                string pid = string.Empty;
                if (i.ContainsKey("id"))
                {
                    pid = i["id"].ToString();
                }
                else
                {
                    var cardata = (Dictionary<string, object>)i["data"];
                    pid = cardata["partId"].ToString();
                }
                
                if(i.ContainsKey("qty"))
                {
                    item.Text = "x" + i["qty"].ToString();
                }
                var pdata = GameDataManager.PartsDataManager.GetPartsDict(pid);
                // The icon uses the part's modelId when its data has one, otherwise the part ID
                // itself.
                var modelId = pid;
                if(pdata.ContainsKey("modelId"))
                {
                    modelId = (string)pdata["modelId"];
                }
                var ty = PartsDataManager.GetPartsTypeByPartId(pid);
                UIResourceManager.SetPartIcon(modelId, item.IconImage, ty);
                // The entry's type string, "part" or "frag", is parsed into the cell's item type.
                item.Type = Util.ParseTo<PartItemCell.ItemType>(tt);
                int g = Convert.ToInt32(pdata["grade"]);
                item.rank = UIResourceManager.GetGradeIcon((GradeStar)g);
                // Body parts also get their color tint on the main image and a sticker icon drawn
                // on the cover image.
                if(ty == PartsType.body)
                {
                    string s = pdata["sticker"].ToString();
                    int c = Convert.ToInt32(pdata["color"]);
                    item.IconImage.color = Util.IntToColor(c);
                    UIResourceManager.SetPartIcon(s, item.IconCoverImg, ty);
                }
            }else if(tt == "mat")
            {
                // Materials need both "id" and "qty"; the grade comes from the material data.
                item.Type = PartItemCell.ItemType.mat;
                id = (string)i["id"];
                var maxData = GameDataManager.PartsDataManager.GetMaterialData(id);
                var gr = Convert.ToInt32(maxData["grade"]);
                item.rank = UIResourceManager.GetGradeIcon((GradeStar)gr);
                UIResourceManager.SetMaterialIcon(id, item.IconImage);
                item.Text = "x" + i["qty"].ToString();
            }else if(tt == "draw")
            {
                // Draw and drawticket entries show the bare quantity with no "x" prefix.
                UIResourceManager.SetDrawTicketIcon((string)i["id"], item.IconImage);
                item.Text = i["qty"].ToString();
            }else if (tt == "drawticket")
            {
                UIResourceManager.SetDrawTicketIcon((string)i["id"], item.IconImage);
                item.Text = i["qty"].ToString();
            }

            // The callback receives the popup when the filler runs for the last index; with an
            // empty list that index is -1, which no call matches.
            if(idx == gotItems.Count - 1)
            {
                callback(popup);
            }
            // Returns true for every index, including types that match no branch, which leaves
            // those cells with only their rank cleared.
            return true;
        });
    }

    /// <summary>
    /// Shows a loading popup and fetches team info for the player's teamId, which is empty when
    /// absent. If no friend mode is given, it also asks the social manager for one by friendCode.
    /// The loading popup is deleted before the info popup is added, so it has already left topPopup
    /// and the Replace action does not push it into the queue.
    /// </summary>
    public static void AddPlayerInfoPopup(Dictionary<string, object> targetPlayerInfo, bool race = true, string firendMode = "",
                                          System.Action<int> popupButtonCallback = null, System.Action<PopupPanel.ResponseEnum> onResponded = null, System.Action<PopupPanel> popupCallback = null)
    {
        AddLoadingPopup();
        string teamId = string.Empty;
        if (targetPlayerInfo.ContainsKey("teamId"))
        {
            teamId = targetPlayerInfo["teamId"].ToString();
        }
        TeamManager.GetTeamInfo(teamId, (success, teamInfo) => {
            if (Util.IsNullOrEmpty(firendMode))
            {
                string friendCode = string.Empty;
                if (targetPlayerInfo.ContainsKey("friendCode"))
                {
                    friendCode = (string)targetPlayerInfo["friendCode"];
                }
                GameDataManager.SocialManager.CheckFirendMode(friendCode, (mode) => {
                    RemoveLoadingPopup();
                    var popup = AddPlayerInfoPopup(targetPlayerInfo, teamInfo, race, mode, popupButtonCallback, onResponded);
                    if (popupCallback != null) { popupCallback(popup); }
                });
            }
            else
            {
                RemoveLoadingPopup();
                var popup = AddPlayerInfoPopup(targetPlayerInfo, teamInfo, race, firendMode, popupButtonCallback, onResponded);
                if (popupCallback != null) { popupCallback(popup); }
            }
        });
    }

    /// <summary>
    /// Builds the PlayerInfo data from the target's info, its car, the local player's main car for
    /// comparison and the friend mode; NO_RACE is added only when race is false.
    /// </summary>
    public static PlayerInfoPopup AddPlayerInfoPopup(Dictionary<string, object> targetPlayerInfo, Dictionary<string, object> teamInfo, bool race = true, string firendMode = "",
                                          System.Action<int> popupButtonCallback = null, System.Action<PopupPanel.ResponseEnum> onResponded = null)
    {
        Dictionary<string, object> infoPopupData = new Dictionary<string, object>();
        infoPopupData.Add("TYPE", "PlayerInfo");
        infoPopupData.Add("INFO_DATA", targetPlayerInfo);

        // targetPlayerInfo must hold a "car" dictionary, which is turned into RaceCarData for both
        // the popup and the model car.
        RaceCarData targetRaceCarData = GameDataManager.PartsDataManager.GetRaceCarData((Dictionary<string, object>)targetPlayerInfo["car"]);
        infoPopupData.Add("CAR_DATA", targetRaceCarData);

        RaceCarData compareCarData = GameDataManager.PlayerDataManager.GetMainRaceCarData();
        infoPopupData.Add("COMPATE_DATA", compareCarData);

        infoPopupData.Add("MODE", firendMode);

        if (!race)
        {
            infoPopupData.Add("NO_RACE", true);
        }

        string teamId = string.Empty;
        // With team info present, its teamId decides whether an emblem is loaded; without it
        // teamId stays empty.
        if(teamInfo != null)
        {
            infoPopupData.Add("TEAM_INFO", teamInfo);
            teamId = (string)teamInfo["teamId"];
            
        }
        
        // The shared custom model car is set up at once with no emblem, or only after the team
        // emblem material loads, so with a team the popup may be added before the car is ready.
        if(Util.IsNullOrEmpty(teamId))
        {
            CarRoomController.Instance.CustomModelCar.SetEmblem(null);
            CarManager.SetupRaceCar(CarRoomController.Instance.CustomModelCar, targetRaceCarData);
        }
        else
        {
            EmblemManager.LoadEmblemMaterial(teamId, (Dictionary<string, object>)teamInfo["emblem"], mat => {
                CarRoomController.Instance.CustomModelCar.SetEmblem(mat);
                CarManager.SetupRaceCar(CarRoomController.Instance.CustomModelCar, targetRaceCarData);
            });
        }

        // Uses Replace, so a popup already shown is hidden and re-queued until topPopup empties
        // again.
        PlayerInfoPopup infoPopup = (PlayerInfoPopup)AddPopup(infoPopupData, PopupActionEnum.Replace);
        if (popupButtonCallback != null)
        {
            // Assignment replaces any existing button handler, while onResponded below is added
            // to.
            infoPopup.OnClickPanelButton = popupButtonCallback;
        }
        if (onResponded != null)
        {
            infoPopup.onResponded += onResponded;
        }

        return infoPopup;
    }

    /// <summary>
    /// Static entry point to deletePopup on the singleton.
    /// </summary>
    public static void DeletePopup(PopupPanel _popup)
    {
        instance.deletePopup(_popup);
    }
    public static void RemovePopup(PopupPanel.PopupTypeEnum _type)
    {
    }
    /// <summary>
    /// Deletes only the topmost popup; deletePopup shows the next one after its leave animation.
    /// </summary>
    public static void RemoveTopPopup()
    {
        if (IsShowingPopup)
        {
            DeletePopup(instance.topPopup[0]);
        }
    }
    /// <summary>
    /// Tears everything down without calling displayNextPopup. Shown popups leave the list at once
    /// and are destroyed after their leave animations, queued popups are destroyed immediately, and
    /// the dim panel fades out with the field cleared so a later popup starts a new session.
    /// </summary>
    public static void RemoveAllPopup()
    {
        instance.loadingPopup = null;

        while (instance.topPopup.Count != 0)
        {
            PopupPanel _popup = instance.topPopup[0];
            if (_popup != null)
            {
                _popup.PlayViewLeaveAnimation(() =>
                {
                    Destroy(_popup.gameObject);
                });
            }
            instance.topPopup.RemoveAt(0);
        }

        while (instance.popupQueue.Count != 0)
        {
            PopupPanel _popup = instance.popupQueue[0];
            if (_popup != null)
            {
                Destroy(_popup.gameObject);
            }
            instance.popupQueue.RemoveAt(0);
        }

        if (instance.popupDimBackgroundPanel == null)
        {
            return;
        }

        UIPanelView temp_popupDimBackgroundPanel = instance.popupDimBackgroundPanel;
        instance.popupDimBackgroundPanel.PlayViewLeaveAnimation(() =>
        {
            Destroy(temp_popupDimBackgroundPanel.gameObject);
        });
        instance.popupDimBackgroundPanel = null;
    }
    /// <summary>
    /// True while any popup is in topPopup; a popup that is animating out after deletion no longer
    /// counts.
    /// </summary>
    public static bool IsShowingPopup
    {
        get
        {
            return instance.topPopup.Count > 0;
        }
    }
}
