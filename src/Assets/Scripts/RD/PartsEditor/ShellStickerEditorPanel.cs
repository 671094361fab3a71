/*
 * Builds one selectable cell per sticker from a key-to-data dictionary and tracks two separate
 * markers on those cells: the focused sticker and the equipped sticker. SetData stores the
 * dictionary, has SetCells create the cells, then marks the starting sticker as both focused and
 * equipped. The two setters depend on stickerCells already being filled. Clicking a cell moves
 * focus to it and passes its key to onStickerPicked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShellStickerEditorPanel : UIPanelView
{
    Dictionary<string, StickerResData> stickersDict;

    [SerializeField]
    protected SelectableCell pfb_stickerCell;
    protected string equippedSticker;
    [SerializeField]
    protected GameObject stickerCellsContainers;
    protected Dictionary<string, SelectableCell> stickerCells;
    protected string focusedSticker;

    /// <summary>
    /// Changers[0] shows focus: 1 marks the focused cell, and a cell that loses focus drops to 2 if
    /// it is equipped, otherwise 0. The value must be a key of stickerCells, or the dictionary
    /// indexer throws.
    /// </summary>
    public string FocusedSticker
    {
        set
        {
            if (!string.IsNullOrEmpty(focusedSticker))
            {
                if (equippedSticker == focusedSticker)
                {
                    stickerCells[focusedSticker].Changers[0].CurrentStateIndex = 2;
                }
                else
                {
                    stickerCells[focusedSticker].Changers[0].CurrentStateIndex = 0;
                }
            }

            focusedSticker = value;
            stickerCells[focusedSticker].Changers[0].CurrentStateIndex = 1;
        }
    }

    /// <summary>
    /// Changers[1] shows the equipped mark (2). The previously equipped cell has both changers
    /// reset to 0. On the first call equippedSticker is still null, so nothing is reset.
    /// </summary>
    public string EquippedSticker
    {
        set
        {
            if (!string.IsNullOrEmpty(equippedSticker))
            {
                stickerCells[equippedSticker].Changers[0].CurrentStateIndex = 0;
                stickerCells[equippedSticker].Changers[1].CurrentStateIndex = 0;
            }
            stickerCells[value].Changers[1].CurrentStateIndex = 2;
            equippedSticker = value;
        }
    }

    protected void SetCells(Color shellColor)
    {
        // Every cell shows the same price and currency, both read from the "change_sticker"
        // edit-cost entry.
        var costDict = (Dictionary<string, object>)GameDataManager.PartsDataManager.BodyEditCost["change_sticker"];
        var priceData = System.Convert.ToInt32(costDict["currency"]);
        var curType = Util.ParseTo<StoreDataManager.Currency>((string)costDict["currency_type"]);

        stickerCells = new Dictionary<string, SelectableCell>();
        foreach (var itemSetting in stickersDict)
        {
            var cell = Instantiate(pfb_stickerCell);
            stickerCells.Add(itemSetting.Key, cell);
            cell.ThumbnailImgs[0].sprite = ResourcesManager.GetIcon(itemSetting.Value.target);
            cell.ThumbnailImgs[0].color = shellColor;
            cell.ThumbnailImgs[1].sprite = ResourcesManager.GetIcon(itemSetting.Key);
            cell.Txts[0].text = priceData.ToString();
            cell.Changers[3].CurrentStateIndex = (int)curType;
            // Each click delegate captures its own copy of the key, so each cell reports itself.
            var originalId = itemSetting.Key;
            cell.WdBtns[0].onClick = delegate (GameObject gameObject)
            {
                FocusedSticker = originalId;
                onStickerPicked(originalId);
            };
            cell.transform.SetParent(stickerCellsContainers.transform, false);
            cell.CurrentState = SelectableCell.State.Default;
        }
    }

    public System.Action<string> onStickerPicked;

    protected override void Set()
    {
        base.Set();
    }

    public void SetData(Dictionary<string, StickerResData> _stickersDict, string _startingSticker, Color shellColor)
    {
        stickersDict = _stickersDict;
        SetCells(shellColor);
        FocusedSticker = _startingSticker;
        EquippedSticker = _startingSticker;
    }
}
