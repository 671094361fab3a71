/*
 * Opens the starting page, plays the enter animation on the label panel and both preview cars,
 * then fires the done event.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("GameUI")]
public class PvpConfirmAction : PvpGroupAction
{

    [UIHint(UIHint.FsmEvent)]
    public FsmEvent done;

    [UIHint(UIHint.Variable)]
    public FsmString avatarId;

    protected override void startFirstPage()
    {
        // firstPageEntering is passed as the page's entry callback.
        addPage(startingPage, firstPageEntering, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
    }

    private void HandleOnEnterAnimComplete()
    {
        TweenBridge.delayedCall(1f, () => { changeAction(done); });
    }

    protected override void firstPageEntering()
    {
        pvpGroupLabelPanel.PlayAnimation(enterAnimIdx, false);

        pvpWorld.Cars[0].Anims[0].RequestedStateIndex = enterAnimIdx;
        pvpWorld.Cars[1].Anims[0].RequestedStateIndex = enterAnimIdx;

        changeAction(done);

        base.firstPageEntering();
    }
}
