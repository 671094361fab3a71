/*
 * Turns a pointer position into a 0 to 1 angle around a circle and reports whether it lies in the
 * ring between an inner and an outer radius, both measured from two RectTransforms in Set.
 */
using UnityEngine;
using UnityEngine.UI;

using Twitchy;

public class TwitchyCircularSlider : TwitchyObject
{
    protected Vector3[] circleSquareCorners;
    protected Vector2 circleCenter;
    protected float upperRadius;
    protected float lowerRadius;

    [SerializeField]
    protected RectTransform circleSquare;
    [SerializeField]
    protected RectTransform internalCircleSquare;

    public void CalculateValue(Vector2 _pos, out bool _isWithinValidArea, out float _value){
        ReportSet ();

        _isWithinValidArea = false;
        _value = 0.5f;

        Vector2 diff = _pos - circleCenter;
        if (diff.sqrMagnitude < lowerRadius * lowerRadius) {
            _isWithinValidArea = false;
        }
        else if (diff.sqrMagnitude > upperRadius * upperRadius) {
            _isWithinValidArea = false;
        } 
        else {
            _isWithinValidArea = true;
        }

        // The angle from the +y direction is 0 to 180; left-half points map to 360 minus it, so
        // (1,0) gives 0.25, (0,-1) gives 0.5 and (-1,0) gives 0.75.
        float angle = Vector3.Angle(Vector3.forward,new Vector3(diff.x,0,diff.y));
        if(diff.x < 0){
            angle = 360 - angle;
        }
        _value = angle / 360f;

    }

    protected override void Set(){
        circleSquareCorners = new Vector3[4];
        circleSquare.GetLocalCorners (circleSquareCorners);
        // Index 2 of GetLocalCorners is the top-right corner, so its y less the square's local y
        // serves as the radius.
        upperRadius = circleSquareCorners [2].y - circleSquare.transform.localPosition.y;

        Vector3[] lowerCorners = new Vector3[4];
        internalCircleSquare.GetLocalCorners (lowerCorners);
        lowerRadius = lowerCorners [2].y - circleSquare.transform.localPosition.y;

        base.Set ();
    }

	protected void Start(){
		if(isAutoSet) {ReportSet();}
	}
}
