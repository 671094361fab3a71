/*
 * A repeating timer run as a coroutine by its owner: Running must be passed to StartCoroutine,
 * then it calls back with the ticket about every intervalTime seconds of game time until
 * AcceptToStop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace Twitchy.TimeCollection{
	public class TimeTicket{
		private float startTime;
		private float intervalTime;
		private volatile bool isRequestedToStop;
		private float lastAlertTime;
		private Delegate.SystemObjectDelegate callback;
		public TimeTicket(float _intervalTime, Delegate.SystemObjectDelegate _callback){
			startTime = Time.time;
			intervalTime = _intervalTime;
			// The first interval counts from construction, not from when Running starts.
			lastAlertTime = startTime;
			callback = _callback;
		}

		public IEnumerator Running()
		{
			for (float time = 0; ; time += Time.deltaTime)
			{
				if (isRequestedToStop) {
					break;
				}
				// Checked once per frame, so the callback fires on the first frame at or past the
				// deadline and the next interval counts from that frame; a zero or negative
				// interval fires every frame.
				if (lastAlertTime + intervalTime <= Time.time) {
					lastAlertTime = Time.time;
					if (callback != null) callback (this);										
				}
				yield return null;
			}
		}

		public void AcceptToStop(){
			isRequestedToStop = true;
		}
	}
}
