// Stand-in for Unity's DrivenRectTransformTracker, DrivenTransformProperties and RectOffset (UnityEngine namespace, as in Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum DrivenTransformProperties
	{
		AnchorMaxX = 1024, AnchorMaxY = 2048, SizeDeltaX = 4096, SizeDeltaY = 8192,
	}

	// Records which rect properties a component drives; the editor greys them out, nothing else reads them.
	public struct DrivenRectTransformTracker
	{
		List<(Object driver, RectTransform rect, DrivenTransformProperties props)> driven;

		public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
		{
			if (driven == null) driven = new List<(Object, RectTransform, DrivenTransformProperties)>();
			driven.Add((driver, rectTransform, drivenProperties));
		}

		public void Clear() { if (driven != null) driven.Clear(); }
	}

	[Serializable]
	public class RectOffset
	{
		[SerializeField] int m_Left, m_Right, m_Top, m_Bottom;

		public int horizontal { get { return m_Left + m_Right; } }
		public int vertical { get { return m_Top + m_Bottom; } }
	}
}
