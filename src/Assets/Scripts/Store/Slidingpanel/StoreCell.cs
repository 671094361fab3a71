using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Store slidingpanel item cell component for entries able to be bought with currency
/// </summary>
public class StoreCell : ItemTextCell
{
    /// <summary>
    /// Action callback of buy button
    /// </summary>
    private Action<int, StoreCell> OnClickButton;

    /// <summary>
    /// The item's cost
    /// </summary>
    [SerializeField] protected int cost;

    /// <summary>
    /// Text to show the cost in the currency type
    /// </summary>
    [SerializeField] protected Text costText;

    /// <summary>
    /// Currency type of the cost of this item. (SP, HC, Credits)
    /// </summary>
    [SerializeField] protected StoreDataManager.Currency currency;

    /// <summary>
    /// Image that shows the currency type
    /// </summary>
    [SerializeField] protected Image currencyImg;

    /// <summary>
    /// Color highlighter. Used to show condition specific colors (ie new items, price cut, filtered items)
    /// </summary>
    [SerializeField] protected UIHighlighter highlighter;

    /// <summary>
    /// Button to buy this item
    /// </summary>
    [SerializeField] protected Button button;

    /// <summary>
    /// Flag on the highlighter.
    /// </summary>
    [SerializeField] protected int highlightFlag = -1;

    /// <summary>
    /// Id of the button, used mostly for referencing the item in the store system
    /// </summary>
    [SerializeField] protected int buttonIdx = -1;

    /// <summary>
    /// Returns the text component of the cost
    /// </summary>
    public Text CostText { get { return costText; } }

    /// <summary>
    /// Gets and sets the cost
    /// </summary>
    public virtual int Cost
    {
        get { return cost; }
        set
        {
            // The value is always stored, but the text follows only while costText is enabled;
            // enabling it later shows old text until Cost is set again.
            cost = value;

            if (costText.enabled)
            {
                //Set the text to show the cost
                costText.text = cost.ToString();
            }
        }
    }

    /// <summary>
    /// Gets and sets the currency type used in purchasing this item (SP, HC, Credits)
    /// </summary>
    public StoreDataManager.Currency Currency
    {
        get { return currency; }
        set
        {
            currency = value;
            // Setting the currency always turns the icon on, even if it was hidden before.
            currencyImg.sprite = UIResourceManager.GetCurrencyIcon(currency);
            currencyImg.enabled = true;
        }
    }

    /// <summary>
    /// Returns the image component of the currency
    /// </summary>
    public Image CurrencyImage { get { return currencyImg; } }

    /// <summary>
    /// Gets and sets highlight flag. Meant so the developer can decide the meaning of the colors themselves.
    /// </summary>
    public virtual int HighlightFlag
    {
        get { return highlightFlag; }
        set
        {
            highlightFlag = value;
            // One flag drives both the object and the sprite highlight; the default -1 turns both
            // off.
            highlighter.SetGOHighlight(highlightFlag);
            highlighter.SetSpriteHighlight(highlightFlag);

        }
    }

    /// <summary>
    /// Returns the buy button component
    /// </summary>
    public Button BuyButton { get { return button; } }

    /// <summary>
    /// Set up a callback and the ID for this cell button
    /// </summary>
    /// <param name="idx">ID of this cell button. Always used by references that updates the information within this cell</param>
    /// <param name="callback">Callback to be called when the button is clicked</param>
    public void SetupButtonListener(int idx, Action<int, StoreCell> callback)
    {
        // buttonIdx stays -1 until this runs.
        buttonIdx = idx;
        OnClickButton = callback;
        // Each call adds another listener, so repeat calls make one click run the callback more
        // than once.
        button.onClick.AddListener(onClickButton);
    }

    /// <summary>
    /// Called when the button is clicked. Invokes the callback
    /// </summary>
    private void onClickButton()
    {
        if (OnClickButton != null)
        {
            OnClickButton(buttonIdx, this);
        }
    }
}
