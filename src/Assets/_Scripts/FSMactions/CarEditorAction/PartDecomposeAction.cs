/*
 * Sets the part-decompose panel's back button to return to the previous page, then runs the shared
 * first-page entry logic.
 */
using UnityEngine;
using UnityEngine.UI;
using HutongGames.PlayMaker;
using Twitchy;
using Twitchy.Localization;

[ActionCategory("GameUI")]
public class PartDecomposeAction : CarEditGroupAction
{
	protected override void firstPageEntering()
	{
		PartDecomposePanel _panel = (PartDecomposePanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PartDecompose);

		_panel.OnClickBackButton = pageBacked;

		base.firstPageEntering();
	}
}
