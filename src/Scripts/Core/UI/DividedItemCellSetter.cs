/*
 * Adds divider cells to the same container as the setter's items, creating one from dividerPrefab
 * per call and keeping it in a list that is created on first use.
 */
using System.Collections.Generic;
using UnityEngine;

public class DividedItemCellSetter : ItemCellSetter
{
    [SerializeField]
    private ItemCell dividerPrefab;

    [SerializeField]
    private List<ItemCell> dividerList;

    #region PUBLIC
    public List<ItemCell> DividerList => dividerList;

    public void AddDivider(ItemSetterDelegate itemSetter)
    {
        if (dividerList == null)
        {
            dividerList = new List<ItemCell>();
        }

        var count = dividerList.Count;
        var divider = Instantiate(dividerPrefab);
        divider.transform.SetParent(itemContainer, false);

        dividerList.Add(divider);

        // itemSetter gets the divider's index in dividerList (the count before it was added), and
        // its bool result sets whether the divider is shown.
        divider.gameObject.SetActive(itemSetter(count, divider));
    }
    #endregion
}
