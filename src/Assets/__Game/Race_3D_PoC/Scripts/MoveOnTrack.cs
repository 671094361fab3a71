/*
 * Moves a car's transform along one lane of a Track at constant speed by distance, driven by an
 * external per-frame call to UpdateMove. Init copies the lane's positions, rotations and events
 * and precomputes segment lengths through CountPathMagnitude, and StartMove then arms motion. Each
 * update turns travelled distance into a fraction of the lap, InterpConstantSpeed maps that
 * fraction to a Catmull-Rom point between two lane points, RotateOnPath blends their rotations,
 * and ApplyJump overrides height and heading while airborne. Lane events, landings, off-track and
 * lap goals reach listeners through the track-point callback, and every moving frame also invokes
 * the move callback with the current point index.
 */
using UnityEngine;
using System;


public class MoveOnTrack : MonoBehaviour
{
	/// <summary>
	/// Invoked only while trackCallback is true; the Add and Remove methods keep that flag in step
	/// with the delegate.
	/// </summary>
	Action<int, LaneEventData> onEnterTrackPoint;
	Action<int> onMove;

	[SerializeField]
	private LaneEventData[] eventData;
	private Transform cacheTransform;

	public LaneEventData[] EventData
	{
		get
		{
			return eventData;
		}
	}

	public Vector3[] PosPath
	{
		get
		{
			return posPath;
		}
	}

	[SerializeField]
	private float moveSpeedScale = 2;
	[SerializeField]
	private float downFroceSpeedScale = 4;

	[SerializeField]
	private float offTrackDis;
	[SerializeField]
	private float gravity;
	[SerializeField]
	private int pIdx;
	[SerializeField]
	private int carIndex;
	[SerializeField]
	private float pathPos;
	[SerializeField]
	private int eventIdx;
	[SerializeField]
	private float pathLength;
	[SerializeField]
	private float timePassed;
	[SerializeField]
	private float distancePassed;
	
	private bool moving = false;
	private bool powerOn;

    [SerializeField]
    protected Vector3[] posPath;
	private Quaternion[] rotPath;

	[SerializeField]
	private float jumpTime;
	[SerializeField]
	private Vector3 jumpPoint = Vector3.one;
	[SerializeField]
	private Vector3 carRotAngles;
	[SerializeField]
	private Vector3 lastPos;
	[SerializeField]
	private Vector3 jumpSpeed = Vector3.zero;
	[SerializeField]
	private bool jumping;
	[SerializeField]
	private bool falling;
	[SerializeField]
	private bool inTrack;
	[SerializeField]
	private bool offTrack;
	[SerializeField]
	private float jumpAngle;
	[SerializeField]
	private float offDis;
	[SerializeField]
	private float offRot;
	[SerializeField]
	private float turningVal;
	private float speedX;
	public float TurningVal
	{
		get
		{
			return turningVal;
		}
	}



	[SerializeField]
	private float speed = 1;
	private float moveSpeed = 1;
	private float OffPercentage
	{
		get
		{
			// Example: offDis at half of offTrackDis and offRot 7.5 give 1 - 0.2 - 0.3 = 0.5; the
			// result never drops below 0.
			return Mathf.Max(0, 1 - (offDis / offTrackDis) * 0.4f - (offRot / 15) * 0.6f);
		}
	}

	private float JumpPercentage
	{
		get
		{
			// Clamped to 0..1; e.g. jumpAngle 20 and vertical speed 7.5 give 1 - (0.5 + 0.5) * 0.5
			// = 0.5, and a negative vertical speed raises the score.
			return Mathf.Max(0, Mathf.Min(1, 1 - ((jumpAngle / 40) + (jumpSpeed.y / 15)) * 0.5f));
		}
	}

	public float JumpStability
	{
		get
		{
			return Mathf.Min(JumpPercentage, OffPercentage);
		}
	}

	public float Progress
	{
		get
		{
			return pathPos;
		}
	}

	public Transform CacheTransform
	{
		get
		{
			if (cacheTransform == null)
			{
				cacheTransform = transform;
			}
			return cacheTransform;
		}
	}

	public float Speed
	{
		get
		{
			return speed;
		}
		set
		{
			speed = value;
			// moveSpeed is the scaled speed used for distance and jump velocity; e.g. speed 3 with
			// moveSpeedScale 2 gives 6 units per second.
			moveSpeed = speed * moveSpeedScale;
		}
	}

	public float DownFroceSpeedScale
	{
		get
		{
			return downFroceSpeedScale;
		}
		set
		{
			downFroceSpeedScale = value;
		}
	}
	[SerializeField]
	protected double mag;
	[SerializeField]
	protected float[] sizes;
	int numSections;

	public void Init(int carIdx, Track track, int laneIdx, float offTrackDistance, float gravityFcator)
	{
		this.offTrackDis = offTrackDistance;
		gravity = gravityFcator;
		eventIdx = 0;
		pathPos = 0;
		moving = false;
		powerOn = false;
		carIndex = carIdx;
		posPath = track.GetLanePositionArray(laneIdx);
		rotPath = track.GetLaneRotationArray(laneIdx);
		eventData = track.GetLaneEventDataArray(laneIdx);
		// pathLength is taken from the track without a lane index, and UpdateMove divides
		// travelled distance by it to get lap progress.
		pathLength = track.CountPathLength();

		CountPathMagnitude(posPath);
		cacheTransform = transform;
		// Init must run before StartMove or Reset, which rely on the lane arrays and the cached
		// transform set here.
		cacheTransform.position = posPath[0];
		cacheTransform.rotation = RotateOnPath(rotPath, 0, 0);
	}

	public void Reset()
	{
		offTrackDis = 0;
		speed = 1;
		moveSpeed = 1;
		pIdx = 0;
		pathPos = 0;
		s = 0;
		eventIdx = 0;
		timePassed = 0;
		distancePassed = 0;
		moving = false;
		powerOn = false;
		jumpPoint = Vector3.one;
		jumpSpeed = Vector3.zero;
		jumpTime = 0;
		carRotAngles = Vector3.zero;
		lastPos = Vector3.zero;
		jumping = false;
		falling = false;
		inTrack = false;
		offTrack = false;
		jumpAngle = 0;
		offDis = 0;
		offRot = 0;
		turningVal = 0f;
		speedX = 0f;

		mag = 0;
		numSections = 0;
		loop = 0;

		lastEvent = -1;
		trackPos = Vector3.zero;

		CountPathMagnitude(posPath);
		cacheTransform.position = posPath[0];
		cacheTransform.rotation = RotateOnPath(rotPath, 0, 0);
	}

	public void StartMove()
	{
		eventIdx = 0;
		pathPos = 0;
		pIdx = 0;
		powerOn = true;
		moving = true;
		timePassed = 0;
	}

	public void StartJump(float angle)
	{
		if (jumping)
		{
			return;
		}

		falling = false;
		inTrack = false;
		jumping = true;
		jumpPoint = cacheTransform.position;
		lastPos = jumpPoint;
		carRotAngles = cacheTransform.eulerAngles;
		jumpTime = 0;
		jumpAngle = angle;

		// Launch velocity splits moveSpeed by the jump angle and then by the car's yaw; e.g.
		// moveSpeed 10, angle 30 and yaw 90 give y 5, x about 8.66 and z about 0.
		jumpSpeed.y = moveSpeed * Mathf.Sin(jumpAngle * Mathf.PI / 180);
		speedX = moveSpeed * Mathf.Cos(jumpAngle * Mathf.PI / 180);
		jumpSpeed.x = speedX * Mathf.Sin(carRotAngles.y * Mathf.PI / 180);
		jumpSpeed.z = speedX * Mathf.Cos(carRotAngles.y * Mathf.PI / 180);
	}

	private void JumpEnd()
	{
		jumping = false;
		carRotAngles.x = 0;
		jumpAngle = 0;
		jumpSpeed = Vector3.zero;
	}

	private void ApplyJump(float deltaTime, int point, ref Vector3 pos, ref Quaternion rot)
	{
		trackPos = pos;
		jumpTime += deltaTime;
		// Vertical speed is recomputed each frame from the launch value minus gravity scaled by
		// airborne time, and py steps from the last frame's height.
		jumpSpeed.y = (moveSpeed * Mathf.Sin(jumpAngle * Mathf.PI / 180)) - (gravity * jumpTime * moveSpeedScale * downFroceSpeedScale);
		var py = lastPos.y + jumpSpeed.y * deltaTime;

		// falling flips on the first frame the arc starts to drop and stays set until the next
		// StartJump.
		if (falling == false && py < lastPos.y)
		{
			falling = true;
		}

		if (falling)
		{
			// On landing pos keeps the interpolated track height, so the car settles onto the
			// path; an event passed mid-air and stored in lastEvent fires right after the Landing
			// event.
			if (!offTrack && py <= pos.y)
			{
				if (trackCallback)
				{
					onEnterTrackPoint(carIndex, new LaneEventData(point, LaneEventType.Landing, 0));
				}

				JumpEnd();

				if (lastEvent != -1 && trackCallback)
				{
					onEnterTrackPoint(carIndex, eventData[lastEvent]);
					lastEvent = -1;
				}
			}
			else if (offTrack && py <= 0)
			{
				if (trackCallback)
				{
					onEnterTrackPoint(carIndex, new LaneEventData(point, LaneEventType.Landing, 0));
				}

				JumpEnd();
			}
			else
			{
				pos.y = py;
			}
		}
		else
		{
			pos.y = py;
		}
		

		// Within 0.2 above the track the car counts as back on the lane and takes the path's yaw
		// while keeping its own pitch; otherwise it flies on its launch heading and horizontal
		// speed.
		if (!offTrack && py < trackPos.y + .2f)
		{
			inTrack = true;
		}
		else
		{
			inTrack = false;
		}

		// Yaw difference folded past 90 degrees, e.g. 10 against 350 gives 340 and then 20.
		offRot = Mathf.Abs(carRotAngles.y - rot.eulerAngles.y);
		if (offRot > 90)
		{
			offRot = Mathf.Abs(offRot - 360);
		}

		if (inTrack)
		{
			jumpSpeed.x = speedX * Mathf.Sin(carRotAngles.y * Mathf.PI / 180);
			jumpSpeed.z = speedX * Mathf.Cos(carRotAngles.y * Mathf.PI / 180);

			Vector3 tr = rot.eulerAngles;
			tr.x = carRotAngles.x;
			rot.eulerAngles = tr;
			carRotAngles = tr;
		}
		else
		{
			rot.eulerAngles = carRotAngles;
			pos.x = lastPos.x + jumpSpeed.x * deltaTime;
			pos.z = lastPos.z + jumpSpeed.z * deltaTime;
		}

		if (!offTrack)
		{
			Vector3 dv = pos;
			dv.y = 0;
			Vector3 tv = trackPos;
			tv.y = 0;
			offDis = Vector3.Distance(dv, tv);


			// Leaving the lane needs both a horizontal distance above offTrackDis and a heading
			// off by more than 15 degrees; otherwise offRot is zeroed so OffPercentage counts
			// distance alone.
			if (offDis > offTrackDis && offRot > 15)
			{
				offTrack = true;

				if (trackCallback)
				{
					onEnterTrackPoint(carIndex, new LaneEventData(pIdx, LaneEventType.OffTrack, 0));
				}
			}
			else
			{
				offRot = 0;
			}
		}

		lastPos = pos;
	}

	private int loop;
	public void NextLoop()
	{
		loop++;
		eventIdx = 0;
		if (trackCallback)
		{
			onEnterTrackPoint(carIndex, new LaneEventData(pIdx, LaneEventType.Goal, 0));
		}
	}

	/// <summary>
	/// t is a fraction of the total length mag, and the loop walks segments until t lies between a
	/// segment's start and end fractions. Example: sizes 2, 6, 2 (mag 10) and t 0.5 skip segment 0
	/// (local 2.5) and stop at segment 1 with local (0.5 - 0.2) / 0.6 = 0.5.
	/// </summary>
	public virtual Vector3 InterpConstantSpeed(float t, ref int pIdx, ref float st)
	{
		int i = 0;
		float dt = 0;
		double st2 = 0;
		do
		{
			double st0 = dt / mag;
			double st1 = (dt + sizes[i]) / mag;
			st2 = (t - st0) / (st1 - st0);
			if (st2 < 0 || st2 > 1)
			{
				dt += sizes[i];
				i++;
			}
			else
			{
				break;
			}
		}
		while (i < numSections + 1);

		// Neighbour indices wrap with Mathf.Repeat over Length - 1, so the point before index 0 is
		// Length - 2; if t is past every segment the loop stops at index Length - 2 and the
		// parameter is clamped to 1.
		targetPoints[0] = posPath[(int)Mathf.Repeat(i - 1, posPath.Length - 1)];
		targetPoints[1] = posPath[i];
		targetPoints[2] = posPath[(int)Mathf.Repeat(i + 1, posPath.Length - 1)];
		targetPoints[3] = posPath[(int)Mathf.Repeat(i + 2, posPath.Length - 1)];

		st2 = Mathf.Clamp01((float)st2);
		st = (float)st2;
		pIdx = i;
		// Uniform Catmull-Rom: at st 0 it returns targetPoints[1] and at st 1 targetPoints[2], so
		// the curve passes through every lane point.
		return 0.5f * ((-targetPoints[0] + 3 * targetPoints[1] - 3 * targetPoints[2] + targetPoints[3]) * (float)(st2 * st2 * st2)
					 + (2 * targetPoints[0] - 5 * targetPoints[1] + 4 * targetPoints[2] - targetPoints[3]) * (float)(st2 * st2)
					 + (-targetPoints[0] + targetPoints[2]) * (float)st2
					 + 2 * targetPoints[1]);
	} 
	
	public Quaternion RotateOnPath(Quaternion[] rotatePts, int currPt, float st)
	{
		// The last point blends toward index 0, closing the loop.
		int nextPt = currPt + 1;
		if (nextPt >= rotatePts.Length)
		{
			nextPt = 0;
		}
		return Quaternion.Lerp(rotatePts[currPt], rotatePts[nextPt], st);
	}

    public void CountPathMagnitude(Vector3[] pts)
    {
        // sizes[i] is the length from point i to i + 1 and mag their sum; numSections bounds the
        // segment search in InterpConstantSpeed.
        numSections = posPath.Length - 3;

        mag = 0;
        sizes = new float[posPath.Length - 1];
        for (int i = 0; i < posPath.Length - 1; i++)
        {
            float dis = (posPath[i + 1] - posPath[i]).magnitude;
            sizes[i] = dis;
            mag += dis;
        }

        targetPoints = new Vector3[4];
    }


    public void UpdateMove(float deltaTime)
    {
		if (moving)
		{
			// With power off and speed at or below zero the car stops after this frame, whose
			// update still runs.
			if (!powerOn && speed <= 0)
			{
				moving = false;
			}

			Vector3 pos = Vector3.zero;
			Quaternion rot = Quaternion.identity;
			timePassed += deltaTime;
			distancePassed += deltaTime * (moveSpeed);

			if (!offTrack || jumping)
			{
				var now = cacheTransform.rotation.eulerAngles;
				float st = 0;

				// Progress is the lap fraction of distance; e.g. pathLength 100 and distance 230
				// after two NextLoop calls give 0.3, and reaching 1 on one frame triggers NextLoop
				// on the next.
				if (pathPos >= 1)
				{
					NextLoop();
				}

				pathPos = (distancePassed - (pathLength * loop)) / pathLength;
				pos = InterpConstantSpeed(pathPos, ref pIdx, ref st);
				rot = RotateOnPath(rotPath, pIdx, st);

				if (jumping)
				{
					ApplyJump(deltaTime, pIdx, ref pos, ref rot);
				}
				else
				{
					// turningVal is the yaw change this frame, wrapped into -180..180; e.g. 350
					// then 10 gives 340, reported as -20.
					turningVal = now.y - rot.eulerAngles.y;
					if (turningVal > 180)
					{
						turningVal -= 360;
					}
					else if (turningVal < -180)
					{
						turningVal += 360;
					}
				}
			}
			else
			{
				// Off the lane and not airborne, the car keeps its heading and slides along it,
				// sinking by the last vertical speed until y reaches 0.
				rot = cacheTransform.rotation;
				pos = cacheTransform.position;
				float speedZ = moveSpeed * Mathf.Cos(jumpAngle * Mathf.PI / 180);
				jumpSpeed.x = speedZ * Mathf.Sin(carRotAngles.y * Mathf.PI / 180);
				jumpSpeed.z = speedZ * Mathf.Cos(carRotAngles.y * Mathf.PI / 180);
				pos.x += jumpSpeed.x * deltaTime;
				pos.z += jumpSpeed.z * deltaTime;

				if (pos.y > 0)
				{
					pos.y += jumpSpeed.y * deltaTime;
				}
				else
				{
					jumpSpeed.y = 0;
					pos.y = 0;
				}
			}

			cacheTransform.position = pos;
			if (!offTrack)
			{
				cacheTransform.rotation = rot;
			}

			// onMove is invoked without a null check, so a move callback must be registered before
			// the car moves.
			onMove(pIdx);
			if (speed > 0)
			{
				// Fires, in order, every event whose point the car has reached; during a jump only
				// the latest index is kept in lastEvent for ApplyJump to fire at landing.
				while (eventIdx < eventData.Length && eventData[eventIdx].point <= pIdx)
				{
					if (!jumping)
					{
						if (trackCallback)
						{
							onEnterTrackPoint(carIndex, eventData[eventIdx]);
						}
					}
					else
					{
						lastEvent = eventIdx;
					}

					eventIdx++;
					if (eventIdx > eventData.Length)
					{
						eventIdx = 0;
					}
				}
			}
			else
			{
				// With zero or negative speed, events are walked back toward index 0, firing each
				// whose point is at or past pIdx.
				while (eventIdx > 0 && eventIdx < eventData.Length && eventData[eventIdx].point >= pIdx)
				{
					if (trackCallback)
					{
						onEnterTrackPoint(carIndex, eventData[eventIdx]);
					}

					eventIdx--;
					if (eventIdx < 0)
					{
						eventIdx = eventData.Length - 1;
					}
				}
			}
		}
    }

    void OnDrawGizmosSelected()
    {
        if (posPath != null)
        {
            // Draws the lane points as gizmos when the object is selected in the editor.
            Spline.GizmoDraw(posPath, 1f, EasingType.Linear, false, false, posPath.Length / 2, Color.green, Color.red);
        }
    }

	public void AddTrackPointCallback(Action<int, LaneEventData> callback)
	{
		trackCallback = true;
		onEnterTrackPoint += callback;
	}

	public void RemoveTrackPointCallback(Action<int, LaneEventData> callback)
	{
		onEnterTrackPoint -= callback;
		// trackCallback follows whether any listener remains after the removal.
		trackCallback = onEnterTrackPoint != null;
	}

	public void AddMoveCallback(Action<int> callback)
	{
		onMove += callback;
	}

	public void RemoveMoveCallback(Action<int> callback)
	{
		onMove -= callback;
	}

	private int lastEvent = -1;
	protected Vector3[] targetPoints;
	protected int currPt;
	protected float s;
	protected double u;

	private bool trackCallback;

	private Vector3 trackPos;

	public float GetPointProgress()
	{
		// Fraction of lane points passed, e.g. pIdx 25 of 100 points gives 0.25.
		return pIdx / (float)posPath.Length;
	}

	public float GetEventProgress()
	{
		return eventIdx / (float)eventData.Length;
	}

	public float GetPathProgress()
	{
		return pathPos;
	}
}
