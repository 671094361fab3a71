// Stand-in for PlayMaker's FsmStateAction: the base of the actions that a state of a machine runs (see Fsm.cs).
namespace HutongGames.PlayMaker
{
	public abstract class FsmStateAction
	{
		// The machine and state that run this action (set when the machine starts).
		public Fsm Fsm { get; internal set; }
		internal FsmState State { get; set; }
		internal bool Finished { get; set; }

		// Sets the fields' defaults in PlayMaker's editor; not called at run time.
		public virtual void Reset() { }

		public virtual void OnEnter() { }
		public virtual void OnUpdate() { }
		public virtual void OnExit() { }

		// Marks the action done: no more OnUpdate, and when the state's actions are all done, FINISHED is sent.
		public void Finish()
		{
			Finished = true;
			if (Fsm != null && State != null) Fsm.ActionFinished(State);
		}
	}
}
