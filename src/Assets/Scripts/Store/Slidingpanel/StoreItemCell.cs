using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Store slidingpanel item cell component for entries able to be bought with currency that will yield items
/// </summary>
public class StoreItemCell : StoreCell
{
    /// <summary>
    /// Reference to item cell setter that is capable of setting the items shown in this cell.
    /// It's used to show the player what this entry will give to the player instead of using an image or text.
    /// </summary>
    [SerializeField] protected ItemCellSetter itemCellSetter;

    /// <summary>
    /// Set items yielded by purchasing this entry.
    /// </summary>
    /// <param name="itemCount">Number of items received</param>
    /// <param name="itemSetter">Item setter delegate that handles the setup of each item when the list is updated</param>
    public void SetItems(int itemCount, ItemCellSetter.ItemSetterDelegate itemSetter)
    {
        // Passes null as the third argument, as RankRewardCell does; the given delegate fills each
        // yielded item.
        itemCellSetter.SetItems(itemCount, itemSetter, null);
    }
}
