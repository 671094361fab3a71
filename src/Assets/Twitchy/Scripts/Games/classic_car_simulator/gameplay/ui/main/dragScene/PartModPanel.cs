/*
 * Shows one part's name, grade icon, level and experience, and binds a row of mod-slot buttons to
 * that part's slots. SetStartingState stores the part, fills the header, then calls setModSlot to
 * turn on one button per slot and show the empty layer on the rest. Clicking an active slot, or
 * calling ForceModSlot, raises OnModPartBtnClicked with the slot index.
 */
using Twitchy.UI;
using System;
using UnityEngine;
using UnityEngine.UI;
using Twitchy.Localization;

public class PartModPanel : UIPanelView
{
    #region *----------- MEMBERS -----------*

    [SerializeField] protected PartsData partData;
    [SerializeField] private Text txt_name;
    [SerializeField] private Image img_grade;
    [SerializeField] private Text levelText;
    [SerializeField] private Slider expBar;
    [SerializeField] private Text expBarsIndicator;
    [SerializeField] protected ModeIndexButton[] modSlotButtons;

    #endregion
    #region *----------- PUBLICS -----------*

    public Action<int> OnModPartBtnClicked;
    #endregion

    #region *----------- GETTERS -----------*

    public ModeIndexButton[] ModSlotButtons
    {
        get { return modSlotButtons; }
    }

    #endregion
    #region *----------- IMPLEMENTS -----------*

    [SerializeField] protected UnityEngine.Sprite[] modSlotBGSprites;

    protected override void OnEnable()
    {
        base.OnEnable();
        FlurryTopManager.LogEnterPage("Edit", "Part Mod");
    }

    protected override void Set()
    {
        base.Set();
    }

    #endregion
    #region *----------- PUBLICS -----------*

    public void SetStartingState(PartsData _partData)
    {
        partData = _partData;
        txt_name.text = TwitchyDynamicLocalizer.Get(_partData.partsId);
        img_grade.sprite = UIResourceManager.GetGradeIcon((GradeStar)_partData.grade);

        // Both the level text and the exp bar are optional. The exp bar is only touched when
        // levelText exists. At or past maxLevel the text shows the localized "MAX" and the bar is
        // hidden.
        if (levelText != null)
        {
            if (partData.level >= partData.maxLevel)
            {
                levelText.text = TwitchyDynamicLocalizer.Get("MAX");
                if (expBar != null)
                {
                    expBar.gameObject.SetActive(false);
                }
            }
            else
            {
                levelText.text = "" + _partData.level;
                if (expBar != null)
                {
                    expBar.gameObject.SetActive(true);

                    // Casting to float avoids integer division. For example, currentExp 30 and
                    // maxExp 120 give a bar value of 0.25 and the text "30/120".
                    float value = (float)_partData.currentExp / (float)_partData.maxExp;
                    expBar.value = value;
                    expBarsIndicator.text = _partData.currentExp + "/" + _partData.maxExp;
                }
            }
        }

        setModSlot(_partData.modSlots);
    }

    void setModSlot(ModSlotData[] modSlots)
    {
        // With null slots, the buttons keep whatever state an earlier call left them in.
        if (modSlots == null)
            return;

        // For example, with 4 buttons and 2 slots, buttons 0 and 1 show content while buttons 2
        // and 3 hide their target button and show the empty layer. Slots beyond the number of
        // buttons are ignored.
        for (int i = 0; i < modSlotButtons.Length; i++)
        {
            if (i < modSlots.Length)
            {
                modSlotButtons[i].Index = i;
                modSlotButtons[i].onClickButton = HandleOnClickModSlot;
                modSlotButtons[i].ModDataDisplay.SetupModData(modSlots[i], false);
                modSlotButtons[i].TargetButton.gameObject.SetActive(true);
                modSlotButtons[i].ContentLayer.SetActive(true);
                modSlotButtons[i].EmptyLayer.SetActive(false);
            }
            else
            {
                modSlotButtons[i].Index = i;
                modSlotButtons[i].TargetButton.gameObject.SetActive(false);
                modSlotButtons[i].ContentLayer.SetActive(false);
                modSlotButtons[i].EmptyLayer.SetActive(true);
            }
        }
    }

    void HandleOnClickModSlot(int idx)
    {
        // The event is invoked without a null check, so it must be assigned before any slot is
        // clicked.
        OnModPartBtnClicked(idx);
    }

    public void ForceModSlot(int idx)
    {
        // Raises the same event as a click, so callers can open a slot from code.
        OnModPartBtnClicked(idx);
    }

    #endregion
}
