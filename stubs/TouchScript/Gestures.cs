// Stand-in for TouchScript's gestures (TouchScript.Gestures): components that raise their events when code performs them.
using System;
using UnityEngine;

namespace TouchScript.Gestures
{
	// A tap on the object; Tap() performs one at a screen position.
	public class TapGesture : MonoBehaviour
	{
		public event EventHandler<EventArgs> Tapped;

		public Vector2 ScreenPosition { get; private set; }

		public void Tap(Vector2 screenPosition)
		{
			if (!isActiveAndEnabled) return;
			ScreenPosition = screenPosition;
			if (Tapped != null) Tapped(this, EventArgs.Empty);
		}
	}

	// A two-finger pinch; Scale() performs one step of it, EndScale() lifts the fingers.
	public class ScaleGesture : MonoBehaviour
	{
		public event EventHandler<EventArgs> Scaled;
		public event EventHandler<EventArgs> ScaleCompleted;

		// The scale factor of the last step (1: no change).
		public float LocalDeltaScale { get; private set; } = 1f;

		public void Scale(float deltaScale)
		{
			if (!isActiveAndEnabled) return;
			LocalDeltaScale = deltaScale;
			if (Scaled != null) Scaled(this, EventArgs.Empty);
		}

		public void EndScale()
		{
			if (!isActiveAndEnabled) return;
			LocalDeltaScale = 1f;
			if (ScaleCompleted != null) ScaleCompleted(this, EventArgs.Empty);
		}
	}

	// A two-finger twist; Rotate() performs one step of it, EndRotate() lifts the fingers.
	public class RotateGesture : MonoBehaviour
	{
		public event EventHandler<EventArgs> Rotated;
		public event EventHandler<EventArgs> RotateCompleted;

		public void Rotate()
		{
			if (!isActiveAndEnabled) return;
			if (Rotated != null) Rotated(this, EventArgs.Empty);
		}

		public void EndRotate()
		{
			if (!isActiveAndEnabled) return;
			if (RotateCompleted != null) RotateCompleted(this, EventArgs.Empty);
		}
	}
}
