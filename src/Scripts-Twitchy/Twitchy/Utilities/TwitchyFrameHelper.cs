/*
 * Delays a callback until the frame rate looks high enough. AcceptRun starts a coroutine that
 * waits one frame, then checks up to a given number of frames for 1/deltaTime at or above a
 * target, calling back on the first that passes or after the last try. With isEnabled off the
 * callback runs at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace Twitchy.Utility{

	public class TwitchyFrameHelper : TwitchyObject {
		protected static TwitchyFrameHelper instance = null;
		public static TwitchyFrameHelper Instance{
			get{ return instance; }
		}

		[SerializeField]
		protected bool isEnabled = true;	

		[SerializeField]
		protected float smoothFPS = 15f;	

		[SerializeField]
		protected int frameTriesNum = 5;	

		private void OnEnable () {			
			// The first instance enabled becomes the shared one; later ones never replace it and
			// disabling doesn't clear it.
			if (instance == null) instance = this;
		}

		protected IEnumerator FPSWait(float _aboveFPS, int _frameTriesNum, Twitchy.Delegate.VoidDelegate _callee) {							
			yield return null;							
			for (int i = 0; i < _frameTriesNum; ++i) {									
				// E.g. a 0.05 s frame gives 20 fps, which passes a target of 15.
				if(1f / Time.deltaTime >= _aboveFPS) {
					_callee();
					yield break;										
				}					
				yield return null;
			}
			// Reached after every try fell below target, so a low frame rate delays the callback
			// but doesn't drop it.
			_callee ();
		}


		public void AcceptRun(float _aboveFPS, int _frameTriesNum, Twitchy.Delegate.VoidDelegate _callee){
			if (isEnabled) StartCoroutine (FPSWait(_aboveFPS, _frameTriesNum, _callee));
			else _callee ();
		}

		public void AcceptRun(Twitchy.Delegate.VoidDelegate _callee){
			AcceptRun (smoothFPS, frameTriesNum, _callee);
		}

		private void Start () {

		}	


		private void Update() {
			
		}

	}

}
