// Stand-in for LeanTween's GameObject extension calls (gameObject.scale(...), gameObject.cancel()), handed on to TweenBridge.
using UnityEngine;

public static class TweenExtensions
{
	public static Tweener scale(this GameObject gameObject, Vector3 to, float time) { return TweenBridge.scale(gameObject, to, time); }
	public static void cancel(this GameObject gameObject) { TweenBridge.cancel(gameObject); }
}
