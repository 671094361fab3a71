/*
 * PvP race-select panel with a radio-style opponent list, powerup toggles, and player and opponent
 * info boxes. Opponent selection and info clicks arrive through the first internal button group
 * and are passed on through OnOpponentSelected and OnOpponentInfoBtnClicked. The second group
 * becomes the powerup buttons when the panel is enabled. Showing any opponent's info hides the
 * rules area, and DisableOpponents swaps it back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PvpPanel : UIPanelView {
	#pragma warning disable 0108
	#region field
	
	//r - reference
	[SerializeField]
	protected LayoutElement 		dataLayoutElement;
	[SerializeField]
	protected GameObject 			powerUpHolder;
	[SerializeField]
	protected RacerInfoBox			playerInfoBox;
	[SerializeField]
	protected RacerInfoBox[]		opponentsInfoBoxes;
	[SerializeField]
	protected GameObject			opponentsHolder;
	[SerializeField]
	protected GameObject			rulesHolder;

	//var
	Twitchy.UI.TwitchyButton 		targetPowerupButtons;

	//delegates
	public System.Action<int> 		OnOpponentSelected;
	public System.Action<int> 		OnOpponentInfoBtnClicked;

	#endregion field
	#region property
	
	public	Twitchy.UI.TwitchyButton		TargetPowerupButtons{
		get { return targetPowerupButtons; }
	}
	public	Text							ReadyButtonLable{
		get { return valueAry[0]; }
	}
	#endregion property

	#region method wrapper
	
	protected void atOpponentSelected(int _idx)	{
		// Puts the chosen opponent button in state 1 and every other button in state 0. An index
		// outside the list leaves all buttons at 0 but is still reported to listeners.
		for	(int i = 0; i < InternalButtonAry[0][0].Btns.Count; ++i)	{
			if (i == _idx)	{
				internalButtonAry[0][0][i]	.	SetState	(1, true);
			} else	{
				internalButtonAry[0][0][i]	.	SetState	(0, true);
			}
		}
		if (OnOpponentSelected != null)
			OnOpponentSelected(_idx);
	}

	protected void atOpponentInfoBtnClicked(int _idx)	{
		if (OnOpponentInfoBtnClicked != null)
			OnOpponentInfoBtnClicked(_idx);
	}

	#endregion method wrapper
	#region method general

	public void setPowerupActive	(int _idx, bool b )
	{
		// Both state changers of the powerup button follow the flag: state 1 when active, 0 when
		// not.
		targetPowerupButtons[_idx].TwitchyChangerAry[0].CurrentStateIndex = b ? 1 : 0;
		targetPowerupButtons[_idx].TwitchyChangerAry[1].CurrentStateIndex = b ? 1 : 0;

	}

	protected override void SetInternalBtns	()	{
		internalButtonAry[0][0].onSubBtnClicked += atOpponentSelected;
		internalButtonAry[0][1].onSubBtnClicked += atOpponentInfoBtnClicked;
		base.SetInternalBtns();
	}
	protected override void Set ()
	{
		base.Set();
	}
	/// <summary>
	/// Goes through the same path as a click, so listeners are also notified of the starting
	/// choice.
	/// </summary>
	public void SetStartingOpponent (int _idx)	{
		atOpponentSelected(_idx);
	}
	public void SetPlayerInfo (Dictionary<string, object> info)	{
		playerInfoBox.SetupInfo(info);
	}
	public void SetOpponentInfo(int _opponentIdx, Dictionary<string, object> info)	{
		rulesHolder.gameObject.SetActive(false);
		opponentsHolder.gameObject.SetActive(true);
		opponentsInfoBoxes[_opponentIdx].SetupInfo(info);
		opponentsInfoBoxes[_opponentIdx].gameObject.SetActive(true);
	}	
	public void DisableOpponents()	{
		rulesHolder.gameObject.SetActive(true);
		opponentsHolder.gameObject.SetActive(false);
	}

	#endregion method general

	#region method unity
//	unity events***************************************
	protected override void OnEnable()	{
		base.OnEnable();
		dataLayoutElement.preferredHeight = 394f;
		// targetPowerupButtons is assigned only here, so setPowerupActive and TargetPowerupButtons
		// depend on the panel having been enabled first.
		targetPowerupButtons = internalButtonAry[1];
		FlurryTopManager.LogEnterPage("Race Select", "Pvp");
	}

	#endregion method unity
}
