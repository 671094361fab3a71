/*
 * Confirmation popup that fills placeholders in its first message text and reports the choice
 * through onSelected: false for button 0, true for button 1.
 */
using UnityEngine;
using System;

public class ConfirmPopPanel : PopPanel {

	protected string[]			subStringsToInsert;
	protected bool isSubstringsInserted;

	public Action<bool>			onSelected;

	/// <summary>
	/// Example: text "Delete {0}?" with ["Car A"] gives "Delete Car A?". Null or empty input leaves
	/// the text as it is, but it is still marked as inserted.
	/// </summary>
	protected void insertSubStrings(string[] _subStringsToInsert) {
		if (_subStringsToInsert != null && _subStringsToInsert.Length > 0)  {
			valueAry [0].text = string.Format (valueAry [0].text, _subStringsToInsert);
		}
		isSubstringsInserted = true;
	}

	/// <summary>
	/// If the panel is already set, the values are inserted at once. Otherwise they are stored for
	/// SetAutoLocalization, which applies them after the text is localized.
	/// </summary>
	public void SetMessage(params string[] _subStringsToInsert) {
		if (isSet && !isSubstringsInserted) {
			insertSubStrings (_subStringsToInsert);
		}
		subStringsToInsert = _subStringsToInsert;
	}

	protected override void SetAutoLocalization () {
		base.SetAutoLocalization ();
		// Formats after localization, so the placeholders come from the localized string.
		insertSubStrings (subStringsToInsert);
	}

	protected override void Set() {
		internalButtonAry [0].onClick = (_go) => {
			if (onSelected != null) {
				onSelected (false);
			}
		};

		internalButtonAry [1].onClick = (_go) => {
			if (onSelected != null) {
				onSelected (true);
			}
		};

		base.Set ();
	}
}
