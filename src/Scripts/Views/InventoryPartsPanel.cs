/*
 * Lists the player's parts as selectable grid cells, filtered by part type and grade and ordered
 * by a chosen sort key. SetData builds one cell per part. ShowPartsUnderFilter reuses the existing
 * cells, clears their selection and filters them again. Both collect the passing indices in
 * activeItemIdxList, and SortItems then moves those cells to the front in sorted order and
 * registers them with the scroll listener. Tapping a cell asks partSelectedDelegate whether the
 * cell becomes selected, and holding a cell opens a preview popup. The sell and dismantle buttons
 * are reset to disabled after each build or refilter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;




using Twitchy.Localization;

using Twitchy.Animation;

public class InventoryPartsPanel : UIPanelView
{
    #region Select Part To Build Car
    public delegate bool PartSelectedDelegate(string id);
    /// <summary>
    /// Decides, through its bool result, whether a tapped part is marked selected; while it is
    /// null, taps only show the in-use and locked popups.
    /// </summary>
    private PartSelectedDelegate partSelectedDelegate;

    /// <summary>
    /// Called after every refilter so the owner can drop its own selection, because
    /// ShowPartsUnderFilter deselects every cell.
    /// </summary>
    private Action onResetSelected;
    #endregion

    public Action<int> OnClickFilterBtns;
    public Action<int> OnClickActionBtns;

    //Data
    protected List<PartsData> playerPartDataList;


    [SerializeField]
    private GridLayoutGroup gridLayoutGroup;
    [SerializeField]
    private ItemCellSetter partCellSetter;
    [SerializeField]
    private ScrollRectItemListener scrollRectItemListener;
    /// <summary>
    /// Indices into playerPartDataList of the cells that pass the current filter, in display order
    /// once SortItems has run.
    /// </summary>
    [SerializeField]
    private List<int> activeItemIdxList = null;
    #region Public API
    public void SetDelegate(PartSelectedDelegate selectedDelegate, Action resetDelegate)
    {
        partSelectedDelegate = selectedDelegate;
        onResetSelected = resetDelegate;
    }

    public void SetData(List<PartsData> partDataList, int starFilter, OtherFilterEnum otherFilter, HashSet<PartsType> partsTypesFilter, bool isPartsOrderReverse)
    {
        playerPartDataList = partDataList;
        activeItemIdxList = new List<int>();

        partCellSetter.SetItems
        (
        playerPartDataList.Count,
        (int idx, ItemCell item) =>
        {
            PartSelectCell partCell = item as PartSelectCell;
            CreateNewPartCell(playerPartDataList[idx],
                                partCell);

            partCell.SetupButtonListener(idx, HandleOnPartPicked, HandleOnPartDoubleClick, HandleOnPartHeld);

            // An empty type set lets every type through, and starFilter 6 lets every grade
            // through. For example, types {motor} with starFilter 3 keep only grade-3 motors. A
            // false result leaves the cell out of activeItemIdxList, so SortItems neither moves it
            // nor registers it.
            if ((partsTypesFilter.Count == 0 || partsTypesFilter.Contains(playerPartDataList[idx].type)) &&
                (starFilter == 6 || playerPartDataList[idx].grade == starFilter))
            {
                activeItemIdxList.Add(idx);
                return true;
            }
            return false;
        },
        () =>
        {
            // Sorting runs in the completion callback, after every cell has been visited, so
            // activeItemIdxList is complete by then.
            SortItems(activeItemIdxList, otherFilter, isPartsOrderReverse);
        }
        );

        //Reset sell button and decompose button to disabled
        SetEnableSellBtn(false);

        SetEnableDismantleBtn(false);
    }

    public void ShowPartsUnderFilter(int starFilter, OtherFilterEnum otherFilter, HashSet<PartsType> partsTypeFilter, bool isPartOrderReversed)
    {
        //--Update part scroll list according to user-define filter
        activeItemIdxList = new List<int>();
        partCellSetter.ForEachItem
        (
        (int idx, ItemCell item) =>
        {
            PartSelectCell partCell = item as PartSelectCell;


            // Selection is cleared on every cell, whether it passes or not, so no filtered-out
            // cell stays selected.
            partCell.SetSelected(false);

            if ((partsTypeFilter.Count == 0 || partsTypeFilter.Contains(playerPartDataList[idx].type)) &&
                (starFilter == 6 || playerPartDataList[idx].grade == starFilter))
            {
                activeItemIdxList.Add(idx);
                return true;
            }
            return false;
        },
        () =>
        {
            SortItems(activeItemIdxList, otherFilter, isPartOrderReversed);

            //When change part filter, Reset sell button and decompose button to disabled
            SetEnableSellBtn(false);

            SetEnableDismantleBtn(false);

            // onResetSelected runs last, after the cells are reordered and the buttons are
            // disabled.
            if (onResetSelected != null)
            {
                onResetSelected();
            }
        }
        );
    }

    #endregion

    #region SetupAPI
    private void SortItems(List<int> activeItemList, OtherFilterEnum _otherFilter, bool _isPartsOrderReverse)
    {
        scrollRectItemListener.Reset();

        int reverseVal = (_isPartsOrderReverse ? -1 : 1);
        // The grid layout is turned off while sibling indices change and is turned back on only
        // after every passing cell has moved.
        gridLayoutGroup.enabled = false;
        activeItemList.Sort((int x, int y) =>
        {
            return PartsDataManager.ComparePartData(playerPartDataList[x],
                                                    playerPartDataList[y],
                                                    Util.GetName(_otherFilter));
        });

        if (_isPartsOrderReverse)
        {
            // The reverse is applied after the sort, using the enum's name as the compare key; for
            // example, sorted [1, 7, 4] becomes [4, 7, 1].
            activeItemList.Reverse();
        }

        for (int i = 0; i < activeItemList.Count; ++i)
        {
            ItemCell item = partCellSetter.GetItem(activeItemList[i]);

            // Sibling index i puts the i-th sorted cell at position i, so passing cells come first
            // in the container. With [4, 7, 1], cell 4 moves to position 0.
            item.rectTransform.SetSiblingIndex(i);

            ScrollRectItem scrollItem = item.GetComponent<ScrollRectItem>();

            // Each scroll item's content is hidden before it goes back to the listener, which was
            // reset at the start and so holds only passing cells.
            scrollItem.HideContent();
            scrollRectItemListener.AddItem(scrollItem);
        }

        scrollRectItemListener.EnableItems();
        gridLayoutGroup.enabled = true;
    }

    private void CreateNewPartCell(PartsData partData, 
                                    PartSelectCell partCell)
    {
        // Set basic info
        UIResourceManager.SetPartIcon(partData.resId,
                                        partCell.IconImage,
                                        partData.type,
                                        true);

        // Body parts also tint the icon with their colour and load their sticker into the cover
        // image; wheel parts show their size name.
        if (partData is BodyData)
        {
            partCell.IconImage.color = ((BodyData)partData).color;
            UIResourceManager.SetPartIcon(((BodyData)partData).sticker,
                                        partCell.IconCoverImg,
                                        partData.type,
                                        true);
        }
        else if (partData is WheelData)
        {
            partCell.size = Util.GetName(((WheelData)partData).size);
        }

        // A level at or above maxLevel shows the localized MAX text; otherwise, for example, level
        // 5 shows "Lv.5".
        if (partData.level >= partData.maxLevel)
        {
            partCell.level = TwitchyDynamicLocalizer.Get("MAX");
        }
        else
        {
            partCell.level = "Lv." + partData.level;
        }

        partCell.rank = UIResourceManager.GetGradeIcon((GradeStar)partData.grade);

        // Display "In Use" or "New" tag over the card
        if (GameDataManager.PlayerDataManager.IsPartInUse(partData.id))
        {
            // In-use takes precedence: the new tag is set only when the part is not in use.
            partCell.SetInUse(true);
        }
        else if (GameLocalSaveManager.IsNewPart(partData.id))
        {
            partCell.SetNew(true);
        }

        // Display mod-stone icons over mod socket
        if (partData.modSlots != null)
        {
            // When modSlots exists, all three sockets are set. A slot with a nonzero type and a
            // zero count gets its type index plus 3, so type 2 becomes 5. Sockets past the end of
            // modSlots get 7.
            for (int i = 0; i < 3; ++i)
            {
                if (i < partData.modSlots.Length)
                {
                    int modIdx = (int)partData.modSlots[i].type;
                    if (modIdx != 0 && partData.modSlots[i].count == 0)
                    {
                        modIdx += 3;
                    }
                    partCell.SetMod(i, modIdx);
                }
                else
                {
                    partCell.SetMod(i, 7);
                }
            }

        }

        partCell.SetLocked(GameLocalSaveManager.IsPartLocked(partData.id));
    }



    protected override void SetInternalBtns()
    {
        // += adds the value OnClickActionBtns holds at this moment, so a later assignment does not
        // reach the buttons; the field must be set before this runs.
        internalButtonAry[1].onSubBtnClicked += OnClickActionBtns;

        base.SetInternalBtns();
    }
    #endregion


    // Events
    private void HandleOnPartPicked(int idx, ItemCell cell)
    {
        // A part with a non-empty carId, or a locked part, shows a popup and stays unselected
        // without the delegate being asked.
        PartsData partData = playerPartDataList[idx];

        // Can't select 'in-use' part
        if (!string.IsNullOrEmpty(partData.carId))
        {
            PopupController.AddMessagePopup(" ", $"{TwitchyDynamicLocalizer.Get("PARTS_IN_USE")}");
            return;
        }

        if (GameLocalSaveManager.IsPartLocked(partData.id))
        {
            PopupController.AddMessagePopup(" ", $"{TwitchyDynamicLocalizer.Get("PARTS_LOCKED")}");
            return;
        }


        if (partSelectedDelegate == null)
        {
            return;
        }

        PartSelectCell partCell = cell as PartSelectCell;
        // The delegate's result sets the cell's selected state; for example, returning false
        // leaves the cell deselected.
        partCell.SetSelected(partSelectedDelegate(playerPartDataList[idx].id));
    }

    /// <summary>
    /// In group 1, button 0 is sell and button 1 is dismantle. interactable follows _isEnable.
    /// Animation state 1 or 0 is written to CurrentStateIndex when _isAnimImmediate is true and to
    /// RequestedStateIndex otherwise.
    /// </summary>
    public void SetEnableSellBtn(bool _isEnable, bool _isAnimImmediate = false)
    {
        internalButtonAry[1][0].Btn.interactable = _isEnable;
        int btnState = _isEnable ? 1 : 0;
        if (_isAnimImmediate)
        {
            internalButtonAry[1][0].TwitchyAnimations[0].CurrentStateIndex = btnState;
        }
        else
        {
            internalButtonAry[1][0].TwitchyAnimations[0].RequestedStateIndex = btnState;
        }
    }
    public void SetEnableDismantleBtn(bool _isEnable, bool _isAnimImmediate = false)
    {
        internalButtonAry[1][1].Btn.interactable = _isEnable;
        int btnState = _isEnable ? 1 : 0;
        if (_isAnimImmediate)
        {
            internalButtonAry[1][1].TwitchyAnimations[0].CurrentStateIndex = btnState;
        }
        else
        {
            internalButtonAry[1][1].TwitchyAnimations[0].RequestedStateIndex = btnState;
        }
    }

    public override void PlayViewLeaveAnimation(Action callback)
    {
        gridLayoutGroup.gameObject.SetActive(false);// turn Off until ShowView would be call

        base.PlayViewLeaveAnimation(callback);
    }


    private void HandleOnPartDoubleClick(int idx, ItemCell item)
    {
        // Do Nothing...
    }

    private void HandleOnPartHeld(int idx, ItemCell item)
    {
        // Do button=pointer pressed-holded
        PartsData partData = playerPartDataList[idx];

        // Holding a new part clears its new tag on the cell and in the local save, and writes the
        // save before the preview opens.
        if (GameLocalSaveManager.IsNewPart(partData.id))
        {
            (item as PartSelectCell).SetNew(false);
            GameLocalSaveManager.RemoveNewParts(partData.id);
            GameLocalSaveManager.SaveLastNewParts();
        }

        AddPartPreviewPopup(partData);
    }



    #region Popup
    private PartPreviewPopup AddPartPreviewPopup(PartsData partData)
    {
        // The title fills the localized format with the part type's localized name, and the popup
        // is requested with the Queue action. The as cast yields null if a different popup type
        // comes back.
        PartPreviewPopup popup = PopupController.AddPopup(new Dictionary<string, object>{
        {"TYPE", "PartPreview"},
        {"PART_DATA", partData},

        {"TITLE", string.Format(TwitchyDynamicLocalizer.Get("BUILD_FRAGMENT_TITLE"), TwitchyDynamicLocalizer.Get(Util.GetName(partData.type)))},
        {"OK", TwitchyDynamicLocalizer.Get("OK")}
        },
        PopupController.PopupActionEnum.Queue
        ) as PartPreviewPopup;

        return popup;
    }
    #endregion



}
