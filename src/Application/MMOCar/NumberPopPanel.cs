/*
 * Lets the user pick a quantity, which a slider, a text field and two arrow buttons all edit, and
 * shows the total price for it. SetData stores the start value, the upper bound and the unit
 * price, and syncs the slider and the field. Set then adds the slider and field listeners, shows
 * the maximum in valueAry[0] and the total in valueAry[1]. Clicking the first internal button
 * group reports the current value through onSelected.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class NumberPopPanel : PopPanel
{
	protected Sprite thumbnail;

	protected int currentValue;

	protected int maxValue = 99;

	protected int pricePerUnit;

	[SerializeField]
	protected Slider valueSlider;

	[SerializeField]
	protected InputField valueInput;

	/// <summary>
	/// Receives true and the current value whenever a button in the first internal group is
	/// clicked.
	/// </summary>
	public Action<bool, int> onSelected;

	/// <summary>
	/// Setting valueSlider.value fires the onValueChanged listener added in Set, which re-enters
	/// here once with the same integer.
	/// </summary>
	public void setCurrentValue(int _value)
	{
		currentValue = _value;
		valueInput.text = _value.ToString();
		valueSlider.value = _value;
		if (valueAry.Length > 0 && valueAry[1] != null)
		{
			// Total price, e.g. 3 units at 50 each shows 150.
			valueAry[1].text = (currentValue * pricePerUnit).ToString();
		}
	}

	protected void handleOnClickBottonGroupBtns(int _idx)
	{
		if (onSelected != null)
		{
			onSelected(arg1: true, currentValue);
		}
	}

	protected void handleOnClickArrowBtns(int _idx)
	{
		// Index 0 steps down but never below 1; index 1 steps up but never past maxValue.
		if (_idx == 0)
		{
			if (currentValue > 1)
			{
				setCurrentValue(currentValue - 1);
			}
		}
		else if (_idx == 1 && currentValue < maxValue)
		{
			setCurrentValue(currentValue + 1);
		}
	}

	protected override void SetInternalBtns()
	{
		internalButtonAry[0].onSubBtnClicked += handleOnClickBottonGroupBtns;
		internalButtonAry[1].onSubBtnClicked += handleOnClickArrowBtns;
		base.SetInternalBtns();
	}

	protected override void Set()
	{
		valueSlider.onValueChanged.AddListener(delegate(float _value)
		{
			setCurrentValue((int)_value);
		});
		valueInput.onEndEdit.AddListener(delegate(string _valueStr)
		{
			int num;
			// Unparseable text restores the previous value's text; numbers out of range are
			// clamped, e.g. 150 with maxValue 99 becomes 99, and -5 becomes 0.
			if (!int.TryParse(_valueStr, out num))
			{
				setCurrentValue(currentValue);
				return;
			}
			if (num < 0)
			{
				setCurrentValue(0);
			}
			else if (num > maxValue)
			{
				setCurrentValue(maxValue);
			}
			else
			{
				setCurrentValue(num);
			}
		});
		if (thumbnail != null)
		{
			interfaces[0].imgs[0].sprite = thumbnail;
		}
		valueAry[0].text = maxValue.ToString();
		valueAry[1].text = (currentValue * pricePerUnit).ToString();
		base.Set();
	}

	/// <summary>
	/// Leaves pricePerUnit, thumbnail and both labels as they are, so the total is redrawn only on
	/// the next setCurrentValue.
	/// </summary>
	public void SetData(int _value, int _maxValue)
	{
		currentValue = _value;
		maxValue = _maxValue;
		valueSlider.maxValue = maxValue;
		valueSlider.value = _value;
		valueInput.text = _value.ToString();
	}

	/// <summary>
	/// Set reads thumbnail, maxValue and pricePerUnit when it runs, so values stored after that
	/// show only through setCurrentValue.
	/// </summary>
	public void SetData(Sprite _thumbnail, int _value, int _maxValue, int _pricePerUnit)
	{
		thumbnail = _thumbnail;
		currentValue = _value;
		maxValue = _maxValue;
		valueSlider.maxValue = maxValue;
		valueSlider.value = _value;
		valueInput.text = _value.ToString();
		pricePerUnit = _pricePerUnit;
	}
}
