/*
 * Wires the first name-entry panel. A chosen name is stored in the shared static and the flow
 * moves on. The Facebook button signs in through the group's Facebook login, and an internal
 * button logs in behind the loader page. Without saved player credentials the login button is
 * disabled. The back button and Escape call pageBacked.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Twitchy.Localization;
using UnityEngine;

[ActionCategoryAttribute(TwitchyPlaymakerCategories.GAME_UI)]
public class NewPlayerChooseNameAction : NewPlayerGroupAction {
	bool isQuitPopupShown = false;

	protected void signIn() {
		addPage(MainUIController.PageEnum.Loader, null, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
		PlayerAPIHandler.Login(delegate(bool _isSuccess) {
			// Success leaves by the "SIGN_IN" event. Failure only removes the loader, keeping the
			// player on this page.
			if(_isSuccess) { changeAction("SIGN_IN"); } else { removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle); }
		});
	}

	protected void toSignUp(string _playerName) { NewPlayerGroupAction.newPlayerName = _playerName; changeGroupAction(0); }

	protected void toSignInByFacebook() {
		signInByFacebook(); }

	protected override void firstPageEntering() {
		FirstNameSelectPanel firstNameSelectPanel = (FirstNameSelectPanel) MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.FirstNameSelect);
		firstNameSelectPanel.ButtonList[0].onClick.AddListener(delegate () {
			pageBacked();
		});

		firstNameSelectPanel.onNameSelected = toSignUp;
		firstNameSelectPanel.OnClickFBSignInBtn += toSignInByFacebook;

		firstNameSelectPanel.InternalButtonAry[0].onClick = delegate (GameObject _go) {
			signIn();
		};

		Dictionary<string, object> credentialDict;

		credentialDict = GameLocalSaveManager.GetPlayerCredential();

		// A null credential dictionary means nothing is saved to log in with, so the login button
		// is turned off.
		if (credentialDict == null) {
			firstNameSelectPanel.DisableLoginBtn();
		}

		base.firstPageEntering();
	}

	void handleOnClickBackButton(){
		// The flag blocks a second quit popup while one is open. It is cleared on any response,
		// and only Yes quits the application.
		if (!isQuitPopupShown) {
			isQuitPopupShown = true;
			PopupController.AddConfirmPopup (string.Empty,
				TwitchyDynamicLocalizer.Get ("LEAVE_RACE"),
				TwitchyDynamicLocalizer.Get ("YES"),
				TwitchyDynamicLocalizer.Get ("NO"), PopupController.PopupActionEnum.Queue).onResponded = delegate (PopupPanel.ResponseEnum respond) {
					isQuitPopupShown = false;
					if (respond == PopupPanel.ResponseEnum.Yes) {
						Application.Quit ();
					}
				};
		}
	}
    public override void OnUpdate() {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
           pageBacked();
        }
    }
}
