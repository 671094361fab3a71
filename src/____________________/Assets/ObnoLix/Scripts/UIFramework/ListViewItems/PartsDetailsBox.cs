/*
 * Fills a part-details panel from a PartsData object and forwards its button clicks to listeners
 * set from outside. SetData is the entry point. It stores the part, fills the name, level,
 * experience bar and grade icon, then builds attribute rows through one of the two setAttributes
 * overloads and the three mod-slot buttons through setModSlot. Attribute and mod-slot rows are
 * instantiated from prefabs, and the old rows are destroyed on each refresh. Menu-button listeners
 * are attached in OnEnable and stripped in OnDisable. Mod-slot clicks either raise the Mod menu
 * index or toggle a ModDisplayPanel for the clicked slot, tracked by displayModIdx.
 */
using System;
using System.Collections.Generic;
using Twitchy;
using Twitchy.Localization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Several serialized references are dereferenced with no null check: txt_name, every menuButtons
/// element, lockSign, pfbInternal_attribute, attributeContainer, prefab_modSlotButton and
/// modSlotContainer, plus expBarsIndicator whenever expBar is assigned. These must be wired in the
/// inspector before SetData or the lifecycle callbacks run.
/// </summary>
public class PartsDetailsBox : MonoBehaviour
{
    /// <summary>
    /// Each value is both an index into menuButtons and the integer that onClickMenuButton
    /// receives. The inspector order of menuButtons must match this numbering, or clicks and
    /// SetButtonInteractable calls reach the wrong button.
    /// </summary>
    public enum MenuBtnIdx
    {
        Upgrade = 0,
        Mod = 1,
        Sell = 2,
        Decompose = 3,
        ShellEdit = 4,
    }
    /// <summary>
    /// Raised by OnClickCloseButton only when a handler is assigned, so leaving it null is allowed.
    /// </summary>
    public Action onClickCloseButton;
    /// <summary>
    /// Receives the clicked menu button's index, which matches a MenuBtnIdx value.
    /// HandleOnClickModSlot also raises it with 1 (Mod) when an empty or unmodified slot is
    /// clicked.
    /// </summary>
    public Action<int> onClickMenuButton;
    /// <summary>
    /// Overwritten by SetData. HandleOnClickModSlot reads its modSlots array by button index, so it
    /// must be the part whose slots the current buttons were built from.
    /// </summary>
    [SerializeField] protected PartsData partData;
    [SerializeField] private Text txt_name;
    [SerializeField] private Text levelText;
    [SerializeField] private Slider expBar;
    [SerializeField] private Text expBarsIndicator;
    /// <summary>
    /// Indexed directly by MenuBtnIdx casts. An array shorter than the highest index used makes
    /// GetButton and SetButtonInteractable throw IndexOutOfRangeException.
    /// </summary>
    [SerializeField] private Button[] menuButtons;
    [SerializeField] private Image partStars;
    [SerializeField] private UIHighlighter lockSign;
    [SerializeField] protected TwitchyGeneralInterface pfbInternal_attribute;
    [SerializeField] protected Transform attributeContainer;
    [SerializeField] protected IndexButton prefab_modSlotButton;
    [SerializeField] protected Transform modSlotContainer;
    /// <summary>
    /// Besides showing a single mod's details, this field gates mod-slot construction. When it is
    /// null, SetData skips setModSlot entirely, and the Mod menu button's interactable state is
    /// left as it was.
    /// </summary>
    [SerializeField] private ModDisplayPanel modDisplayPanel;
    /// <summary>
    /// Read twice: once when setModSlot builds the buttons, and again on every slot click in
    /// HandleOnClickModSlot.
    /// </summary>
    [SerializeField] private bool disableModButton;

    /// <summary>
    /// Slot index whose details are currently shown in modDisplayPanel. A value of -1 means the
    /// panel is hidden. Clicking the same index again uses this to toggle the panel off.
    /// </summary>
    private int displayModIdx = -1;
    /// <summary>
    /// Owns the attribute rows instantiated by buildAttribute. They are destroyed and the list
    /// emptied at the start of each rebuild, so rows never accumulate across SetData calls.
    /// </summary>
    private List<TwitchyGeneralInterface> attributeList = new List<TwitchyGeneralInterface>();
    /// <summary>
    /// Owns the mod-slot buttons created by setModSlot. It is cleared the same way, so the
    /// container holds the three current buttons after each refresh.
    /// </summary>
    private List<IndexButton> modIndexButtons = new List<IndexButton>();

    /// <summary>
    /// Returns the localized text currently in the name label, not the raw partsId. It reflects
    /// whatever the last SetData call displayed.
    /// </summary>
    public string PartName
    {
        get
        {
            return txt_name.text;
        }
    }
    /// <summary>
    /// Changing this after SetData does not rebuild the slot buttons. Buttons already hooked to
    /// HandleOnClickModSlot stay clickable but return early once it is true. Buttons built while it
    /// was true stay non-interactable until the next SetData.
    /// </summary>
    public bool DisableModButton
    {
        get
        {
            return disableModButton;
        }
        set
        {
            disableModButton = value;
        }
    }
    /// <summary>
    /// Casts the enum to an int and indexes menuButtons without a bounds or null check.
    /// </summary>
    public Button GetButton(MenuBtnIdx btnIdx)
    {
        return menuButtons[(int)btnIdx];
    }
    /// <summary>
    /// Listeners are added on every enable and removed in OnDisable. This pairing keeps each button
    /// with a single forwarding listener across repeated enable/disable cycles.
    /// </summary>
    private void OnEnable()
    {
        if (menuButtons != null && menuButtons.Length > 0)
        {
            for (int i = 0; i < menuButtons.Length; i++)
            {
                // Copies the loop counter into a fresh local for each iteration. Each lambda then
                // captures its own index rather than the shared loop variable, which would hold
                // menuButtons.Length after the loop ends.
                int idx = i;
                menuButtons[i].onClick.AddListener(() => 
                { 
                    OnClickMenuButton(idx); 
                });
            }
        }
    }
    /// <summary>
    /// Undoes the OnEnable subscriptions so that the next OnEnable does not stack a second listener
    /// on each button.
    /// </summary>
    private void OnDisable()
    {
        if (menuButtons != null && menuButtons.Length > 0)
        {
            foreach (Button btn in menuButtons)
            {
                // RemoveAllListeners clears every listener added at runtime through AddListener,
                // including any that other scripts attached to these buttons. Listeners set up in
                // the inspector are not removed.
                btn.onClick.RemoveAllListeners();
            }
        }
    }
    /// <summary>
    /// Forwards the button index unchanged. With no subscriber, the click is silently ignored.
    /// </summary>
    private void OnClickMenuButton(int idx)
    {
        if (onClickMenuButton != null)
            onClickMenuButton(idx);
    }
    /// <summary>
    /// Same null-guarded forwarding pattern as OnClickMenuButton, but for the close action.
    /// </summary>
    private void OnClickCloseButton()
    {
        if (onClickCloseButton != null)
            onClickCloseButton();
    }
    /// <summary>
    /// Handles clicks from the mod-slot buttons built by setModSlot. An empty slot or an unmodified
    /// slot raises menu index 1 so the outside can open modding. A modified slot toggles the detail
    /// panel: clicking the shown slot hides it, and clicking another slot switches the panel to
    /// that slot.
    /// </summary>
    private void HandleOnClickModSlot(int idx)
    {
        // Runtime guard that complements the build-time check in setModSlot. Buttons hooked up
        // earlier do nothing once DisableModButton is set.
        if (disableModButton)
            return;
        // Indexes partData.modSlots with the button index. This relies on partData being the part
        // these buttons were built from, and on idx being below modSlots.Length. setModSlot only
        // hooks buttons whose index is below that length.
        if (partData.modSlots[idx].type == ModSlotType.none)
        {
            if (onClickMenuButton != null)
                onClickMenuButton(1);
        }
        else if (partData.modSlots[idx].subType == "NONE")
        {
            if (onClickMenuButton != null)
                onClickMenuButton(1);
        }
        else if (displayModIdx == idx)
        {
            displayModIdx = -1;
            modDisplayPanel.gameObject.SetActive(false);
        }
        else
        {
            displayModIdx = idx;
            modDisplayPanel.gameObject.SetActive(true);
            modDisplayPanel.SetupModData(partData.modSlots[idx], true);
        }
    }
    /// <summary>
    /// Hides the detail panel and resets the toggle state. The next click on any modified slot then
    /// opens it again instead of closing it.
    /// </summary>
    public void HideModDetail()
    {
        displayModIdx = -1;
        modDisplayPanel.gameObject.SetActive(false);
    }
    /// <summary>
    /// Refreshes every visual from the given part. When _comparePartData is non-null, each numeric
    /// attribute is marked against it through AddCompareString. Otherwise the values are shown
    /// plain. Mod-slot buttons are rebuilt only when modDisplayPanel is assigned.
    /// </summary>
    public void SetData(string partsName, PartsData _partData, PartsData _comparePartData = null)
    {
        partData = _partData;
        // The part's partsId is used as the localization key for the displayed name.
        txt_name.text = TwitchyDynamicLocalizer.Get(_partData.partsId);
        if (levelText != null)
        {
            // Any level at or above maxLevel counts as capped, so a level of 10 with a maxLevel of
            // 10 (or higher) shows the localized "MAX" text.
            if (partData.level >= partData.maxLevel)
            {
                levelText.text = TwitchyDynamicLocalizer.Get("MAX");
                // The Upgrade button is disabled only inside this expBar check. Without an exp
                // bar, the Upgrade button's interactable state is not changed here.
                if (expBar != null)
                {
                    expBar.gameObject.SetActive(false);
                    SetButtonInteractable(MenuBtnIdx.Upgrade, false);
                }
            }
            else
            {
                // Concatenating with string.Empty converts the integer level to text, so a level
                // of 7 shows as "7".
                levelText.text = string.Empty + _partData.level;
                if (expBar != null)
                {
                    expBar.gameObject.SetActive(true);
                    // Both operands are cast to float so the division keeps its fraction. For
                    // example, 30 / 120 gives 0.25 on the slider, where integer division would
                    // give 0. A maxExp of 0 gives infinity or NaN instead of throwing.
                    float _barValue = (float)_partData.currentExp / (float)_partData.maxExp;
                    expBar.value = _barValue;
                    // Shows the raw counts, for example "30/120". It is set only when expBar
                    // exists, since this label is reached only inside that check.
                    expBarsIndicator.text = _partData.currentExp + "/" + _partData.maxExp;
                    SetButtonInteractable(MenuBtnIdx.Upgrade, true);
                }
            }
        }
        if (partStars != null)
        {
            // The integer grade is cast to the GradeStar enum to look up its icon. The image is
            // re-enabled in case it was hidden earlier.
            partStars.sprite = UIResourceManager.GetGradeIcon((GradeStar)_partData.grade);
            partStars.enabled = true;
        }
        // The overload is chosen by whether a comparison part was supplied. The comparison
        // overload casts it to the same concrete type as _partData.
        if (_comparePartData != null)
        {
            setAttributes(_partData, _comparePartData);
        }
        else
        {
            setAttributes(_partData);
        }
        // setModSlot receives the raw modSlots array, which may be null. It handles null by
        // showing three "no slot" buttons and disabling the Mod menu button.
        if (modDisplayPanel != null)
        {
            setModSlot(_partData.modSlots);
        }
    }
    /// <summary>
    /// Maps the lock flag to a sprite index on the highlighter: 1 when locked, 0 when unlocked.
    /// </summary>
    public void LockParts(bool isLock)
    {
        lockSign.SetSpriteHighlight(isLock ? 1 : 0);
    }
    
    /// <summary>
    /// Locking disables both the Sell and Decompose buttons, and unlocking re-enables both. The
    /// other menu buttons are not touched.
    /// </summary>
    public void LockSellAndDecom(bool isLock)
    {
        SetButtonInteractable(MenuBtnIdx.Sell, !isLock);
        SetButtonInteractable(MenuBtnIdx.Decompose, !isLock);
    }
    /// <summary>
    /// Skips silently when menuButtons is null or empty, but does not check that idx is within the
    /// array.
    /// </summary>
    public void SetButtonInteractable(MenuBtnIdx idx, bool _isShow)
    {
        if (menuButtons != null && menuButtons.Length > 0)
        {
            menuButtons[(int)idx].interactable = _isShow;
        }
    }
    /// <summary>
    /// Replaces every attribute row with one row per dictionary entry. The key is used as a
    /// localization key for the label, and the value is shown as-is. Rows appear in the
    /// dictionary's enumeration order. Both setAttributes overloads end here.
    /// </summary>
    protected void buildAttribute(Dictionary<string, string> attributeData)
    {
        // Removes from the front until the list is empty. Unity's Destroy defers the actual
        // destruction to the end of the frame, so old rows still exist in the container for the
        // rest of this frame.
        while (attributeList.Count > 0)
        {
            Destroy(attributeList[0].gameObject);
            attributeList.RemoveAt(0);
        }
        foreach (var pair in attributeData)
        {
            // Each row is a fresh copy of pfbInternal_attribute. Its txts array must hold at least
            // two Text entries: label at index 0, value at index 1.
            TwitchyGeneralInterface _attr = Instantiate(pfbInternal_attribute);
            _attr.txts[0].text = TwitchyDynamicLocalizer.Get(pair.Key);
            _attr.txts[1].text = pair.Value;
            _attr.gameObject.SetActive(true);
            // Renaming each row with its key plus "_Attribute" makes the rows identifiable in the
            // hierarchy, for example "WEIGHT_Attribute".
            _attr.gameObject.name = pair.Key + "_Attribute";
            // Passing false keeps the prefab's local position, rotation and scale under the
            // container instead of preserving world-space values.
            _attr.transform.SetParent(attributeContainer, false);
            attributeList.Add(_attr);
        }
    }
    /// <summary>
    /// Always builds exactly three slot buttons. For example, with two slots, buttons 0 and 1
    /// reflect those slots and button 2 is a gray, non-interactable "NO_MOD_SLOT" entry. A null
    /// array also enables or disables the Mod menu button: disabled when null, enabled otherwise.
    /// </summary>
    private void setModSlot(ModSlotData[] modSlots)
    {
        // Same front-removal teardown as buildAttribute. Destroy is deferred, so the old buttons
        // disappear only at the end of the frame.
        while (modIndexButtons.Count > 0)
        {
            Destroy(modIndexButtons[0].gameObject);
            modIndexButtons.RemoveAt(0);
        }
        int slotCount = 0;
        // A null array leaves slotCount at 0, so all three buttons take the "no slot" path. An
        // empty array also gives 0 but keeps the Mod menu button enabled.
        if (modSlots == null)
        {
            SetButtonInteractable(MenuBtnIdx.Mod, false);
        }
        else
        {
            slotCount = modSlots.Length;
            SetButtonInteractable(MenuBtnIdx.Mod, true);
        }
        // The count of three is fixed. Slots beyond index 2 in a longer array get no button.
        for (int i = 0; i < 3; i++)
        {
            IndexButton indexButton = Instantiate(prefab_modSlotButton);
            indexButton.Index = i;
            // Only real slots receive the click handler. Their index matches the modSlots element,
            // which HandleOnClickModSlot later reads.
            if (i < slotCount)
            {
                // When disabled at build time, the button is made non-interactable and no handler
                // is attached. Otherwise the handler is attached and the button's interactable
                // state is left as the prefab sets it.
                if (disableModButton)
                    indexButton.TargetButton.interactable = false;
                else 
                    indexButton.onClickButton = HandleOnClickModSlot;
                // A slot of type none shows the localized "NOT_MODIFIED" text on a white
                // background.
                if (modSlots[i].type == ModSlotType.none)
                {
                    indexButton.ButtonName.text = TwitchyDynamicLocalizer.Get("NOT_MODIFIED");
                    indexButton.ButtonBG.color = Color.white;
                }
                else
                {
                    // Each known slot type has two colors: the _N variant when subType is "NONE"
                    // and the normal one otherwise. A slot type outside spd, sta and fun keeps the
                    // prefab's background color.
                    if (modSlots[i].type == ModSlotType.spd)
                    {
                        indexButton.ButtonBG.color = modSlots[i].subType == "NONE" ? GameStaticSettings.UIStatics.DISPLAY_SPEED_COLOR_N : GameStaticSettings.UIStatics.DISPLAY_SPEED_COLOR;
                    }
                    else if (modSlots[i].type == ModSlotType.sta)
                    {
                        indexButton.ButtonBG.color = modSlots[i].subType == "NONE" ? GameStaticSettings.UIStatics.DISPLAY_STABILITY_COLOR_N : GameStaticSettings.UIStatics.DISPLAY_STABILITY_COLOR;
                    }
                    else if (modSlots[i].type == ModSlotType.fun)
                    {
                        indexButton.ButtonBG.color = modSlots[i].subType == "NONE" ? GameStaticSettings.UIStatics.DISPLAY_FUNCTION_COLOR_N : GameStaticSettings.UIStatics.DISPLAY_FUNCTION_COLOR;
                    }
                    // The label shows "NOT_MODIFIED" for an unmodified typed slot. Otherwise the
                    // subType string is used as the localization key for the mod's name.
                    if (modSlots[i].subType == "NONE")
                    {
                        indexButton.ButtonName.text = TwitchyDynamicLocalizer.Get("NOT_MODIFIED");
                    }
                    else
                    {
                        indexButton.ButtonName.text = TwitchyDynamicLocalizer.Get(modSlots[i].subType);
                    }
                }
            }
            else
            {
                // Padding buttons past slotCount get no handler and are made non-interactable, so
                // they can never raise a click.
                indexButton.TargetButton.interactable = false;
                indexButton.ButtonName.text = TwitchyDynamicLocalizer.Get("NO_MOD_SLOT");
                indexButton.ButtonBG.color = Color.gray;
            }
            // Parented with local values kept, then activated. The prefab may be inactive, and the
            // clone is shown only after it is fully configured.
            indexButton.transform.SetParent(modSlotContainer, false);
            indexButton.gameObject.SetActive(true);
            modIndexButtons.Add(indexButton);
        }
    }
    /// <summary>
    /// Wraps the already formatted value in one of two format strings, chosen by the sign of diff.
    /// The sign convention is displayed part minus comparison part. For example, a weight of 12.5
    /// against 12.0 gives 0.5 and uses the positive format. The formats must contain a {0}
    /// placeholder for str to appear.
    /// </summary>
    private string AddCompareString(float diff, string str)
    {
        // Exact float equality: any nonzero difference is marked, even one hidden by rounding. For
        // example, 12.504 against 12.501 shows "12.5" on both parts but still gets the positive
        // marker.
        if (diff == 0)
        {
            return str;
        }
        if (diff < 0)
        {
            return string.Format(GameStaticSettings.UIStatics.VALUE_CHANGE_FORMAT_NEGATIVE, str);
        }
        return string.Format(GameStaticSettings.UIStatics.VALUE_CHANGE_FORMAT_POSITIVE, str);
    }
    /// <summary>
    /// Computes each stat of _partData and of _comparePartData with their mods applied, then
    /// formats the displayed part's values with comparison markers. Each branch requires the
    /// comparison part to be the same concrete type as _partData, because the explicit cast throws
    /// InvalidCastException otherwise. A part matching no branch yields an empty dictionary, which
    /// clears all rows.
    /// </summary>
    protected void setAttributes(PartsData _partData, PartsData _comparePartData)
    {
        Dictionary<string, string> attributeData = new Dictionary<string, string>();
        // Branches are tested in order with "is". A type deriving from two listed classes would
        // take the first matching branch.
        if (_partData is BodyData)
        {
            BodyData bodyData = (BodyData)_partData;
            float frontalArea = bodyData.frontalArea;
            float shapeCoefficient = bodyData.shapeCoefficient;
            float weight = bodyData.weight;
            if (_partData.modSlots != null)
            {
                foreach (ModSlotData modSlot in _partData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.frontalArea)
                            {
                                // Base mods add their value directly. Other value types add a
                                // percentage of the part's unmodified field, not the running
                                // total, so percentages stack additively regardless of order.
                                // Example: weight 10 with +2 Base and +10 percent gives 10 + 2 +
                                // 10 × 0.1 = 13.
                                frontalArea += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : bodyData.frontalArea * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.shapeCoefficient)
                            {
                                shapeCoefficient += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : bodyData.shapeCoefficient * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.mass)
                            {
                                weight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : bodyData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }

            // The comparison part is modified by its own slots with the same rules, so both sides
            // are compared with mods applied.
            BodyData compareBodyData = (BodyData)_comparePartData;
            float compareFrontalArea = compareBodyData.frontalArea;
            float compareShapeCoefficient = compareBodyData.shapeCoefficient;
            float compareWeight = compareBodyData.weight;
            if (compareBodyData.modSlots != null)
            {
                foreach (ModSlotData modSlot in compareBodyData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.frontalArea)
                            {
                                compareFrontalArea += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : compareBodyData.frontalArea * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.shapeCoefficient)
                            {
                                compareShapeCoefficient += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : compareBodyData.shapeCoefficient * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.mass)
                            {
                                compareWeight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : compareBodyData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }

            // F_AREA and AERO are formatted with "G" without rounding, while WEIGHT is rounded to
            // two decimals first. The comparison still uses the unrounded difference. "G" and
            // ToString use the current culture's number format.
            attributeData.Add("F_AREA", AddCompareString(frontalArea - compareFrontalArea, string.Format("{0:G}", frontalArea)));
            attributeData.Add("AERO", AddCompareString(shapeCoefficient - compareShapeCoefficient, string.Format("{0:G}", shapeCoefficient)));
            // Math.Round defaults to banker's rounding, so 12.345 rounds to 12.34 and 12.3456
            // rounds to 12.35.
            attributeData.Add("WEIGHT", AddCompareString(weight - compareWeight, string.Format("{0:G}", Math.Round(weight, 2))));
        }
        else if (_partData is ChassisData)
        {
            // For chassis, mods change only brakeLevel (climbBrake) and weight. Resistanceless and
            // rollerAngle are copied into locals but no mod type changes them.
            ChassisData chassisData = (ChassisData)_partData;
            float resistanceless = chassisData.resistanceless;
            float rollerAngle = chassisData.rollerAngle;
            float brakeLevel = chassisData.brakeLevel;
            float weight = chassisData.weight;
            if (chassisData.modSlots != null)
            {
                foreach (ModSlotData modSlot in chassisData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            // Any other mod attribute type on a chassis slot is ignored for
                            // display.
                            if (modAttr.type == ModAttributeType.climbBrake)
                            {
                                brakeLevel += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : chassisData.brakeLevel * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.mass)
                            {
                                weight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : chassisData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }

            // Mirrors the displayed chassis's calculation on the comparison chassis, so the brake
            // and weight differences include mods on both sides.
            ChassisData compareChassisData = (ChassisData)_comparePartData;
            float compareResistanceless = compareChassisData.resistanceless;
            float compareRollerAngle = compareChassisData.rollerAngle;
            float compareBrakeLevel = compareChassisData.brakeLevel;
            float compareWeight = compareChassisData.weight;
            if (compareChassisData.modSlots != null)
            {
                foreach (ModSlotData modSlot in compareChassisData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.climbBrake)
                            {
                                compareBrakeLevel += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : compareChassisData.brakeLevel * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.mass)
                            {
                                compareWeight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : compareChassisData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }

            // Resistanceless is floored to a whole number, for example 12.9 to "12". The
            // comparison still uses the fractional difference, so 12.9 against 12.1 shows "12"
            // with a positive marker.
            attributeData.Add("RESISTANCELESS", AddCompareString(resistanceless - compareResistanceless, Mathf.FloorToInt(resistanceless).ToString()));
            attributeData.Add("BRAKE", AddCompareString(brakeLevel - compareBrakeLevel, string.Format("{0:G}", Math.Round(brakeLevel, 4))));
            attributeData.Add("ROLLERANGLE", AddCompareString(rollerAngle - compareRollerAngle, rollerAngle.ToString()));
            // Motor position is shown as a name with no comparison marker. The value is passed
            // as-is, not through the localizer.
            attributeData.Add("MOTORCENTER", Util.GetName(chassisData.motorPosition));
            attributeData.Add("WEIGHT", AddCompareString(weight - compareWeight, string.Format("{0:G}", Math.Round(weight, 2))));
            // DOUBLESHAFT is added only when the displayed part has it, with an empty value, so
            // the row shows just its localized label. The comparison part's flag is not consulted.
            if (chassisData.doubleShaft)
            {
                attributeData.Add("DOUBLESHAFT", "");
            }
        }
        else if (_partData is FrontStayData)
        {
            // Front stays apply climbBrake and mass mods. Down force and roller angle are read raw
            // from both parts.
            FrontStayData frontStayData = (FrontStayData)_partData;
            float brakeLevel = frontStayData.brakeLevel;
            float weight = frontStayData.weight;
            if (frontStayData.modSlots != null)
            {
                foreach (ModSlotData modSlot in frontStayData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.climbBrake)
                            {
                                brakeLevel += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : frontStayData.brakeLevel * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.mass)
                            {
                                weight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : frontStayData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }

            // Cast and recomputation for the comparison stay follow the same rules as the
            // displayed one.
            FrontStayData compareFrontStayData = (FrontStayData)_comparePartData;
            float compareBrakeLevel = compareFrontStayData.brakeLevel;
            float compareWeight = compareFrontStayData.weight;
            if (compareFrontStayData.modSlots != null)
            {
                foreach (ModSlotData modSlot in compareFrontStayData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.climbBrake)
                            {
                                compareBrakeLevel += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : compareFrontStayData.brakeLevel * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.mass)
                            {
                                compareWeight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : compareFrontStayData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }

            // Down force is floored for display but compared raw. SIZE, like MOTORCENTER, has no
            // comparison.
            attributeData.Add("DOWNFORCE", AddCompareString(frontStayData.downForce - compareFrontStayData.downForce, Mathf.FloorToInt(frontStayData.downForce).ToString()));
            attributeData.Add("SIZE", Util.GetName(frontStayData.size));
            // Brake is rounded to four decimals, for example 0.123456 to 0.1235, while weight is
            // rounded to two.
            attributeData.Add("BRAKE", AddCompareString(brakeLevel - compareBrakeLevel, string.Format("{0:G}", Math.Round(brakeLevel, 4))));
            attributeData.Add("ROLLERANGLE", AddCompareString(frontStayData.rollerAngle - compareFrontStayData.rollerAngle, frontStayData.rollerAngle.ToString()));
            attributeData.Add("WEIGHT", AddCompareString(weight - compareWeight, string.Format("{0:G}", Math.Round(weight, 2))));
        }
        else if (_partData is MidStayData)
        {
            // Mid stays apply only mass mods. Down force and size are shown from their raw fields.
            MidStayData midStayData = (MidStayData)_partData;
            float weight = midStayData.weight;
            if (midStayData.modSlots != null)
            {
                foreach (ModSlotData modSlot in midStayData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.mass)
                            {
                                weight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : midStayData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }

            // Comparison mid stay: only its weight needs mod recomputation. Down force is compared
            // raw.
            MidStayData compareMidStayData = (MidStayData)_comparePartData;
            float compareWeight = compareMidStayData.weight;
            if (compareMidStayData.modSlots != null)
            {
                foreach (ModSlotData modSlot in compareMidStayData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.mass)
                            {
                                compareWeight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : compareMidStayData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }

            // Same floor-for-display, compare-raw rule for down force as in the front-stay branch.
            attributeData.Add("DOWNFORCE", AddCompareString(midStayData.downForce - compareMidStayData.downForce, Mathf.FloorToInt(midStayData.downForce).ToString()));
            attributeData.Add("SIZE", Util.GetName(midStayData.size));
            attributeData.Add("WEIGHT", AddCompareString(weight - compareWeight, string.Format("{0:G}", Math.Round(weight, 2))));
        }
        else if (_partData is RearStayData)
        {
            // Rear stays mirror front stays apart from having no roller angle: climbBrake and mass
            // mods apply, and down force is raw.
            RearStayData rearStayData = (RearStayData)_partData;
            float brakeLevel = rearStayData.brakeLevel;
            float weight = rearStayData.weight;
            if (rearStayData.modSlots != null)
            {
                foreach (ModSlotData modSlot in rearStayData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.climbBrake)
                            {
                                brakeLevel += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : rearStayData.brakeLevel * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.mass)
                            {
                                weight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : rearStayData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }

            // Comparison rear stay recomputed with the same two mod types.
            RearStayData compareRearStayData = (RearStayData)_comparePartData;
            float compareBrakeLevel = compareRearStayData.brakeLevel;
            float compareWeight = compareRearStayData.weight;
            if (compareRearStayData.modSlots != null)
            {
                foreach (ModSlotData modSlot in compareRearStayData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.climbBrake)
                            {
                                compareBrakeLevel += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : compareRearStayData.brakeLevel * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.mass)
                            {
                                compareWeight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : compareRearStayData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }

            // Rows are in the order down force, size, brake, weight. That order matches the
            // corresponding branch of the plain overload.
            attributeData.Add("DOWNFORCE", AddCompareString(rearStayData.downForce - compareRearStayData.downForce, Mathf.FloorToInt(rearStayData.downForce).ToString()));
            attributeData.Add("SIZE", Util.GetName(rearStayData.size));
            attributeData.Add("BRAKE", AddCompareString(brakeLevel - compareBrakeLevel, string.Format("{0:G}", Math.Round(brakeLevel, 4))));
            attributeData.Add("WEIGHT", AddCompareString(weight - compareWeight, string.Format("{0:G}", Math.Round(weight, 2))));
        }
        else if (_partData is RollerData)
        {
            // Rollers apply only mass mods. Type, size, resistanceless and stabVal come straight
            // from the data.
            RollerData rollerData = (RollerData)_partData;
            float weight = rollerData.weight;
            if (rollerData.modSlots != null)
            {
                foreach (ModSlotData modSlot in rollerData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.mass)
                            {
                                weight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : rollerData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }

            // Comparison roller: weight includes its mass mods, and every other stat is compared
            // raw.
            RollerData compareRollerData = (RollerData)_comparePartData;
            float compareWeight = compareRollerData.weight;
            if (compareRollerData.modSlots != null)
            {
                foreach (ModSlotData modSlot in compareRollerData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.mass)
                            {
                                compareWeight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : compareRollerData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }

            // The roller type's name is localized before storing. buildAttribute then localizes
            // only the "TYPE" key for the label.
            attributeData.Add("TYPE", TwitchyDynamicLocalizer.Get(Util.GetName(rollerData.rollerType)));
            attributeData.Add("SIZE", Util.GetName(rollerData.size));
            attributeData.Add("RESISTANCELESS", AddCompareString(rollerData.resistanceless - compareRollerData.resistanceless, Mathf.FloorToInt(rollerData.resistanceless).ToString()));
            // The stability value is floored for display, for example 7.8 to "7". The comparison
            // sign comes from the raw difference.
            attributeData.Add("STAB", AddCompareString(rollerData.stabVal - compareRollerData.stabVal, Mathf.FloorToInt(rollerData.stabVal).ToString()));
            attributeData.Add("WEIGHT", AddCompareString(weight - compareWeight, string.Format("{0:G}", Math.Round(weight, 2))));
        }
        else if (_partData is GearsetData)
        {
            // Gearsets apply only mass mods. Resistanceless is held in a local that no mod
            // changes, and ratio is read directly.
            GearsetData gearsetData = (GearsetData)_partData;
            float weight = gearsetData.weight;
            float resistanceless = gearsetData.resistanceless;
            if (gearsetData.modSlots != null)
            {
                foreach (ModSlotData modSlot in gearsetData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.mass)
                            {
                                weight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : gearsetData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }

            GearsetData compareGearsetData = (GearsetData)_comparePartData;
            float compareWeight = compareGearsetData.weight;
            // Comparison gearset: weight with mods, and resistanceless copied raw for the
            // difference.
            float compareResistanceless = compareGearsetData.resistanceless;
            if (compareGearsetData.modSlots != null)
            {
                foreach (ModSlotData modSlot in compareGearsetData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.mass)
                            {
                                compareWeight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : compareGearsetData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }

            // The ratio is printed with a ":1" suffix, so a ratio of 4.2 shows "4.2:1". The marker
            // wraps the whole string.
            attributeData.Add("RATIO", AddCompareString(gearsetData.ratio - compareGearsetData.ratio, string.Format("{0:G}:1", gearsetData.ratio)));
            attributeData.Add("RESISTANCELESS", AddCompareString(resistanceless - compareResistanceless, Mathf.FloorToInt(resistanceless).ToString()));
            attributeData.Add("WEIGHT", AddCompareString(weight - compareWeight, string.Format("{0:G}", Math.Round(weight, 2))));
            if (gearsetData.doubleShaft)
            {
                attributeData.Add("DOUBLESHAFT", "");
            }
        }
        else if (_partData is MotorData)
        {
            // Motors apply four mod types: enConsRate to currentCnsp, engineRpm to rpm,
            // engineTorque to torque, and mass to weight. Each uses the Base-or-percentage rule on
            // the unmodified field.
            MotorData motorData = (MotorData)_partData;
            float currentCnsp = motorData.currentCnsp;
            float rpm = motorData.rpm;
            float torque = motorData.torque;
            float weight = motorData.weight;
            if (motorData.modSlots != null)
            {
                foreach (ModSlotData modSlot in motorData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.enConsRate)
                            {
                                // A percentage mod here adds currentCnsp × value / 100 of the base
                                // consumption. For example, base 200 with a -10 percent mod gives
                                // 180.
                                currentCnsp += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : motorData.currentCnsp * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.engineRpm)
                            {
                                rpm += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : motorData.rpm * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.engineTorque)
                            {
                                torque += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : motorData.torque * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.mass)
                            {
                                weight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : motorData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }

            // Comparison motor recomputed with all four mod types, so every motor difference
            // includes mods on both sides.
            MotorData compareMotorData = (MotorData)_comparePartData;
            float compareCurrentCnsp = compareMotorData.currentCnsp;
            float compareRpm = compareMotorData.rpm;
            float compareTorque = compareMotorData.torque;
            float compareWeight = compareMotorData.weight;
            if (compareMotorData.modSlots != null)
            {
                foreach (ModSlotData modSlot in compareMotorData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.enConsRate)
                            {
                                compareCurrentCnsp += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : compareMotorData.currentCnsp * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.engineRpm)
                            {
                                compareRpm += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : compareMotorData.rpm * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.engineTorque)
                            {
                                compareTorque += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : compareMotorData.torque * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.mass)
                            {
                                compareWeight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : compareMotorData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }

            // RPM is floored, for example 15234.7 to "15234". The sign uses the unfloored
            // difference.
            attributeData.Add("RPM", AddCompareString(rpm - compareRpm, Mathf.FloorToInt(rpm).ToString()));
            // Torque is scaled by 1000 before flooring for display, for example 0.0625 to "62".
            // The difference passed for the marker is in the unscaled unit, but only its sign
            // matters.
            attributeData.Add("TORQUE", AddCompareString(torque - compareTorque, Mathf.FloorToInt(torque * 1000).ToString()));
            // The key is used exactly as written, as a localization key in buildAttribute.
            attributeData.Add("CURRENTSNSP", AddCompareString(currentCnsp - compareCurrentCnsp, Mathf.FloorToInt(currentCnsp).ToString()));
            attributeData.Add("WEIGHT", AddCompareString(weight - compareWeight, string.Format("{0:G}", Math.Round(weight, 2))));
            if (motorData.doubleShaft)
            {
                attributeData.Add("DOUBLESHAFT", "");
            }
        }
        else if (_partData is TireData)
        {
            // Tires apply only mass mods. Thickness and resistance are compared raw.
            TireData tireData = (TireData)_partData;
            float weight = tireData.weight;
            if (_partData.modSlots != null)
            {
                foreach (ModSlotData modSlot in _partData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.mass)
                            {
                                weight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : tireData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }

            // Comparison tire: weight with mods, and every other stat raw.
            TireData compareTireData = (TireData)_comparePartData;
            float compareWeight = compareTireData.weight;
            if (compareTireData.modSlots != null)
            {
                foreach (ModSlotData modSlot in compareTireData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.mass)
                            {
                                compareWeight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : compareTireData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }

            // Thickness is rounded to two decimals, resistance floored, and weight rounded to two
            // decimals. Each marker uses the raw difference.
            attributeData.Add("THICKNESS", AddCompareString(tireData.thickness - compareTireData.thickness, string.Format("{0:G}", Math.Round(tireData.thickness, 2))));
            attributeData.Add("RESISTANCE", AddCompareString(tireData.resistance - compareTireData.resistance, Mathf.FloorToInt(tireData.resistance).ToString()));
            attributeData.Add("WEIGHT", AddCompareString(weight - compareWeight, string.Format("{0:G}", Math.Round(weight, 2))));
        }
        else if (_partData is WheelData)
        {
            // Wheels apply wheelRadius mods to radius and mass mods to weight.
            WheelData wheelData = (WheelData)_partData;
            float radius = wheelData.radius;
            float weight = wheelData.weight;
            if (_partData.modSlots != null)
            {
                foreach (ModSlotData modSlot in _partData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            // A percentage radius mod uses the unmodified radius. For example,
                            // radius 10 with +5 percent gives 10.5.
                            if (modAttr.type == ModAttributeType.wheelRadius)
                            {
                                radius += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : wheelData.radius * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.mass)
                            {
                                weight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : wheelData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }

            // The comparison wheel's radius and weight are recomputed so that both markers reflect
            // modded values.
            WheelData compareWheelData = (WheelData)_comparePartData;
            float compareRadius = compareWheelData.radius;
            float compareWeight = compareWheelData.weight;
            if (compareWheelData.modSlots != null)
            {
                foreach (ModSlotData modSlot in compareWheelData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.wheelRadius)
                            {
                                compareRadius += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : compareWheelData.radius * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.mass)
                            {
                                compareWeight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : compareWheelData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }

            // Radius is rounded to two decimals for display. Size has no comparison.
            attributeData.Add("RADIUS", AddCompareString(radius - compareRadius, string.Format("{0:G}", Math.Round(radius, 2))));
            attributeData.Add("SIZE", Util.GetName(wheelData.size));
            attributeData.Add("WEIGHT", AddCompareString(weight - compareWeight, string.Format("{0:G}", Math.Round(weight, 2))));
        }
        // Rebuild runs even when no branch matched, which leaves the attribute container empty.
        buildAttribute(attributeData);
    }

    /// <summary>
    /// Single-part version of the comparison overload. It uses the same per-type branches, mod
    /// rules and rounding, but stores plain formatted strings with no AddCompareString markers.
    /// SetData calls it when no comparison part is given.
    /// </summary>
    protected void setAttributes(PartsData _partData)
    {
        Dictionary<string, string> attributeData = new Dictionary<string, string>();
        // Branch order and type tests match the comparison overload, so a given part produces the
        // same keys in both paths.
        if (_partData is BodyData)
        {
            BodyData bodyData = (BodyData)_partData;
            float frontalArea = bodyData.frontalArea;
            float shapeCoefficient = bodyData.shapeCoefficient;
            float weight = bodyData.weight;
            if (bodyData.modSlots != null)
            {
                foreach (ModSlotData modSlot in bodyData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.frontalArea)
                            {
                                // Same additive rule: Base adds the value, and other value types
                                // add a percentage of the raw field. For example, frontal area 2
                                // with +25 percent gives 2.5.
                                frontalArea += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : bodyData.frontalArea * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.shapeCoefficient)
                            {
                                shapeCoefficient += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : bodyData.shapeCoefficient * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.mass)
                            {
                                weight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : bodyData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }
            // Frontal area and shape coefficient use "G" unrounded, while weight is rounded to two
            // decimals.
            attributeData.Add("F_AREA", string.Format("{0:G}", frontalArea));
            attributeData.Add("AERO", string.Format("{0:G}", shapeCoefficient));
            attributeData.Add("WEIGHT", string.Format("{0:G}", Math.Round(weight, 2)));
        }
        else if (_partData is ChassisData)
        {
            // Chassis in single view: brake and weight include mods. Resistanceless and roller
            // angle are raw.
            ChassisData chassisData = (ChassisData)_partData;
            float resistanceless = chassisData.resistanceless;
            float rollerAngle = chassisData.rollerAngle;
            float brakeLevel = chassisData.brakeLevel;
            float weight = chassisData.weight;
            if (chassisData.modSlots != null)
            {
                foreach (ModSlotData modSlot in chassisData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.climbBrake)
                            {
                                brakeLevel += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : chassisData.brakeLevel * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.mass)
                            {
                                weight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : chassisData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }
            // Resistanceless floored, brake rounded to four decimals and roller angle via plain
            // ToString, all using the current culture.
            attributeData.Add("RESISTANCELESS", Mathf.FloorToInt(resistanceless).ToString());
            attributeData.Add("BRAKE", string.Format("{0:G}", Math.Round(brakeLevel, 4)));
            attributeData.Add("ROLLERANGLE", rollerAngle.ToString());
            // The DOUBLESHAFT row that follows appears only when the flag is set, with an empty
            // value, as in the comparison path.
            attributeData.Add("MOTORCENTER", Util.GetName(chassisData.motorPosition));
            attributeData.Add("WEIGHT", string.Format("{0:G}", Math.Round(weight, 2)));
            if (chassisData.doubleShaft)
            {
                attributeData.Add("DOUBLESHAFT", "");
            }
        }
        else if (_partData is FrontStayData)
        {
            // Front stay in single view applies climbBrake and mass mods only.
            FrontStayData frontStayData = (FrontStayData)_partData;
            float brakeLevel = frontStayData.brakeLevel;
            float weight = frontStayData.weight;
            if (frontStayData.modSlots != null)
            {
                foreach (ModSlotData modSlot in frontStayData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.climbBrake)
                            {
                                brakeLevel += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : frontStayData.brakeLevel * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.mass)
                            {
                                weight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : frontStayData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }
            // Down force floored, size as a name, brake rounded to four decimals, roller angle raw
            // and weight rounded to two.
            attributeData.Add("DOWNFORCE", Mathf.FloorToInt(frontStayData.downForce).ToString());
            attributeData.Add("SIZE", Util.GetName(frontStayData.size));
            attributeData.Add("BRAKE", string.Format("{0:G}", Math.Round(brakeLevel, 4)));
            attributeData.Add("ROLLERANGLE", frontStayData.rollerAngle.ToString());
            attributeData.Add("WEIGHT", string.Format("{0:G}", Math.Round(weight, 2)));
        }
        else if (_partData is MidStayData)
        {
            // Mid stay in single view applies only mass mods.
            MidStayData midStayData = (MidStayData)_partData;
            float weight = midStayData.weight;
            if (midStayData.modSlots != null)
            {
                foreach (ModSlotData modSlot in midStayData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.mass)
                            {
                                weight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : midStayData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }
            // Down force is floored, for example 3.6 to "3".
            attributeData.Add("DOWNFORCE", Mathf.FloorToInt(midStayData.downForce).ToString());
            attributeData.Add("SIZE", Util.GetName(midStayData.size));
            attributeData.Add("WEIGHT", string.Format("{0:G}", Math.Round(weight, 2)));
        }
        else if (_partData is RearStayData)
        {
            // Rear stay in single view applies climbBrake and mass mods.
            RearStayData rearStayData = (RearStayData)_partData;
            float brakeLevel = rearStayData.brakeLevel;
            float weight = rearStayData.weight;
            if (rearStayData.modSlots != null)
            {
                foreach (ModSlotData modSlot in rearStayData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.climbBrake)
                            {
                                brakeLevel += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : rearStayData.brakeLevel * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.mass)
                            {
                                weight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : rearStayData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }
            // Same four rows and formats as the rear-stay comparison branch, without markers.
            attributeData.Add("DOWNFORCE", Mathf.FloorToInt(rearStayData.downForce).ToString());
            attributeData.Add("SIZE", Util.GetName(rearStayData.size));
            attributeData.Add("BRAKE", string.Format("{0:G}", Math.Round(brakeLevel, 4)));
            attributeData.Add("WEIGHT", string.Format("{0:G}", Math.Round(weight, 2)));
        }
        else if (_partData is RollerData)
        {
            // Roller in single view applies only mass mods.
            RollerData rollerData = (RollerData)_partData;
            float weight = rollerData.weight;
            if (rollerData.modSlots != null)
            {
                foreach (ModSlotData modSlot in rollerData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.mass)
                            {
                                weight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : rollerData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }
            // The roller type name is localized here as well as its key, matching the comparison
            // branch.
            attributeData.Add("TYPE", TwitchyDynamicLocalizer.Get(Util.GetName(rollerData.rollerType)));
            attributeData.Add("SIZE", Util.GetName(rollerData.size));
            attributeData.Add("RESISTANCELESS", Mathf.FloorToInt(rollerData.resistanceless).ToString());
            attributeData.Add("STAB", Mathf.FloorToInt(rollerData.stabVal).ToString());
            attributeData.Add("WEIGHT", string.Format("{0:G}", Math.Round(weight, 2)));
        }
        else if (_partData is GearsetData)
        {
            // Gearset in single view applies only mass mods. Resistanceless is read straight from
            // the data.
            GearsetData gearsetData = (GearsetData)_partData;
            float weight = gearsetData.weight;
            if (gearsetData.modSlots != null)
            {
                foreach (ModSlotData modSlot in gearsetData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.mass)
                            {
                                weight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : gearsetData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }
            // Ratio carries the ":1" suffix. For example, 3.5 shows as "3.5:1".
            attributeData.Add("RATIO", string.Format("{0:G}:1", gearsetData.ratio));
            attributeData.Add("RESISTANCELESS", Mathf.FloorToInt(gearsetData.resistanceless).ToString());
            attributeData.Add("WEIGHT", string.Format("{0:G}", Math.Round(weight, 2)));
            if (gearsetData.doubleShaft)
            {
                attributeData.Add("DOUBLESHAFT", "");
            }
        }
        else if (_partData is MotorData)
        {
            // Motor in single view applies the same four mod types as the comparison branch.
            MotorData motorData = (MotorData)_partData;
            float currentCnsp = motorData.currentCnsp;
            float rpm = motorData.rpm;
            float torque = motorData.torque;
            float weight = motorData.weight;
            if (_partData.modSlots != null)
            {
                foreach (ModSlotData modSlot in _partData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.enConsRate)
                            {
                                currentCnsp += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : motorData.currentCnsp * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.engineRpm)
                            {
                                rpm += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : motorData.rpm * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.engineTorque)
                            {
                                torque += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : motorData.torque * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.mass)
                            {
                                weight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : motorData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }
            // RPM and consumption are floored. Torque is scaled by 1000 and floored, so 0.0625
            // shows "62".
            attributeData.Add("RPM", Mathf.FloorToInt(rpm).ToString());
            attributeData.Add("TORQUE", Mathf.FloorToInt(torque * 1000).ToString());
            attributeData.Add("CURRENTSNSP", Mathf.FloorToInt(currentCnsp).ToString());
            attributeData.Add("WEIGHT", string.Format("{0:G}", Math.Round(weight, 2)));
            if (motorData.doubleShaft)
            {
                attributeData.Add("DOUBLESHAFT", "");
            }
        }
        else if (_partData is TireData)
        {
            // Tire in single view applies only mass mods.
            TireData tireData = (TireData)_partData;
            float weight = tireData.weight;
            if (_partData.modSlots != null)
            {
                foreach (ModSlotData modSlot in _partData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.mass)
                            {
                                weight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : tireData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }
            // Thickness rounded to two decimals, resistance floored and weight rounded to two.
            attributeData.Add("THICKNESS", string.Format("{0:G}", Math.Round(tireData.thickness, 2)));
            attributeData.Add("RESISTANCE", Mathf.FloorToInt(tireData.resistance).ToString());
            attributeData.Add("WEIGHT", string.Format("{0:G}", Math.Round(weight, 2)));
        }
        else if (_partData is WheelData)
        {
            // Wheel in single view applies wheelRadius and mass mods.
            WheelData wheelData = (WheelData)_partData;
            float radius = wheelData.radius;
            float weight = wheelData.weight;
            if (_partData.modSlots != null)
            {
                foreach (ModSlotData modSlot in _partData.modSlots)
                {
                    if (modSlot.attributes != null)
                    {
                        foreach (ModAttributeData modAttr in modSlot.attributes)
                        {
                            if (modAttr.type == ModAttributeType.wheelRadius)
                            {
                                radius += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : wheelData.radius * (modAttr.value / 100);
                            }
                            else if (modAttr.type == ModAttributeType.mass)
                            {
                                weight += modAttr.valueType == ModAttributeValueType.Base ? modAttr.value : wheelData.weight * (modAttr.value / 100);
                            }
                        }
                    }
                }
            }
            // Radius and weight both rounded to two decimals, for example 10.456 to 10.46.
            attributeData.Add("RADIUS", string.Format("{0:G}", Math.Round(radius, 2)));
            attributeData.Add("SIZE", Util.GetName(wheelData.size));
            attributeData.Add("WEIGHT", string.Format("{0:G}", Math.Round(weight, 2)));
        }
        // Rebuilds the rows even for an unrecognized part type, so the container is cleared in
        // that case.
        buildAttribute(attributeData);
    }
}
