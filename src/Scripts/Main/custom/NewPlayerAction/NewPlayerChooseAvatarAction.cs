/*
 * Sets up the first avatar-selection panel. The back button, the panel's back handler and Escape
 * all call pageBacked, and picking an avatar stores its ID in the shared static and moves on.
 * Scrollers stay disabled while avatar data and the beginning data's "avatar" ID list are fetched
 * and every sprite is loaded. A counter fills the panel and plays its enter animation only after
 * the last sprite arrives.
 */
using HutongGames.PlayMaker;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

[ActionCategoryAttribute(TwitchyPlaymakerCategories.GAME_UI)]
public class NewPlayerChooseAvatarAction : NewPlayerGroupAction {
	protected Dictionary<string, object> avatarsDatas;
	protected List<string> avatarsIDs;

	protected override void firstPageEntering() {
		FirstAvatarSelectPanel avatarSelectPanel = (FirstAvatarSelectPanel) MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.FirstAvatarSelect);
		avatarSelectPanel.ButtonList[0].onClick.AddListener(delegate () {
			pageBacked();
		});

		avatarSelectPanel.OnClickBackButton = pageBacked;

		avatarSelectPanel.onCharacterSelected = delegate(string _avatarSelectedID) {
			NewPlayerGroupAction.newPlayerChosenAvatarID = _avatarSelectedID;
			changeGroupAction(0);
		};
		avatarSelectPanel.EnableScollers(false);

		avatarSelectPanel.SetAnimsDefaultStates();
		avatarSelectPanel.PlayAnimation(0, true);

		// Loading runs inside checkgateIsGroupSet's callback because it reads beginningData, which
		// groupSet in NewPlayerGroupAction fills asynchronously.
		checkgateIsGroupSet(delegate () {
			GameDataManager.GetAvatarDataDict(delegate (Dictionary<string, object> _avatarsDatas) {
				avatarsDatas = _avatarsDatas;
				avatarsIDs = new List<string>();
				List<object> avatarsList = (List<object>) beginningData["avatar"];
				for(int i = 0; i < avatarsList.Count; i++) {
					avatarsIDs.Add(Convert.ToString(avatarsList[i]));
				}
				Dictionary<string, Sprite> avatarSprites = new Dictionary<string, Sprite>();
				int loadCallbackCnt = 0;
				Action avatarsSpritesLoadedCallback = delegate() {
					loadCallbackCnt++;
					// Sprites may arrive in any order. With 3 IDs, the third callback (3 >= 3)
					// enables the scrollers and fills the panel. An empty "avatar" list starts no
					// loads, so this branch never runs.
					if(loadCallbackCnt >= avatarsIDs.Count) {
						avatarSelectPanel.EnableScollers(true);
						avatarSelectPanel.SetData(avatarsIDs, avatarsDatas, avatarSprites);
						avatarSelectPanel.PlayViewEnterAnimation();
					}
				};

				for(int i = 0; i < avatarsIDs.Count; i++) {
					// j copies i, so each callback files its sprite under its own ID rather than
					// under the loop variable's later value.
					int j = i;
					ResourcesManager.GetAvatarSprite(avatarsIDs[i], delegate(Sprite _sprite) {
						avatarSprites.Add(avatarsIDs[j], _sprite);
						avatarsSpritesLoadedCallback();
					});
				}
			});
		});
		base.firstPageEntering();
	}
	public override void OnUpdate() {
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			pageBacked();
		}	
	}
}
