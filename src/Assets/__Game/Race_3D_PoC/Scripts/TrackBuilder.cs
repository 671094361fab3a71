/*
 * Builds a 3D track from the assigned Track data by instantiating one prefab per part under this
 * object, then rebuilds the camera controller's points from the track's camera JSON.
 */
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class TrackBuilder : MonoBehaviour
{
	public GameObject[] partsPrefabs;
	public Track trackData;
	public List<GameObject> partsList;
	public RaceCameraConroller cameraConroller;

	public void BuildTrack()
	{
		partsList = new List<GameObject>();
		foreach (var data in trackData.partsDataList)
		{
			InstantiateParts(data);
		}

		if (cameraConroller.cameraPoints.Count != 0)
		{
			foreach (var point in cameraConroller.cameraPoints)
			{
				DestroyImmediate(point.gameObject);
			}
		}
		
		// Clearing after DestroyImmediate keeps SetPointData from destroying the same objects
		// again.
		cameraConroller.cameraPoints.Clear();
		cameraConroller.SetPointData(trackData.cameraPointsJson);
	}

	public void RemoveTrack()
	{
		foreach (var parts in partsList)
		{
			Destroy(parts);
		}

		partsList.Clear();
	}

	void InstantiateParts(TrackPartsData data)
	{
		// partsPrefabs must follow the TrackPartsType order, since the enum value indexes it; each
		// part joins this object's layer.
		GameObject obj = Instantiate(partsPrefabs[(int)data.type]);
		obj.layer = gameObject.layer;
		obj.transform.SetParent(transform);
		obj.transform.localScale = obj.transform.localScale * transform.lossyScale.x;
		obj.transform.localPosition = data.position;
		obj.transform.eulerAngles = data.eulerAngles;
		partsList.Add(obj);
	}
}
