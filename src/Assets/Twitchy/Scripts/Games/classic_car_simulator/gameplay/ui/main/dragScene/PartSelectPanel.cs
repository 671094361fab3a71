/*
 * Lists the player's part inventory for one editable slot as selectable cells and tracks which
 * part is focused and which is equipped. SetStartingStates stores the car context and starts a
 * coroutine that builds cells a few per frame. As it builds them, it marks parts as used or
 * unable, and applies the stored equipped and focused ids once their cells exist. Clicking a cell
 * plays a sound and raises onPartFocused. The panel only changes its cell looks when
 * SetFocusedPart or SetEquipPart is called, and those also update the two id fields. The equip and
 * modify buttons raise onPartEquipped and onPartSelect with the focused id, and the arrow control
 * forwards its index to onTypeArrowClicked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Twitchy;
using Twitchy.Localization;
using Twitchy.UI;
using UnityEngine;
using UnityEngine.UI;

public class PartSelectPanel : UIPanelView
{
    #region *----------- MEMBERS -----------*

    /// <summary>
    /// Because this is null, comparisons against it are null checks. An empty string is not equal
    /// to it.
    /// </summary>
    protected const string PART_EMPTY_ID = null;

    protected PartsType type;
    protected EditablePartTypeEnum editablePartType;
    protected List<string> partInvsIDs;
    protected string carID;
    protected Dictionary<string, string> carData;

    [SerializeField] protected PartSelectableCell pfb_partCell;

    [SerializeField] protected GameObject partSelectCellsContainer;

    [SerializeField] protected TwitchyGeneralInterface equipBtnInterface;
    /// <summary>
    /// Keyed by the part data id. Each loading run creates a new dictionary.
    /// </summary>
    protected Dictionary<string, PartSelectableCell> partCells;

    [SerializeField] protected TwitchyGeneralInterface hintBox;

    [SerializeField] protected RectTransform typeDisplayArea;

    [SerializeField] private PartsDetailsBox partsDetailsBox;

    protected Coroutine partLoadingCoroutine;

    /// <summary>
    /// Read by the equip and modify button handlers when they are clicked.
    /// </summary>
    public string partIDFocused;
    public string partIDEquipped;

    protected bool isAllPartsLoaded;
    protected bool isToLoadIcon;

    #endregion

    public Action<String> onPartSelect;
    public Action<String> onPartEquipped;
    public Action<String> onPartFocused;
    public Action<Int32> onTypeArrowClicked;

    [SerializeField] protected float smallPartIconScale = .8f, mediumPartIconSclae = 0.9f;
    [SerializeField] protected String equipTxtKey = "EQUIP", unequipTxtKey = "UNEQUIP";

    /// <summary>
    /// Maps inventory id to the hint text for parts that fail CheckPartEquiptable. It is filled
    /// during loading and read by SetFocusedPart to show the hint box.
    /// </summary>
    protected Dictionary<string, string> unequiptablePartInvsIDs = new Dictionary<string, string>();

    /// <summary>
    /// Cells created before yielding one frame. With 1, twenty parts take twenty frames. The
    /// counter is compared after incrementing, so any value of 1 or less yields after every part.
    /// </summary>
    [SerializeField] protected int partToLoadPerFrame = 1;
    #region *----------- GETTERS -----------*
    public RectTransform TypeDisplayArea
    {
        get { return typeDisplayArea; }
    }

    protected override void OnEnable()
    {


        base.OnEnable();
        FlurryTopManager.LogEnterPage("Edit", "Part Select");
    }

    #endregion

    #region *----------- PRIVATES -----------*

    public PartSelectableCell GetPartCell(string invId)
    {
        // Returns null for an id whose cell has not been created yet.
        if (partCells.ContainsKey(invId))
            return partCells[invId];
        else
            return null;
    }

    protected PartSelectableCell CreatePartCell(Sprite _partThumbnail, PartsData _partData)
    {
        var cell = Instantiate<PartSelectableCell>(pfb_partCell);
        cell.gameObject.SetActive(true);
        cell.SetPartIcon(_partThumbnail, _partData);
        return cell;
    }

    protected IEnumerator loadingPart(List<string> _partsInvIDs)
    {
        isAllPartsLoaded = false;
        partCells = new Dictionary<string, PartSelectableCell>();

        int framePartLoadedCnt = 0;
        // The loop bound uses the argument but lookups use the partInvsIDs field.
        // SetStartingStates passes the same list to both.
        for (int i = 0; i < _partsInvIDs.Count; i++)
        {
            var partData = GameDataManager.PlayerDataManager.GetPartsData(partInvsIDs[i]);
            var newCellPartID = partData.id;
            PartSelectableCell newCell;
            if (isToLoadIcon)
            {
                newCell = CreatePartCell(ResourcesManager.GetIcon(partData.resId), partData);
            }
            else
            {
                newCell = CreatePartCell(null, partData);
                newCell.ThumbnailImgs[0].gameObject.SetActive(false);
            }

            // Cells are keyed by partData.id, so these ids must be unique or Add throws.
            partCells.Add(newCellPartID, newCell);

            // The button object is renamed to the id so the shared click handler can recover it
            // from _go.name.
            partCells[newCellPartID].WdBtns[0].name = newCellPartID;
            partCells[newCellPartID].WdBtns[0].onClick = (_go) =>
            {
                AudioManager.PlaySFX(AudioManager.SFXEnum.PART_SELECT);
                atPartFocused(_go.name);
            };

            if (isToLoadIcon)
            {
                // Bodies tint the base thumbnail with the body color and show the sticker icon in
                // the second image.
                if (partData is BodyData)
                {
                    partCells[newCellPartID].ThumbnailImgs[0].color = ((BodyData)partData).color;
                    partCells[newCellPartID].ThumbnailImgs[1].gameObject.SetActive(true);
                    partCells[newCellPartID].ThumbnailImgs[1].sprite = ResourcesManager.GetIcon(((BodyData)partData).sticker);//采用sticker的id来搜索icon
                }
            }

            string hint;
            // Equippable parts already used on this car are marked used. Parts that fail the check
            // store their hint and are marked unable.
            if (CarRoomController.CheckPartEquiptable(GameDataManager.PlayerDataManager.GetPartsData(newCellPartID), carData, out hint))
            {
                if (CarEditGroupAction.CheckIsPartUsed(carData, editablePartType, carID, partData))
                {
                    partCells[newCellPartID].ChangePartStateToUsed();
                }
            }
            else
            {
                unequiptablePartInvsIDs.Add(partInvsIDs[i], hint);
                partCells[newCellPartID].ChangePartStateToUnable();
            }

            // Passing false keeps the prefab's local layout rather than its world position.
            partCells[newCellPartID].transform.SetParent(partSelectCellsContainer.transform, false);

            // The equipped and focused looks are applied as each matching cell appears, because
            // SetEquipPart and SetFocusedPart only restyle cells that already exist.
            if (newCellPartID == partIDEquipped)
            {
                SetEquipPart(newCellPartID, false);
            }

            if (newCellPartID == partIDFocused)
            {
                SetFocusedPart(newCellPartID, false);
            }

            framePartLoadedCnt++;
            if (framePartLoadedCnt >= partToLoadPerFrame)
            {
                framePartLoadedCnt = 0;
                yield return null;
            }
        }
        // This becomes true only after the loop finishes creating every cell.
        isAllPartsLoaded = true;
    }

    protected void atPartFocused(string _partIDFocused)
    {
        if (onPartFocused != null)
            onPartFocused(_partIDFocused);
    }

    #endregion
    #region *----------- IMPLEMENTS -----------*

    protected override void SetInternalBtns()
    {
        // The handlers are replaced with =, and both callbacks are invoked without null checks, so
        // they must be assigned first. Button 0 equips and button 1 modifies.
        internalButtonAry[0].onClick = (_go) =>
        {
            onPartEquipped(partIDFocused);
        };
        internalButtonAry[1].onClick = (_go) =>
        {
            AudioManager.PlaySFX(AudioManager.SFXEnum.GeneralBtnClick);
            onPartSelect(partIDFocused);
        };

        // This adds the delegate held at this moment. Assigning onTypeArrowClicked later does not
        // change what the arrows call.
        internalButtonAry[2].onSubBtnClicked += onTypeArrowClicked;

    }

    protected void Awake()
    {
        // Snaps the hint box to state 0 immediately, with no transition.
        hintBox.anims[0].CurrentStateIndex = 0;
    }
    #endregion

    #region *----------- PUBLICS -----------*

    public void SetCellsPartsIcons()
    {
        // New loads from now on create icons, and cells already built get their icons here.
        isToLoadIcon = true;
        foreach (var cell in partCells)
        {
            var partData = GameDataManager.PlayerDataManager.GetPartsData(cell.Key);
            cell.Value.SetPartIcon(ResourcesManager.GetIcon(partData.resId), partData);
        }
    }

    public void SetStartingStates(List<string> _partInvsIDs, string _partIDEquipped, string _partIDFocused, string _carID, EditablePartTypeEnum _editablePartType, Dictionary<string, string> _carData)
    {
        carID = _carID;
        partInvsIDs = _partInvsIDs;
        partIDFocused = _partIDFocused;
        partIDEquipped = _partIDEquipped;
        editablePartType = _editablePartType;
        carData = _carData;
        // Loading starts without icons, so cells have hidden thumbnails until SetCellsPartsIcons
        // runs.
        isToLoadIcon = false;
        partLoadingCoroutine = StartCoroutine(loadingPart(_partInvsIDs));
    }

    public void SetEquipBtnTxt(bool _isEquipNotUnequip)
    {
        if (_isEquipNotUnequip)
            TwitchyDynamicLocalizer.AutoLocalize(equipBtnInterface.txts[0], equipTxtKey);
        else
            TwitchyDynamicLocalizer.AutoLocalize(equipBtnInterface.txts[0], unequipTxtKey);
    }

    public void SetEnableEquipBtn(bool _isEnable, bool _isAnimImmediate = false)
    {
        internalButtonAry[0].Btn.interactable = _isEnable;
        // State 1 is enabled and 0 disabled. Immediate mode sets the current state, while
        // otherwise the state is requested and animates.
        var newStateIdx = _isEnable ? 1 : 0;
        if (_isAnimImmediate)
            internalButtonAry[0].TwitchyAnimations[0].CurrentStateIndex = newStateIdx;
        else
            internalButtonAry[0].TwitchyAnimations[0].RequestedStateIndex = newStateIdx;
    }

    public void SetEnableModifyBtn(bool _isEnable, bool _isAnimImmediate = false)
    {
        internalButtonAry[1].Btn.interactable = _isEnable;
        var newStateIdx = _isEnable ? 1 : 0;
        if (_isAnimImmediate)
            internalButtonAry[1].TwitchyAnimations[0].CurrentStateIndex = newStateIdx;
        else
            internalButtonAry[1].TwitchyAnimations[0].RequestedStateIndex = newStateIdx;
    }

    public void SetFocusedPart(string _partID, bool _isPlaySFX = true)
    {
        // Before focus moves, the old focused cell goes back to its equipped look if it is the
        // equipped part, or to default. For example, with A equipped and focused, focusing B
        // returns A to equipped, focuses B, and details compare B with A.
        if (!string.IsNullOrEmpty(partIDFocused) && partIDFocused != PART_EMPTY_ID)
        {
            if (partIDFocused == partIDEquipped)
            {
                if (partCells.ContainsKey(partIDFocused))
                {
                    partCells[partIDFocused].ChangeUIStateToEquipped();
                }
            }
            else
            {
                if (partCells.ContainsKey(partIDFocused))
                {
                    partCells[partIDFocused].ChangeUIStateToDefault();
                }
            }
        }

        partIDFocused = _partID;

        // Focusing null hides the details box but leaves the hint box as it was. An empty string
        // still takes this branch.
        if (partIDFocused != PART_EMPTY_ID)
        {
            if (partCells.ContainsKey(_partID))
            {
                partCells[partIDFocused].ChangeUIStateToFocused();
            }

            var partData = GameDataManager.PlayerDataManager.GetPartsData(partIDFocused);

            // The hint box is shown (state 1) with the text stored during loading.
            if (unequiptablePartInvsIDs.ContainsKey(partIDFocused))
            {
                hintBox.anims[0].RequestedStateIndex = 1;
                hintBox.txts[0].text = unequiptablePartInvsIDs[partIDFocused];
            }
            else
            {
                hintBox.anims[0].RequestedStateIndex = 0;
            }

            if (partData != null)
            {
                partsDetailsBox.gameObject.SetActive(true);
                // When a different part is equipped, the details box shows the focused part
                // alongside the equipped part's data.
                if (partIDEquipped != PART_EMPTY_ID && partIDFocused != partIDEquipped)
                {
                    PartsData equippedPartdata = GameDataManager.PlayerDataManager.GetPartsData(partIDEquipped);
                    partsDetailsBox.SetData(TwitchyDynamicLocalizer.Get(partData.partsId), partData, equippedPartdata);
                }
                else
                {
                    partsDetailsBox.SetData(TwitchyDynamicLocalizer.Get(partData.partsId), partData);
                }
            }
        }
        else
        {
            partsDetailsBox.gameObject.SetActive(false);
        }
    }

    public void SetEquipPart(string _partID, bool _isPlaySFX = true)
    {
        // The old equipped cell is indexed directly, so it must already have a cell. Its part
        // state returns to default unless its second changer is at state 1.
        if (partIDEquipped != PART_EMPTY_ID)
        {
            partCells[partIDEquipped].ChangeUIStateToDefault();
            if (partCells[partIDEquipped].Changers[1].CurrentStateIndex != 1)
            {
                partCells[partIDEquipped].ChangePartStateToDefault();
            }
        }

        // A null or empty id clears the equipped part.
        if (_partID == PART_EMPTY_ID || string.IsNullOrEmpty(_partID))
        {
            if (partIDEquipped != PART_EMPTY_ID)
            {
                partCells[partIDEquipped].ChangeUIStateToDefault();
            }

            partIDEquipped = PART_EMPTY_ID;
        }
        else
        {
            // An id without a cell is still recorded as equipped.
            if (partCells.ContainsKey(_partID))
            {
                partCells[_partID].ChangeUIStateToEquipped();
                partCells[_partID].ChangePartStateToEquipped();
            }
            partIDEquipped = _partID;
        }
    }

    public void SetUsedPart(string _partID)
    {
        // Throws if that part's cell has not been created.
        partCells[_partID].ChangePartStateToUsed();
    }

    public override void PlayViewLeaveAnimation(Action callback)
    {
        // If the hint is showing, its animation joins layer 0 so it leaves with the panel.
        if (hintBox.anims[0].CurrentStateIndex == 1)
            panelChangeAnimationController.LayeredAnimations.AcceptLayerAddCell(0, hintBox.anims[0]);

        base.PlayViewLeaveAnimation(callback);
    }

    #endregion
}
