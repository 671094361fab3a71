/*
 * Extends the base cell setter so that every shown cell is also handed to a
 * ScrollRectItemListener. Each active cell's ScrollRectItem has its content hidden and is
 * registered with the listener. The listener's EnableItems makes the cells visible only after all
 * of them are built and endCallback has run. ClearItem resets the listener as well as destroying
 * the cells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemCellSetterAdv : ItemCellSetter
{
    [SerializeField]
    protected ScrollRectItemListener scrollRectItemListener;

    public override void SetItems(int itemCount, ItemSetterDelegate itemSetter, Action endCallback = null)
    {
        ClearItem();

        itemContainer.gameObject.SetActive(false);   // sorting layoutgroup 이슈 처리

        itemList = new List<ItemCell>();
        for (int i = 0; i < itemCount; i++)
        {
            ItemCell itemCell = Instantiate<ItemCell>(itemCellPrefab);
            itemCell.transform.SetParent(itemContainer, false);
            itemList.Add(itemCell);

			itemCell.gameObject.SetActive(itemSetter(i, itemCell));

			// Cells whose setter returned false are left out of the listener, and any cell that is
			// shown needs a ScrollRectItem component or s is null here.
			if (itemCell.gameObject.activeSelf)
			{
				ScrollRectItem s = itemCell.GetComponent<ScrollRectItem>();
				s.HideContent();
				scrollRectItemListener.AddItem(s);
			}
		}

		itemContainer.gameObject.SetActive(true);

        if (endCallback != null)
            endCallback();

        // 모든 ItemCell이 처리된 뒤 Visiable 처리
        scrollRectItemListener.EnableItems();
    }

    public override void AddItems(int itemCount, ItemSetterDelegate itemSetter, Action endCallback = null)
    {
        // Lets AddItems run before any SetItems has created the list.
        if (itemList == null)
            itemList = new List<ItemCell>();

        for (int i = 0; i < itemCount; i++)
        {
            ItemCell itemCell = Instantiate<ItemCell>(itemCellPrefab);
            itemCell.transform.SetParent(itemContainer, false);
            itemList.Add(itemCell);

			// The setter receives the loop counter, not the list position: with 5 cells already
			// present and itemCount 3, it is called with 0, 1 and 2 for cells stored at 5, 6 and
			// 7.
			itemCell.gameObject.SetActive(itemSetter(i, itemCell));

			if (itemCell.gameObject.activeSelf)
			{
				ScrollRectItem s = itemCell.GetComponent<ScrollRectItem>();
				s.HideContent();
				scrollRectItemListener.AddItem(s);
			}
		}

        if (endCallback != null)
            endCallback();

        // 모든 ItemCell이 처리된 뒤 Visiable 처리
        scrollRectItemListener.EnableItems();
    }

    public void AddItem(ItemSetterDelegate itemSetter)
    {
        if (itemList == null)
            itemList = new List<ItemCell>();

        ItemCell itemCell = Instantiate<ItemCell>(itemCellPrefab);
        itemCell.transform.SetParent(itemContainer, false);
        itemList.Add(itemCell);

		// Unlike AddItems, this passes the cell's list position and registers the cell with the
		// listener even when the setter hid it.
		itemCell.gameObject.SetActive(itemSetter(itemList.Count - 1, itemCell));

		ScrollRectItem s = itemCell.GetComponent<ScrollRectItem>();
		s.HideContent();
		scrollRectItemListener.AddItem(s);

		// 모든 ItemCell이 처리된 뒤 Visiable 처리
		EnableItems();
	}

    public void EnableItems()
    {
        scrollRectItemListener.EnableItems();
    }

    public override void ClearItem()
    {
        if (itemList == null)
            return;

        while (itemList.Count > 0)
        {
            Destroy(itemList[itemList.Count - 1].gameObject);
            itemList.RemoveAt(itemList.Count - 1);
        }

        scrollRectItemListener.Reset();
    }
}
