/*
 * Converts points into ratios of a RectTransform's extent, in world or local space. Corner ratios
 * run from 0 at the bottom-left to 1 at the top-right. Pivot ratios are 1 at the pivot and fall to
 * 0 at either edge on each axis. World methods read corners fresh on each call, while the local
 * pivot and corner methods use LocalCorners, captured once and then reused.
 */
using UnityEngine;

public class RatioSensor2D : MonoBehaviour
{
    // ----- PUBLIC METHOD AREA S -----
    public Vector2 RetrievePivotWorldDistanceRatio(Vector3 _objectPos)
    {
        Vector3[] corners = new Vector3[4];
        // Unity fills the corners bottom-left, top-left, top-right, bottom-right, so indices 0 and
        // 2 are opposite corners.
        rectTransform.GetWorldCorners(corners);
        Vector3 bottomLeft = corners[0];
        Vector3 topRight = corners[2];

        Vector2 movementDist = new Vector2();
        Vector2 movementRatio = new Vector2();
        // Example with bottom 0, pivot 5 and top 10: y 7.5 gives 1 - 2.5/5 = 0.5, y 2.5 gives
        // 2.5/5 = 0.5, and y 5 gives 1.
        if (_objectPos.y >= rectTransform.position.y)
        {
            movementDist.y = _objectPos.y - rectTransform.position.y;
            // A pivot lying on the top edge makes this a float division by zero, which yields
            // infinity or NaN rather than an exception.
            movementRatio.y = movementDist.y / (topRight.y - rectTransform.position.y);
            movementRatio.y = 1 - movementRatio.y;
        }
        else
        {
            movementDist.y = _objectPos.y - bottomLeft.y;
            movementRatio.y = movementDist.y / (rectTransform.position.y - bottomLeft.y);
        }

        if (_objectPos.x >= rectTransform.position.x)
        {
            movementDist.x = _objectPos.x - rectTransform.position.x;
            movementRatio.x = movementDist.x / (topRight.x - rectTransform.position.x);
            movementRatio.x = 1 - movementRatio.x;
        }
        else
        {
            movementDist.x = _objectPos.x - bottomLeft.x;
            movementRatio.x = movementDist.x / (rectTransform.position.x - bottomLeft.x);
        }

        return movementRatio;
    }

    public Vector2 RetrieveCornerWorldDistanceRatio(Vector2 _objectPos)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        Vector3 bottomLeft = corners[0];
        Vector3 topRight = corners[2];

        Vector2 outerWidthHeight = new Vector2(topRight.x - bottomLeft.x, topRight.y - bottomLeft.y);
        Vector2 innerWidthHeight = new Vector2(_objectPos.x - bottomLeft.x, _objectPos.y - bottomLeft.y);
        // Points outside the rect give values below 0 or above 1. Example: corners (0,0) and
        // (10,4) with point (5,1) give (0.5, 0.25).
        Vector2 movementRatio = new Vector2(innerWidthHeight.x / outerWidthHeight.x, innerWidthHeight.y / outerWidthHeight.y);
        return movementRatio;
    }

    public float RetrieveHeightWorldDistanceRatio(float _y)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        _y -= corners[0].y;
        // Height is taken from the top-left corner, while the width method uses the top-right; the
        // results match because both corners share the rect's edges.
        return _y / (corners[1].y - corners[0].y);
    }

    public float RetrieveWidthWorldDistanceRatio(float _x)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        _x -= corners[0].x;
        return _x / (corners[2].x - corners[0].x);
    }

    public Vector2 RetrievePivotLocalDistanceRatio(Vector3 _localPos)
    {
        // Cached corners: a rect resized after the first access still yields its old size here.
        Vector3[] corners = LocalCorners;
        Vector3 bottomLeft = corners[0];
        Vector3 topRight = corners[2];

        // Local corners are relative to the pivot, which sits at the local origin, so the pivot is
        // taken as zero.
        Vector3 pivot = Vector3.zero;

        Vector2 movementDist = new Vector2();
        Vector2 movementRatio = new Vector2();
        if (_localPos.y >= pivot.y)
        {
            movementDist.y = _localPos.y - pivot.y;
            movementRatio.y = movementDist.y / (topRight.y - pivot.y);
            movementRatio.y = 1 - movementRatio.y;
        }
        else
        {
            movementDist.y = _localPos.y - bottomLeft.y;
            movementRatio.y = movementDist.y / (pivot.y - bottomLeft.y);
        }

        if (_localPos.x >= pivot.x)
        {
            movementDist.x = _localPos.x - pivot.x;
            movementRatio.x = movementDist.x / (topRight.x - pivot.x);
            movementRatio.x = 1 - movementRatio.x;
        }
        else
        {
            movementDist.x = _localPos.x - bottomLeft.x;
            movementRatio.x = movementDist.x / (pivot.x - bottomLeft.x);
        }
        return movementRatio;
    }

    public Vector2 RetrieveCornerLocalDistanceRatio(Vector2 _localPos)
    {
        Vector3[] corners = LocalCorners;
        Vector3 bottomLeft = corners[0];
        Vector3 topRight = corners[2];
        Vector2 outerWidthHeight = new Vector2(topRight.x - bottomLeft.x, topRight.y - bottomLeft.y);
        Vector2 innerWidthHeight = new Vector2(_localPos.x - bottomLeft.x, _localPos.y - bottomLeft.y);
        Vector2 movementRatio = new Vector2(innerWidthHeight.x / outerWidthHeight.x, innerWidthHeight.y / outerWidthHeight.y);
        return movementRatio;
    }

    public float RetrieveHeightLocalDistanceRatio(float _y)
    {
        Vector3[] corners = new Vector3[4];
        // Unlike the local pivot and corner methods, this one reads the local corners fresh on
        // each call.
        rectTransform.GetLocalCorners(corners);

        _y -= corners[0].y;
        return _y / (corners[1].y - corners[0].y);
    }

    public float RetrieveWidthLocalDistanceRatio(float _x)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetLocalCorners(corners);

        _x -= corners[0].x;
        return _x / (corners[2].x - corners[0].x);
    }
    // ----- PUBLIC METHOD AREA E -----
    // ----- PUBLIC ACCESSOR AREA S -----
    public Vector3[] WorldCorners { get { if (worldCorners == null) { worldCorners = new Vector3[4]; rectTransform.GetWorldCorners(worldCorners); } return worldCorners; } }
    public Vector3[] LocalCorners { get { if (localCorners == null) { localCorners = new Vector3[4]; rectTransform.GetLocalCorners(localCorners); } return localCorners; } }

    public Vector3 BottomLeftWorldCorner { get { return WorldCorners[0]; } }
    public Vector3 TopRightWorldCorner { get { return WorldCorners[2]; } }
    public Vector3 BottomLeftLocalCorner { get { return LocalCorners[0]; } }
    public Vector3 TopRightLocalCorner { get { return LocalCorners[2]; } }
    // ----- PUBLIC ACCESSOR AREA E -----

    // ----- PROTECTED FIELD AREA S -----
    [SerializeField] protected RectTransform rectTransform;
    protected Vector3[] worldCorners;
    protected Vector3[] localCorners;
    // ----- PROTECTED FIELD AREA E -----
}
