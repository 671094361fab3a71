// Every test runs on one engine, one at a time, from a fresh start: no objects, the clock at 0, and the
// game's static handlers and page submissions as a new process has them.
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	public abstract class EngineTest : IDisposable
	{
		protected EngineTest()
		{
			Debug.quiet = true;
			NewProcess();
		}

		public virtual void Dispose() { NewProcess(); }

		static void NewProcess()
		{
			PlayerLoop.Reset();
			const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			// Handlers left subscribed by an earlier test would otherwise fire in this one. Open
			// generic types are skipped, since their static fields can't be read or set. Literal
			// and readonly fields are skipped too.
			foreach (var type in typeof(StartUp).Assembly.GetTypes())
				if (!type.IsGenericTypeDefinition)
					foreach (var f in type.GetFields(statics))
						if (!f.IsLiteral && !f.IsInitOnly && typeof(System.Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
			// The blockers set is emptied in place rather than replaced.
			foreach (var name in new[] { "currentChangePanelSubmission", "executedChangePanelSubmission" })
				typeof(ChangePanelSubmission).GetField(name, statics).SetValue(null, null);
			((System.Collections.Generic.HashSet<string>)typeof(ChangePanelSubmission).GetField("submssionBlockers", statics).GetValue(null)).Clear();
		}
	}
}
