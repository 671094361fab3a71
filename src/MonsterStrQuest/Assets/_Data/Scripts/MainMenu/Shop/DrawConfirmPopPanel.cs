/*
 * Calls run in a fixed order. SetPackageData fills the name, price and currency icon with the
 * buttons hidden, and ShowConfirmBtn reveals cancel and confirm. SetStartingState stores the
 * draw's result and rewinds the animation, and PlayDrawAnim plays it. The rewards and discountInfo
 * fields carry the result from SetStartingState into PlayDrawAnim's callbacks, so the result must
 * be set before the animation is played.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Twitchy;
using Twitchy.Localization;

/// <summary>
/// The draw's pop panel: it shows the package and its price and asks to confirm (onSelected),
/// then plays the draw animation and shows what was won; its ok button ends it (OnDrawFinished). A draw that
/// gave a discount (its discountInfo) offers the next draw at the discount's cost beside ok, by the confirm button.
/// internalButtonAry: 0 cancel, 1 confirm, 2 ok.
/// </summary>
public class DrawConfirmPopPanel : ConfirmPopPanel {

    public Action OnDrawFinished;

    [SerializeField] private TwitchyAnimation drawAnim;
    [SerializeField] private ItemListBox itemListBox;
    [SerializeField] private RankedItemCell itemPrefab;

    private List<object> rewards = new List<object>();
    private Dictionary<string, object> discountInfo;

    protected override void Set()
    {
        base.Set();
        // The handler reads OnDrawFinished when ok is clicked, so a listener assigned after Set
        // still runs.
        internalButtonAry[2].onClick = (_go) =>
        {
            if (OnDrawFinished != null)
            {
                OnDrawFinished();
            }
        };
        // Hides all three buttons until a package is set.
        SetButtonsVisible(false, false);
    }

    public void SetPackageData(Dictionary<string, object> drawData)
    {
        // Throws if the currency string is not a StoreDataManager.Currency name; case must match
        // because ParseTo's ignoreCase defaults to false.
        var currency = Util.ParseTo<StoreDataManager.Currency>((string)drawData["currency"]);
        // A package without a groupId gets an empty id for its localized name.
        string packageId = drawData.ContainsKey("groupId") ? (string)drawData["groupId"] : string.Empty;

        valueAry[0].text = TwitchyDynamicLocalizer.Get(packageId);
        // cost may arrive as any numeric type, so it is converted rather than cast.
        valueAry[1].text = Convert.ToInt32(drawData["cost"]).ToString();
        Interfaces[0].imgs[0].sprite = UIResourceManager.GetCurrencyIcon(currency);
        SetButtonsVisible(false, false);
    }

    public void ShowConfirmBtn()
    {
        SetButtonsVisible(true, false);
    }

    /// <summary>
    /// the draw's result: its rewards are what the animation then shows
    /// </summary>
    public void SetStartingState(Dictionary<string, object> returnData)
    {
        // Missing rewards give an empty list, so the item box is set up with zero cells.
        rewards = returnData.ContainsKey("rewards") ? (List<object>)returnData["rewards"] : new List<object>();
        discountInfo = returnData.ContainsKey("discountInfo") ? (Dictionary<string, object>)returnData["discountInfo"] : null;
        SetButtonsVisible(false, false);
        // Returns the animation to state 0, the state that PlayDrawAnim moves on from.
        drawAnim.CurrentStateIndex = 0;
    }

    public void PlayDrawAnim()
    {
        drawAnim.AcceptSetRequestedStateIndex(1, () =>
        {
            // The list is built inside the animation's callback, from the rewards that
            // SetStartingState left.
            itemListBox.Setup(rewards.Count, itemPrefab, SetRewardCell);
            itemListBox.OpenItems(() =>
            {
                // After the items open, only ok is shown, unless a discount brings confirm back
                // too.
                SetButtonsVisible(false, true);
                if (discountInfo != null)
                {
                    // Overwrites the package price with the discount's cost, so the confirm
                    // offered beside ok shows that price.
                    valueAry[1].text = Convert.ToInt32(discountInfo["cost"]).ToString();
                    internalButtonAry[1].gameObject.SetActive(true);
                }
            });
        });
    }

    private void SetRewardCell(int i, ItemCell item)
    {
        // The cast assumes that itemPrefab's cells are PartItemCell.
        PartItemCell cell = (PartItemCell)item;
        var reward = (Dictionary<string, object>)rewards[i];
        string type = (string)reward["type"];

        // Materials only need an icon, so the method returns early and leaves cell.rank as it was.
        if (type == "mat" || type == "rndmat")
        {
            cell.Type = PartItemCell.ItemType.mat;
            UIResourceManager.SetMaterialIcon((string)reward["id"], cell.IconImage, true);
            return;
        }

        string partId = string.Empty;
        if (type == "part" || type == "rndpart")
        {
            cell.Type = PartItemCell.ItemType.part;
            var data = (Dictionary<string, object>)reward["data"];
            // Part data keys its id as id or, failing that, as partId.
            partId = data.ContainsKey("id") ? (string)data["id"] : (string)data["partId"];
        }
        else
        {
            // Any type other than mat, rndmat, part or rndpart is shown as a fragment, with the
            // reward's own id as its part id.
            cell.Type = PartItemCell.ItemType.frag;
            partId = (string)reward["id"];
        }

        Dictionary<string, object> part = GameDataManager.PartsDataManager.GetPartsDict(partId);
        // The icon uses the part's modelId when it has one, and otherwise the part id itself.
        string resId = part.ContainsKey("modelId") ? (string)part["modelId"] : partId;
        PartsType partType = PartsDataManager.GetPartsTypeByPartId(partId);
        UIResourceManager.SetPartIcon(resId, cell.IconImage, partType, true);
        // grade is converted to a number and cast to GradeStar to pick the rank icon.
        cell.rank = UIResourceManager.GetGradeIcon((GradeStar)Convert.ToInt32(part["grade"]));
    }

    private void SetButtonsVisible(bool isConfirm, bool isOk)
    {
        internalButtonAry[0].gameObject.SetActive(isConfirm);
        internalButtonAry[1].gameObject.SetActive(isConfirm);
        internalButtonAry[2].gameObject.SetActive(isOk);
    }
}
