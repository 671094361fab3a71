// Stand-in for Unity's player loop: Time, coroutines, yield instructions, Invoke and deferred Destroy.
// PlayerLoop.Frame() runs one frame: Start, FixedUpdate, Update, coroutines and invokes, LateUpdate, OnGUI,
// end-of-frame coroutines, destroys; then Time moves on by one fixed step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Frame drains static lists that other calls fill: Register adds behaviours, AddInvoke queues
	/// invokes, ScheduleDestroy queues destroys, and Post queues work from other threads. Reset
	/// empties these lists and raises the generation, so work posted before it never runs.
	/// </summary>
	public static class Time
	{
		public static float time { get; internal set; }
		/// <summary>
		/// Each frame has the same step, fixedDeltaTime times timeScale, unlike Unity, where
		/// deltaTime is the measured length of the last frame.
		/// </summary>
		public static float deltaTime { get { return fixedDeltaTime * timeScale; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get { return time; } }
		public static float timeScale { get; set; } = 1f;
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get { return fixedDeltaTime; } }
		/// <summary>
		/// This moves only with simulated frames, one fixedDeltaTime each, unlike Unity, where it
		/// is wall-clock time since startup.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float timeSinceLevelLoad { get { return time; } }
		public static float smoothDeltaTime { get { return deltaTime; } }
		/// <summary>
		/// This value is stored but deltaTime does not use it, unlike Unity, which caps deltaTime
		/// with it.
		/// </summary>
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static int frameCount { get; internal set; }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly PlayerLoop.Routine routine;
		internal Coroutine(PlayerLoop.Routine routine) { this.routine = routine; }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		public WaitForSecondsRealtime(float time) { until = Time.unscaledTime + time; }
		public override bool keepWaiting { get { return Time.unscaledTime < until; } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return predicate(); } }
	}

	public static class PlayerLoop
	{
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
		static readonly List<Action> mainThreadQueue = new List<Action>();

		// Runs a piece of work on the next frame, on the loop's thread (for callbacks from other threads).
		// Work posted before a Reset belongs to the program that ended there, and is dropped.
		public static void Post(Action action)
		{
			lock (mainThreadQueue)
			{
				int posted = generation;
				mainThreadQueue.Add(() => { if (posted == generation) action(); });
			}
		}
		static int generation;

		internal static void Register(MonoBehaviour mb) { if (!behaviours.Contains(mb)) behaviours.Add(mb); }
		internal static void Unregister(MonoBehaviour mb) { behaviours.Remove(mb); }
		internal static void ScheduleDestroy(Object obj, float at) { destroys.Add((obj, at)); }

		// Runs one frame of the game.
		public static void Frame()
		{
			Action[] posted;
			lock (mainThreadQueue) { posted = mainThreadQueue.ToArray(); mainThreadQueue.Clear(); }
			// as in Unity, an exception in a callback is logged and the frame goes on
			foreach (var a in posted) { try { a(); } catch (Exception ex) { Debug.LogException(ex); } }

			foreach (var mb in Live())
				if (!mb.started) { mb.started = true; mb.Message("Start"); }
			// FixedUpdate runs exactly once per frame here, unlike Unity, which runs it zero or
			// more times depending on the elapsed time.
			foreach (var mb in Live()) if (mb.started) mb.Message("FixedUpdate");
			foreach (var mb in Live()) if (mb.started) mb.Message("Update");
			RunRoutines(false);
			RunInvokes();
			foreach (var mb in Live()) if (mb.started) mb.Message("LateUpdate");
			foreach (var mb in Live()) if (mb.started) mb.Message("OnGUI");
			GUILayout.EndFrame();
			RunRoutines(true);

			foreach (var d in destroys.ToArray())
				if (d.at <= Time.time) { destroys.Remove(d); if (d.obj != null) d.obj.DoDestroy(); }

			Time.frameCount++;
			Time.time += Time.deltaTime;
			Time.unscaledTime += Time.fixedDeltaTime;
		}

		// Runs frames until the game time has moved on by the given seconds.
		public static void RunSeconds(float seconds)
		{
			float end = Time.time + seconds;
			while (Time.time < end && !Application.quitRequested) Frame();
		}

		public static void RunFrames(int frames)
		{
			for (int i = 0; i < frames && !Application.quitRequested; i++) Frame();
		}

		// Runs frames until the condition holds; false if it still fails after the given frames.
		public static bool RunUntil(Func<bool> condition, int maxFrames = 10000)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition()) return true;
				Frame();
			}
			return condition();
		}

		// Clears every object and the clock: a new start of the program, for tests.
		public static void Reset()
		{
			foreach (var go in GameObject.all.ToArray()) if (go.transform.parent == null) go.DoDestroy();
			behaviours.Clear(); invokes.Clear(); destroys.Clear();
			lock (mainThreadQueue) { mainThreadQueue.Clear(); generation++; }
			Time.time = 0f; Time.unscaledTime = 0f; Time.frameCount = 0; Time.timeScale = 1f;
			Application.quitRequested = false;
			Application.ResetLevels();
			Input.Reset();
			Handheld.playedMovies.Clear();
		}

		static IEnumerable<MonoBehaviour> Live()
		{
			return behaviours.ToArray().Where(mb => !mb.destroyed && mb.running && mb.isActiveAndEnabled);
		}

		static void RunRoutines(bool endOfFrame)
		{
			foreach (var mb in behaviours.ToArray())
				foreach (var r in mb.routines.ToArray())
					if (r.ReadyToStep(endOfFrame)) r.Step();
		}

		class Invocation
		{
			public MonoBehaviour target; public string method; public float at, repeat;
		}

		internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
		{
			invokes.Add(new Invocation { target = mb, method = method, at = Time.time + time, repeat = repeat });
		}
		internal static void CancelInvoke(MonoBehaviour mb, string method) { invokes.RemoveAll(i => i.target == mb && (method == null || i.method == method)); }
		internal static bool IsInvoking(MonoBehaviour mb, string method) { return invokes.Any(i => i.target == mb && (method == null || i.method == method)); }

		static void RunInvokes()
		{
			foreach (var i in invokes.ToArray())
			{
				if (i.at > Time.time || !invokes.Contains(i)) continue;
				if (i.target == null) { invokes.Remove(i); continue; }
				if (i.repeat > 0f) i.at += i.repeat; else invokes.Remove(i);
				if (i.target.isActiveAndEnabled || i.repeat <= 0f) i.target.Message(i.method);
			}
		}

		// One running coroutine: a stack of nested enumerators and what the top one waits for.
		internal class Routine
		{
			readonly MonoBehaviour owner;
			readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
			object waitingFor;
			float waitUntil;
			int lastFrame = -1;
			public readonly Coroutine handle;
			public readonly IEnumerator Root;
			public string methodName;
			public bool Done { get; private set; }

			public Routine(MonoBehaviour owner, IEnumerator root)
			{
				this.owner = owner;
				Root = root;
				stack.Push(root);
				handle = new Coroutine(this);
			}

			public void Stop() { Done = true; owner.routines.Remove(this); }

			public bool ReadyToStep(bool endOfFrame)
			{
				if (Done || (!endOfFrame && lastFrame == Time.frameCount)) return false;
				if (waitingFor is WaitForEndOfFrame) return endOfFrame;
				if (endOfFrame) return false;
				if (waitingFor is WaitForSeconds) return Time.time >= waitUntil;
				if (waitingFor is Coroutine c) return c.routine == null || c.routine.Done;
				if (waitingFor is AsyncOperation op) return op.isDone;
				return true;
			}

			public void Step()
			{
				waitingFor = null;
				lastFrame = Time.frameCount;
				while (!Done)
				{
					var top = stack.Peek();
					bool more;
					try { more = top.MoveNext(); }
					catch (Exception ex) { Debug.LogException(ex); Stop(); return; }
					if (Done) return;
					if (!more)
					{
						stack.Pop();
						if (stack.Count == 0) { Stop(); return; }
						continue;
					}
					var y = top.Current;
					if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { stack.Push(nested); continue; }
					if (y is CustomYieldInstruction custom) { if (!custom.keepWaiting) continue; stack.Push(custom); return; }
					if (y is WaitForSeconds w) waitUntil = Time.time + w.seconds;
					if (y is Coroutine c && (c.routine == null || c.routine.Done)) continue;
					waitingFor = y;
					return;
				}
			}
		}
	}

	public partial class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// An operation starts done, so a coroutine that yields it resumes on the next frame,
		/// unlike Unity, where loading takes time.
		/// </summary>
		public virtual bool isDone { get; protected internal set; } = true;
		public virtual float progress { get { return isDone ? 1f : 0f; } }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
	}
}
