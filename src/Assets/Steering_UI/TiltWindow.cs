/*
 * Tilts this object toward the mouse: the cursor's offset from screen centre, clamped to -1..1 per
 * axis, becomes pitch and yaw of up to range degrees on top of the start rotation.
 */
using UnityEngine;

public class TiltWindow : MonoBehaviour {

	public Vector2 range = new Vector2(5f, 3f);
	
	private Transform mTrans;
	private Quaternion mStart;
	private Vector2 mRot = Vector2.zero;

	// Use this for initialization
	void Start () 
	{
		mTrans = transform;
		mStart = mTrans.localRotation;
	}
	
	// Update is called once per frame
	void Update () 
	{
		Vector3 mousePos = Input.mousePosition;
		
		float halfWidth  = Screen.width  * 0.5f;
		float halfHeight = Screen.height * 0.5f;
		float x = Mathf.Clamp((mousePos.x - halfWidth)  / halfWidth,  -1f, 1f);
		float y = Mathf.Clamp((mousePos.y - halfHeight) / halfHeight, -1f, 1f);
		// At 60 fps the factor is about 0.08, so each frame closes about 8% of the gap to the
		// cursor target.
		mRot = Vector2.Lerp(mRot, new Vector2(x, y), Time.deltaTime * 5f);
		
		mTrans.localRotation = mStart * Quaternion.Euler(-mRot.y * range.y, mRot.x * range.x, 0f);
	}
}
