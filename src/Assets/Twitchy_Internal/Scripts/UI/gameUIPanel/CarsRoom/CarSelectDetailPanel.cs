/*
 * Relays drag, end-drag and tap gestures from a touch plane to the delegates of the car-selection
 * screen, and holds the chosen car number and its displayed specs. When its leave animation
 * finishes, it resets the custom model car's rotation to zero before running the caller's
 * callback.
 */
using UnityEngine;
using System;
using Twitchy;
using Twitchy.UI;
using UnityEngine.EventSystems;

public class CarSelectDetailPanel : UIPanelView {

	[SerializeField]
	protected int carAnimLayer;
	protected int carID;

	[SerializeField]
	protected SelectCarPanel_CarDataDisplay carDataDisplay;

	[SerializeField]
	protected TwitchyTouchPlane touchPlane;

	[SerializeField]
	protected Vector3 camPosOffset;

	public Action<Vector2> onCarDrag;
	public Action<Vector2> onCarEndDrag;
	public Action onCarTapped;

	/// <summary>
	/// Cleared on the first drag and not set again in this class.
	/// </summary>
	protected bool isShadowShown = true;	// Is still showing shadow while animating.

	public Vector3 CamPosOffset {
		get {
			return camPosOffset;
		}
	}

	/// <summary>
	/// Forwards the drag delta to onCarDrag when a listener is attached.
	/// </summary>
	protected void handleOnDrag(PointerEventData _eventData, Vector2 _drag) {
		if (onCarDrag != null) {
			onCarDrag (_drag);
		}
		if (isShadowShown) {
			isShadowShown = false;
		}
	}

	protected void handleOnEndDrag(PointerEventData _eventData, Vector2 _drag) {
		if (onCarEndDrag != null) {
			onCarEndDrag (_drag);
		}
	}

	protected void handleTapped(PointerEventData _eventData) {
		if (onCarTapped != null) {
			onCarTapped ();
		}
	}

	/// <summary>
	/// Stores the car number and passes the name and specs to the data display.
	/// </summary>
	public void SetData(int _tempCarNo, string _name, CarSpecs _carSpecs) {
		carID = _tempCarNo;
		carDataDisplay.Set(_name, _carSpecs);
	}

	protected override void Set() {
		// Touch events are hooked in Set, so no gestures are forwarded before the panel is set.
		touchPlane.onDrag += handleOnDrag;
		touchPlane.onEndDrag += handleOnEndDrag;
		touchPlane.onTapped += handleTapped;
		base.Set ();
	}

	protected void Awake() {
	}

	public override void PlayViewLeaveAnimation(Action callback) {
		Action tempCallback = () => {
			// Resets the model car's rotation before the caller's callback runs.
			CarRoomController.Instance.CustomModelCar.transform.localEulerAngles = Vector3.zero;
			if (callback != null) {
				callback ();
			}
		};
		base.PlayViewLeaveAnimation (tempCallback);
	}

	public void SetAnimations(TwitchyAnimation[] anims) {
	}

	public void AcceptShowCarDetail(int _carID) {
		carID = _carID;
	}

}
