using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Store slidingpanel item cell component that can show multiple different informations for the user
/// </summary>
public class StorePackageCell : StoreCell
{
    /// <summary>
    /// Texts that shows the sub informations for this entry
    /// </summary>
    [SerializeField] protected Text[] subTexts;

    /// <summary>
    /// Images that shows the sub informations for this entry
    /// </summary>
    [SerializeField] protected Image[] subImages;

    /// <summary>
    /// Gets the sub texts for this cell
    /// </summary>
    public Text[] SubTexts { get { return subTexts; } }

    /// <summary>
    /// Sets the sub text corresponding to the index with the given value
    /// </summary>
    /// <param name="idx">Index of the sub text</param>
    /// <param name="value">Value of the text to be shown</param>
    public virtual void SubText(int idx, string value)
    {
        // idx must be within subTexts. Null or empty hides that sub text and keeps its old value,
        // so the text in SubTexts still holds it.
        subTexts[idx].enabled = !string.IsNullOrEmpty(value);

        if (subTexts[idx].enabled)
        {
            subTexts[idx].text = value;
        }
    }

    /// <summary>
    /// Gets the sub image index with the given index
    /// </summary>
    public Image[] SubImages { get { return subImages; } }
}
