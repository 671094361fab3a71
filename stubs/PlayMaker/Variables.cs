// Stand-in for PlayMaker's variables (FsmString, FsmInt, FsmBool, FsmObject), the FsmVariables of a machine,
// FsmEvent and FsmEventTarget. A variable holds its value; a variable with a name in an action's field stands
// for the machine's variable of that name (Fsm binds the two when it starts, so they are one object).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	[Serializable]
	public abstract class NamedVariable
	{
		[SerializeField] string name = "";

		public string Name { get { return name; } set { name = value ?? ""; } }
	}

	[Serializable]
	public class FsmString : NamedVariable
	{
		[SerializeField] string value = "";

		public string Value { get { return value ?? ""; } set { this.value = value; } }

		public override string ToString() { return Value; }
	}

	[Serializable]
	public class FsmInt : NamedVariable
	{
		[SerializeField] int value;

		public int Value { get { return value; } set { this.value = value; } }

		public static implicit operator FsmInt(int value) { return new FsmInt { value = value }; }
		public override string ToString() { return value.ToString(); }
	}

	[Serializable]
	public class FsmBool : NamedVariable
	{
		[SerializeField] bool value;

		public bool Value { get { return value; } set { this.value = value; } }

		public override string ToString() { return value.ToString(); }
	}

	[Serializable]
	public class FsmObject : NamedVariable
	{
		[SerializeField] UnityEngine.Object value;

		public UnityEngine.Object Value { get { return value; } set { this.value = value; } }

		public override string ToString() { return value == null ? "None" : value.ToString(); }
	}

	// The named variables of a machine, one list a kind.
	[Serializable]
	public class FsmVariables
	{
		[SerializeField] FsmString[] stringVariables = new FsmString[0];
		[SerializeField] FsmInt[] intVariables = new FsmInt[0];
		[SerializeField] FsmBool[] boolVariables = new FsmBool[0];
		[SerializeField] FsmObject[] objectVariables = new FsmObject[0];

		public FsmString[] StringVariables { get { return stringVariables; } set { stringVariables = value ?? new FsmString[0]; } }
		public FsmInt[] IntVariables { get { return intVariables; } set { intVariables = value ?? new FsmInt[0]; } }
		public FsmBool[] BoolVariables { get { return boolVariables; } set { boolVariables = value ?? new FsmBool[0]; } }
		public FsmObject[] ObjectVariables { get { return objectVariables; } set { objectVariables = value ?? new FsmObject[0]; } }

		public FsmString FindFsmString(string name) { return (FsmString)Find(name, typeof(FsmString)); }
		public FsmBool FindFsmBool(string name) { return (FsmBool)Find(name, typeof(FsmBool)); }
		public FsmInt FindFsmInt(string name) { return (FsmInt)Find(name, typeof(FsmInt)); }

		IEnumerable<NamedVariable> All()
		{
			return stringVariables.Cast<NamedVariable>().Concat(intVariables).Concat(boolVariables).Concat(objectVariables).Where(v => v != null);
		}

		internal NamedVariable Find(string name, Type type)
		{
			return All().FirstOrDefault(v => v.Name == name && v.GetType() == type);
		}

		// The machine's variable that a named variable in an action stands for; the first of a name declares it.
		internal NamedVariable Bind(NamedVariable variable)
		{
			var found = Find(variable.Name, variable.GetType());
			if (found != null) return found;
			if (variable is FsmString s) stringVariables = stringVariables.Append(s).ToArray();
			else if (variable is FsmInt i) intVariables = intVariables.Append(i).ToArray();
			else if (variable is FsmBool b) boolVariables = boolVariables.Append(b).ToArray();
			else if (variable is FsmObject o) objectVariables = objectVariables.Append(o).ToArray();
			return variable;
		}
	}

	// An event by name: the transitions of a state are looked up by it.
	[Serializable]
	public class FsmEvent
	{
		[SerializeField] string name = "";

		public FsmEvent() { }
		public FsmEvent(string name) { this.name = name ?? ""; }

		public string Name { get { return name; } set { name = value ?? ""; } }
	}

	// Where Fsm.Event(target, event) sends the event: this machine, the machines of a game object (the
	// owner's when none is given), one machine component, or every machine.
	[Serializable]
	public class FsmEventTarget
	{
		public enum EventTarget { Self, GameObject, FSMComponent, BroadcastAll }

		public EventTarget target;
		public GameObject gameObject;
		public PlayMakerFSM fsmComponent;
	}
}
