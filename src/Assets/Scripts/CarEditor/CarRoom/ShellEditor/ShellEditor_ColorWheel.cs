/*
 * Turns pointer input on a circular hue ring, or on a stick dragged inside it, into a hue from 0
 * to 1. The pointer is moved into the slider's local space and circularSlider turns it into a ring
 * value. That value is shifted half a turn, and the result rotates the cursor and is raised
 * through OnHuePicked. Set wires both touch planes and measures how far the stick may travel.
 */
using System;
using Twitchy;
using Twitchy.UI;
using UnityEngine;

public class ShellEditor_ColorWheel : TwitchyObject
{
	/// <summary>
	/// Measured in Set. The stick knob is held within this distance of the slider centre.
	/// </summary>
	protected float analogStickMovementRadius;

	[SerializeField]
	protected TwitchyTouchPlane circularSliderTouchPlane;

	[SerializeField]
	protected TwitchyCircularSlider circularSlider;

	[SerializeField]
	protected RectTransform cursorRotator;

	[SerializeField]
	protected TwitchyTouchPlane analogStickTouchPlane;

	[SerializeField]
	protected RectTransform analogMovementCircleSquare;

	protected float hue;

	public Action<float> OnHuePicked;

	public float Hue
	{
		get
		{
			return hue;
		}
		set
		{
			hue = value;
			// Only the z rotation changes; x and y are kept. Example: hue 0.25 shifts to 0.75, so
			// the cursor turns 270 degrees.
			cursorRotator.localEulerAngles = new Vector3(cursorRotator.localEulerAngles.x, cursorRotator.localEulerAngles.y, reverseCirclcurSliderValueDirection(hue) * 360f);
		}
	}

	/// <summary>
	/// Shifts a ring value by half a turn: 0.2 gives 0.7 and 0.7 gives 0.2. An input of 0.5 gives 1
	/// rather than 0, which is the same angle.
	/// </summary>
	protected float reverseCirclcurSliderValueDirection(float _value)
	{
		_value = 0.5f - _value;
		if (_value < 0f)
		{
			_value += 1f;
		}
		_value = 1f - _value;
		return _value;
	}

	protected void atSelectHue(float _hue)
	{
		Hue = _hue;
		callOnHuePicked(_hue);
	}

	protected void atCircularSliderDragOrTap(UnityEngine.EventSystems.PointerEventData _eventData)
	{
		Vector3 vector = MainUIController.Instance.FrontUICanvas.worldCamera.ScreenToWorldPoint(new Vector3(_eventData.position.x, _eventData.position.y, 0f));
		Vector3 vector2 = circularSlider.transform.InverseTransformPoint(vector);
		circularSlider.CalculateValue(new Vector2(vector2.x, vector2.y), out var isValid, out var value);
		if (isValid)
		{
			// The ring value is mirrored before the shift. Example: 0.1 becomes 0.9, then 0.4.
			atSelectHue(reverseCirclcurSliderValueDirection(1f - value));
		}
	}

	protected void handleOnCircularSliderDrag(UnityEngine.EventSystems.PointerEventData _eventData, Vector2 _vector2)
	{
		atCircularSliderDragOrTap(_eventData);
	}

	protected void handleOnCircularSliderTap(UnityEngine.EventSystems.PointerEventData _eventData)
	{
		atCircularSliderDragOrTap(_eventData);
	}

	protected void handleAnalogStickOnDrag(UnityEngine.EventSystems.PointerEventData _eventData, Vector2 _vector2)
	{
		Vector3 vector = MainUIController.Instance.FrontUICanvas.worldCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0f));
		Vector3 vector2 = circularSlider.transform.InverseTransformPoint(vector);
		Vector3 vector3 = vector2 - circularSlider.transform.localPosition;
		// Inside the radius the knob follows the pointer. Outside it, the knob sits on the edge in
		// the pointer's direction: radius 100 and offset (200, 0) place it at (100, 0) from the
		// centre.
		if (Vector3.SqrMagnitude(vector3) <= analogStickMovementRadius * analogStickMovementRadius)
		{
			analogStickTouchPlane.transform.localPosition = vector2;
		}
		else
		{
			analogStickTouchPlane.transform.localPosition = circularSlider.transform.localPosition + Vector3.Normalize(vector3) * analogStickMovementRadius;
		}
		// The hue is taken from the unclamped pointer position, so dragging past the edge still
		// sweeps the ring angle.
		circularSlider.CalculateValue(new Vector2(vector2.x, vector2.y), out var isValid, out var value);
		atSelectHue(reverseCirclcurSliderValueDirection(1f - value));
	}

	protected void handleAnalogStickOnEndDrag(UnityEngine.EventSystems.PointerEventData _eventData, Vector2 _vector2)
	{
		analogStickTouchPlane.transform.localPosition = circularSlider.transform.localPosition;
	}

	protected override void Set()
	{
		circularSliderTouchPlane.SetStartingStates(MainUIController.Instance.FrontUICanvas.worldCamera);
		circularSliderTouchPlane.onDrag += handleOnCircularSliderDrag;
		circularSliderTouchPlane.onTapped += handleOnCircularSliderTap;
		analogStickTouchPlane.SetStartingStates(MainUIController.Instance.FrontUICanvas.worldCamera);
		analogStickTouchPlane.onDrag += handleAnalogStickOnDrag;
		analogStickTouchPlane.onEndDrag += handleAnalogStickOnEndDrag;
		Vector3[] array = new Vector3[4];
		analogMovementCircleSquare.GetLocalCorners(array);
		// Corner index 2 is the top-right corner, so this is the top edge's local y minus the
		// object's local y.
		analogStickMovementRadius = array[2].y - analogMovementCircleSquare.transform.localPosition.y;
		base.Set();
	}

	protected void Awake()
	{
		ReportSet();
	}

	protected void callOnHuePicked(float _hueValue)
	{
		if (OnHuePicked != null)
		{
			OnHuePicked(_hueValue);
		}
	}
}
