using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cell that holds a rank image for UI sliding panel
/// </summary>
public class RankedItemCell : ItemTextCell
{
    /// <summary>
    /// Text that to indicate the rank of the item in this cell
    /// </summary>
    [SerializeField] protected Image rankImg;

    /// <summary>
    /// gets and sets the image of the rank
    /// </summary>
    public virtual Sprite rank
    {
        get { return rankImg.sprite; }
        set
        {
            // A null sprite hides the rank image but leaves the old sprite, which the getter still
            // returns.
            rankImg.enabled = (value != null);

            if (rankImg.enabled)
            {
                rankImg.sprite = value;
            }
        }
    }
}
