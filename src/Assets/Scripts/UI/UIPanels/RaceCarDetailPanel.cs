/*
 * Shows a race car's stats and passes drags and taps on a touch plane out through onCarDrag,
 * onCarEndDrag and onCarTapped, which Set connects. Leaving the panel zeroes the custom model
 * car's rotation before the caller's callback runs. SetAnimations replaces the clips on the car
 * animation layer.
 */
using System;
using Twitchy;
using Twitchy.UI;
using UnityEngine;

public class RaceCarDetailPanel : UIPanelView
{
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

	protected bool isShadowShown = true;

	public Vector3 CamPosOffset => camPosOffset;

	protected void handleOnDrag(UnityEngine.EventSystems.PointerEventData _eventData, Vector2 _drag)
	{
		if (onCarDrag != null)
		{
			onCarDrag(_drag);
		}
		if (isShadowShown)
		{
			isShadowShown = false;
		}
	}

	protected void handleOnEndDrag(UnityEngine.EventSystems.PointerEventData _eventData, Vector2 _drag)
	{
		if (onCarEndDrag != null)
		{
			onCarEndDrag(_drag);
		}
	}

	protected void handleTapped(UnityEngine.EventSystems.PointerEventData _eventData)
	{
		if (onCarTapped != null)
		{
			onCarTapped();
		}
	}

	public void SetData(int _tempCarNo, RaceCarData raceCarData)
	{
		carID = _tempCarNo;
		carDataDisplay.Set(raceCarData);
	}

	protected override void Set()
	{
		touchPlane.onDrag += handleOnDrag;
		touchPlane.onEndDrag += handleOnEndDrag;
		touchPlane.onTapped += handleTapped;
		base.Set();
	}

	public override void PlayViewLeaveAnimation(Action callback)
	{
		// This wrapper is handed to the base leave animation in place of callback, so the rotation
		// reset always runs before the caller's callback.
		Action action = delegate
		{
			CarRoomController.Instance.CustomModelCar.transform.localEulerAngles = Vector3.zero;
			if (callback != null)
			{
				callback();
			}
		};
		base.PlayViewLeaveAnimation(action);
	}

	public void SetAnimations(TwitchyAnimation[] anims)
	{
		// Sets the layer's cell count to zero before filling slots 0 to anims.Length-1, so no
		// clips from an earlier call remain.
		panelChangeAnimationController.LayeredAnimations.AcceptSetCellNum(carAnimLayer, 0);
		for (int i = 0; i < anims.Length; i++)
		{
			panelChangeAnimationController.LayeredAnimations[carAnimLayer, i] = anims[i];
		}
	}

	public void AcceptShowCarDetail(int _carID)
	{
		carID = _carID;
	}
}
