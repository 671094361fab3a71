using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cell that is used to show parts in the garage
/// </summary>
public class PartItemCell : RankedItemCell
{
	/// <summary>
	/// Types of items that can be seen in the garage
	/// </summary>
    public enum ItemType
    {
		/// <summary>
		/// Values start at 0 and index TypeSprites, so that array needs one sprite per value in
		/// this order: generic, part, mat, frag.
		/// </summary>
		generic = 0,
        part,
        mat,
        frag
    }


    // Callback and destination for click
    private Action<int, ItemCell> OnClickButton;
    // Callback and destination for hold
    private Action<int, ItemCell> OnHoldButton;
    // Callback and destination for double click
    private Action<int, ItemCell> OnDoubleClickButton;

    /// <summary>
    /// Image that shows a cover from the base image
    /// </summary>
    [SerializeField] protected Image iconCoverImg;

    /// <summary>
    /// Clickable button
    /// </summary>
    [SerializeField] protected Button button;

    /// <summary>
    /// Text that shows the level of the part
    /// </summary>
    [SerializeField] protected Text levelText;

    /// <summary>
    /// Text that shows the size of the part
    /// </summary>
    [SerializeField] protected Text sizeText;

    /// <summary>
    /// Image that shows the asset stand for the type
    /// </summary>
    [SerializeField] protected Image typeImg;

    /// <summary>
    /// Sprites of types to be shown
    /// </summary>
    [SerializeField] protected Sprite[] TypeSprites;

    /// <summary>
    /// Index of button, normally tied to the slot of the part in the inventory
    /// </summary>
    [SerializeField] protected int buttonIdx = -1;

    /// <summary>
    /// Type of the part
    /// </summary>
    protected ItemType type = ItemType.generic;

    #region Unity events

    public Button Button { get { return button; } }

    /// <summary>
    /// Set up click, double click and hold
    /// </summary>
    /// <param name="idx">Index of button, normally tied to the slot of the part in the inventory</param>
    /// <param name="clickCallback">Callback called on click</param>
    /// <param name="doubleClickCallback">Callback called on double click</param>
    /// <param name="holdCallback">Callback called on hold</param>
    public void SetupButtonListener(int idx, Action<int, ItemCell> clickCallback, Action<int, ItemCell> doubleClickCallback = null, Action<int, ItemCell> holdCallback = null)
    {
        // Until this runs, buttonIdx keeps its serialized value, -1 by default.
        buttonIdx = idx;
        OnClickButton = clickCallback;
        // Each call adds another listener, so a second call on the same cell makes one click run
        // the callback twice.
        button.onClick.AddListener(onClickButton);

        // A null callback leaves any earlier double-click or hold callback in place.
        if (doubleClickCallback != null)
        {
            OnDoubleClickButton = doubleClickCallback;
            // A PointerEventListener must be on this GameObject whenever a double-click callback
            // is given.
            gameObject.GetComponent<PointerEventListener>().onDoubleClick += onDoubleClickButton;
        }

        if (holdCallback != null)
        {
            OnHoldButton = holdCallback;
            // The same requirement holds for a hold callback.
            gameObject.GetComponent<PointerEventListener>().onHold += onHoldButton;
        }
    }

    /// <summary>
    /// Invoke evening to call click
    /// </summary>
    public void InvokeClickButton()
    {
        // Lets code trigger the click without the button; does nothing before a callback is set.
        if (OnClickButton != null)
        {
            OnClickButton(buttonIdx, this);
        }
    }

    /// <summary>
    /// Invoke evening to call hold
    /// </summary>
    public void InvokeHoldButton()
    {
        if (OnHoldButton != null)
        {
            OnHoldButton(buttonIdx, this);
        }
    }

    /// <summary>
    /// Invoke evening to call double click
    /// </summary>
    public void InvokeDoubleClickButton()
    {
        if (OnDoubleClickButton != null)
        {
            OnDoubleClickButton(buttonIdx, this);
        }
    }

    /// <summary>
    /// Called when clicked by button
    /// </summary>
    private void onClickButton()
    {
        InvokeClickButton();
    }

    /// <summary>
    /// Called when clicked by pointer event listener, considered the same as onHoldButton
    /// </summary>
    /// <param name="go"> Object to listen to the button event</param>
    private void onHoldButton(GameObject go)
    {
        InvokeHoldButton();
    }

    /// <summary>
    /// Called when doubleclicked by pointer event listener, it's considered the same as onDoubleClickButton
    /// </summary>
    /// <param name="go"> Object to listen to the button event</param>
    private void onDoubleClickButton(GameObject go)
    {
        InvokeDoubleClickButton();
    }

    #endregion Unity events

    /// <summary>
    /// Returns cover image component
    /// </summary>
    public Image IconCoverImg 
    {
        get { return iconCoverImg; }
    }

    /// <summary>
    /// Gets and sets the sprite from cover image
    /// </summary>
    public virtual Sprite iconCover
    {
        get { return iconCoverImg.sprite; }
        set 
        {
            // A null sprite hides the image but keeps the old sprite, so the getter still returns
            // it.
            iconCoverImg.enabled = (value != null);

            if (iconCoverImg.enabled)
            {
                iconCoverImg.sprite = value;
            }
        }
    }

    /// <summary>
    /// Gets and sets the level text as string
    /// </summary>
    public virtual string level
    {
        get { return levelText.text; }
        set 
        {
            // Null or empty hides the text and leaves the previous text in place.
            levelText.enabled = !string.IsNullOrEmpty(value);

            if (levelText.enabled) 
            {
                levelText.text = value;
            }
        }
    }

    /// <summary>
    /// Gets and sets the size text as string
    /// </summary>
    public virtual string size
    {
        get { return sizeText.text; }
        set 
        {
            // Same rule as level: null or empty hides the text and keeps the old value.
            sizeText.enabled = !string.IsNullOrEmpty(value);

            if (sizeText.enabled) 
            {
                sizeText.text = value;
            }
        }
    }

    /// <summary>
    /// Gets and sets the type
    /// </summary>
    public ItemType Type 
    {
        get { return type; }
        set 
        {
            // The sprite is looked up first, so an out-of-range value throws before type changes.
            typeImg.sprite = TypeSprites[(int)value];
            type = value;
        }
    }
}
