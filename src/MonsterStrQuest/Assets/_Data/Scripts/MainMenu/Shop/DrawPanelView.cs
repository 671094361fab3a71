/*
 * SetData rebuilds the page from a dictionary of packages keyed by id. It destroys the old cells
 * first and then marks the page ready. Each cell's button routes to SelectPackage, which passes
 * the id on only if it is in the current list. OnEnable also logs entry to the Shop/Draw page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Twitchy.Localization;

/// <summary>
/// The draw (gashapon) page: one cell for each active draw package, with its name and price.
/// Tapping a package's button selects it (OnDrawPackageSelect).
/// </summary>
public class DrawPanelView : UIPanelView {

    public Action<string> OnDrawPackageSelect;

    //========================================
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private SelectableCell packageCellPrefab;
    private List<SelectableCell> packageCellList = new List<SelectableCell>();
    private List<string> packageIdList = new List<string>();
    private bool isDrawPackageReady = false;

    //========================================

    public bool IsDrawPackageReady { get { return isDrawPackageReady; } }

    protected override void OnEnable()
    {
        base.OnEnable();
        FlurryTopManager.LogEnterPage("Shop", "Draw");
    }

    public void SetData(Dictionary<string, object> drawPackagesDatas)
    {
        RectTransform contentTransform = scrollRect.content;

        // Removes cells from the front until the list is empty. Destroy only takes effect at frame
        // end, but the list drops each cell at once.
        while (packageCellList.Count > 0)
        {
            Destroy(packageCellList[0].gameObject);
            packageCellList.RemoveAt(0);
        }
        packageIdList.Clear();

        foreach (var drawPackage in drawPackagesDatas)
        {
            var drawData = (Dictionary<string, object>)drawPackage.Value;
            string packageId = drawPackage.Key;
            // An unknown currency name throws here and stops the rebuild partway through.
            var currency = Util.ParseTo<StoreDataManager.Currency>((string)drawData["currency"]);

            SelectableCell cell = Instantiate(packageCellPrefab);
            cell.gameObject.SetActive(true);
            // SetParent keeps the world position by default, so the local scale is reset to one
            // right after.
            cell.transform.SetParent(contentTransform);
            cell.transform.localScale = Vector3.one;

            cell.Txts[0].text = TwitchyDynamicLocalizer.Get(packageId);
            cell.Txts[1].text = Convert.ToInt32(drawData["cost"]).ToString();
            cell.ThumbnailImgs[0].sprite = UIResourceManager.GetCurrencyIcon(currency);
            // The lambda captures this iteration's packageId, so each button selects its own
            // package.
            cell.WdBtns[0].onClick = (_go) =>
            {
                SelectPackage(packageId);
            };

            packageCellList.Add(cell);
            packageIdList.Add(packageId);
        }

        // Set even when the dictionary is empty.
        isDrawPackageReady = true;
    }

    public SelectableCell GetPackageCell(int idx)
    {
        // idx follows the dictionary's iteration order; an index out of range throws.
        return packageCellList[idx];
    }

    public void SelectPackage(string packageId)
    {
        // Ids not in the last SetData are ignored, and so is a call with no listener.
        if (OnDrawPackageSelect != null && packageIdList.Contains(packageId))
        {
            OnDrawPackageSelect(packageId);
        }
    }
}
