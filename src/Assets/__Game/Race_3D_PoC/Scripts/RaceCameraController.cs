/*
 * Positions a camera from CameraPoint rigs that follow a target: a start point, a fail point, and
 * a list of switchable points loaded from or saved to JSON. Start caches the camera transform, so
 * the focus and update methods need it to have run first. UpdateCamera is called externally and
 * gives the start focus priority, then the fail focus, then the current list point.
 */
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;


public class RaceCameraConroller : MonoBehaviour
{
	public CameraPoint cameraPointPrefab;
	public CameraPoint startCamPoint;
	public CameraPoint failCamPoint;
	public List<CameraPoint> cameraPoints;
	public Camera targetCam;
	public Transform target;

	private int targetPointIdx;
	private Transform targetCamTrans;
	private bool focusOnStartPoint;
	private bool focusOnFailPoint;

	private Vector3 camRotateOffset = Vector3.zero;

	public Vector3 targetOffset = Vector3.zero;

	public bool FocusOnStartPoint
	{
		get
		{
			return focusOnStartPoint;
		}
	}

	public bool FocusOnFailPoint
	{
		get
		{
			return focusOnFailPoint;
		}
	}

	public int NumOfCameraPoints
	{
		get
		{
			return cameraPoints.Count;
		}
	}

	public int TargetPointIdx
	{
		get
		{
			return targetPointIdx;
		}
	}

	public float FieldOfView
	{
		get
		{
			return targetCam.fieldOfView;
		}
		set
		{
			targetCam.fieldOfView = value;
		}
	}

	public void FocusStartPoint()
	{
		focusOnStartPoint = true;
		focusOnFailPoint = false;
		FieldOfView = startCamPoint.fieldOfView;

		// The start view is placed once, with no offsets, and UpdateCamera leaves it in place
		// while this focus holds.
		startCamPoint.UpdateTransform(target, Vector3.zero, Vector3.zero);
		targetCamTrans.position = startCamPoint.offsetPoint.position;
		targetCamTrans.rotation = startCamPoint.offsetPoint.rotation;
	}

	public void FocusFailPoint()
	{
		// focusOnStartPoint is not cleared here, so a held start focus still wins in UpdateCamera;
		// only FocusStartPoint clears the fail focus.
		focusOnFailPoint = true;
		FieldOfView = failCamPoint.fieldOfView;

		failCamPoint.UpdateTransform(target, targetOffset, camRotateOffset);
		targetCamTrans.position = failCamPoint.offsetPoint.position;
		targetCamTrans.rotation = failCamPoint.offsetPoint.rotation;
	}

	public void NextCameraPoint()
	{
		focusOnStartPoint = false;
		int targetP = targetPointIdx + 1;
		// Wraps to the first point, e.g. index 2 of 3 moves to 0.
		if (targetP >= cameraPoints.Count)
		{
			targetP = 0;
		}

		ChangeCameraPoint(targetP);
	}

	public void ChangeCameraPoint(int targetP)
	{
		focusOnStartPoint = false;
		// An out-of-range index changes nothing except dropping the start focus.
		if (targetP < 0 || targetP >= cameraPoints.Count)
		{
			return;
		}

		targetPointIdx = targetP;

		FieldOfView = cameraPoints[targetP].fieldOfView;
	}

	public void SetTarget(Transform _target)
	{
		target = _target;
	}

	public void CameraOn()
	{
		targetCam.gameObject.SetActive(true);
	}

	public void CameraOff()
	{
		if (targetCam != null)
		{
			targetCam.gameObject.SetActive(false);
		}
	}

	private void Start()
	{
		targetCamTrans = targetCam.transform;
	}

	private void Update()
	{
	}


	public void UpdateCamera()
	{
		if (focusOnStartPoint)
		{
		}
		else if (focusOnFailPoint)
		{
			failCamPoint.UpdateTransform(target, targetOffset, camRotateOffset);
			targetCamTrans.position = failCamPoint.offsetPoint.position;
			targetCamTrans.rotation = failCamPoint.offsetPoint.rotation;
		}
		else
		{
			// List points are re-evaluated every call with both offsets, so the camera tracks the
			// moving target.
			cameraPoints[targetPointIdx].UpdateTransform(target, targetOffset, camRotateOffset);
			targetCamTrans.position = cameraPoints[targetPointIdx].offsetPoint.position;
			targetCamTrans.rotation = cameraPoints[targetPointIdx].offsetPoint.rotation;
		}
	}

	public void SetPointData(string cameraPointsJson)
	{
		// Expects a JSON array of objects, each handed to a new CameraPoint's SetData; existing
		// points are destroyed first and the new ones are named Point0, Point1 and so on under
		// this object.
		List<object> json = (List<object>)MiniJSON.Json.Deserialize(cameraPointsJson);
		if (cameraPoints.Count != 0)
		{
			foreach (var point in cameraPoints)
			{
				// Destroy takes effect at the end of the frame, while the list is replaced at
				// once.
				Destroy(point.gameObject);
			}
		}

		cameraPoints = new List<CameraPoint>();

		for (int i = 0; i < json.Count; i++)
		{
			var newPoint = Instantiate(cameraPointPrefab);
			newPoint.name = "Point" + i;
			newPoint.transform.SetParent(transform);
			newPoint.SetData((Dictionary<string, object>)json[i]);
			cameraPoints.Add(newPoint);
		}
	}

	public string BuildCamData()
	{
		List<Dictionary<string, object>> camDataList = new List<Dictionary<string, object>>();
		foreach (var point in cameraPoints)
		{
			var dataDic = point.GetData();
			camDataList.Add(dataDic);
		}

		// Inverse of SetPointData: each point's GetData dictionary becomes one element of the JSON
		// array.
		return MiniJSON.Json.Serialize(camDataList);
	}
}
