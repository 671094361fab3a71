/*
 * Lets the player choose how many fragment bundles to buy with a slider and a text field kept in
 * step, and shows the price for the chosen amount. setPopupData reads the package and part data,
 * sets the limits and starting value, then wires both controls to the setCurrentValue overloads.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

/// <summary>
/// Buy fragment popup.
/// </summary>
public class BuyFragPopup : PartDataPopup
{
	#region Panel Data
	[SerializeField]
	protected Slider valueSlider;
	[SerializeField]
	protected InputField valueInput;
	#endregion

	#region Override Properties
	public int BuyQty {
		get {
			return currentValue;
		}
	}

	protected int currentValue = 0;
	protected int maxValue = 0;
	protected int qtyPerTime = 5;
	protected int basePrice = 14;
	protected int boughtCount = 1;
	#endregion

	#region Panel Functions
	private void setCurrentValue(float _value){
		currentValue = (int)_value;
		// The field shows fragments, not bundles: a value of 3 with qtyPerTime 5 displays 15.
		valueInput.text = (currentValue*qtyPerTime).ToString();
		valueSlider.value = (float)currentValue;
		valueAry [(int)e_UIText.UsePrice].text = StoreDataManager.FindFragCost(currentValue,boughtCount,basePrice).ToString ();
	}

	private void setCurrentValue(string _valueStr){
		int newValue = 0;
		// Typed text is read as a bundle count and clamped: unparsable or negative input gives 0,
		// and anything above maxValue gives maxValue.
		if (int.TryParse (_valueStr, out newValue) == false || newValue < 0) {
			//set to 0
			setCurrentValue (0);
			return;
		} else if (newValue > maxValue) {
			setCurrentValue ((float)maxValue);
			return;
		}else{
			setCurrentValue ((float)newValue);
		}
	}
	#endregion

	#region OverrideFunctions
	public override void setPopupData (Dictionary<string, object> _originalData)
	{
		Dictionary<string, object> _packData = (Dictionary<string,object>)_originalData ["PACKAGE_DATA"];
		this.qtyPerTime = Convert.ToInt32(_packData["qty"]);
		this.boughtCount = Convert.ToInt32 (_packData ["buyCount"]);
		PartsData _partData = (PartsData)_originalData ["PART_DATA"];
		this.basePrice = StoreDataManager.GetFragBasePrice(System.Convert.ToInt32(_packData["baseCost"]),_partData.grade);
		// Integer division drops partial bundles, so 23 fragments at 5 per bundle gives a maximum
		// of 4.
		this.maxValue = _partData.frag / qtyPerTime;
		this.valueSlider.maxValue = (float)maxValue;
		this.valueSlider.minValue = 1;
		setCurrentValue (1);
		valueSlider.onValueChanged.AddListener (setCurrentValue);
		valueInput.onEndEdit.AddListener (setCurrentValue);
		base.setPopupData (_originalData);
	}
	#endregion
}
