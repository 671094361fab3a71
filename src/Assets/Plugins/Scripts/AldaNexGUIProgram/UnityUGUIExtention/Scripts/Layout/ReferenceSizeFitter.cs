/*
 * Sizes its own RectTransform on each axis from the minimum or preferred layout size of a separate
 * reference RectTransform, plus padding. Unity's layout pass calls SetLayoutHorizontal and then
 * SetLayoutVertical, and each one fits one axis through HandleSelfFittingAlongAxis. Changing a fit
 * mode, enabling the component or a change in its dimensions marks the layout for rebuild.
 * Disabling drops the driven properties and then requests one more rebuild.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[AddComponentMenu("Layout/Reference Size Fitter", 901), ExecuteInEditMode, RequireComponent(typeof(RectTransform))]
	public class ReferenceSizeFitter : UIBehaviour, ILayoutController, ILayoutSelfController
	{
		public enum FitMode
		{
			Unconstrained,
			MinSize,
			PreferredSize
		}

		[SerializeField]
		protected RectTransform refRectTransform;

		[SerializeField]
		protected RectOffset padding;

		[SerializeField]
		protected FitMode m_VerticalFit;

		[SerializeField]
		protected FitMode m_HorizontalFit;

		[System.NonSerialized]
		private RectTransform m_Rect;

		private DrivenRectTransformTracker m_Tracker;

		public FitMode horizontalFit
		{
			get
			{
				return m_HorizontalFit;
			}
			set
			{
				if (SetStruct<FitMode>(ref m_HorizontalFit, value))
				{
					SetDirty();
				}
			}
		}

		private RectTransform rectTransform
		{
			get
			{
				if (m_Rect == null)
				{
					m_Rect = GetComponent<RectTransform>();
				}
				return m_Rect;
			}
		}

		public FitMode verticalFit
		{
			get
			{
				return m_VerticalFit;
			}
			set
			{
				if (SetStruct<FitMode>(ref m_VerticalFit, value))
				{
					SetDirty();
				}
			}
		}

		protected override void OnDisable()
		{
			m_Tracker.Clear();
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
			base.OnDisable();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetDirty();
		}

		protected override void OnRectTransformDimensionsChange()
		{
			SetDirty();
		}

		protected void SetDirty()
		{
			if (!IsActive())
			{
				return;
			}
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
		}

		private void HandleSelfFittingAlongAxis(int axis)
		{
			FitMode fitMode = (axis == 0) ? m_HorizontalFit : m_VerticalFit;
			if (fitMode == FitMode.Unconstrained)
			{
				return;
			}
			// Marks this axis's size and max anchor as driven, so the Inspector locks them while
			// the fitter controls them.
			m_Tracker.Add((Object)this, rectTransform, (DrivenTransformProperties)(((axis == 0) ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY) | ((axis == 0) ? DrivenTransformProperties.AnchorMaxX : DrivenTransformProperties.AnchorMaxY)));
			Vector2 anchorMax = rectTransform.anchorMax;
			// Moving anchorMax onto anchorMin leaves the anchors with zero span on this axis, so
			// sizeDelta equals the final size.
			anchorMax[axis] = rectTransform.anchorMin[axis];
			rectTransform.anchorMax = anchorMax;
			Vector2 sizeDelta = rectTransform.sizeDelta;
			// Example: a reference preferred width of 200 with padding left 10 and right 10 gives
			// padding.horizontal 20, so sizeDelta.x becomes 220.
			sizeDelta[axis] = ((fitMode != FitMode.MinSize) ? (LayoutUtility.GetPreferredSize(refRectTransform, axis) + ((axis == 0) ? padding.horizontal : padding.vertical)) : (LayoutUtility.GetMinSize(refRectTransform, axis) + ((axis == 0) ? padding.horizontal : padding.vertical)));
			rectTransform.sizeDelta = sizeDelta;
			if (axis == 0)
			{
				rectTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, rectTransform.sizeDelta.x);
			}
			else
			{
				rectTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, rectTransform.sizeDelta.y);
			}
		}

		public void SetLayoutHorizontal()
		{
			// The tracker is cleared only in the horizontal pass, because that pass runs first.
			// Both axes then register their drives again, and an axis set to Unconstrained stays
			// released.
			m_Tracker.Clear();
			HandleSelfFittingAlongAxis(0);
		}

		public void SetLayoutVertical()
		{
			HandleSelfFittingAlongAxis(1);
		}

		/// <summary>
		/// Returns true only when the value changed, so the fit-mode setters skip the rebuild when
		/// the same value is assigned again.
		/// </summary>
		public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct
		{
			if (currentValue.Equals(newValue))
			{
				return false;
			}
			currentValue = newValue;
			return true;
		}
	}
}
