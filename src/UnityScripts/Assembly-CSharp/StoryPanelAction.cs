/*
 * On entry, marks STORY as the last selected race, hides the car, adds the MapMenu and ActMenu
 * panels and highlights map point 0. MapMenu button 1 fires RANKS and button 2 fires EVENTS; other
 * indexes do nothing. OnExit destroys both panels that OnEnter added.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

[ActionCategory("GameUI")]
public class StoryPanelAction : FsmStateAction
{
	[UIHint(UIHint.Variable)]
	public FsmString lastSelectRace;

	[UIHint(UIHint.Variable)]
	public FsmString lastSelectStory;

	[UIHint(UIHint.Variable)]
	public FsmString lastSelectCar;

	public override void OnEnter()
	{
		lastSelectRace.Value = "STORY";

		CarRoomController.Instance.HideCar();

		MapPanelView mapMenuPanel = (MapPanelView)MainUIController.Instance.AddPanelView(MainUIController.PanelViewID.MapMenu);
		mapMenuPanel.HighLightMapPoint(0, true);

		mapMenuPanel.OnClickPanelButton = delegate(int idx)
		{
			if (idx == 1) 
			{
				Fsm.Event("RANKS");
			} 
			else if (idx == 2) 
			{
				Fsm.Event("EVENTS");
			}
		};

		ActMenuView actMenuView = (ActMenuView)MainUIController.Instance.AddPanelView(MainUIController.PanelViewID.ActMenu);

		Finish();
	}

	public override void OnExit()
	{
		MainUIController.Instance.DestroyPanelView(MainUIController.PanelViewID.MapMenu);
		MainUIController.Instance.DestroyPanelView(MainUIController.PanelViewID.ActMenu);
	}
}
