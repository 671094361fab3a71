using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Turns drags on a panel, or presses on four direction buttons, into a move vector for listeners.
/// Clicks and drag ends both go to the move-end listeners.
/// </summary>
public class UIAnalogControl : MonoBehaviour {

	[SerializeField] GameObject dragPanel;
	[SerializeField] Button leftButton;
	[SerializeField] Button rightButton;
	[SerializeField] Button upButton;
	[SerializeField] Button downButton;

	/// <summary>
	/// Tweak this to adjust how much control you have over you moving along the routes
	/// </summary>
	[SerializeField] float valueToTrigger = 50;

	[SerializeField] Vector2 returnValue = Vector2.zero;
	[SerializeField] Vector2 totalDrag = Vector2.zero;

	event System.Action<Vector2> moveCallback;
	event System.Action<Vector2> moveEndCallback;

	public void AddMoveListener(System.Action<Vector2> callback)
	{
		this.moveCallback += callback;
	}

	public void RemoveMoveListener(System.Action<Vector2> callback)
	{
		this.moveCallback -= callback;
	}

	public void AddMoveEndListener(System.Action<Vector2> callback)
	{
		this.moveEndCallback += callback;
	}

	public void RemoveMoveEndListener(System.Action<Vector2> callback)
	{
		this.moveEndCallback -= callback;
	}

	#region Handling Listeners
	/// <summary>
	/// Every handler added here is removed in OnDisable, so disabling and enabling again never
	/// subscribes the same handler twice.
	/// </summary>
	void OnEnable()
	{
		if(this.dragPanel != null)
		{
			DragDropEventListener dragPanelEvents = DragDropEventListener.Get (this.dragPanel);

			dragPanelEvents.onDrag += OnDrag;
			dragPanelEvents.onEndDrag += OnEndDrag;
		}

		if(this.leftButton != null)
		{
			this.leftButton.onClick.AddListener (OnClickLeft);
		}

		if(this.rightButton != null)
		{
			this.rightButton.onClick.AddListener (OnClickRight);
		}

		if(this.upButton != null)
		{
			this.upButton.onClick.AddListener (OnClickUp);
		}

		if(this.downButton != null)
		{
			this.downButton.onClick.AddListener (OnClickDown);
		}
	}

	void OnDisable(){

		if(this.dragPanel != null)
		{
			DragDropEventListener dragPanelEvents = DragDropEventListener.Get (this.dragPanel);

			dragPanelEvents.onDrag -= OnDrag;
			dragPanelEvents.onEndDrag -= OnEndDrag;
		}

		if(this.leftButton != null)
		{
			this.leftButton.onClick.RemoveListener (OnClickLeft);
		}

		if(this.rightButton != null)
		{
			this.rightButton.onClick.RemoveListener (OnClickRight);
		}

		if(this.upButton != null)
		{
			this.upButton.onClick.RemoveListener (OnClickUp);
		}

		if(this.downButton != null)
		{
			this.downButton.onClick.RemoveListener (OnClickDown);
		}
	}
	#endregion

	/// <summary>
	/// Updates the total drag for the panel.
	/// This together with the valueToTrigger will determine how far you move along the route.
	/// If the value is too big it will be slow moving and if the value is too small it will be really quick
	/// </summary>
	/// <param name="delta">Drag vector2</param>
	void OnDrag(Vector2 delta)
	{
		totalDrag += delta;

		// Move listeners get the raw delta for this drag event, not the running total.
		if(this.moveCallback != null)
		{
			this.moveCallback(delta);
		}
	}

	/// <summary>
	/// Called when you stop dragging on the panel
	/// Used in final checks and added onto the return values
	/// Resets the total drag value.
	/// </summary>
	/// <param name="delta">Drag vector2</param>
	void OnEndDrag(Vector2 delta)
	{
		// The total is negated and divided by valueToTrigger, which must not be zero. For example,
		// a total of (100, -50) with valueToTrigger 50 gives (-2, 1).
		returnValue.x = (-this.totalDrag.x / this.valueToTrigger);
		returnValue.y = (-this.totalDrag.y / this.valueToTrigger);

		if(this.moveEndCallback != null)
		{
			this.moveEndCallback(returnValue);
		}

		// The reset comes after notifying, so listeners see this drag's result and the next drag
		// starts from zero.
		this.totalDrag = Vector2.zero;
	}

	/// <summary>
	/// Button handling for moving left
	/// </summary>
	void OnClickLeft()
	{
		// Buttons send a unit vector straight to the move-end listeners, with no scaling by
		// valueToTrigger.
		returnValue.x = -1;
		returnValue.y = 0;

		if(this.moveEndCallback != null)
		{
			this.moveEndCallback(this.returnValue);
		}
	}

	/// <summary>
	/// Button handling for moving right
	/// </summary>
	void OnClickRight()
	{
		returnValue.x = 1;
		returnValue.y = 0;

		if(this.moveEndCallback != null)
		{
			this.moveEndCallback(this.returnValue);
		}
	}

	/// <summary>
	/// Button handling for moving up
	/// </summary>
	void OnClickUp()
	{
		returnValue.x = 0;
		returnValue.y = 1;

		if(this.moveEndCallback != null)
		{
			this.moveEndCallback(this.returnValue);
		}
	}

	/// <summary>
	/// Button handling for moving down
	/// </summary>
	void OnClickDown()
	{
		returnValue.x = 0;
		returnValue.y = -1;

		if(this.moveEndCallback != null)
		{
			this.moveEndCallback(this.returnValue);
		}
	}
}
