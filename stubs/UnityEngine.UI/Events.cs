// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners, and the persistent
// calls that a prefab sets (Unity's inspector): { "calls": [ { "target": { "ref": "Path", "component": "Class" },
// "method": "Name", "argument": value } ] }.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// A call that the prefab sets: the target's public method of that name, given the call's own argument, or else
	// the event's (a method that takes it), or nothing. A destroyed target is skipped, as in Unity.
	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string method;
		public object argument;

		internal void Invoke(object[] eventArgs)
		{
			if (target == null) return;
			var methods = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(x => x.Name == method).ToArray();
			var dynamic = argument == null && eventArgs.Length == 1 ? methods.FirstOrDefault(x => x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsInstanceOfType(eventArgs[0])) : null;
			var m = dynamic ?? methods.FirstOrDefault(x => x.GetParameters().Length == (argument != null ? 1 : 0));
			if (m == null) throw new MissingMethodException(target.GetType().Name, method);
			var type = argument != null ? m.GetParameters()[0].ParameterType : null;
			var args = dynamic != null ? eventArgs : argument != null ? new[] { type.IsEnum ? Enum.Parse(type, argument.ToString()) : Convert.ChangeType(argument, type) } : null;
			// as a direct call: the method's own exception
			try { m.Invoke(target, args); }
			catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
		}
	}

	// The runtime listeners are not serialized, so Instantiate gives a copy a fresh event without them; the persistent
	// calls are, and run first, as in Unity.
	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] readonly List<System.Delegate> listeners = new List<System.Delegate>();
		[SerializeField] List<PersistentCall> calls = new List<PersistentCall>();

		protected void AddCall(System.Delegate call) { if (call != null) listeners.Add(call); }
		protected void RemoveCall(System.Delegate call) { listeners.Remove(call); }
		// A snapshot: listeners added or removed while the event runs take effect on the next Invoke.
		protected System.Delegate[] Calls(params object[] args)
		{
			var runtime = listeners.ToArray();
			foreach (var call in calls.ToArray()) call.Invoke(args);
			return runtime;
		}

		public void RemoveAllListeners() { listeners.Clear(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }
		public void RemoveListener(UnityAction call) { RemoveCall(call); }
		public void Invoke() { foreach (UnityAction call in Calls()) call(); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in Calls(arg0)) call(arg0); }
	}
}
