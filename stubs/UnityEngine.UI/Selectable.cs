// Stand-in for uGUI's selectables: Selectable, Button, Toggle, Slider, InputField and ScrollRect.
// They hold their values and raise their events; Button.onClick.Invoke() is how a tap arrives.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		[SerializeField] Color m_NormalColor;
		[SerializeField] Color m_DisabledColor;

		public Color normalColor { get { return m_NormalColor; } set { m_NormalColor = value; } }
		public Color disabledColor { get { return m_DisabledColor; } set { m_DisabledColor = value; } }
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;
		[SerializeField] ColorBlock m_Colors = new ColorBlock { normalColor = Color.white, disabledColor = new Color(0.784f, 0.784f, 0.784f, 0.502f) };

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
		public Image image { get { return m_TargetGraphic as Image; } }

		// As in Unity: with no target graphic set, the selectable takes the graphic on its own object.
		protected virtual void Awake() { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }

		// Makes this the current event system's selected object.
		public virtual void Select() { if (EventSystem.current != null) EventSystem.current.selected = gameObject; }
	}

	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } }
	}

	public class Toggle : Selectable
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				onValueChanged.Invoke(m_IsOn);
			}
		}
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] protected float m_Value;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value, true); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, true); } }
		public virtual float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value, true); } }
		public SliderEvent onValueChanged { get { return m_OnValueChanged; } }

		// Clamps to the range (and rounds for whole numbers); raises onValueChanged when the value changes.
		protected virtual void Set(float input, bool sendCallback)
		{
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_WholeNumbers) v = Mathf.Round(v);
			if (m_Value == v) return;
			m_Value = v;
			if (sendCallback) m_OnValueChanged.Invoke(v);
		}
	}

	public class InputField : Selectable
	{
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[SerializeField] protected string m_Text = "";
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		public OnValidateInput onValidateInput { get; set; }
		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } }
		// The old name of onValueChanged, which is what src uses.
		public OnChangeEvent onValueChange { get { return m_OnValueChanged; } }

		// Each character passes onValidateInput (a 0 drops it); a changed text raises onValueChanged.
		public string text
		{
			get { return m_Text; }
			set
			{
				string input = value ?? "";
				if (onValidateInput != null)
				{
					string kept = "";
					foreach (char c in input) { char v = onValidateInput(kept, kept.Length, c); if (v != 0) kept += v; }
					input = kept;
				}
				if (m_Text == input) return;
				m_Text = input;
				m_OnValueChanged.Invoke(m_Text);
			}
		}

		// Starts editing: the field becomes the selected object. onEndEdit is raised when the edit ends.
		public void ActivateInputField() { Select(); }
	}

	public class ScrollRect : UIBehaviour
	{
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		Vector2 prevPosition, prevSize;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } }

		// As in Unity: after the frame's updates, a content that moved or resized raises onValueChanged
		// with the scroll position (0..1 on each axis, 0 at the content's left/bottom edge).
		protected virtual void LateUpdate()
		{
			if (m_Content == null) return;
			var position = m_Content.anchoredPosition;
			var size = m_Content.rect.size;
			if (position == prevPosition && size == prevSize) return;
			prevPosition = position;
			prevSize = size;
			m_OnValueChanged.Invoke(NormalizedPosition());
		}

		Vector2 NormalizedPosition()
		{
			var view = Bounds((RectTransform)transform);
			var content = Bounds(m_Content);
			var result = Vector2.zero;
			for (int axis = 0; axis < 2; axis++)
			{
				float hidden = content.size[axis] - view.size[axis];
				result[axis] = hidden <= 0f ? (view.min[axis] > content.min[axis] ? 1f : 0f) : (view.min[axis] - content.min[axis]) / hidden;
			}
			return result;
		}

		// A rect's corners in this scroll rect's own space.
		Rect Bounds(RectTransform rect)
		{
			var corners = new Vector3[4];
			rect.GetWorldCorners(corners);
			var min = transform.InverseTransformPoint(corners[0]);
			var max = transform.InverseTransformPoint(corners[2]);
			return new Rect(Mathf.Min(min.x, max.x), Mathf.Min(min.y, max.y), Mathf.Abs(max.x - min.x), Mathf.Abs(max.y - min.y));
		}
	}
}
