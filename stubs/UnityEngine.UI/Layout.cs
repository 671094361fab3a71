// Stand-in for uGUI's layout pieces: LayoutElement, GridLayoutGroup, CanvasScaler, Shadow, the layout controller
// interfaces, LayoutRebuilder and LayoutUtility. They hold their settings; no layout is computed beyond what code reads.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public interface ILayoutController
	{
		void SetLayoutHorizontal();
		void SetLayoutVertical();
	}

	public interface ILayoutSelfController : ILayoutController { }

	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : UIBehaviour
	{
		// -1 means "not set", as in Unity.
		[SerializeField] float m_MinWidth = -1f;
		[SerializeField] float m_MinHeight = -1f;
		[SerializeField] float m_PreferredWidth = -1f;
		[SerializeField] float m_PreferredHeight = -1f;

		public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
		public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
		public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
		public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
	}

	[RequireComponent(typeof(RectTransform))]
	public class GridLayoutGroup : UIBehaviour
	{
		[SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
	}

	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
		[Range(0f, 1f)] [SerializeField] protected float m_MatchWidthOrHeight;
		public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }
	}

	public class Shadow : UIBehaviour
	{
		[SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
		public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }
	}

	public static class LayoutRebuilder
	{
		static readonly HashSet<RectTransform> pending = new HashSet<RectTransform>();

		// As in Unity, the layout is rebuilt once, before the next frame's updates: the active layout controllers
		// on the rect set their horizontal layout, then their vertical layout.
		public static void MarkLayoutForRebuild(RectTransform rect)
		{
			if (rect == null || !pending.Add(rect)) return;
			PlayerLoop.Post(() => Rebuild(rect));
		}

		static void Rebuild(RectTransform rect)
		{
			pending.Remove(rect);
			if (rect == null) return;
			var controllers = rect.GetComponents<ILayoutController>();
			foreach (var c in controllers) if (c is Behaviour b && b.isActiveAndEnabled) c.SetLayoutHorizontal();
			foreach (var c in controllers) if (c is Behaviour b && b.isActiveAndEnabled) c.SetLayoutVertical();
		}
	}

	public static class LayoutUtility
	{
		// The sizes that the rect's active LayoutElements ask for (axis 0 is the width, 1 the height); 0 when none sets one.
		public static float GetMinSize(RectTransform rect, int axis)
		{
			float size = 0f;
			foreach (var e in Elements(rect)) size = Mathf.Max(size, axis == 0 ? e.minWidth : e.minHeight);
			return size;
		}

		public static float GetPreferredSize(RectTransform rect, int axis)
		{
			float size = GetMinSize(rect, axis);
			foreach (var e in Elements(rect)) size = Mathf.Max(size, axis == 0 ? e.preferredWidth : e.preferredHeight);
			return size;
		}

		static IEnumerable<LayoutElement> Elements(RectTransform rect)
		{
			foreach (var e in rect.GetComponents<LayoutElement>()) if (e.isActiveAndEnabled) yield return e;
		}
	}
}
