/*
 * Lays cars out in a straight row, keeps one camera point per car, and moves a target camera
 * object between those points. CreateCarList spawns cars at multiples of carPosOffset and adds a
 * camera point for each. It then adds an extra point before the first car and after the last, so
 * moving past either end still has a destination. Move and FreeMove shift the camera during a
 * drag. The select methods tween it to a car and report the final index through onListMoveEnd, and
 * the dragging flag keeps these tweens from overlapping.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

public class CarSelectList : MonoBehaviour {
    public Action<int> onListMoveEnd;
    
    /// <summary>
    /// Step between neighbouring cars; each car is placed at minus its index times this offset.
    /// </summary>
    public Vector3 carPosOffset = new Vector3(126, 0, 80);
    public Vector3 camPosOffset = Vector3.zero;
    public Vector3 camRotateOffset = Vector3.zero;
    public float dragValueToNext = 50;

    private List<ModelCarUIInterface> carList;
    /// <summary>
    /// Per-car camera points plus one extra point at each end, so the count is the car count plus 2
    /// and car i's point sits at position i + 1.
    /// </summary>
    private List<Transform> cameraPointList;
    public List<ModelCarUIInterface> Cars {
        get {
            return carList;
        }
    }
    private Transform cacheTransform;
    /// <summary>
    /// World-space direction from car 0's camera point toward where car 1's camera point would sit;
    /// FreeMove moves along it.
    /// </summary>
    protected Vector3 cameraPointsCommonLineUnitVector;
    public Vector3 CameraPointsCommonLineUnitVector {
        get {
            return cameraPointsCommonLineUnitVector;
        }
    }
    /// <summary>
    /// Distance from the extra point before the first car to car 0's camera point, which is one
    /// carPosOffset step in local space.
    /// </summary>
    protected float distanceBetweenCamPoints;
    public float DistanceBetweenCamPoints {
        get {
            return distanceBetweenCamPoints;
        }
    }
    /// <summary>
    /// the number of cars in car list
    /// </summary>
    public int Length {
        get {
            if (carList != null) {
                return carList.Count;
            }
            return 0;
        }
    }
    public Transform CacheTransform {
        get {
            return cacheTransform;
        }
    }
    /// <summary>
    /// True while a select tween runs; all three tweening select methods return early while it is
    /// set.
    /// </summary>
    private bool dragging;
    private int selectedCarIdx;
    public int SelectedCarIdx {
        get {
            return selectedCarIdx;
        }
    }

    public GameObject targetCamObject;
    private Vector3 pos;

    protected void SetCarsPos() {
        for (int i = 0; i < carList.Count; i++) {
            carList[i].transform.localPosition = GetCarPosition(i);
        }
    }

    void Awake() {
        cacheTransform = transform;
    }

    public void CreateCarListWithCameraPoint(int numOfCar, ModelCarUIInterface carPrefab, Vector3 pos, Vector3 rotate) {
        SetCameraOffset(pos, rotate);
        CreateCarList(numOfCar, carPrefab);
    }

    public void SetCameraOffset(Vector3 pos, Vector3 rotate) {
        camPosOffset = pos;
        camRotateOffset = rotate;
    }

    /// <summary>
    /// Creates a new car list with given number of cars and prefab
    /// </summary>
    /// <param name="numOfCar">Number of cars.</param>
    public void CreateCarList(int numOfCar, ModelCarUIInterface carPrefab) {
        // first destroy previous car list
        if (carList != null) {
            // Removing from the front until the lists are empty destroys every old car and camera
            // point, including the previous call's extra end points.
            while (carList.Count > 0) {
                Destroy(carList[0].gameObject);
                carList.RemoveAt(0);
            }
        }
        if (cameraPointList != null) {
            while (cameraPointList.Count > 0) {
                Destroy(cameraPointList[0].gameObject);
                cameraPointList.RemoveAt(0);
            }
        }
        cameraPointList = new List<Transform>();

        // create new car list
        carList = new List<ModelCarUIInterface>();
        for (int i = 0; i < numOfCar; ++i) {
            // Each car is parented to this object and placed in local space. Its camera point
            // takes the car's local position plus camPosOffset and its rotation plus
            // camRotateOffset.
            ModelCarUIInterface car = UnityEngine.Object.Instantiate(carPrefab);
            car.transform.parent = cacheTransform;
            car.transform.localPosition = GetCarPosition(i);

            carList.Add(car);

            Transform cameraPoint = new GameObject("Car" + i.ToString("00") + "CamPoint").transform;
            cameraPoint.parent = cacheTransform;
            cameraPoint.localPosition = car.transform.localPosition + camPosOffset;
            cameraPoint.eulerAngles = car.transform.eulerAngles + camRotateOffset;
            cameraPointList.Add(cameraPoint);
        }

        // Determine the Camera points line
        GameObject carDummy = GameObject.Instantiate<GameObject>(carPrefab.gameObject);
        // A temporary car and point are placed at index 1 only to read the world position a second
        // camera point would have. This works even when just one car exists, and both are
        // destroyed afterwards.
        carDummy.transform.parent = cacheTransform;
        carDummy.transform.localPosition = GetCarPosition(1);

        Transform carDummyPoint = new GameObject("DummyCar").transform;
        carDummyPoint.parent = cacheTransform;
        carDummyPoint.localPosition = carDummy.transform.localPosition + camPosOffset;
        carDummyPoint.eulerAngles = carDummy.transform.eulerAngles + camRotateOffset;

        Vector3 dummyCamPosition = carDummyPoint.position;
        cameraPointsCommonLineUnitVector = (dummyCamPosition - cameraPointList[0].position).normalized;

        Destroy(carDummy);
        Destroy(carDummyPoint.gameObject);

        // Create First Dummy Point
        Transform firstDummyCarPoint = new GameObject("CarPrevCamPoint").transform;
        // The end points get only a position, no rotation. With the default offset (126, 0, 80),
        // the point before the first car sits at (126, 0, 80) + camPosOffset; for 3 cars, the
        // point after the last sits at (-378, 0, -240) + camPosOffset.
        firstDummyCarPoint.parent = cacheTransform;
        firstDummyCarPoint.localPosition = GetCarPosition(-1) + camPosOffset;
        cameraPointList.Insert(0, firstDummyCarPoint);

        Transform lastDummyCarPoint = new GameObject("CarNextCamPoint").transform;
        lastDummyCarPoint.parent = cacheTransform;
        lastDummyCarPoint.localPosition = GetCarPosition(carList.Count) + camPosOffset;
        cameraPointList.Add(lastDummyCarPoint);

        distanceBetweenCamPoints = (cameraPointList[0].position - cameraPointList[1].position).magnitude;
    }

    /// <summary>
    /// Gets the camera point transform.
    /// </summary>
    /// <returns>The camera point.</returns>
    /// <param name="idx">Index.</param>
    public Transform GetCameraPoint(int idx) {
        // when over index, assume that count of focusing point is len+1            
        if (idx > cameraPointList.Count - 1) {
            // Car index idx maps to list position idx + 1. With 3 cars the list has 5 points: idx
            // 0 gives position 1, idx -1 gives the extra first point, and idx 3 gives position 4,
            // the extra last point. Any idx below 0 returns the first point.
            return cameraPointList[cameraPointList.Count - 1];
        } else if (idx < 0) {
            return cameraPointList[0];
        }
        return cameraPointList[idx + 1];
    }

    /// <summary>
    /// Gets the car position.
    /// </summary>
    /// <returns>The car position.</returns>
    /// <param name="idx">Index.</param>
    public Vector3 GetCarPosition(int idx) {
        // With carPosOffset (126, 0, 80), idx 2 gives (-252, 0, -160) and idx -1 gives (126, 0,
        // 80).
        Vector3 pos1 = Vector3.zero;
        pos1.x = idx * -carPosOffset.x;
        pos1.y = idx * -carPosOffset.y;
        pos1.z = idx * -carPosOffset.z;
        return pos1;
    }

    /// <summary>
    /// move the target object with the range of fraction.
    /// positive means after, negative means before.
    /// </summary>
    /// <param name="fraction">Fraction.</param>
    public void Move(float fraction) {
        // A positive fraction targets the next point, and zero or negative targets the previous
        // one. The absolute value is the most distance covered in this call, and MoveTowards stops
        // at the point, so the camera never passes it. selectedCarIdx is not changed.
        Transform trans = targetCamObject.transform;
        if (fraction > 0) {
            Transform target = GetCameraPoint(selectedCarIdx + 1);
            trans.position = Vector3.MoveTowards(trans.position, target.position, Mathf.Abs(fraction));
        } else {
            Transform target = GetCameraPoint(selectedCarIdx - 1);
            trans.position = Vector3.MoveTowards(trans.position, target.position, Mathf.Abs(fraction));
        }
    }

    /// <summary>
    /// Free Moves the target object as like Move function
    /// but it doesn't have any destination point
    /// </summary>
    /// <param name="_speed"> Distance of the movement</param>
    public void FreeMove(float _speed) {
        // No clamp is applied, so repeated calls can carry the camera past the first or last point
        // along the common line.
        Transform trans = targetCamObject.transform;
        trans.position += cameraPointsCommonLineUnitVector * _speed;
    }

    /// <summary>
    /// focus the car with the given index directly
    /// </summary>
    /// <param name="value">Value.</param>
    public void SelectCar(int value) {
        // when index is out of length, do nothing

        if (value < 0 || value >= Length) return;

        // Jumps straight to the point without a tween; onListMoveEnd is not raised and dragging is
        // not touched.
        selectedCarIdx = value;

        Transform trans = targetCamObject.transform;
        Transform target = GetCameraPoint(selectedCarIdx);
        trans.position = target.position;
        trans.eulerAngles = target.eulerAngles;
    }

    public void SelectNextCar() {
        if (dragging) return;
        selectedCarIdx++;
        // Clamped at the last car: with 3 cars at index 2, the index stays 2, yet the camera still
        // tweens back to that car and onListMoveEnd still fires.
        if (selectedCarIdx >= Length) {
            selectedCarIdx = Length - 1;
        }
        Transform target = GetCameraPoint(selectedCarIdx);

        // The move and rotate tweens both take 0.1. dragging is cleared, and the end is reported,
        // from the rotate tween's completion.
        dragging = true;
        TweenBridge.move(targetCamObject, target.position, 0.1f);
        TweenBridge.rotate(targetCamObject, target.eulerAngles, 0.1f)
        .setOnComplete(() => {
            dragging = false;
            MoveListEnd();
        });
    }

    public void SelectPrevCar() {
        if (dragging) return;
        selectedCarIdx--;
        // Clamped at 0, in the same way SelectNextCar clamps at the last car.
        if (selectedCarIdx < 0) {
            selectedCarIdx = 0;
        }
        Transform target = GetCameraPoint(selectedCarIdx);

        dragging = true;
        TweenBridge.move(targetCamObject, target.position, 0.1f);
        TweenBridge.rotate(targetCamObject, target.eulerAngles, 0.1f)
        .setOnComplete(() => {
            dragging = false;
            MoveListEnd();
        });
    }

    public void SelectCurrentCar() {
        // Tweens back to the current car's point, with the same guard and end report as the other
        // select methods.
        if (dragging) return;
        Transform target = GetCameraPoint(selectedCarIdx);

        dragging = true;
        TweenBridge.move(targetCamObject, target.position, 0.1f);
        TweenBridge.rotate(targetCamObject, target.eulerAngles, 0.1f)
        .setOnComplete(() => {
            dragging = false;
            MoveListEnd();
        });
    }

    private void MoveListEnd() {
        if (onListMoveEnd != null) {
            onListMoveEnd(selectedCarIdx);
        }
    }

    #region ===event handlings===
    public void AcceptResetCarListCarsPos() {
        SetCarsPos();
    }
    #endregion
}
