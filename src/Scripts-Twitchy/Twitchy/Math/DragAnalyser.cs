using System.Collections.Generic;
using UnityEngine;
namespace Twitchy.Math{
	// Follows one drag, frame by frame: when it started, how many frames and how far it went,
	// and the last few frames (the sample) that tell how fast it was moving when it ended.
	public class DragAnalyser {
		protected const int DEFAULT_SAMPLE_FRAME_NUM = 5;

		protected float startTime;
		protected int frame;
		protected Vector2 totalDelta;
		protected float totalMagnitude;
		protected int sampleFrameNum;
		protected Queue<Vector2> sampleDeltas = new Queue<Vector2> ();
		protected Queue<float> sampleFrameTimes = new Queue<float> ();

		public DragAnalyser(Vector2 firstFrameDelta) : this(firstFrameDelta, DEFAULT_SAMPLE_FRAME_NUM){
		}

		public DragAnalyser(Vector2 firstFrameDelta, int _sampleFrameNum){
			startTime = Time.time;
			sampleFrameNum = Mathf.Max (1, _sampleFrameNum);
			AddFrameDelta (firstFrameDelta);
		}

		public float StartTime{
			get{ return startTime; }
		}

		// The number of frames the drag has lasted.
		public int Frame{
			get{ return frame; }
		}

		// Where the drag has got to, from where it started.
		public Vector2 TotalDelta{
			get{ return totalDelta; }
		}

		// The length of the path the drag has gone along.
		public float TotalMagnitude{
			get{ return totalMagnitude; }
		}

		public void AddFrameDelta(Vector2 delta){
			frame++;
			totalDelta += delta;
			totalMagnitude += delta.magnitude;

			sampleDeltas.Enqueue (delta);
			sampleFrameTimes.Enqueue (Time.deltaTime);
			while (sampleDeltas.Count > sampleFrameNum) {
				sampleDeltas.Dequeue ();
				sampleFrameTimes.Dequeue ();
			}
		}

		// The sum of the sample's deltas.
		public Vector2 RetrieveSampleTotalDelta(){
			Vector2 sum = Vector2.zero;
			foreach (Vector2 delta in sampleDeltas) {
				sum += delta;
			}
			return sum;
		}

		// The time the sample's frames took.
		public float RetrieveSampleTime(){
			float sum = 0f;
			foreach (float time in sampleFrameTimes) {
				sum += time;
			}
			return sum;
		}

		// The delta of one frame, on average over the sample.
		public Vector2 RetrieveAverageFrameDelta(){
			return RetrieveSampleTotalDelta () / sampleDeltas.Count;
		}
	}
}
