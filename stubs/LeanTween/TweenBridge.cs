// Stand-in for LeanTween (as TweenBridge, Tweener, LeanTweenType): tweens that interpolate over the player loop.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType { notUsed, linear, easeInOutCirc, easeInOutQuint, animationCurve }

// One running tween: waits its delay, then moves a value from its start to its end over its time,
// eased, and calls its completion callbacks when done.
public class Tweener
{
	internal GameObject target;
	internal float time;
	float delay, passed;
	bool started, forward = true;
	internal bool paused, done;

	// The value moves as a Vector4 (x for floats, xyz for vectors, rgba for colours).
	Vector4 from, to;
	bool fromSet;
	readonly Func<Vector4> capture;
	readonly Action<Vector4> apply;

	LeanTweenType ease = LeanTweenType.linear;
	AnimationCurve curve;
	int loops; // 0 or 1: once; -1: for ever; n: n runs
	bool pingPong, onCompleteOnRepeat;
	readonly List<Action> onComplete = new List<Action>();
	Action<object> onCompleteParam;

	internal Tweener(GameObject target, float time, Func<Vector4> capture, Vector4 to, Action<Vector4> apply)
	{
		this.target = target;
		this.time = time;
		this.capture = capture;
		this.to = to;
		this.apply = apply;
	}

	internal Tweener(GameObject target, float time, Vector4 from, Vector4 to, Action<Vector4> apply)
		: this(target, time, (Func<Vector4>)null, to, apply)
	{
		this.from = from;
		fromSet = true;
	}

	public Tweener setEase(LeanTweenType easeType) { ease = easeType; return this; }
	public Tweener setEase(AnimationCurve easeCurve) { ease = LeanTweenType.animationCurve; curve = easeCurve; return this; }
	public Tweener setDelay(float delay) { this.delay = delay; return this; }
	public Tweener setRepeat(int repeat) { loops = repeat; return this; }
	public Tweener setLoopPingPong() { pingPong = true; if (loops == 0) loops = -1; return this; }
	public Tweener setOnCompleteOnRepeat(bool isOn) { onCompleteOnRepeat = isOn; return this; }
	public Tweener setFrom(Vector3 from) { this.from = from; fromSet = true; return this; }

	public Tweener setOnComplete(Action onComplete)
	{
		this.onComplete.Clear();
		this.onComplete.Add(onComplete);
		return this;
	}

	internal Tweener setOnComplete(Action<object> onComplete) { onCompleteParam = onComplete; return this; }

	// Adds a callback beside those already set.
	public void AddOnCompleteCallback(Action callback) { onComplete.Add(callback); }

	public void cancel() { done = true; }

	// Moves the tween on by dt seconds; true when it has finished.
	internal bool Advance(float dt)
	{
		if (done) return true;
		if (paused) return false;
		if (target == null && !ReferenceEquals(target, null)) { done = true; return true; }
		if (delay > 0f)
		{
			delay -= dt;
			if (delay > 0f) return false;
			dt = -delay;
			delay = 0f;
		}
		if (!started)
		{
			started = true;
			if (!fromSet && capture != null) from = capture();
			if (apply != null) apply(from);
		}
		passed += dt;
		float ratio = time > 0f ? Mathf.Clamp01(passed / time) : 1f;
		if (apply != null) apply(Lerp(forward ? from : to, forward ? to : from, Ease(ratio)));
		if (ratio < 1f) return false;

		if (loops > 1 || loops < 0)
		{
			if (loops > 1) loops--;
			passed = 0f;
			if (pingPong) forward = !forward;
			if (onCompleteOnRepeat) Complete();
			return false;
		}
		done = true;
		Complete();
		return true;
	}

	internal void Complete()
	{
		foreach (var callback in onComplete.ToArray()) if (callback != null) callback();
		if (onCompleteParam != null) onCompleteParam(null);
	}

	static Vector4 Lerp(Vector4 a, Vector4 b, float t)
	{
		return new Vector4(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t);
	}

	float Ease(float t)
	{
		switch (ease)
		{
			case LeanTweenType.easeInOutCirc:
				t *= 2f;
				if (t < 1f) return -0.5f * (Mathf.Sqrt(1f - t * t) - 1f);
				t -= 2f;
				return 0.5f * (Mathf.Sqrt(1f - t * t) + 1f);
			case LeanTweenType.easeInOutQuint:
				t *= 2f;
				if (t < 1f) return 0.5f * t * t * t * t * t;
				t -= 2f;
				return 0.5f * (t * t * t * t * t + 2f);
			case LeanTweenType.animationCurve:
				return curve != null ? curve.Evaluate(t) : t;
			default:
				return t;
		}
	}
}

// The entry point: starts tweens on game objects and cancels or pauses them.
public static class TweenBridge
{
	static readonly List<Tweener> tweens = new List<Tweener>();
	static TweenRunner runner;

	public static void init() { Runner(); }

	static Tweener Add(Tweener tween)
	{
		Runner();
		tweens.Add(tween);
		return tween;
	}

	// The hidden object whose Update drives every tween; a reset of the engine destroys it, and the tweens with it.
	static TweenRunner Runner()
	{
		if (runner == null)
		{
			tweens.Clear();
			var go = new GameObject("~TweenBridge");
			go.hideFlags = HideFlags.HideAndDontSave;
			runner = go.AddComponent<TweenRunner>();
		}
		return runner;
	}

	internal static void Update(float dt)
	{
		foreach (var tween in tweens.ToArray())
			if (tween.Advance(dt)) tweens.Remove(tween);
	}

	public static Tweener move(GameObject gameObject, Vector3 to, float time)
	{
		var t = gameObject.transform;
		return Add(new Tweener(gameObject, time, () => t.position, to, v => t.position = v));
	}

	public static Tweener move(RectTransform rectTrans, Vector3 to, float time)
	{
		return Add(new Tweener(rectTrans.gameObject, time, () => rectTrans.anchoredPosition3D, to, v => rectTrans.anchoredPosition3D = v));
	}

	public static Tweener moveLocalY(GameObject gameObject, float to, float time)
	{
		var t = gameObject.transform;
		return Add(new Tweener(gameObject, time, () => new Vector4(t.localPosition.y, 0f, 0f, 0f), new Vector4(to, 0f, 0f, 0f),
			v => t.localPosition = new Vector3(t.localPosition.x, v.x, t.localPosition.z)));
	}

	public static Tweener scale(GameObject gameObject, Vector3 to, float time)
	{
		var t = gameObject.transform;
		return Add(new Tweener(gameObject, time, () => t.localScale, to, v => t.localScale = v));
	}

	// Turns the object's euler angles to the given ones, each the short way round.
	public static Tweener rotate(GameObject gameObject, Vector3 to, float time)
	{
		var t = gameObject.transform;
		Vector3 start = t.eulerAngles;
		Vector3 end = start + new Vector3(Mathf.DeltaAngle(start.x, to.x), Mathf.DeltaAngle(start.y, to.y), Mathf.DeltaAngle(start.z, to.z));
		return Add(new Tweener(gameObject, time, () => start, end, v => t.eulerAngles = v));
	}

	// Turns the object about the given axis (its own) by the given degrees.
	public static Tweener rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
	{
		var t = gameObject.transform;
		Quaternion start = t.localRotation;
		return Add(new Tweener(gameObject, time, Vector4.zero, new Vector4(add, 0f, 0f, 0f),
			v => t.localRotation = start * Quaternion.AngleAxis(v.x, axis)));
	}

	public static Tweener value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
	{
		return Add(new Tweener(gameObject, time, new Vector4(from, 0f, 0f, 0f), new Vector4(to, 0f, 0f, 0f), v => callOnUpdate(v.x)));
	}

	public static Tweener value(GameObject gameObject, Action<Color> callOnUpdate, Color from, Color to, float time)
	{
		return Add(new Tweener(gameObject, time, from, to, v => callOnUpdate(v)));
	}

	public static Tweener delayedCall(float delayTime, Action callback)
	{
		return delayedCall(null, delayTime, callback);
	}

	public static Tweener delayedCall(GameObject gameObject, float delayTime, Action callback)
	{
		return Add(new Tweener(gameObject, delayTime, Vector4.zero, Vector4.zero, null)).setOnComplete(callback);
	}

	public static Tweener delayedCall(float delayTime, Action<object> callback)
	{
		return Add(new Tweener(null, delayTime, Vector4.zero, Vector4.zero, null)).setOnComplete(callback);
	}

	// Stops every tween on the object, without calling their completion.
	public static void cancel(GameObject gameObject)
	{
		foreach (var tween in tweens.ToArray())
			if (tween.target == gameObject) { tween.done = true; tweens.Remove(tween); }
	}

	public static void cancelAll(bool callComplete)
	{
		var all = tweens.ToArray();
		tweens.Clear();
		foreach (var tween in all)
		{
			if (tween.done) continue;
			tween.done = true;
			if (callComplete) tween.Complete();
		}
	}

	public static void pause(GameObject gameObject)
	{
		foreach (var tween in tweens)
			if (tween.target == gameObject) tween.paused = true;
	}
}

// The hidden runner: moves every tween on by the frame's time.
class TweenRunner : MonoBehaviour
{
	void Update() { TweenBridge.Update(Time.deltaTime); }
}
