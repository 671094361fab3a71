/*
 * On first entry it wires the panel's back and select callbacks and turns the scrollers off. It
 * then loads the avatar data and one sprite for each avatar before filling the panel. Picking an
 * avatar other than the current one shows a loader page around the server call, then updates
 * avatarId and the info bar icon.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

// The avatar page, which the player info bar's avatar opens (MenuPair, "AVATAR_SELECT"): lists the avatars, and sets
// the chosen one on the server and on the info bar.
[ActionCategory("GameUI")]
public class AvatarSelectAction : TwitchyAction
{
    /// <summary>
    /// Receives the player's avatar id, read from PlayerDataManager, after a successful change.
    /// </summary>
    [UIHint(UIHint.Variable)]
    public FsmString avatarId;

    AvatarSelectPanel avatarSelectPanel;

    protected override void firstPageEntering()
    {
        base.firstPageEntering();

        avatarSelectPanel = (AvatarSelectPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.AvatarSelect);
        avatarSelectPanel.OnClickBackButton = pageBacked;
        avatarSelectPanel.onCharacterSelected = handleOnCharacterSelected;
        // The scrollers stay off until every sprite has arrived.
        avatarSelectPanel.EnableScollers(false);

        GameDataManager.GetAvatarDataDict(delegate(Dictionary<string, object> _avatarsDatas)
        {
            Dictionary<string, Sprite> avatarSprites = new Dictionary<string, Sprite>();
            foreach (string id in _avatarsDatas.Keys)
            {
                // Each sprite callback stores its sprite under its own copy of the id.
                string avatarID = id;
                ResourcesManager.GetAvatarSprite(avatarID, delegate(Sprite _sprite)
                {
                    avatarSprites[avatarID] = _sprite;
                    // The panel is filled only by the last sprite to arrive: with 3 avatars, the
                    // third callback fills it. With no avatars, or a sprite that never returns,
                    // the panel stays unfilled with its scrollers off.
                    if (avatarSprites.Count == _avatarsDatas.Count)
                    {
                        avatarSelectPanel.EnableScollers(true);
                        avatarSelectPanel.SetData(_avatarsDatas, avatarSprites, GameDataManager.PlayerDataManager.AvatarId);
                        avatarSelectPanel.PlayViewEnterAnimation();
                    }
                });
            }
        });
    }

    void handleOnCharacterSelected(string _avatarID)
    {
        // Choosing the current avatar again just leaves the page, with no server call.
        if (_avatarID == GameDataManager.PlayerDataManager.AvatarId)
        {
            pageBacked();
            return;
        }

        addPage(MainUIController.PageEnum.Loader, delegate
        {
            PlayerAPIHandler.SetAvatar(_avatarID, delegate(bool _isSuccess)
            {
                removePage(MainUIController.PageEnum.Loader, delegate
                {
                    // On failure only the loader is removed, and the avatar page stays open.
                    if (_isSuccess)
                    {
                        avatarId.Value = GameDataManager.PlayerDataManager.AvatarId;
                        ResourcesManager.GetIcon(avatarId.Value, delegate(Sprite _avatarIcon)
                        {
                            MainUIController.MenuPair.PlayerInfo.UpdateAvatarIcon(_avatarIcon);
                        });
                        pageBacked();
                    }
                }, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
            });
        }, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
    }
}
