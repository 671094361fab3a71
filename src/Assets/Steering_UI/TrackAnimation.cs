/*
 * Drives two Animators through a race and relays track markers to listeners. Race starts the Move
 * state on both, Speed scales both together, and the private handlers forward steering, camera and
 * checkpoint markers to the matching Action field when one is assigned. Nothing in this class
 * calls those handlers, so they are reached by name from outside, such as by Unity animation
 * events.
 */
using UnityEngine;
using System;

public class TrackAnimation : MonoBehaviour {
	
	public Action<int> onEnterSteeringPoint = null;
	public Action<int> onEnterCameraPoint = null;
	/// <summary>
	/// The int carries EnterCorner's value, and every other checkpoint passes 0.
	/// </summary>
	public Action<CheckPoint, int> onEnterCheckPoint = null;

	public enum CheckPoint {
		CounterStart,
		EnterCorner,
		ExitCorner,
		EnterCantUp,
		ExitCantUp,
		EnterCantDown,
		ExitCantDown,
		SnapCorner,
		LapEnd,
	}

	public Animator anim;
	public Animator car2Anim;

	public Transform camPoint;
	public Transform carPoint;

	/// <summary>
	/// Reads only anim, so car2Anim's speed matches it only when speed is set through this
	/// property.
	/// </summary>
	public float Speed
	{
		get 
		{
			return anim.speed;
		}
		set
		{
			anim.speed = value;
			car2Anim.speed = value;
		}
	}

	public void Race()
	{
		anim.Play("Move");
		car2Anim.Play("Move");
	}

	private void SteeringPoint(int point)
	{
		if(onEnterSteeringPoint != null)
			onEnterSteeringPoint(point);
	}

	private void EndLap()
	{
		if(onEnterCheckPoint != null)
			onEnterCheckPoint(CheckPoint.LapEnd, 0);
	}

	private void CamPoint(int point)
	{
		if(onEnterCameraPoint != null)
			onEnterCameraPoint(point);
	}

	private void CounterStart()
	{
		if(onEnterCheckPoint != null)
			onEnterCheckPoint(CheckPoint.CounterStart, 0);
	}

	private void EnterCorner(int val)
	{
		if(onEnterCheckPoint != null)
			onEnterCheckPoint(CheckPoint.EnterCorner, val);
	}

	private void ExitCorner()
	{
		if(onEnterCheckPoint != null)
			onEnterCheckPoint(CheckPoint.ExitCorner, 0);
	}

	private void EnterCantUp()
	{
		if(onEnterCheckPoint != null)
			onEnterCheckPoint(CheckPoint.EnterCantUp, 0);
	}

	private void ExitCantUp()
	{
		if(onEnterCheckPoint != null)
			onEnterCheckPoint(CheckPoint.ExitCantUp, 0);
	}

	private void EnterCantDown()
	{
		if(onEnterCheckPoint != null)
			onEnterCheckPoint(CheckPoint.EnterCantDown, 0);
	}

	private void ExitCantDown()
	{
		if(onEnterCheckPoint != null)
			onEnterCheckPoint(CheckPoint.ExitCantDown, 0);
	}

	private void SnapCorner()
	{
		if(onEnterCheckPoint != null)
			onEnterCheckPoint(CheckPoint.SnapCorner, 0);
	}
}
