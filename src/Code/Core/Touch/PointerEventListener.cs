using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Passes the pointer events that the EventSystem sends to this object on to its listeners:
/// enter, exit, click, double click and hold (with the object), down and up (with the whole event).
/// </summary>
public class PointerEventListener : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {

	public Action<GameObject> onEnter;
	public Action<GameObject> onExit;
	public Action<GameObject> onClick;
	public Action<GameObject> onDoubleClick;
	public Action<GameObject> onHold;

	public Action<PointerEventData> onDownEvent;
	public Action<PointerEventData> onUpEvent;

	/// <summary>
	/// The longest time between two clicks that makes them a double click.
	/// </summary>
	[SerializeField] float doubleClickTime = 0.3f;
	/// <summary>
	/// How long the pointer stays down before it counts as a hold.
	/// </summary>
	[SerializeField] float holdTime = 0.5f;

	float lastClickTime = float.NegativeInfinity;
	bool isPointerDown;
	bool isHoldReported;
	float pointerDownTime;

	// The listener of the object, added on first use.
	public static PointerEventListener Get(GameObject go)
	{
		PointerEventListener listener = go.GetComponent<PointerEventListener>();
		if (listener == null)
			listener = go.AddComponent<PointerEventListener>();
		return listener;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (onEnter != null)
			onEnter(gameObject);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		isPointerDown = false;
		if (onExit != null)
			onExit(gameObject);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		isPointerDown = true;
		isHoldReported = false;
		pointerDownTime = Time.unscaledTime;
		if (onDownEvent != null)
			onDownEvent(eventData);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		isPointerDown = false;
		if (onUpEvent != null)
			onUpEvent(eventData);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (isHoldReported) // the press was a hold, not a click
			return;

		if (onClick != null)
			onClick(gameObject);

		if (Time.unscaledTime - lastClickTime <= doubleClickTime)
		{
			lastClickTime = float.NegativeInfinity;
			if (onDoubleClick != null)
				onDoubleClick(gameObject);
		}
		else
		{
			lastClickTime = Time.unscaledTime;
		}
	}

	void Update()
	{
		if (isPointerDown && !isHoldReported && Time.unscaledTime - pointerDownTime >= holdTime)
		{
			isHoldReported = true;
			if (onHold != null)
				onHold(gameObject);
		}
	}
}
