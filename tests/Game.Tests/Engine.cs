// Every test runs on one engine, one at a time, from a fresh start.
using System;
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
			PlayerLoop.Reset();
		}

		public virtual void Dispose() { PlayerLoop.Reset(); }
	}
}
