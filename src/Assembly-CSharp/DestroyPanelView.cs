/*
 * Destroys the panel view with the given id: at entry, finishing at once, or at state exit when
 * destroyViewOnExit is true.
 */
using HutongGames.PlayMaker;
using System;

[ActionCategory("GameUI"),Serializable]
public class DestroyPanelView : FsmStateAction
{
    [RequiredField]
    public MainUIController.PanelViewID id;
    public FsmBool destroyViewOnExit;

    public override void OnEnter()
    {
        if (!this.destroyViewOnExit.Value)
            MainUIController.Instance.DestroyPanelView(this.id);
        this.Finish();
    }

    public override void OnExit()
    {
        if (!this.destroyViewOnExit.Value)
            return;
        MainUIController.Instance.DestroyPanelView(this.id);
    }
}
