using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The trail behind a racing car: while emitting, it keeps the points the car passed
/// for lifeTime seconds. Paused, it holds still (the race is paused).
/// </summary>
public class Trail : MonoBehaviour {

    public float lifeTime = 0.5f;

    [SerializeField] Transform emitPoint;

    bool isEmitting = false;
    bool pause = false;
    float trailTime = 0f;
    List<Vector3> points = new List<Vector3>();
    List<float> pointTimes = new List<float>();

    public bool Pause {
        get { return pause; }
        set { pause = value; }
    }

    public void StartEmit() {
        points.Clear();
        pointTimes.Clear();
        trailTime = 0f;
        isEmitting = true;
    }

    void LateUpdate() {
        if(!isEmitting || pause) {
            return;
        }

        trailTime += Time.deltaTime;
        points.Add((emitPoint != null ? emitPoint : transform).position);
        pointTimes.Add(trailTime);

        while(pointTimes.Count > 0 && trailTime - pointTimes[0] > lifeTime) {
            points.RemoveAt(0);
            pointTimes.RemoveAt(0);
        }
    }
}
