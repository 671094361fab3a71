/*
 * Forwards clicks from a panel view to the FSM: on enter it subscribes to the view's button event
 * and finishes at once, and each clicked index sends the matching event from eventsToSent to
 * eventTarget until OnExit unsubscribes.
 */
using HutongGames.PlayMaker;

[ActionCategory("GameUI")]
public class HandleViewButtonEvent : FsmStateAction
{
    [RequiredField]
    [UIHint(UIHint.Variable)]
    public FsmObject targetViewObject;

    [RequiredField]
    public FsmEventTarget eventTarget;
    public FsmEvent[] eventsToSent;
    private UIPanelView targetView;

    public override void OnEnter()
    {
        targetView = (UIPanelView)targetViewObject.Value;
        targetView.OnClickPanelButton += this.HandleOnClickPanelButton;
        Finish();
    }

    public override void OnExit()
    {
        targetView.OnClickPanelButton -= this.HandleOnClickPanelButton;
    }

    void HandleOnClickPanelButton(int value)
    {
        // Indexes past the array or null slots are ignored, e.g. with three events a click index
        // of 3 sends nothing.
        if (value < eventsToSent.Length && eventsToSent[value] != null)
        {
            this.Fsm.Event(eventTarget, eventsToSent[value]);
        }
    }
}
