/*
 * Exposes only a done event slot to the FSM and adds no behaviour.
 */
using UnityEngine;

using HutongGames.PlayMaker;

[ActionCategory("GameUI")]
public class PvpRewardAction : TwitchyAction {

    #region PlaymakerValue
    [UIHint(UIHint.FsmEvent)]
    public FsmEvent done;
    #endregion

}
