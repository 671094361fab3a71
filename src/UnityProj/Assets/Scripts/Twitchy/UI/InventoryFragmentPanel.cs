/*
 * Lists the player's fragments by part id, each cell showing the held and needed counts, and
 * reports a picked cell through OnCreatePart. SetData takes a map from part id to quantity, keeps
 * the key order as the cell index order and has the cell setter build one cell per id, registering
 * each with the scroll listener. UpdateFragments later rewrites the count on one cell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Twitchy;
using Twitchy.UI;
using Twitchy.Localization;

public class InventoryFragmentPanel : UIPanelView
{
    public Action<string> OnCreatePart;
    private Dictionary<string, int> fragmentsDatas;

    [SerializeField]
    private ItemCellSetter fragmentCellSetter;

    [SerializeField]
    private ScrollRectItemListener scrollRectItemListener;

    protected int fragmentCellMaxQuantity = 999;
    protected Dictionary<string, List<SelectableCell>> fragmentIDCellPairs = new Dictionary<string, List<SelectableCell>>();

    /// <summary>
    /// Cell index i shows fragmentsIDs[i], and both the pick handler and UpdateFragments rely on
    /// this order.
    /// </summary>
    protected List<string> fragmentsIDs = new List<string>();

    public void UpdateFragments(string _fragmentID, int fragQty)
    {
        // The needed count is the part's "frag" value. A held count below it shows in red; for
        // example, 3 of 10 gives a red 3 followed by /10. A quantity of 0 or less hides the cell
        // instead.
        int idx = this.fragmentsIDs.IndexOf(_fragmentID);
        Dictionary<string, object> partsDict = GameDataManager.PartsDataManager.GetPartsDict(_fragmentID);

        int targetQty = Convert.ToInt32(partsDict["frag"]);
        PartItemCell targetFragmentCell = (PartItemCell)this.fragmentCellSetter.GetItem(idx);

        if (fragQty > 0)
        {
            if (targetQty > fragQty)
                targetFragmentCell.Text = "<color=#ff0000>" + fragQty + "</color>/" + targetQty;
            else
                targetFragmentCell.Text = "" + fragQty + "/" + targetQty;
        }
        else
        {
            targetFragmentCell.gameObject.SetActive(false);
        }
    }

    private void HandleOnFragmentPicked(int idx, ItemCell item)
    {
        string fragID = this.fragmentsIDs[idx];

        if (OnCreatePart != null)
            OnCreatePart(fragID);
    }

    /// <summary>
    /// Body parts get a color tint and a sticker layer, and wheels show their size. Every part
    /// shows its grade icon and the same red-when-short count as UpdateFragments.
    /// </summary>
    private void CreateNewFragmentCell(string partId, int fragQty, PartItemCell partCell)
    {
        PartsData partData = GameDataManager.PartsDataManager.CreatePartsData(partId);

        UIResourceManager.SetPartIcon(partData.resId, partCell.IconImage, partData.type, true);
        if (partData is BodyData)
        {
            partCell.IconImage.color = ((BodyData)partData).color;
            UIResourceManager.SetPartIcon(((BodyData)partData).sticker, partCell.IconCoverImg, partData.type, true);
        }
        else if(partData is WheelData)
        {
            partCell.size = Util.GetName(((WheelData)partData).size);
        }


        partCell.rank = UIResourceManager.GetGradeIcon((GradeStar)partData.grade);

        if (partData.frag > fragQty)
            partCell.Text = "<color=#ff0000>" + fragQty + "</color>/" + partData.frag;
        else
            partCell.Text = "" + fragQty + "/" + partData.frag;
    }



    public void SetData(Dictionary<string, int> _fragmentsDatas)
    {
        this.fragmentsDatas = _fragmentsDatas;
        this.fragmentsIDs = new List<string>(this.fragmentsDatas.Keys);
        this.scrollRectItemListener.Reset();

        this.fragmentCellSetter.SetItems(this.fragmentsIDs.Count, delegate (int idx, ItemCell item)
        {
            // Ids with no parts record return false before any cell setup.
            if (!GameDataManager.PartsDataManager.HasPartsDict(this.fragmentsIDs[idx]))
                return false;

            PartItemCell partCell = (PartItemCell)item;
            this.CreateNewFragmentCell(this.fragmentsIDs[idx], Convert.ToInt32(this.fragmentsDatas[this.fragmentsIDs[idx]]), partCell);
            partCell.SetupButtonListener(idx, this.HandleOnFragmentPicked, null, null);

            ScrollRectItem scrollRectItem = item.GetComponent<ScrollRectItem>();
            // Each cell's content starts hidden and is registered with the scroll listener, which
            // was reset above. The second delegate then enables the listener's items.
            scrollRectItem.HideContent();
            this.scrollRectItemListener.AddItem(scrollRectItem);
            return true;
        }, delegate ()
        {
            this.scrollRectItemListener.EnableItems();
        });
    }
}
