/*
 * Shell color editor page that hooks the shell editor panel's panel buttons, back button and color
 * picker when entered. It seeds the picker with the body part's current material color. Each
 * picked color is stored in newColor and painted straight onto the preview car.
 */
using UnityEngine;
using UnityEngine.UI;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;

[HutongGames.PlayMaker.ActionCategory("GameUI")]
public class ShellColorEditorAction : ShellEditorMiniGroupAction
{
	protected void moveToShellColorEditorPage()
	{
		var panasShellColorEditorPanel = (ShellEditPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.ShellEditor);
		
		panasShellColorEditorPanel.OnClickPanelButton = (_btnIdx) => changeGroupAction(_btnIdx, ChangePanelSubmission.ChangeActionFlag.Default);
		panasShellColorEditorPanel.OnClickBackButton = pageBacked;
		panasShellColorEditorPanel.OnColorPicked = handleOnColorPicked;

		panasShellColorEditorPanel.SetStartingColor(CarRoomController.Instance.CustomModelCar.GetPart(PartsID.Body).PartsMaterial.color);
	}

	protected override void firstPageEntering()
	{
		moveToShellColorEditorPage();

		base.firstPageEntering();
	}
	
	protected void handleOnColorPicked(Color _color)
	{
		newColor = _color;
		CarRoomController.Instance.CustomModelCar.SetBodyColor(_color);
	}
}
