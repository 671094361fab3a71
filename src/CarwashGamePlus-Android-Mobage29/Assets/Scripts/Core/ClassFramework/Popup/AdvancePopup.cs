/*
 * Builds a list popup by instantiating one cell per item from a prefab under a container. A
 * caller-supplied callback fills each cell and decides whether it is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

public class ItemListPopup : AdvancePopup
{
    public delegate bool ItemSetterDelegate(int idx, PartItemCell item);

    [SerializeField]
    PartItemCell prefab_item_slot;
    [SerializeField]
    Transform itemContainer;
    [SerializeField]
    List<PartItemCell> itemList;

    public void SetItems(int itemCount, ItemSetterDelegate itemSetter) {
        itemList = new List<PartItemCell>();
        for (int i = 0; i < itemCount; i++) {
            PartItemCell item = GameObject.Instantiate<PartItemCell>(prefab_item_slot);
            item.transform.SetParent(itemContainer, false);
            itemList.Add(item);
            // The callback's return value sets visibility, so returning false keeps the cell in
            // itemList but hides it.
            item.gameObject.SetActive(itemSetter(i, item));
        }
    }
}
