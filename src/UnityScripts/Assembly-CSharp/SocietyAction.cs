/*
 * A PlayMaker state that, on entry, takes the Society panel and routes its button clicks. A click
 * on button N sends the name of eventsToSent[N] as a change-panel submission for the Society
 * panel. The action finishes at once.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;

[ActionCategory("GameUI")]
public class SocietyAction : FsmStateAction
{
	protected SocietyPanelView societyPanel;

	[RequiredField]
	public FsmEventTarget eventTarget;

	public FsmEvent[] eventsToSent;

	private void HandleOnClickPanelButton(int value)
	{
		List<MainUIController.PanelViewID> panelIDs = new List<MainUIController.PanelViewID>();
		panelIDs.Add(MainUIController.PanelViewID.Society);

		// The button index must be a valid index into eventsToSent.
		MainUIController.Instance.CreateChangePanelSubmission(eventsToSent[value].Name, panelIDs, ChangePanelSubmission.ChangeActionFlag.Default, null, null);
	}

	public override void OnEnter()
	{
		societyPanel = (SocietyPanelView)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.Society);
		societyPanel.OnClickPanelButton = HandleOnClickPanelButton;
		Finish();
	}

	public override void OnExit()
	{
	}
}
