using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * ItemCell을 실제 표시하기 위한 Set 작업을 처리
 * Instantiate를 통한 생성, 위치지정, 각각의 Cell에 데이터를 등록해주는 기능
 */
public class ItemCellSetter : MonoBehaviour
{
    /// <summary>
    /// Returns whether the cell at idx is shown. False keeps the cell in itemList but inactive, so
    /// Count includes it.
    /// </summary>
    public delegate bool ItemSetterDelegate(int idx, ItemCell item);

    [SerializeField] protected RectTransform cacheTransform;   // Container의 Local Position을 활용하기 때문에 Accesser를 통해 Transform리턴
    [SerializeField] protected ItemCell itemCellPrefab;     // Cell의 Prefab을 셋팅하여 Instantiate를 통해 자동으로 적용되게 한다.
    [SerializeField] protected RectTransform itemContainer;  // 항목 Cell들이 Child로 들어가는 부모 Component
    [SerializeField] protected List<ItemCell> itemList;

    /// <summary>
    /// Counts every created cell, including ones the setter left inactive.
    /// </summary>
    public int Count 
    {
        get { return itemList.Count; }
    }

    public RectTransform CacheTransform
    {
        get
        {
            if (cacheTransform == null)
                cacheTransform = (RectTransform)transform;
            return cacheTransform;
        }
    }

    public RectTransform ItemContainer
    {
        get { return itemContainer; }
    }

    public List<ItemCell> ItemList
    {
        get { return itemList; }
    }

    public ItemCell GetItem(int idx)
    {
        return itemList[idx];
    }

    /// <summary>
    /// ItemCell을 생성하여 처리하기 위한 setter Method
    /// </summary>
    /// <param name="itemCount">생성할 ItemCell의 개수</param>
    /// <param name="itemSetter">ItemCell에 데이터를 등록하기 위한 delegate. 이 인자로 Instantiate를 통해 item이 전달된다. return bool형으로 ItemCell을 출력할지 안할지 결정할 수 있다.</param>
    /// <param name="endCallback">ItemCell생성이 끝난 뒤 internal로 호출되는 callback method</param>
    public virtual void SetItems(int itemCount, ItemSetterDelegate itemSetter, Action endCallback = null)
    {
        // Without a container nothing is cleared or built, and endCallback is not called.
        if (itemContainer == null)
            return;

        ClearItem();

        itemContainer.gameObject.SetActive(false);   // sorting layoutgroup 이슈 처리

        // A new list replaces the old one, so a list obtained earlier through ItemList is not
        // updated.
        itemList = new List<ItemCell>();
        for (int i = 0; i < itemCount; i++)
        {
            ItemCell itemCell = Instantiate<ItemCell>(itemCellPrefab);
            itemCell.transform.SetParent(itemContainer, false);
            itemList.Add(itemCell);

            // The cell is already parented when the setter runs, so it sits in the container while
            // its data is set.
            itemCell.gameObject.SetActive(itemSetter(i, itemCell));
        }

        itemContainer.gameObject.SetActive(true);

        if (endCallback != null)
            endCallback();
    }

    /// <summary>
    /// Appends without clearing, so itemList must already exist. The setter's index counts within
    /// this batch only: with 3 cells present, adding 2 passes 0 and 1 for the cells stored at 3 and
    /// 4.
    /// </summary>
    public virtual void AddItems(int itemCount, ItemSetterDelegate itemSetter, Action endCallback = null)
    {
        for (int i = 0; i < itemCount; i++)
        {
            ItemCell itemCell = Instantiate<ItemCell>(itemCellPrefab);
            itemCell.transform.SetParent(itemContainer, false);
            itemList.Add(itemCell);

            itemCell.gameObject.SetActive(itemSetter(i, itemCell));
        }

        if (endCallback != null)
            endCallback();
    }

    /// <summary>
    /// 활성화된 ItemCell 초기화
    /// </summary>
    public virtual void ClearItem()
    {
        if (itemList == null)
            return;

        while (itemList.Count > 0)
        {
            Destroy(itemList[itemList.Count-1].gameObject);
            itemList.RemoveAt(itemList.Count-1);
        }
    }

    /// <summary>
    /// 활성화된 ItemCell 재처리
    /// </summary>
    /// <param name="itemSetter">ItemCell에 데이터를 등록하기 위한 delegate. 이 인자로 현재활성화된 item이 전달된다.</param>
    /// <param name="endCallback">ItemCell 처리가 끝난 뒤 internal로 호출되는 callback method</param>
    public void ForEachItem(ItemSetterDelegate itemSetter, Action endCallback = null)
    {
        for (int i = 0; i < itemList.Count; i++)
        {
            itemList[i].gameObject.SetActive(itemSetter(i, itemList[i]));
        }

        if (endCallback != null)
            endCallback();
    }
}
