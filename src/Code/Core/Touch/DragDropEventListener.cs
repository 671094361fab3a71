using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Passes the drag events that the EventSystem sends to this object on to its listeners:
/// with the pointer's delta (onDrag, onEndDrag, onDrop) or with the whole event (onDragEvent, onEndDragEvent).
/// </summary>
public class DragDropEventListener : MonoBehaviour, IDragHandler, IEndDragHandler, IDropHandler {

	public Action<Vector2> onDrag;
	public Action<Vector2> onEndDrag;
	public Action<Vector2> onDrop;

	public Action<PointerEventData> onDragEvent;
	public Action<PointerEventData> onEndDragEvent;

	// The listener of the object, added on first use.
	public static DragDropEventListener Get(GameObject go)
	{
		DragDropEventListener listener = go.GetComponent<DragDropEventListener>();
		if (listener == null)
			listener = go.AddComponent<DragDropEventListener>();
		return listener;
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (onDrag != null)
			onDrag(eventData.delta);
		if (onDragEvent != null)
			onDragEvent(eventData);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (onEndDrag != null)
			onEndDrag(eventData.delta);
		if (onEndDragEvent != null)
			onEndDragEvent(eventData);
	}

	public void OnDrop(PointerEventData eventData)
	{
		if (onDrop != null)
			onDrop(eventData.delta);
	}
}
