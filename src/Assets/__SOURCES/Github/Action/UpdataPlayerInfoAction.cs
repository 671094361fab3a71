/*
 * Refreshes the player info bar when its state is entered and then finishes at once, so the FSM
 * can continue. Name, coin, gem and level come from PlayerData.MyPlayer, and experience comes from
 * the storeExp variable. Nothing is updated when no panel view is returned.
 */
using UnityEngine;
using HutongGames.PlayMaker;

[ActionCategory("GameUI")]
public class UpdataPlayerInfoAction : FsmStateAction
{

    [UIHint(UIHint.Variable)]
    public FsmString storePlayerName;
    [UIHint(UIHint.Variable)]
    public FsmInt storeAvatarId;
    [UIHint(UIHint.Variable)]
    public FsmInt storeCarPackId;
    [UIHint(UIHint.Variable)]
    public FsmInt storeLevel;
    [UIHint(UIHint.Variable)]
    public FsmInt storeExp;
    [UIHint(UIHint.Variable)]
    public FsmInt storeCoin;
    [UIHint(UIHint.Variable)]
    public FsmInt storeGem;
    [UIHint(UIHint.Variable)]
    public FsmInt storeEn;

    public override void OnEnter()
    {
        PlayerInfoBar playerMainStatus = (PlayerInfoBar)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PlayerInfo);

        if (playerMainStatus != null)
        {
            playerMainStatus.UpdatePlayerName(PlayerData.MyPlayer.Name);
            playerMainStatus.UpdataPlayerCurrency(PlayerData.MyPlayer.Coin, PlayerData.MyPlayer.Gem);
            playerMainStatus.UpdataPlayerExp(PlayerData.MyPlayer.Level, storeExp.Value, 1000);
        }

        // Called on every path, so this action never holds the state open.
        Finish();
    }
}
