/*
 * A PlayMaker state action that, on entering, submits a switch to the News page, fetches the News
 * panel view and then finishes at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategoryAttribute(TwitchyPlaymakerCategories.GAME_UI)]
public class NewsAction : FsmStateAction
{
	protected UIPanelView newsPanel;
	public override void OnEnter()
	{
		ChangePanelSubmission.NewEnterPanelSubmission(MainUIController.PageEnum.News, ChangePanelSubmission.ChangeActionFlag.Default, null,null);
		newsPanel = MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.News);
		Finish();
	}
	public override void OnExit()
	{
	}
}
