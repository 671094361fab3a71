/*
 * A component form of the same repeating timer: AcceptStartRun stores the interval and callback
 * and starts the coroutine on this component, which hands the GameObject to the callback each
 * interval until AcceptToStop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace Twitchy.TimeCollection{
	public class Timer : MonoBehaviour{
		private float startTime;
		private float intervalTime;
		private Delegate.GameObjectDelegate callback;
		/// <summary>
		/// Never reset to false, so after a stop a later AcceptStartRun's coroutine exits on its
		/// first frame.
		/// </summary>
		private volatile bool isRequestedToStop;
		private float lastAlertTime;
		public Timer(){
		}

		protected IEnumerator Running()
		{
			for (float time = 0; ; time += Time.deltaTime)
			{
				if (isRequestedToStop) {
					break;
				}
				if (lastAlertTime + intervalTime <= Time.time) {
					lastAlertTime = Time.time;
					if (callback != null) callback (this.gameObject);										
				}
				yield return null;
			}
		}

		public void AcceptStartRun(float _intervalTime, Delegate.GameObjectDelegate _callback){
			startTime = Time.time;			
			intervalTime = _intervalTime;
			lastAlertTime = startTime;
			callback = _callback;
			// The coroutine also ends if the GameObject is deactivated or this component is
			// destroyed.
			StartCoroutine (Running ());
		}

		public void AcceptToStop(){			
			isRequestedToStop = true;
		}
	}
}
