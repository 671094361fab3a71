/*
 * Each LateUpdate, moves or turns this transform smoothly toward a target. It is disabled at Start
 * when no target is set. With lookAtTarget on, only the yaw changes, aimed at a damped point.
 * Otherwise the position is damped toward a spot behind the target and then turned to face it.
 */
using UnityEngine;

public class Follower : MonoBehaviour {
	public Transform target;
	public Transform cacheTransform;
	public bool lookAtTarget = false;
	public float smoothTime = 0.3F;
	public Vector3 velocity = Vector3.zero;

	void Start () {
		cacheTransform = transform;
		if (target == null) {
			enabled = false;
		}
	}

	public void UpdateFollow() {
		if (lookAtTarget) {
			Vector3 prevRotation = cacheTransform.eulerAngles;
			Vector3 pos = Vector3.SmoothDamp (cacheTransform.position, target.position, ref velocity, smoothTime);
			cacheTransform.LookAt (pos);
			Vector3 aimRotation = cacheTransform.eulerAngles;
			// Keeps the old pitch and roll so that only the yaw follows the damped point.
			aimRotation.x = prevRotation.x;
			aimRotation.z = prevRotation.z;
			cacheTransform.eulerAngles = aimRotation;
		} else {
			// The offset is in the target's local space, 5 units up and 10 behind, so it turns
			// with the target.
			Vector3 offset = target.TransformPoint (new Vector3 (0, 5, -10));
			cacheTransform.position = Vector3.SmoothDamp (cacheTransform.position, offset, ref velocity, smoothTime);
			cacheTransform.LookAt (target.position);
		}
	}
	
	void LateUpdate () {
		UpdateFollow ();
	}
}
