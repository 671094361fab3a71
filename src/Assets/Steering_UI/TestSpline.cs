/*
 * Collects the positions of the assigned path Transforms and hands them to Spline.GizmoDraw, so
 * the curve is drawn as editor gizmos.
 */
using UnityEngine;

public class TestSpline : MonoBehaviour {

	public Transform[] pathPoint;
	Vector3[] path;

	void Start () {

		path = new Vector3[pathPoint.Length];
		for( int i = 0; i < pathPoint.Length; i++)
		{
			path[i] = pathPoint[i].position;
		}
	}
	
	void Update () {
	
	}

	void OnDrawGizmos()
	{

		// Positions are read fresh on each draw, so edited points show at once.
		Vector3[] pathPosList = new Vector3[pathPoint.Length];
		for( int i = 0; i < pathPoint.Length; i++)
		{
			pathPosList[i] = pathPoint[i].position;
		}
		Spline.GizmoDraw(pathPosList, 10000f, EasingType.easeInSine, false, false, 20);
	}
}
