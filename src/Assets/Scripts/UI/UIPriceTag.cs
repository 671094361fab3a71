/*
 * Shows a price next to its currency icon. SetPrice assigns the currency and then the price
 * through the two properties.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component that shows a price together with the icon of its currency
/// </summary>
[AddComponentMenu("UI/Price Tag", 101)]
public class UIPriceTag : MonoBehaviour
{
	[SerializeField] protected int _price;
	[SerializeField] protected Text priceText;
    [SerializeField] protected StoreDataManager.Currency _currency;
    [SerializeField] protected Image currencyImg;

	public Text PriceText { get { return priceText; } }
	public virtual int Price
    {
        get { return _price; }
        set
        {
			_price = value;
			// The price is stored even while priceText is disabled, but the text is not refreshed.
			// Re-enabling it shows the old number until Price is set again.
			if (priceText.enabled)
			{
				priceText.text = _price.ToString();
			}
        }
    }
    public StoreDataManager.Currency Currency
    {
        get { return _currency; }
        set
        {
			_currency = value;
			// Unlike StoreCell.Currency, this does not enable currencyImg.
			currencyImg.sprite = UIResourceManager.GetCurrencyIcon(_currency);
        }
    }
	public Image CurrencyImage { get { return currencyImg; } }

    public void SetPrice(StoreDataManager.Currency currency, int price)
    {
        Currency = currency;
        Price = price;
    }
}
