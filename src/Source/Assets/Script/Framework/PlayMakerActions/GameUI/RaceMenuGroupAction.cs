/*
 * Shared base for the act and stage menus. It holds the selected car, act and stage in FSM
 * variables, and keeps the current race group and its UI data in static fields, so every derived
 * action reads the same values. groupSet chooses the story data for STORY or PVP and the activity
 * data otherwise. When the FSM arrives from the GoToStageMenu state, groupSet also advances the
 * selection to the next stage, or to the first stage of the next act.
 */
using System.Collections.Generic;

using UnityEngine;
using HutongGames.PlayMaker;
using Twitchy.Math;

/// <summary>
/// This class will be responsible for pre/post-condition of Act menu.
/// </summary>

[ActionCategory("GameUI")]
public class RaceMenuGroupAction : WDGroupedAction
{
	// Defined Variable -------------------------------
	[UIHint(UIHint.Variable)]
	public FsmInt raceGroup;
	
	[UIHint(UIHint.Variable)]
	public FsmString selectedCarID;

	[UIHint(UIHint.Variable)]
	public FsmInt stageIdxSelected;

	[UIHint(UIHint.Variable)]
	public FsmString stageIDSelected;

	[UIHint(UIHint.Variable)]
	public FsmString actEventIDSelected;
	//************************************************************

	protected static bool isAutoJumpToNextStage = false;
	/// <summary>
	/// Static, so data loaded by one action is seen by ActEventMenuAction and StageMenuAction
	/// alike.
	/// </summary>
	protected static Dictionary<string, object> raceGroupData = null;
	/// <summary>
	/// Starts as NULL, so the first groupSet takes the else branch and selects ACTIVITY.
	/// </summary>
	protected static RaceMode currentRaceGroup = RaceMode.NULL;

	/// <summary>
	/// Places each key at the array index given by its ORDER, leaving null slots for entries
	/// without ORDER and counting those entries. For example, {A:{ORDER:1}, B:{ORDER:0}, C:{}}
	/// gives [B, A, null] and a count of 1. Each ORDER must lie in 0..Count-1, and duplicate ORDER
	/// values overwrite each other.
	/// </summary>
	protected void extractRaceGroupDataOrder (Dictionary<string, object> _itemsDict, out string[] _order, out int _noOrderNum)
	{
		_order = new string[_itemsDict.Count];
		_noOrderNum = 0;
		foreach (KeyValuePair<string, object> iPair in _itemsDict)
		{
			// Every value must be a Dictionary<string, object>, or the cast throws.
			Dictionary<string, object> tDictionary = (Dictionary<string, object>)_itemsDict[iPair.Key];
			if (tDictionary.ContainsKey ("ORDER"))
			{
				_order[System.Convert.ToInt32(tDictionary["ORDER"])] = iPair.Key.ToString();
			}
			else
			{
				_noOrderNum += 1;
			}
		}
	}

	/// <summary>
	/// Setting the group updates three copies together: the static field, the FSM int, and the
	/// group MainUIController displays.
	/// </summary>
	protected RaceMode CurrentRaceGroup 
	{
		set
		{
			currentRaceGroup = value;
			raceGroup.Value = (int)currentRaceGroup;
			MainUIController.Instance.CurrentDisplayedRaceGroup = currentRaceGroup;
		}
	}

	protected override void groupFirstPageEntering ()
	{
		selectedCarID.Value = GameDataManager.PlayerDataManager.MainCarId;
		
		base.groupFirstPageEntering ();
	}
	
	protected override void groupSet ()
	{
		// Auto-jump applies only when the FSM's previous state is named GoToStageMenu.
		isAutoJumpToNextStage = (MainUIController.Instance.UIFsm.Fsm.PreviousActiveState.Name == "GoToStageMenu") ? true : false;

		// PVP is folded into STORY, so the story data is used for both.
		if (currentRaceGroup == RaceMode.STORY || currentRaceGroup == RaceMode.PVP) 
		{
			CurrentRaceGroup = RaceMode.STORY;			
			raceGroupData = GameDataManager.StageDataManager.GetStoryUIData();

			if (isAutoJumpToNextStage)
			{
				//jump to next stage. assume user has access to all.
				Dictionary<string, object> tDictionary = (Dictionary<string, object> )raceGroupData[(string)actEventIDSelected.Value];
				List<object> tData = (List<object>)tDictionary["STAGES"];

				//search for stage id.
				int index = 0;
				// If the selected stage id is not found, index stays 0 and the step below selects
				// the second stage.
				for (int i = 0; i < tData.Count; i++)
				{
					if ((string)((Dictionary<string, object>)tData[i])["STAGE_ID"] == stageIDSelected.Value)
					{
						index = i;
						break;
					}
				}

				// On the last stage, the selection moves on by act. For example, with 3 stages and
				// index 2, the act whose position follows this act's ORDER (by
				// MathGeneral.IndexLoop) is selected, along with its first stage.
				if (index >= tData.Count-1)
				{
					string[] tOrder; int tNoOrderNum;

					//out of range, move to next episode.
					int actOrder = System.Convert.ToInt32(tDictionary["ORDER"]);
					this.extractRaceGroupDataOrder(raceGroupData, out tOrder, out tNoOrderNum);						
					actEventIDSelected.Value = tOrder[MathGeneral.IndexLoop(tOrder.Length, actOrder, 1)];

					List<object> tNextData = (List<object>)((Dictionary<string, object>)raceGroupData[actEventIDSelected.Value])["STAGES"];
					stageIDSelected.Value = (string)((Dictionary<string, object>)tNextData[0])["STAGE_ID"];
				}
				else
				{
					// Here index is below Count-1, so this step selects the stage after the
					// current one.
					stageIDSelected.Value = (string)((Dictionary<string, object>)tData[MathGeneral.IndexLoop(tData.Count, index, 1)])["STAGE_ID"];
					
				}

			}
			base.groupSet ();
		}
		else 
		{
			CurrentRaceGroup = RaceMode.ACTIVITY;
			raceGroupData = GameDataManager.StageDataManager.GetActivityUIData();
			
			base.groupSet ();
		}
	}
}
