/*
 * Starts full-screen playback of a fixed movie file when the scene begins, using a coroutine that
 * then waits for two end-of-frame points.
 */
using UnityEngine;
using System.Collections;

public class TestPlayVideo : MonoBehaviour {

	private string movPath = "test3.mp4";

	// Use this for initialization
	void Start () {
		StartCoroutine(PlayStreamingVideo(movPath));
	}

	//ストリーミング再生
	IEnumerator PlayStreamingVideo (string url)
	{
		Handheld.PlayFullScreenMovie(url, Color.black, FullScreenMovieControlMode.Full, FullScreenMovieScalingMode.AspectFill);
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
	}
}
