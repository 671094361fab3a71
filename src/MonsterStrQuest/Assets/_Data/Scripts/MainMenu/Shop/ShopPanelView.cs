/*
 * Top-level shop panel where the player picks which shop to open. It logs page entry on each
 * enable, keeps a pool of table cells sized to a requested count, greys out one type button, and
 * raises the base OnClickPanelButton by index, either directly or from a PackageType name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopPanelView : UIPanelView {
    
    //========================================
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private UITableCell packageCellPrefab;
    [SerializeField] private List<UITableCell> packageCellList = new List<UITableCell>();

    //========================================

    public enum ButtonIdx
    {
        Draw,
        Currency,
        Parts,
        Stamina,
        Inventory
            
    }
    
    
    
    private void OnClickDrawPackage(int idx)
    {
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        FlurryTopManager.LogEnterPage("Shop", "Type Select");
    }

    /// <summary>
    /// Reuses existing cells, instantiates more as needed and destroys any extra ones. For example,
    /// with 3 existing cells, a count of 5 adds 2, and a count of 1 destroys the last 2. Every cell
    /// is given a listener that calls OnClickDrawPackage.
    /// </summary>
    public void SetupPackageTable(int numOfCell)
    {
        RectTransform contentTransform = scrollRect.content;

        for (int i = 0; i < numOfCell; i++)
        {
            UITableCell cell;
            if (i < packageCellList.Count)
            {
                cell = packageCellList[i];
                // Old listeners are cleared before a new one is added, so repeated setups don't
                // stack handlers on the same cell.
                cell.RemoveAllClickButtonListener();
            }
            else
            {
                cell = Instantiate(packageCellPrefab);
                packageCellList.Add(cell);
                cell.transform.SetParent(contentTransform);
                cell.transform.localScale = Vector3.one;
            }
            cell.AddClickButtonListener((idx) =>
            {
                OnClickDrawPackage(idx);
            });
        }

        while (packageCellList.Count > numOfCell)
        {
            Destroy(packageCellList[packageCellList.Count - 1].gameObject);
            packageCellList.RemoveAt(packageCellList.Count - 1);
        }
    }

    public void DisableItemShop()
    {
        // Greys the button at the Stamina index and every Image under it.
        var buttonColor = ButtonList[(int) ButtonIdx.Stamina].colors;
        buttonColor.normalColor = Color.gray;
        ButtonList[(int) ButtonIdx.Stamina].colors = buttonColor;
        var texts = ButtonList[(int) ButtonIdx.Stamina].GetComponentsInChildren<Image>();
        foreach (var text in texts)
        {
            text.color = Color.gray;
        }
    }

    /// <summary>
    /// The enum's integer value is used as the button index, so PackageType values must line up
    /// with the button positions.
    /// </summary>
    public void SelectShop(string packageType)
    {
        var idx = Util.ParseTo<StoreDataManager.PackageType>(packageType);
        OnClickPanelButton?.Invoke((int) idx);
    }

    public  void ForceClickButtonEvent(int idx)
    {
      OnClickPanelButton?.Invoke(idx);
    }
}
