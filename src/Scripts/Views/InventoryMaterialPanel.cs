/*
 * Shows a scrollable list of materials from an id-to-quantity dictionary and reports which one was
 * tapped. SetData copies the keys into materialsIDs so that a cell index maps back to an id. It
 * fills one cell per key and registers each cell's scroll item, then enables them all once filling
 * ends. A tap looks up the id by index and passes it to OnClickMaterialCell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;




using Twitchy.Localization;

using Twitchy.Animation;

public class InventoryMaterialPanel : UIPanelView
{
    #region DATA
    // Data
    private Dictionary<string, int> materialsDatas;
    protected List<string> materialsIDs = new List<string>();

    // Config
    [SerializeField]
    protected int materialCellMaxQuantity = 99;
    #endregion

    [SerializeField]
    private ItemCellSetter materialCellSetter;
    [SerializeField]
    private ScrollRectItemListener scrollRectItemListener;

    protected Action<string, Action> OnClickMaterialCell;



    #region Panel - API
    private void CreateNewMaterialCell(string matId, int matQty, PartItemCell partCell)
    {
        // Get material data
        Dictionary<string, object> matInfo = GameDataManager.PartsDataManager.GetMaterialData(matId);

        UIResourceManager.SetMaterialIcon(matId, partCell.IconImage, true);

        // matInfo must hold a "grade" entry that converts to int; a missing key throws from the
        // dictionary indexer.
        partCell.rank = UIResourceManager.GetGradeIcon((GradeStar)Convert.ToInt32(matInfo["grade"]));
        partCell.Text = matQty.ToString();
    }
    #endregion
    #region SCROLL- API
    public void SetData(Dictionary<string, int> _materialData,
                    Action<string, Action> _handleOnClickMaterialCell)
    {
        materialsDatas = _materialData;
        // current click card
        OnClickMaterialCell = _handleOnClickMaterialCell;

        // display material setting
        materialsIDs = new List<string>(materialsDatas.Keys);
        // Cells follow the dictionary's enumeration order. The scroll listener is cleared before
        // the new cells are added to it.
        scrollRectItemListener.Reset();

        materialCellSetter.SetItems
        (
        materialsIDs.Count,
        (int idx, ItemCell item) =>
        {
            PartItemCell partCell = item as PartItemCell;
            CreateNewMaterialCell(materialsIDs[idx],
                                    materialsDatas[materialsIDs[idx]],
                                    partCell);

            partCell.SetupButtonListener(idx, HandleOnMaterialPicked);

            ScrollRectItem scrollItem = item.GetComponent<ScrollRectItem>();

            scrollItem.HideContent();
            scrollRectItemListener.AddItem(scrollItem);

            // Every material is shown; no entry is filtered out.
            return true;
        },
        () =>
        {
            scrollRectItemListener.EnableItems();
        }
        );
    }


    // Events
    private void HandleOnMaterialPicked(int idx, ItemCell item)
    {
        string id = materialsIDs[idx];


        // The callback passed along is empty, so nothing runs when the receiver invokes it.
        OnClickMaterialCell(id, () => { });
    }
    #endregion

}
