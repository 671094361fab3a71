/*
 * Base for the new-player pages. Static fields hold what the pages share: the server's beginning
 * data, the chosen name, the avatar ID and starting pack, and the selectable cars with their
 * shadows. groupSet fetches the beginning data before continuing the group setup. The sign-up
 * helpers send the name, the avatar ID and the pack's "packId" to the beta, normal or Facebook
 * sign-up call. On success they set the background avatar animation to current state 1 and
 * requested state 0 before reporting back.
 */
using HutongGames.PlayMaker;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Twitchy;

[ActionCategoryAttribute(TwitchyPlaymakerCategories.GAME_UI)]
public class NewPlayerGroupAction : WDGroupedAction
{
	protected static Dictionary<string, object> beginningData = null;
	protected static string newPlayerName, newPlayerChosenAvatarID;
	protected static Dictionary<string, object> newPlayerPack;
	protected static NewPlayerAction_SelectableCar[] selectableCars;
	protected static TwitchySwinger[] selectableCarShadows;
	public FsmString playerName;
	public FsmString avatarID;
	public FsmBool isBeta;
	protected Action onBeginDataRetrieved;

	/// <summary>
	/// Copies the shared static choices into the FSM string variables.
	/// </summary>
	protected void SendNewPlayerData() { playerName.Value = newPlayerName; avatarID.Value = newPlayerChosenAvatarID; }

	protected void signInByFacebook() {
		addPage(
			MainUIController.PageEnum.Loader, null, null,
			ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
		PlayerAPIHandler.LoginWithFacebook(delegate (bool success) {
			
			if (success) {
				// On success the state leaves by "SIGN_IN". On failure only the loader is removed.
				changeAction("SIGN_IN");
			} else {
				removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
			}
		});

	}

	protected void signingUp(Action<bool> _callback) {
		// The beta path reads the keys from local save, where EnterTestingKeyAction stores them,
		// not from its static fields.
		if(isBeta.Value) {
			string testingKey = GameLocalSaveManager.LoadBetaKey();
			string rsvkey = GameLocalSaveManager.LoadBetaRsvKey();
			// newPlayerName, newPlayerChosenAvatarID and newPlayerPack must be set by the earlier
			// pages. The pack's "packId" is cast to string.
			PlayerAPIHandler.SignupBeta(NewPlayerGroupAction.newPlayerName, NewPlayerGroupAction.newPlayerChosenAvatarID, (string) NewPlayerGroupAction.newPlayerPack["packId"], testingKey, rsvkey, delegate(bool _isSuccess) {
				if(_isSuccess) {
					MainUIController.Instance.BackgroundController.AvatarEnterAnim.CurrentStateIndex = 1;
					MainUIController.Instance.BackgroundController.AvatarEnterAnim.RequestedStateIndex = 0;
					if (_callback != null) _callback(_isSuccess);
				}	else {
					if (_callback != null) _callback(_isSuccess);
				}
			});
		}
		else {
			PlayerAPIHandler.Signup(NewPlayerGroupAction.newPlayerName, NewPlayerGroupAction.newPlayerChosenAvatarID, (string) NewPlayerGroupAction.newPlayerPack["packId"], delegate(bool _isSuccess) {
				if(_isSuccess) {
					MainUIController.Instance.BackgroundController.AvatarEnterAnim.CurrentStateIndex = 1;
					MainUIController.Instance.BackgroundController.AvatarEnterAnim.RequestedStateIndex = 0;
				}
				if (_callback != null) _callback(_isSuccess);
			});
		}
	}

	protected void signingUpByFacebook(Action<bool> _callback) {
		PlayerAPIHandler.SignupByFacebook(NewPlayerGroupAction.newPlayerName, NewPlayerGroupAction.newPlayerChosenAvatarID, (string) NewPlayerGroupAction.newPlayerPack["packId"], delegate(bool _isSuccess) {
			if(_isSuccess) {
				MainUIController.Instance.BackgroundController.AvatarEnterAnim.CurrentStateIndex = 1;
				MainUIController.Instance.BackgroundController.AvatarEnterAnim.RequestedStateIndex = 0;
			}
			// _callback is invoked without a null check, so callers must pass one. atSignUp in
			// NewPlayerConfirmAction always does.
			_callback(_isSuccess);
		});

	}
	protected override void atBeginLeave(string _executingEvent) {
		checkExecutedEventIsGroupInternal(_executingEvent);
		base.atBeginLeave(_executingEvent);
	}

	protected override void groupSet() {
		GameDataManager.GetBeginningData(delegate (Dictionary<string, object> _data) {
			// Stored before base.groupSet, so whatever the group setup triggers can read it.
			beginningData = _data;
			base.groupSet();
		});
	}

	public override void OnExit() {
		// Static cars are destroyed only when checkExecutedEventIsGroupInternal reports false.
		if(!checkExecutedEventIsGroupInternal()) {
			if(selectableCars != null) {
				for(int i = 0; i < selectableCars.Length; i++) {
					UnityEngine.Object.Destroy(selectableCars[i].gameObject);
					// Shadows are indexed with the same i, so selectableCarShadows must be at
					// least as long as selectableCars.
					UnityEngine.Object.Destroy(selectableCarShadows[i].gameObject);
				}
			}
		}
		base.OnExit();
	}
}
