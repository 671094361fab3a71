/*
 * Shows a color picker inside a confirm popup, starting from an optional original color. It keeps
 * the latest picked color in a preview image and for GetColor, and forwards each pick to
 * onSelected.
 */
using Twitchy;
using UnityEngine;
using UnityEngine.UI;

public class ColorPickerPopup : ConfirmPopup
{
	public System.Action<Color> onSelected;

	#region Override Functions
	public override void setPopupData (System.Collections.Generic.Dictionary<string, object> _originalData)
	{
		this.valueAry [(int)MessagePopup.e_Value.Text].text = (string)_originalData ["TITLE"];
		
		// Only the presence of NO matters here; its value is not used as a label.
		if (!_originalData.ContainsKey ("NO")) {
			this.internalButtonAry [(int)ConfirmPopup.e_InternalButton.No].gameObject.SetActive (false);
		}
		
		// Without a YES label the Yes button is hidden rather than left with its default text.
		if (_originalData.ContainsKey ("YES")) {
			this.valueAry [(int)MessagePopup.e_Value.ButtonYesText].text = (string)_originalData ["YES"];
		} else {
			this.internalButtonAry [(int)ConfirmPopup.e_InternalButton.Yes].gameObject.SetActive (false);
		}
		if (_originalData.ContainsKey ("NO_CANCEL")) {
			this.canCancel = false;
		}

		if (_originalData.ContainsKey ("ORIGINAL")) {
			Color originalColor = (Color)_originalData ["ORIGINAL"];
			this.originalColor.color = originalColor;
			this.newColor.color = originalColor;
			resultColor = originalColor;
			this.colorPicker.SetStartingColor (originalColor);
		} else {
			// With no original color the comparison swatch is hidden, and white is both the start
			// and the result.
			this.originalColor.enabled = false;
			this.newColor.color = Color.white;
			resultColor = Color.white;
			this.colorPicker.SetStartingColor (Color.white);
		}

		this.colorPicker.OnColorPicked += HandleOnColorPicked;
	}
	#endregion

	#region Panel Data
	[SerializeField] Image originalColor;
	[SerializeField] Image newColor;
	[SerializeField] TwitchyColorPicker colorPicker;
	Color resultColor = Color.white;
	#endregion

	#region Panel Functions
	void HandleOnColorPicked (Color color)
	{
		this.resultColor = color;
		this.newColor.color = resultColor;
		if (onSelected != null) {
			onSelected (color);
		}
	}

	public Color GetColor()
	{
		return resultColor;
	}
	#endregion
}
