using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI component that shows parts available to be used
/// Component that is shown in the select list at the bottom right
/// </summary>
public class PartSelectCell : PartItemCell
{
    /// <summary>
    /// Color highlighter that indicates if the part is current, focused, currently equipped, or none of those
    /// </summary>
    [SerializeField] private UIHighlighter highlighter;

    /// <summary>
    /// UI component of price tag. Used for when part is locked. Can be bought with currency SP, HC, or real credit
    /// </summary>
    [SerializeField] private UIPriceTag priceTag;

    /// <summary>
    /// Sprite that indicates the part is used in create a pack request
    /// </summary>
    [SerializeField] private Image warningSign;

    /// <summary>
    /// Sprite that indicates if the part is locked or not
    /// </summary>
    [SerializeField] private UIHighlighter lockedSign;

    /// <summary>
    /// Sprite that indicates if the part is equippable by current selected vehicle or not
    /// </summary>
    [SerializeField] private GameObject unableSign;
    /// <summary>
    /// Sprite that Sprite that indicates if the part is new
    /// </summary>
    [SerializeField] private GameObject newSign;

    /// <summary>
    /// Sprites that represents type of mods that is already have been applied to the part
    /// </summary>
    [SerializeField] private UIHighlighter[] modHighlights;

    /// <summary>
    /// Serialized, so data assigned in the editor is kept with the cell; the property below only
    /// passes it through.
    /// </summary>
    [SerializeField]
    private PartsData partsData;

    /// <summary>
    /// Get and set parts data of the part that is in this cell
    /// </summary>
    public PartsData PartsData
    {
        get { return partsData; }
        set { partsData = value; }
    }

    /// <summary>
    /// Set mods to this part cell
    /// </summary>
    /// <param name="idx">Index of mod sprite to be modified</param>
    /// <param name="type">Type of mod of the mod to be applied to. It's the same index on the list of parts data</param>
    public void SetMod(int idx, int type)
    {
        // idx must lie within modHighlights; type is passed on as the sprite index.
        modHighlights[idx].SetSpriteHighlight(type);
    }

    /// <summary>
    /// Set the highlight for current and focus. Current normally indicates this part is currently equipped
    /// </summary>
    /// <param name="isCurrent">If the part is equipped, bring current hightlights</param>
    /// <param name="isFocus">If the part is focused, bring the focused highlights</param>
    public void SetHighligh(bool isCurrent, bool isFocus = false)
    {
        if (isCurrent)
        {
            // The object highlight is 2 for current and 0 otherwise; focus never changes it.
            highlighter.SetGOHighlight(2);
        }
        else
        {
            highlighter.SetGOHighlight(0);
        }

        // Focus wins over current for the sprite: focused gives 1, current only gives 2, neither
        // gives 0.
        if(isFocus) 
        {
            highlighter.SetSpriteHighlight(1);
        } 
        else if (isCurrent)
        {
            highlighter.SetSpriteHighlight(2);
        }
        else
        {
            highlighter.SetSpriteHighlight(0);
        }
    }

    /// <summary>
    /// Set selected state. Easier to call this when trying to set selected state instead of calling SetHightlight
    /// </summary>
    /// <param name="selected">Should the part be highlighted as selected or not</param>
    public void SetSelected(bool selected)
    {
        // Touches only the sprite highlight, so an object highlight set by SetHighligh stays as it
        // was.
        if (selected)
        {
            highlighter.SetSpriteHighlight(1);
        }
        else
        {
            highlighter.SetSpriteHighlight(0);
        }
    }

    /// <summary>
    /// Set unable state. Used when this cell displays a part that is not equippable by the current selected vehicle
    /// </summary>
    /// <param name="isUnable">If part is not equippable by the current selected vehicle</param>
    public void SetUnable(bool isUnable)
    {
        unableSign.SetActive(isUnable);
    }

    /// <summary>
    /// Check if this part is in unable state
    /// </summary>
    /// <returns>True if it's unable</returns>
    public bool IsUnable()
    {
        // Reads the sign's own active flag, as last set by SetUnable.
        return unableSign.activeSelf;
    }

    /// <summary>
    /// // Set used state. Used when this cell is to be used for create a pack request
    /// </summary>
    /// <param name="isInUse">If the part is to be used for a create a pack request</param>
    public void SetInUse(bool isInUse)
    {
        warningSign.enabled = isInUse;
    }

    /// <summary>
    /// Check if part is used state
    /// </summary>
    /// <returns>True if part is used</returns>
    public bool IsInUse()
    {
        // Reads the enabled flag of the image that SetInUse sets.
        return warningSign.enabled;
    }

    /// <summary>
    /// Set locked state. Used when this cell displays a locked part, usually a result of player not having it in the inventory
    /// </summary>
    /// <param name="locked">If the part is locked or not</param>
    public void SetLocked(bool locked)
    {
        // Sprite 1 marks locked and 0 unlocked.
        lockedSign.SetSpriteHighlight(locked ? 1 : 0);
    }

    /// <summary>
    /// Shows or hides the new sign; nothing in this cell clears it on its own.
    /// </summary>
    public void SetNew(bool isNew)
    {
        newSign.SetActive(isNew);
    }

    /// <summary>
    /// Disable highlight. Used when resetting normally
    /// </summary>
    public void DisableHighlight()
    {
        // Only the sprite highlight is reset; the object highlight keeps its level.
        highlighter.SetSpriteHighlight(0);
    }

    /// <summary>
    /// Fill the price tag with the cost and store type the player usually used to buy a part
    /// </summary>
    /// <param name="currency">Currency the player usually used. Can be SP, HC, or real credits</param>
    /// <param name="price">Cost of the part</param>
    public void SetPrice(StoreDataManager.Currency currency, int price)
    {
        priceTag.SetPrice(currency, price);
    }

}
