/*
 * Stores a racing path as one shared set of point positions, rotations and indexed lane events,
 * plus a start point index for each lane. Every lane reuses the same loop but begins at its own
 * start index. The Get...Array methods rotate the shared arrays so that a lane's data starts at
 * index 0, and they shift the event points to match. CountPathLength and CountLapLengths sum
 * straight-line distances between consecutive points; the latter splits them into one bucket per
 * start index.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LaneEventData
{
    /// <summary>
    /// Index into pointsPosition where the event applies.
    /// </summary>
    public int point;
    public LaneEventType type;
    public float value;

    public LaneEventData(int p, LaneEventType t, float v)
    {
        point = p;
        type = t;
        value = v;
    }

    public LaneEventData(LaneEventData data)
    {
        point = data.point;
        type = data.type;
        value = data.value;
    }
}

[System.Serializable]
public class LaneData
{
    public int numOfLanes;

    /// <summary>
    /// One entry per lane, giving the point index where that lane begins; 0 means the lane uses the
    /// arrays unchanged.
    /// </summary>
    public int[] startPointIndexs;

    public Vector3[] pointsPosition;
    public Quaternion[] pointsRotation;

    public LaneEventData[] eventData;
}

public class Track : MonoBehaviour
{
    public LaneData lanesData;

    public TrackPartsData[] partsDataList;

    public string cameraPointsJson = string.Empty;

    /// <summary>
    /// Scales every position about the origin of its space, in place, so calling it twice scales
    /// twice; rotations are left alone.
    /// </summary>
    public void ScalePath(float size)
    {
        for (int i = 0; i < lanesData.pointsPosition.Length; i++)
        {
            lanesData.pointsPosition[i] = lanesData.pointsPosition[i] * size;
        }
    }

    /// <summary>
    /// Returns null for an out-of-range lane, and the shared array itself, not a copy, for a lane
    /// starting at 0.
    /// </summary>
    public LaneEventData[] GetLaneEventDataArray(int laneIdx)
    {
        if (laneIdx < 0 || laneIdx >= lanesData.numOfLanes)
        {
            return null;
        }
        else if (lanesData.startPointIndexs[laneIdx] == 0)
        {
            return lanesData.eventData;
        }
        else
        {
            int indexs = lanesData.startPointIndexs[laneIdx];
            int eventDataCnt = lanesData.eventData.Length;

            List<LaneEventData> laneEventData = new List<LaneEventData>(lanesData.eventData);

            // In the first pass, a copy of the last event marked LapEnd replaces the original,
            // while the appended second pass keeps the original. A shifted lane therefore meets
            // LapEnd where the base loop ends.
            LaneEventData end = new LaneEventData(laneEventData[laneEventData.Count - 1]);

            end.type = LaneEventType.LapEnd;

            laneEventData[laneEventData.Count - 1] = end;

            laneEventData.AddRange(lanesData.eventData);

            int startEventIdx = 0;
            int offset = 0;

            // Finds the event placed exactly on the lane's start point. Reading begins at the
            // event after it, and offset keeps the gap back to the event before it. If no event
            // matches, reading starts at 0 with no offset.
            for (int i = 0; i < lanesData.eventData.Length; i++)
            {
                if (lanesData.eventData[i].point == indexs)
                {
                    if(i > 0) offset = indexs - lanesData.eventData[i - 1].point;

                    startEventIdx = i + 1;
                    break;
                }
            }

            List<LaneEventData> convertedData = new List<LaneEventData>();

            convertedData.Add(new LaneEventData(0, LaneEventType.Straight, 0f));

            int temp = 0;

            // Trace with event points 0, 10, 20, 30, 40 and start 20. Reading starts at 30, giving
            // 10, then 20 (LapEnd). Events from the second pass below 20 are shifted by the last
            // temp (20) plus offset (10), so 0 and 10 become 30 and 40. The second pass's 20
            // rebases to 0 and is dropped, since the leading Straight event already covers point
            // 0.
            for (int i = 0; i < eventDataCnt; i++)
            {
                if (laneEventData[startEventIdx + i].point >= indexs)
                {
                    temp = laneEventData[startEventIdx + i].point - indexs;

                    if (laneEventData[startEventIdx + i].point - indexs != 0)
                        convertedData.Add(new LaneEventData(laneEventData[startEventIdx + i].point - indexs, laneEventData[startEventIdx + i].type, laneEventData[startEventIdx + i].value));
                }
                else
                {
                    if (laneEventData[startEventIdx + i].point + temp + offset != 0)
                        convertedData.Add(new LaneEventData(laneEventData[startEventIdx + i].point + temp + offset, laneEventData[startEventIdx + i].type, laneEventData[startEventIdx + i].value));
                }
            }

            return convertedData.ToArray();
        }
    }

    /// <summary>
    /// Returns a new array the same length as pointsPosition, starting at the lane's start index
    /// and wrapping around.
    /// </summary>
    public Vector3[] GetLanePositionArray(int laneIdx)
    {
        if (laneIdx < 0 || laneIdx >= lanesData.numOfLanes)
        {
            return null;
        }

        List<Vector3> lanePointPosition = new List<Vector3>(lanesData.pointsPosition);

        if (lanesData.startPointIndexs[laneIdx] == 0)
        {
            return lanePointPosition.ToArray();
        }
        else
        {
            // The first pass omits its last point, so the wrap goes from point n-2 back to point
            // 0. With 5 points and start 2, the list is p0..p3 then p0..p4, and the lane gets p2,
            // p3, p0, p1, p2. A start index above n-1 makes GetRange throw.
            List<Vector3> expandLP = lanePointPosition.GetRange(0, lanesData.pointsPosition.Length - 1);
            int tempLanePointLength = lanesData.pointsPosition.Length;

            expandLP.AddRange(lanesData.pointsPosition);
            expandLP = expandLP.GetRange(lanesData.startPointIndexs[laneIdx], tempLanePointLength);

            return expandLP.ToArray();
        }

    }

    /// <summary>
    /// Rotates pointsRotation the same way GetLanePositionArray rotates the positions.
    /// </summary>
    public Quaternion[] GetLaneRotationArray(int laneIdx)
    {
        if (laneIdx < 0 || laneIdx >= lanesData.numOfLanes)
        {
            return null;
        }

        List<Quaternion> lanePointQuaternion = new List<Quaternion>(lanesData.pointsRotation);

        if (lanesData.startPointIndexs[laneIdx] == 0)
        {
            return lanePointQuaternion.ToArray();
        }
        else
        {
            List<Quaternion> expandLP = lanePointQuaternion.GetRange(0, lanesData.pointsRotation.Length - 1);
            int tempLanePointLength = lanesData.pointsRotation.Length;

            expandLP.AddRange(lanesData.pointsRotation);
            expandLP = expandLP.GetRange(lanesData.startPointIndexs[laneIdx], tempLanePointLength);

            return expandLP.ToArray();
        }
    }

    /// <summary>
    /// Sums the distances between consecutive points; it adds no closing segment from the last
    /// point back to the first.
    /// </summary>
    public float CountPathLength()
    {
        float length = 0f;

        for (int i = 0; i < lanesData.pointsPosition.Length - 1; i++)
        {
            length = length + Vector3.Distance(lanesData.pointsPosition[i], lanesData.pointsPosition[i + 1]);
        }

        return length;
    }

    /// <summary>
    /// Returns one length per start index, ordered by position along the path, not by lane: with
    /// exactly three starts, the second and third are swapped if out of order. For starts 0, 30,
    /// 10, segments from points 0–9 fill lengths[0], 10–29 fill lengths[1], and 30 onward fill
    /// lengths[2].
    /// </summary>
    public float[] CountLapLengths()
    {
        float[] lengths = new float[lanesData.startPointIndexs.Length];

        int currentLane = 0;
        List<int> startIndexs = new List<int>(lanesData.startPointIndexs);

        if(startIndexs.Count == 3 && startIndexs[1] > startIndexs[2])
        {
            int tempLane = startIndexs[1];
            startIndexs[1] = startIndexs[2];
            startIndexs[2] = tempLane;
        }

        for (int i = 0; i < lanesData.pointsPosition.Length - 1; i++)
        {
            //Find Next Start Index and go to next circle progress.
            if (currentLane + 1 < startIndexs.Count && i == startIndexs[currentLane + 1])
            {
                currentLane++;
            }

            lengths[currentLane] += Vector3.Distance(lanesData.pointsPosition[i], lanesData.pointsPosition[i + 1]);
        }

        return lengths;
    }

    /// <summary>
    /// Draws the path in the editor only while the object is selected and has at least one point.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        if(lanesData.pointsPosition != null && lanesData.pointsPosition.Length > 0)
        {
            Spline.GizmoDraw(lanesData.pointsPosition
                            , 1f
                            , EasingType.Linear
                            , false
                            , false
                            , lanesData.pointsPosition.Length / 2
                            , Color.green
                            , Color.red);
        }

       
    }
}
