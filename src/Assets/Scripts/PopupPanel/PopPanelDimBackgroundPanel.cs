/*
 * Exposes clicks on the dimmed background behind a popup through the OnClickDimBackground action.
 */
using UnityEngine.UI;
using System;
using Twitchy;

/// <summary>
/// Popup panel "dimly lit" dim background panel.
/// </summary>
public partial class PopPanelDimBackgroundPanel : UIPanelView
{
	#region Panel Data
	#endregion

	#region Panel Callbacks
	public Action OnClickDimBackground;
	#endregion

	#region Panel Functions
	#endregion

	#region UIPanelView
	protected override void SetInternalBtns () {
		// The handler is registered before the base setup runs; a null action makes the click do
		// nothing.
		this.internalButtonAry [(int)e_InternalButton.DimBackground].onClick += _goDim => {
			if (OnClickDimBackground != null) {
				OnClickDimBackground ();
			}
		};
		base.SetInternalBtns ();
	}
	#endregion
}
