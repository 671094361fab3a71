using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Store slidingpanel item cell component for entries able to be bought with currency that will yield parts.
/// Combines PartItemCell with a price tag together
/// </summary>
public class StorePartCell : StoreCell
{
    /// <summary>
    /// Reference to part item cell that shows the part, it also acts as an icon.
    /// </summary>
    [SerializeField] protected PartItemCell itemCell;

    /// <summary>
    /// Reference to the details of the parts
    /// </summary>
    [SerializeField] protected PartsDetailsBox detailsBox;

    /// <summary>
    /// Get item cell component
    /// </summary>
    public PartItemCell ItemCell { get { return itemCell; } }

    /// <summary>
    /// Get parts details component
    /// </summary>
    public PartsDetailsBox DetailsBox { get { return detailsBox; } }

    /// <summary>
    /// Get name of the part
    /// </summary>
    public string PartName { get { return detailsBox.PartName; } }
}
