/*
 * Shows a scrolling list of acts and reports which act the user focuses or chooses.
 * SetStartingState builds the list once from the act names in raceGroupData, in the order of the
 * given IDs, and the scroller's button indices are mapped back to IDs through orderedActIDs before
 * OnActChoose or OnActFocused is raised. The enter and leave animations arrange the buttons into
 * layered animation slots spreading outward from the button closest to focus.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using ListScrollerCollections;
using Twitchy;
using System;
using Twitchy.Animation;
using Twitchy.Math;

public class ActMenuView : UIPanelView {
    public System.Action<string> OnActChoose;
	public System.Action<string> OnActFocused;

	[SerializeField] private UITableCell generalCellPrefeb;
	[SerializeField] private WDListScroller actListScroller;
	[SerializeField] protected TwitchyAnimationController buttonsAnimController;
	protected List<TwitchyCustomLinearAnimation> buttonAnims;

	private bool actScrollInited = false;

	private Dictionary<string, object> raceGroupData;
	private string[] orderedActIDs;

	private ListScroller_Button lastSelectedButton;
    protected StageMenuView stageMenuPanel;

	private string lastTitleBoxString = string.Empty;
	private bool isEmpty = true;

	/// <summary>
	/// The list stays hidden until SetStartingState fills it.
	/// </summary>
	protected void Awake(){
		actListScroller.gameObject.SetActive(false);
	}

	protected override bool HandleOnGlobalBackButtonClick (bool _isPlayLeaveAnimation, Delegate.VoidDelegate _callback)
	{
		// While a stage menu reference is held, back destroys the stage menu and restores the act
		// list, background and title, and returns true without running the base handler.
		if(stageMenuPanel != null){
			MainUIController.Instance.DestroyPanelView(MainUIController.PanelViewID.StageMenu);
			actListScroller.gameObject.SetActive(true);
			MainUIController.Instance.BackgroundController.SetMainBG(
				BackgroundSprite, ()=>{});
			MainUIController.Instance.SetMenuTitle(lastTitleBoxString);
			return true;
		}
		return base.HandleOnGlobalBackButtonClick (_isPlayLeaveAnimation, _callback);
	}

	public void SetStartingState(Dictionary<string, object> _raceGroupData, string[] _orderedActIDs, string _lastActIDSelected){
		// Only the first call takes effect, which also keeps the selection and focus handlers from
		// being subscribed twice.
		if(actScrollInited)
			return;

		isEmpty = false;
		actScrollInited = true;

		raceGroupData = _raceGroupData;
		orderedActIDs = _orderedActIDs;

		actListScroller.gameObject.SetActive(true);

		actListScroller.Can = MainUIController.Instance.FrontUICanvas;
		actListScroller.onButtonSelected += HandleOnActSelect;
		actListScroller.onButtonFocused += HandleOnActFocused;

		var data = new List<ListScroller_ButtonData> ();

		// Stays -1 when _lastActIDSelected matches no ID, so the last act is focused; with IDs [a,
		// b, c] and "x" the focus goes to index 2.
		int focusBtnIdx = -1;
		for (int i = 0; i < _orderedActIDs.Length; i++) {
			var stageZoneData = (Dictionary<string, object>)raceGroupData[_orderedActIDs[i]];
			var _data = new ListScroller_ButtonData ((string)stageZoneData["NAME"]);
			if (_orderedActIDs[i] == _lastActIDSelected) {
				focusBtnIdx = i;
			}
			data.Add (_data);
		}
		// The second argument is true only when there are more than three acts; the other
		// arguments are the same in both calls.
		if(data.Count > 3)
			actListScroller.AcceptCreateButtons (data, true, 0, true);
		else
            actListScroller.AcceptCreateButtons(data,  false, 0, true);
				
		// The initial focus runs with IsPlayBtnChangeSFX off, and the previous setting is put back
		// afterwards.
		var ssc = actListScroller.IsPlayBtnChangeSFX;
		actListScroller.IsPlayBtnChangeSFX = false;
		if (focusBtnIdx < 0) {
			actListScroller.AcceptFocusButtonImmediately (orderedActIDs.Length - 1);
		} else {
			actListScroller.AcceptFocusButtonImmediately (focusBtnIdx);
		}
		actListScroller.IsPlayBtnChangeSFX = ssc;
	}

    public Button GetFocusActButton(){
        var currBtn = actListScroller.ButtonContainer.CurrentFocusButton;
        return currBtn != null ? currBtn.gameObject.GetComponent<Button>() : null;
    }

    public void SetEmpty() {
        isEmpty = true;
    }

    /// <summary>
    /// Records every button's and clone's texts with their current strings in textDict before the
    /// base Set runs.
    /// </summary>
    protected override void Set() {
        var btnsClones = actListScroller.GetButtonsAndClones();
        for (int i = 0; i < btnsClones.Count; i++) {
            for (int j = 0; j < btnsClones[i].Txts.Count; j++) {
                textDict.Add(btnsClones[i].Txts[j], btnsClones[i].Txts[j].text);
            }
        }
        base.Set();
    }

	public void ForceActSelect(int idx){
		HandleOnActSelect (idx);
	}

	/// <summary>
	/// The index must be valid for orderedActIDs, and OnActChoose is called without a null check,
	/// so it must be assigned before any selection.
	/// </summary>
	private void HandleOnActSelect(int integer){		
		AudioManager.PlaySFX (AudioManager.SFXEnum.GeneralBtnClick);
		OnActChoose (orderedActIDs[integer]);
	}

	private void HandleOnActFocused(int integer){
		if(OnActFocused != null)
			OnActFocused (orderedActIDs[integer]);
	}

	public override void DestroyView ()
	{
		base.DestroyView ();
		// Destroying this view also destroys the stage menu panel.
		MainUIController.Instance.DestroyPanelView (MainUIController.PanelViewID.StageMenu);
	}

	public override void PlayViewEnterAnimation (Action _callback)
	{
		var buttons = actListScroller.GetButtonsAndClones ();
		buttonAnims = new List<TwitchyCustomLinearAnimation> ();
		for (int i = 0; i < buttons.Count; i++) {
			buttonAnims.Add (buttons [i].gameObject.GetComponent<TwitchyCustomLinearAnimation> ());
		}

		// Slot [0,0] holds the closest button and row i holds the buttons at offsets +i and -i
		// from it. Count/2 is integer division before the float cast, so 5 buttons give rows 1 and
		// 2 only.
		buttonsAnimController.LayeredAnimations [0, 0] = buttonAnims [actListScroller.ButtonContainer.CurrentClosestButtonIndex];
		for (int i = 1; i <= Mathf.CeilToInt ((float)(buttonAnims.Count / 2)); i++) {
			buttonsAnimController.LayeredAnimations [i, 0] = 
				buttonAnims [MathGeneral.IndexLoop (buttonAnims.Count, actListScroller.ButtonContainer.CurrentClosestButtonIndex, i)];
			buttonsAnimController.LayeredAnimations [i, 1] = 
				buttonAnims [MathGeneral.IndexLoop (buttonAnims.Count, actListScroller.ButtonContainer.CurrentClosestButtonIndex, -i)];
		}

		// After the base enter animation finishes, each button animation is set to state 1 and
		// scroller optimizations start before the caller's callback runs.
		Action _callback2 = () => {
			for (int i = 0; i < buttons.Count; i++) {		
				buttonAnims [i].CurrentStateIndex = 1;
			}			
			actListScroller.StartAllOptimizations ();
			if (_callback != null)
				_callback ();
		};

		base.PlayViewEnterAnimation (_callback2);
	}

	public override void PlayViewLeaveAnimation (Action _callback)
	{
		// Interaction and optimizations stop first so the list does not change while it animates
		// out.
		actListScroller.IsInteractable = false;
		actListScroller.StopAllOptimizations ();

		// Skipped for an empty view because buttonAnims is filled only by PlayViewEnterAnimation.
		if (!isEmpty) {
			buttonsAnimController.LayeredAnimations [0, 0] = buttonAnims [actListScroller.ButtonContainer.CurrentClosestButtonIndex];
			for (int i = 1; i <= Mathf.CeilToInt ((float)(buttonAnims.Count / 2)); i++) {
				buttonsAnimController.LayeredAnimations [i, 0] = 
				buttonAnims [MathGeneral.IndexLoop (buttonAnims.Count, actListScroller.ButtonContainer.CurrentClosestButtonIndex, i)];
				buttonsAnimController.LayeredAnimations [i, 1] = 
				buttonAnims [MathGeneral.IndexLoop (buttonAnims.Count, actListScroller.ButtonContainer.CurrentClosestButtonIndex, -i)];
			}
		}

		// The panel animation is stopped, forced to state 1 and then requested back to state 0,
		// with the callback run when that finishes; otherwise the callback runs at once.
		if (panelChangeAnimationController != null && isWillPlayLeavePanelAnimation) {
			panelChangeAnimationController.AcceptStopAllAnimation ();
			panelChangeAnimationController.CurrentStateIndex = 1;
			panelChangeAnimationController.AcceptSetRequestedStateIndex (0, () => {
				if(_callback != null)
					_callback();				
			});
		}else{
			if(_callback != null)
				_callback();
		}
	}
}
