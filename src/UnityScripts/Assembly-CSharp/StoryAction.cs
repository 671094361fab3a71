/*
 * Plays the race's start or end story dialog within the race group, chosen by storyTiming.
 * firstPageEntering goes straight to group action 0 in several cases: the stage is already
 * recorded and dialog skipping is on, there is no dialog id, the race was lost after racing, or
 * the timing is Default. Otherwise RunStory looks up the dialog and either fires DONE or shows a
 * Dialog page that plays and then moves to the first internal group event.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

[ActionCategory("GameUI")]
public class StoryAction : RaceGroupAction
{
	public enum StoryTiming
	{
		Default,
		Before_Race,
		After_Race
	}

	public class RaceResult
	{
	}

	[UIHint(UIHint.Variable)]
	public FsmBool winRace;

	public StoryTiming storyTiming;

	/// <summary>
	/// Null or empty ids and ids without dialog data are dropped and the order is kept, so the
	/// result may be empty.
	/// </summary>
	protected List<List<object>> RetrieveValidDialogs(List<string> _raceDialogsIDs)
	{
		List<List<object>> validLists = new List<List<object>>();

		for (int listCounter = 0; listCounter < _raceDialogsIDs.Count; listCounter++)
		{
			if (String.IsNullOrEmpty(_raceDialogsIDs[listCounter])) continue;

			if (GameDataManager.StageDataManager.HasDialog(_raceDialogsIDs[listCounter]))
			{
				List<object> dialogActList = GameDataManager.StageDataManager.GetDialogActList(_raceDialogsIDs[listCounter]);
				validLists.Add(dialogActList);
			}
		}

		return validLists;
	}

	protected void RunStory()
	{
		List<string> dialogIDs = new List<string>();

		if (storyTiming == StoryTiming.Before_Race)
		{
			dialogIDs.Add((string)raceData["dial_start_id"]);
		}
		else
		{
			dialogIDs.Add((string)raceData["dial_end_id"]);
		}

		List<List<object>> validDialogs = RetrieveValidDialogs(dialogIDs);

		// When no dialog data exists, the DONE event is fired instead of adding a page.
		if (validDialogs.Count == 0)
		{
			Fsm.Event("DONE");
			return;
		}
		else
		{
			addPage(MainUIController.PageEnum.Dialog, delegate
			{
				DialogPanel dialogPanel = (DialogPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.Dialog);
				// Only the first valid dialog list is used; this callback loads it, and the next
				// one plays it.
				dialogPanel.SetDialog(validDialogs[0]);
			}, delegate
			{
				DialogPanel dialogPanel = (DialogPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.Dialog);
				dialogPanel.PlayDialog(delegate
				{
					changeAction(groupInternalEvents[0], null);
				});
			});
		}
	}


	protected override void firstPageEntering()
	{
		base.firstPageEntering();

		Dictionary<string, object> optionData = GameLocalSaveManager.GetOptionData();
		string skipDialogStr = Util.GetName(GameLocalSaveManager.OptionKey.SKIP_DIALOG);

		// The dialog is skipped only if the stage already has a record and the SKIP_DIALOG option
		// is true.
		if (GameDataManager.PlayerDataManager.HasStageRecord(stageIDSelected.Value) && Convert.ToBoolean(optionData[skipDialogStr]))
		{
			changeGroupAction(0,ChangePanelSubmission.ChangeActionFlag.Default);
			return;
		}

		MainUIController.Instance.SetMenuTitle(string.Empty,false,true,true);

		if (storyTiming == StoryTiming.Before_Race)
		{
			if (!raceData.ContainsKey("dial_start_id") || string.IsNullOrEmpty((string)raceData["dial_start_id"]))
			{
				changeGroupAction(0,ChangePanelSubmission.ChangeActionFlag.Default);
			}
			else
			{
				RunStory();
			}
		}
		else if (storyTiming == StoryTiming.After_Race) // AFTER
		{
			if (!raceData.ContainsKey("dial_end_id") || string.IsNullOrEmpty((string)raceData["dial_end_id"]))
			{
				changeGroupAction(0,ChangePanelSubmission.ChangeActionFlag.Default);
				return;
			}

			// The after-race dialog plays only when the race was won.
			if (!winRace.Value)
			{
				changeGroupAction(0,ChangePanelSubmission.ChangeActionFlag.Default);
				return;
			}

			RunStory();
		}
		else
		{
			changeGroupAction(0,ChangePanelSubmission.ChangeActionFlag.Default);
		}
	}
}
