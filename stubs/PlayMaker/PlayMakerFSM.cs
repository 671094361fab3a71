// Stand-in for PlayMaker's PlayMakerFSM component: it holds a machine (Fsm), starts it on Start and
// updates it each frame. How to describe a machine, in a prefab or in code: see Fsm.cs.
using UnityEngine;
using HutongGames.PlayMaker;

public class PlayMakerFSM : MonoBehaviour
{
	[SerializeField] Fsm fsm = new Fsm();

	public Fsm Fsm
	{
		get { return fsm; }
		set { fsm = value ?? new Fsm(); fsm.Owner = this; }
	}

	public FsmVariables FsmVariables { get { return fsm.Variables; } }
	public string ActiveStateName { get { return fsm.ActiveStateName; } }

	public void SendEvent(string eventName) { fsm.Event(eventName); }

	void Awake() { fsm.Owner = this; }

	void Start()
	{
		fsm.Owner = this;
		fsm.Start();
	}

	void Update() { fsm.Update(); }
}
