/*
 * Drives a scrolling avatar picker. SetData must run first: it fixes the order of the avatar IDs
 * from the data dictionary's keys and finds where the equipped avatar sits in that order. Set then
 * decides which avatars the player may pick and fills a text box for each one. It builds one list
 * button per avatar and wires the scroller's callbacks to this panel. While the list moves, the
 * panel disables the arrow and select buttons, and it re-enables them when a button takes focus.
 * The select button reports the focused avatar ID through onCharacterSelected.
 */
using UnityEngine;
using System.Collections.Generic;
using Twitchy;
using Twitchy.UI;
using Twitchy.Animation;
using ListScrollerCollections;
using Twitchy.Localization;
using System;

public class AvatarSelectPanel : UIPanelView {

	/// <summary>
	/// Built in Set, one entry per avatar and in the same order as avatarsIDs, so a scroller index
	/// is also an index into avatarsIDs.
	/// </summary>
	protected List<ListScroller_ButtonData> buttonsData;

	/// <summary>
	/// Keys of the data dictionary in its enumeration order. This order sets the positions of the
	/// buttons and the data boxes.
	/// </summary>
	protected List<string>							avatarsIDs;
	/// <summary>
	/// Maps each avatar ID to a Dictionary&lt;string, object&gt; that Set reads for "unlock_level"
	/// and "unlock_stage_id".
	/// </summary>
	protected Dictionary<string, object>			avatarsDatas;
	protected Dictionary<string, Sprite>			avatarsSprites;
	/// <summary>
	/// IDs that pass the unlock checks in Set. The equipped avatar is never added here; it is
	/// allowed through separate comparisons with lastAvatarID.
	/// </summary>
	protected HashSet<string>						availableAvatars;

	public Sprite[]									sps_charEnable;

	public string[]									strs_avatarNameKey;
	public string[]									strs_avatarDescKey;

	/// <summary>
	/// Index into avatarsIDs of the focused avatar. SetData sets it to the equipped avatar's
	/// position, and each focus event updates it.
	/// </summary>
	private int										selectedCharIdx;

	protected UITextBox[]							dataBoxAry;

	[SerializeField]
	protected ListScroller							characterListScroller;
	[SerializeField]
	protected TwitchyScroller						avatarDataBoxContainer;

	[SerializeField]
	protected TwitchyAnimationController			buttonsAnimController;
	protected List<TwitchyCustomLinearAnimation> 	buttonAnims;

	/// <summary>
	/// Cleared while the list scrolls so that the select button's listener ignores clicks made
	/// mid-scroll.
	/// </summary>
	protected bool									isHaveAvatarFocused = true;

	public Action<string>							onCharacterSelected;

	private string lastAvatarID;

	protected override void OnEnable() {
		base.OnEnable ();
		FlurryTopManager.LogEnterPage ("Main", "Select Avatar");
	}

	protected void MoveDataBox(Vector3 _vector) {
		// Moves the data boxes at nine tenths of the scroller's motion; for example, (100,0,0)
		// becomes (90,0,0).
		_vector = _vector / 10f * 9f;
		avatarDataBoxContainer.AcceptMoveItemsInLocalSpace(_vector);
	}

	protected void enableOrDisableSelectBtn(bool _isEnable) {
		// Button 0 is the select button. Visual state 1 shows it enabled and state 0 shows it
		// disabled.
		internalButtonAry [0].Btn.enabled = _isEnable;
		internalButtonAry [0].TwitchyChangerAry [0].RequestedStateIndex = _isEnable ? 1 : 0;
	}

	protected override void Set() {
		availableAvatars = new HashSet<string> ();
		// avatarsIDs is built from the keys of avatarsDatas, so this count matches the loops over
		// avatarsIDs below.
		avatarDataBoxContainer.SetItemsCount(avatarsDatas.Count);
		avatarDataBoxContainer.AcceptSet();

		dataBoxAry = new UITextBox[avatarsIDs.Count];

		for (int i = 0; i < avatarsIDs.Count; i++) {
			dataBoxAry[i] = avatarDataBoxContainer.Items [i].GetComponent<UITextBox> ();
			if (avatarsDatas.ContainsKey(avatarsIDs[i])) {

				// current equipped avatar
				if (avatarsIDs [i] == lastAvatarID) {
					// The equipped avatar always shows its real name and description and skips the
					// unlock checks.
					dataBoxAry[i].ShowText (TwitchyDynamicLocalizer.Get (avatarsIDs [i]), TwitchyDynamicLocalizer.Get (avatarsIDs [i] + "_DESC"));
					continue;
				}
					
				Dictionary<string, object> avatarData = (Dictionary<string, object>) avatarsDatas[avatarsIDs[i]];
				// Unlock rules are tried in order: level first, then stage, and otherwise the
				// avatar is free. A stage requirement is read only when "unlock_level" is "NONE".
				if (avatarData["unlock_level"].ToString() != "NONE") {
					int reqPlayerLevel = Convert.ToInt32 (avatarData["unlock_level"]);

					// Example: unlock_level "10" with player level 8 shows the unknown-avatar text
					// formatted with "10".
					if (GameDataManager.PlayerDataManager.PlayerLevel >= reqPlayerLevel) {
						availableAvatars.Add (avatarsIDs[i]);

						dataBoxAry[i].ShowText (TwitchyDynamicLocalizer.Get (avatarsIDs [i]), TwitchyDynamicLocalizer.Get (avatarsIDs [i] + "_DESC"));
					} else {
						dataBoxAry [i].ShowText (
							TwitchyDynamicLocalizer.Get ("UNKNOWN_AVATAR"), 
							string.Format (TwitchyDynamicLocalizer.Get ("AVA_LVL_UNLOCK_REQ"), reqPlayerLevel.ToString ()));
					}

				} else if (avatarData["unlock_stage_id"].ToString() != "NONE") {
					string reqStageId = (string) avatarData["unlock_stage_id"];

					// A stage unlocks the avatar only when its rank is exactly 3.
					if (GameDataManager.PlayerDataManager.GetStageRank(reqStageId) == 3) {
						availableAvatars.Add (avatarsIDs[i]);
						dataBoxAry[i].ShowText (TwitchyDynamicLocalizer.Get (avatarsIDs [i]), TwitchyDynamicLocalizer.Get (avatarsIDs [i] + "_DESC"));
					} else {	
						string reqActId = StageDataManager.GetActByStageId (reqStageId);
						dataBoxAry [i].ShowText (
							TwitchyDynamicLocalizer.Get ("UNKNOWN_AVATAR"), 
							string.Format (TwitchyDynamicLocalizer.Get ("AVA_STAGE_UNLOCK_REQ"),
								TwitchyDynamicLocalizer.Get (reqActId),
								TwitchyDynamicLocalizer.Get (reqStageId)));
					}

				} else {
					availableAvatars.Add (avatarsIDs[i]);
					dataBoxAry[i].ShowText (TwitchyDynamicLocalizer.Get (avatarsIDs [i]), TwitchyDynamicLocalizer.Get (avatarsIDs [i] + "_DESC"));
				}
			}
		}

		//Init buttons by scroller
		buttonsData = new List<ListScroller_ButtonData>();
		for (int i = 0; i < avatarsIDs.Count; i++) {			
			// avatarsSprites needs a sprite for every ID; the Dictionary indexer throws
			// KeyNotFoundException for a missing key.
			buttonsData.Add(new ListScroller_ButtonData (avatarsIDs[i], avatarsSprites [avatarsIDs [i]]));
			// && binds tighter than ||, so the equipped avatar is interactable whatever its unlock
			// state.
			if ((avatarsIDs[i] == lastAvatarID) || avatarsDatas.ContainsKey (avatarsIDs [i]) && availableAvatars.Contains (avatarsIDs[i])) {	// if current avatar or owned ava, make it interactable
				buttonsData [i].isInteractable = true;
			} else {	// else not interactable
				buttonsData [i].isInteractable = false;
			}
		}

		characterListScroller.Can = MainUIController.Instance.FrontUICanvas;
		characterListScroller.onButtonFocused = handleOnListScrollerButtonFocused;
		characterListScroller.onStartScrolling = AvatarScrolling;
		characterListScroller.onButtonsMove = MoveDataBox;

		// Focus starts on the equipped avatar's position found by SetData. If that ID was absent,
		// the index keeps its previous value, which is 0 on first use.
		int currentPosition = selectedCharIdx;
		characterListScroller.AcceptCreateButtons(buttonsData, true, 0, true);
		characterListScroller.AcceptFocusButtonImmediately (currentPosition);
		avatarDataBoxContainer.CurrentFocusButtonIndex = currentPosition;

		// Sends the focused avatar's ID only while no scroll is in progress.
		internalButtonAry [0].Btn.onClick.AddListener (() => {
			if (onCharacterSelected != null && isHaveAvatarFocused) {
				onCharacterSelected(avatarsIDs[selectedCharIdx]);
			}
		});
		internalButtonAry [1].Btn.onClick.AddListener (() => {
			MoveToPreviousCharacter();
		});

		internalButtonAry [2].Btn.onClick.AddListener(() => {
			MoveToNextCharacter();
		});

		base.Set ();
	}

	private void MoveToPreviousCharacter() {
		characterListScroller.AcceptFocusNextButton(false);
	}

	private void MoveToNextCharacter() {
		characterListScroller.AcceptFocusNextButton(true);
	}

	/// <summary>
	/// Stores the data for Set. Example: keys A, B, C with current avatar B give selectedCharIdx 1.
	/// </summary>
	public void SetData(Dictionary<string, object> _avatarsDatas, Dictionary<string, Sprite> _avatarsSprites, string _currentAvatarID) {
		lastAvatarID = _currentAvatarID;

		avatarsIDs = new List<string>();

		foreach (KeyValuePair<string, object> eachCarIDData in _avatarsDatas) {
			if (_currentAvatarID == eachCarIDData.Key) {
				selectedCharIdx = avatarsIDs.Count;
			}
			avatarsIDs.Add(eachCarIDData.Key);
		}

		avatarsDatas = _avatarsDatas;
		avatarsSprites = _avatarsSprites;
	}



	/// <summary>
	/// Runs when scrolling starts. It disables both arrows and the select button and blocks select
	/// clicks until AvatarFocused runs.
	/// </summary>
	protected void AvatarScrolling() {
		// Prepare to display effect to the left and right arrow btn.
		isHaveAvatarFocused = false;
		internalButtonAry[1].Btn.enabled = false;
		internalButtonAry[2].Btn.enabled = false;
		internalButtonAry [1].TwitchyChangerAry [0].RequestedStateIndex = 0;
		internalButtonAry [2].TwitchyChangerAry [0].RequestedStateIndex = 0;
		enableOrDisableSelectBtn(false);
	}

	protected void AvatarFocused() {
		// Display effect to the left and right arrow btn.
		isHaveAvatarFocused = true;
		internalButtonAry[1].Btn.enabled = true;
		internalButtonAry[2].Btn.enabled = true;
		internalButtonAry [1].TwitchyChangerAry [0].RequestedStateIndex = 1;
		internalButtonAry [2].TwitchyChangerAry [0].RequestedStateIndex = 1;

		// The select button stays disabled, as AvatarScrolling left it, unless the focused avatar
		// is the equipped one or is unlocked.
		if (avatarsIDs [selectedCharIdx] == lastAvatarID || 
			(avatarsDatas.ContainsKey (avatarsIDs [selectedCharIdx]) && availableAvatars.Contains (avatarsIDs [selectedCharIdx]))) {
			enableOrDisableSelectBtn(true);
		}

		// Keeps the data box container's focus in step with the scroller's real button index.
		avatarDataBoxContainer.CurrentFocusButtonIndex = characterListScroller.CurrentFocusRealButtonIndex;
	}

	/// <summary>
	/// Focus callback from the scroller; idx indexes avatarsIDs.
	/// </summary>
	public void handleOnListScrollerButtonFocused(int idx) {
		selectedCharIdx = idx;
		AvatarFocused ();
	}

	public void EnableScollers(bool _isEnable) {
		characterListScroller.gameObject.SetActive (_isEnable);
		avatarDataBoxContainer.gameObject.SetActive (_isEnable);
	}

	public override void PlayViewEnterAnimation (Action _callback) {
		// ReportSet runs before any layout work below.
		ReportSet ();

		avatarDataBoxContainer.AcceptResetItemsVisualPos();

		// Slot [0,5] of the panel animation is set to the line animation of the data box closest
		// to the view, then reset before playing.
		panelChangeAnimationController.LayeredAnimations[0, 5] = avatarDataBoxContainer.Items [avatarDataBoxContainer.GetClosestItemIdx()].GetComponent<TwitchyCustomLineAnimation> ();
		panelChangeAnimationController.LayeredAnimations[0, 5].AcceptReset();

		// Includes the scroller's clone buttons, so indices into buttonAnims follow the scroller's
		// own button ordering.
		List<ListScroller_Button> tempButtons = characterListScroller.GetButtonsAndClones();
		buttonAnims = new List<TwitchyCustomLinearAnimation>();

		for (int i = 0; i < tempButtons.Count; i++) {
			buttonAnims.Add(tempButtons[i].gameObject.GetComponent<TwitchyCustomLinearAnimation>());
		}

		buttonsAnimController.LayeredAnimations[0, 0] = buttonAnims[avatarDataBoxContainer.GetClosestItemIdx()];

		// The select button stays disabled while the animation plays and is turned back on by the
		// wrapped callback, whatever avatar is focused.
		enableOrDisableSelectBtn (false);

		//callback hack, animation completed don't need interactive
		Action tempCallback = () => {
			enableOrDisableSelectBtn(true);
			if (_callback != null)
				_callback();
		};

		base.PlayViewEnterAnimation(tempCallback);
	}

	public override void PlayViewLeaveAnimation(Action _callback) {

		// Mirrors the enter setup, but picks the button animation by the scroller's closest button
		// index.
		panelChangeAnimationController.LayeredAnimations[0, 5] = avatarDataBoxContainer.Items [avatarDataBoxContainer.GetClosestItemIdx()].GetComponent<TwitchyCustomLineAnimation> ();
		panelChangeAnimationController.LayeredAnimations[0, 5].AcceptReset();
		List<ListScroller_Button> tempButtons = characterListScroller.GetButtonsAndClones();
		for (int i = 0; i < tempButtons.Count; i++) {
			// Appends to buttonAnims, which PlayViewEnterAnimation must have created first.
			buttonAnims.Add(tempButtons[i].gameObject.GetComponent<TwitchyCustomLinearAnimation>());
		}
		buttonsAnimController.LayeredAnimations[0, 0] = buttonAnims[characterListScroller.ButtonContainer.CurrentClosestButtonIndex];

		enableOrDisableSelectBtn (false);
		base.PlayViewLeaveAnimation(_callback);
	}
}
