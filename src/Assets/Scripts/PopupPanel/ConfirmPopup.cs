/*
 * Pushes the yes and no label strings into the text dictionary for their button texts before the
 * base display refresh runs.
 */
using UnityEngine;


/// <summary>
/// Confirm popup.
/// </summary>
public class ConfirmPopup : MessagePopup
{
	#region Override Functions
	protected override void refreshDisplay ()
	{
		this.textDict [this.valueAry [(int)e_Value.ButtonYesText]] = yes;
		this.textDict [this.valueAry [(int)e_Value.ButtonNoText]] = no;
		base.refreshDisplay ();
	}

	protected string yes = "YES";
	protected string no = "NO";
	#endregion
}
