/*
 * Builds an event-history list from several cell prefabs, one per kind of entry. Init empties the
 * list and hides the container, AddItem is then called once per entry, and EnableItems shows the
 * container at the end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventHistoryItemCellSetter : ItemCellSetter
{
    [SerializeField] protected EventHistoryCell[] itemCellPrefabs;

    /// <summary>
    /// Each value is used as an index into itemCellPrefabs, so the prefab array must follow this
    /// order, MemberChat at 0 through JoinRequest at 3.
    /// </summary>
    public enum ItemCellIdx
    {
        MemberChat,
        PlayerChat,
        TextEvent,
        JoinRequest
    }

    public void Init()
    {
        ClearItem();
        itemContainer.gameObject.SetActive(false);
        itemList = new List<ItemCell>();
    }

    public void AddItem(ItemCellIdx idx, ItemSetterDelegate itemSetter)
    {
        EventHistoryCell itemCell = Instantiate<EventHistoryCell>(itemCellPrefabs[(int)idx]);
        itemCell.transform.SetParent(itemContainer, false);
        itemList.Add(itemCell);

        // The setter gets the new cell's list position, Count-1, and its return value decides
        // whether the cell is shown.
        itemCell.gameObject.SetActive(itemSetter(itemList.Count - 1, itemCell));
        ScrollRectItem s = itemCell.GetComponent<ScrollRectItem>();
    }

    public void EnableItems()
    {
        itemContainer.gameObject.SetActive(true);
    }

    public void ReloadItems()
    {
    }
    
    public override void SetItems(int itemCount, ItemSetterDelegate itemSetter, Action endCallback = null)
    {
    }

    public override void AddItems(int itemCount, ItemSetterDelegate itemSetter, Action endCallback = null)
    {
    }
}
