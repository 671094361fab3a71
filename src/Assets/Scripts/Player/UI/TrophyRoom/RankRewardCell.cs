using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Slidingpanel items cell that shows the reward for current rank
/// </summary>
public class RankRewardCell : ItemTextCell
{
    /// <summary>
    /// Text that shows what kind of reward is received for achieving the current rank
    /// </summary>
    [SerializeField] protected Text rewardText;

    /// <summary>
    /// Text that shows what is this the requirement to achieve this rank
    /// </summary>
    [SerializeField] protected Text requirementText;

    /// <summary>
    /// Reference to item cell setter that is capable of setting the items shown in this cell
    /// </summary>
    [SerializeField] protected ItemCellSetter itemCellSetter;

    /// <summary>
    /// Sets whether this cell is the cell that shows the current rank
    /// </summary>
    [SerializeField] private bool highlightCell;

    /// <summary>
    /// Get and set reward title
    /// </summary>
    public virtual string RewardTitle
    {
        get { return rewardText.text; }
        set
        {
            // Null or empty hides the title and leaves the old text, which the getter still
            // returns.
            rewardText.enabled = !string.IsNullOrEmpty(value);

            if (rewardText.enabled)
            {
                rewardText.text = value;
            }
        }
    }

    /// <summary>
    /// Get and set requirement
    /// </summary>
    public virtual string Requirement
    {
        get { return requirementText.text; }
        set
        {
            // The requirement text follows the same rule as the title.
            requirementText.enabled = !string.IsNullOrEmpty(value);

            if (requirementText.enabled)
            {
                requirementText.text = value;
            }
        }
    }

    /// <summary>
    /// Set items for the reward of current rank
    /// </summary>
    /// <param name="itemCount">Number of items received</param>
    /// <param name="itemSetter">Item setter delegate that handles the setup of each item when the list is updated</param>
    public void SetItems(int itemCount, ItemCellSetter.ItemSetterDelegate itemSetter)
    {
        // The third argument is always null from this cell; each item is filled by the given
        // delegate.
        itemCellSetter.SetItems(itemCount, itemSetter, null);
    }

    public virtual bool Highlight
    {
        // Only stores the flag; this cell changes nothing on screen when it is set.
        get { return highlightCell; }
        set { highlightCell = value; }
    }
}
