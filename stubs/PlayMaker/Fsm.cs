// Stand-in for PlayMaker's state machine (Fsm, FsmState, FsmTransition): it runs the actions of its states.
//
// A machine is data: named states, each with its actions (FsmStateAction objects, run in order) and its
// transitions (event name -> state name), global transitions (taken from any state), the start state's name
// and the named variables. PlayMakerFSM (a component) holds one, starts it on Start and updates it each frame.
//
// In a prefab (see stubs/UnityEngine/Prefab.cs) it is the component's "Fsm" field:
//   { "type": "PlayMakerFSM", "fields": { "Fsm": {
//       "Name": "UI", "StartState": "Title",
//       "Variables": { "StringVariables": [ { "Name": "stageIDSelected", "Value": "" } ],
//                      "IntVariables": [...], "BoolVariables": [...], "ObjectVariables": [...] },
//       "GlobalTransitions": [ { "EventName": "RESTART", "ToState": "Title" } ],
//       "States": [ { "Name": "Title",
//                     "Actions": [ { "type": "TitlePanelAction", "fields": { "tapStart": { "Name": "START" },
//                                    "isHasBackBtn": false } } ],
//                     "Transitions": [ { "EventName": "START", "ToState": "Main" } ] },
//                   { "Name": "Main", "Actions": [ { "type": "MainPageAction", "fields": {
//                                    "avatarId": { "Name": "avatarId" } } } ], "Transitions": [...] }, ... ] } } }
// An action is { "type": "ClassName" (full name if in a namespace), "fields": { its fields by name } }.
// An FsmEvent field is { "Name": "EVENT" }; a variable field is { "Value": v } for a value of its own, or
// { "Name": "var" } for the machine's variable of that name (declared in Variables, or by its first use).
//
// In code:
//   var pm = go.AddComponent<PlayMakerFSM>();
//   pm.Fsm.AddState(new FsmState("Init") { Actions = new FsmStateAction[] { new SomeAction() },
//                                          Transitions = new[] { new FsmTransition("FINISHED", "Main") } });
//   pm.Fsm.StartState = "Init";   // else the first state; it starts on the component's Start, or pm.Fsm.Start()
//
// Running: entering a state calls each action's OnEnter in order; each frame OnUpdate for the actions not
// finished; Finish() marks an action finished, and when all of the state's actions have finished (at once for
// a state without actions) the event FINISHED is sent. Event(name) takes the active state's transition for
// the name, else the global one, else does nothing: OnExit of each action of the state, then the new state
// is entered (the same state again, too). An event sent while a state is being entered is taken after the
// OnEnter that sent it, and the state's later actions are not entered; an event sent during OnExit is dropped;
// a chain of more than 1000 transitions at once is stopped. An event before the machine starts is dropped.
// Instantiate copies the machine with its actions; Reset() is for the editor and is not called.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	[Serializable]
	public class Fsm
	{
		const string FinishedEvent = "FINISHED";
		const int MaxSwitches = 1000;

		[SerializeField] string name = "FSM";
		[SerializeField] string startState = "";
		[SerializeField] FsmState[] states = new FsmState[0];
		[SerializeField] FsmTransition[] globalTransitions = new FsmTransition[0];
		[SerializeField] FsmVariables variables = new FsmVariables();

		PlayMakerFSM owner;
		FsmState activeState, previousActiveState, pendingState;
		bool started, switching, entering;
		int entries;

		public string Name { get { return name; } set { name = value; } }
		public string StartState { get { return startState; } set { startState = value; } }
		public FsmState[] States { get { return states; } set { states = value ?? new FsmState[0]; } }
		public FsmTransition[] GlobalTransitions { get { return globalTransitions; } set { globalTransitions = value ?? new FsmTransition[0]; } }
		public FsmVariables Variables { get { return variables; } set { variables = value ?? new FsmVariables(); } }

		internal PlayMakerFSM Owner { get { return owner; } set { owner = value; } }
		GameObject GameObject { get { return owner != null ? owner.gameObject : null; } }
		public FsmState ActiveState { get { return activeState; } }
		public string ActiveStateName { get { return activeState != null ? activeState.Name : ""; } }
		public FsmState PreviousActiveState { get { return previousActiveState; } }

		public FsmState GetState(string stateName) { return states.FirstOrDefault(s => s != null && s.Name == stateName); }

		public void AddState(FsmState state)
		{
			states = states.Append(state).ToArray();
			if (started) Prepare(state);
		}

		// Enters the start state (the first state when none is named).
		public void Start()
		{
			if (started) return;
			started = true;
			foreach (var state in states) Prepare(state);
			var first = GetState(startState) ?? states.FirstOrDefault();
			if (first != null) SwitchTo(first);
		}

		public void Event(FsmEventTarget eventTarget, FsmEvent fsmEvent)
		{
			if (fsmEvent == null) return;
			if (eventTarget == null || eventTarget.target == FsmEventTarget.EventTarget.Self) { Event(fsmEvent.Name); return; }
			PlayMakerFSM[] targets;
			switch (eventTarget.target)
			{
				case FsmEventTarget.EventTarget.GameObject:
					var go = eventTarget.gameObject != null ? eventTarget.gameObject : GameObject;
					targets = go != null ? go.GetComponents<PlayMakerFSM>() : new PlayMakerFSM[0];
					break;
				case FsmEventTarget.EventTarget.FSMComponent:
					targets = eventTarget.fsmComponent != null ? new[] { eventTarget.fsmComponent } : new PlayMakerFSM[0];
					break;
				default:
					targets = UnityEngine.Object.FindObjectsOfType<PlayMakerFSM>();
					break;
			}
			foreach (var target in targets) target.Fsm.Event(fsmEvent.Name);
		}

		public void Event(string eventName)
		{
			if (activeState == null || string.IsNullOrEmpty(eventName)) return;
			var to = FindTransitionTarget(eventName);
			if (to == null) return;
			if (switching)
			{
				if (entering && pendingState == null) pendingState = to;
				return;
			}
			SwitchTo(to);
		}

		FsmState FindTransitionTarget(string eventName)
		{
			var transition = activeState.Transitions.FirstOrDefault(t => t != null && t.EventName == eventName)
				?? globalTransitions.FirstOrDefault(t => t != null && t.EventName == eventName);
			if (transition == null) return null;
			var to = GetState(transition.ToState);
			if (to == null) Debug.LogError("Fsm " + name + ": no state " + transition.ToState + " for event " + eventName);
			return to;
		}

		void SwitchTo(FsmState to)
		{
			switching = true;
			int switches = 0;
			try
			{
				while (to != null)
				{
					if (++switches > MaxSwitches)
					{
						Debug.LogError("Fsm " + name + ": more than " + MaxSwitches + " transitions at once, stopped in " + activeState.Name);
						break;
					}
					if (activeState != null)
					{
						foreach (var action in activeState.Actions) action.OnExit();
						previousActiveState = activeState;
					}
					activeState = to;
					entries++;
					pendingState = null;
					Enter(to);
					to = pendingState;
					pendingState = null;
				}
			}
			finally
			{
				switching = false;
				entering = false;
			}
		}

		void Enter(FsmState state)
		{
			if (state.Fsm != this || state.Actions.Any(a => a.State != state)) Prepare(state);
			state.finishedSent = false;
			foreach (var action in state.Actions) action.Finished = false;
			entering = true;
			foreach (var action in state.Actions)
			{
				action.OnEnter();
				if (pendingState != null) break;
			}
			if (pendingState == null) ActionFinished(state);
			entering = false;
		}

		// Each frame: OnUpdate of the active state's actions that have not finished.
		internal void Update()
		{
			if (activeState == null || switching) return;
			int entry = entries;
			foreach (var action in activeState.Actions)
			{
				if (action.Finished) continue;
				action.OnUpdate();
				if (entries != entry) return;
			}
		}

		internal void ActionFinished(FsmState state)
		{
			if (state != activeState || state.finishedSent || state.Actions.Any(a => !a.Finished)) return;
			state.finishedSent = true;
			Event(FinishedEvent);
		}

		// Ties the state's actions to this machine, and their variable fields to its variables.
		void Prepare(FsmState state)
		{
			state.Fsm = this;
			foreach (var action in state.Actions)
			{
				action.Fsm = this;
				action.State = state;
				BindFields(action);
			}
		}

		// As after PlayMaker's loading: a variable field is never null, a named one is the machine's variable,
		// and an array or string field is at least empty.
		void BindFields(FsmStateAction action)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (var t = action.GetType(); t != null && t != typeof(FsmStateAction); t = t.BaseType)
				foreach (var f in t.GetFields(flags))
				{
					if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
					var value = f.GetValue(action);
					if (typeof(NamedVariable).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
					{
						var variable = (NamedVariable)value ?? (NamedVariable)Activator.CreateInstance(f.FieldType);
						if (variable.Name != "") variable = variables.Bind(variable);
						f.SetValue(action, variable);
					}
					else if (value == null && f.FieldType.IsArray) f.SetValue(action, Array.CreateInstance(f.FieldType.GetElementType(), 0));
					else if (value == null && f.FieldType == typeof(string)) f.SetValue(action, "");
				}
		}
	}

	[Serializable]
	public class FsmState
	{
		[SerializeField] string name = "";
		[SerializeField] FsmStateAction[] actions = new FsmStateAction[0];
		[SerializeField] FsmTransition[] transitions = new FsmTransition[0];

		internal bool finishedSent;

		public FsmState() { }
		public FsmState(string name) { this.name = name; }

		public string Name { get { return name; } set { name = value; } }
		public FsmStateAction[] Actions { get { return actions; } set { actions = value ?? new FsmStateAction[0]; } }
		public FsmTransition[] Transitions { get { return transitions; } set { transitions = value ?? new FsmTransition[0]; } }
		public Fsm Fsm { get; internal set; }

		public override string ToString() { return name; }
	}

	[Serializable]
	public class FsmTransition
	{
		[SerializeField] string eventName = "";
		[SerializeField] string toState = "";

		public FsmTransition() { }
		public FsmTransition(string eventName, string toState) { this.eventName = eventName; this.toState = toState; }

		public string EventName { get { return eventName; } set { eventName = value; } }
		public string ToState { get { return toState; } set { toState = value; } }
	}
}
