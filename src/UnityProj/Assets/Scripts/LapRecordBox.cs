/*
 * Builds one LapRecordNode per lap from a prefab under a holder. Callers then set lap times by
 * 1-based lap number and read all times back in lap order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LapRecordBox : MonoBehaviour
{
    [SerializeField]
    private LapRecordNode lapRecordPrefab;
    [SerializeField]
    private Transform recordHolder;

    [SerializeField]
    private List<LapRecordNode> nodeList;

    public void SetupLaps(int numOfLaps)
    {
        // Destroys the nodes from a previous setup before building new ones, so repeated calls do
        // not stack rows.
        if(this.nodeList != null)
        {
            while(nodeList.Count > 0)
            {
                GameObject.Destroy(nodeList[0].gameObject);
                this.nodeList.RemoveAt(0);
            }
        }

        this.nodeList = new List<LapRecordNode>();

        for (int i = 0; i < numOfLaps; i++)
        {
            LapRecordNode node = GameObject.Instantiate(this.lapRecordPrefab);
            node.gameObject.SetActive(true);
            node.transform.SetParent(this.recordHolder);
            node.transform.localScale = Vector3.one;
            // Lap is 0-based here; the node displays it as lap + 1.
            node.Lap = i;
            this.nodeList.Add(node);
        }
    }

    public void SetLapTime(int lap, int time)
    {
        if(lap > this.nodeList.Count)
        {
            return;
        }

        // Lap is 1-based: lap 1 writes node 0.
        nodeList[lap - 1].Time = time;
    }

    public int[] GetLapTimes()
    {
        int[] result = new int[this.nodeList.Count];

        for(int i = 0; i < this.nodeList.Count; i++)
        {
            result[i] = this.nodeList[i].Time;
        }

        return result;
    }
}
