// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// The runtime listeners are not serialized, so Instantiate gives a copy a fresh event without them.
	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] readonly List<System.Delegate> listeners = new List<System.Delegate>();

		protected void AddCall(System.Delegate call) { if (call != null) listeners.Add(call); }
		protected void RemoveCall(System.Delegate call) { listeners.Remove(call); }
		// A snapshot: listeners added or removed while the event runs take effect on the next Invoke.
		protected System.Delegate[] Calls() { return listeners.ToArray(); }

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
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in Calls()) call(arg0); }
	}
}
