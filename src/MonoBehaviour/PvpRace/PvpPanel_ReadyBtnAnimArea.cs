/*
 * Cycles a light animation through states 1 to 5, holding each for lightChangeTime seconds. After
 * state 5 it pauses for lightPauseTime and restarts at 1, for as long as the object's coroutine
 * keeps running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PvpPanel_ReadyBtnAnimArea : MonoBehaviour {
	[SerializeField]
	protected	Twitchy.TwitchyAnimationController		animController;
	[SerializeField]
	protected	float									lightChangeTime	= 1;
	[SerializeField]
	protected	float									lightPauseTime	= 1;
//method run****************************************************
	void Start()
	{
		StartCoroutine(iUpdate());
	}

//method iterative**************************************************
	protected IEnumerator iUpdate()	{
		var lightState = 1;
		animController.CurrentStateIndex = lightState;
		while (true)
		{
			var timePassed = 0.0f;
			while (timePassed < lightChangeTime)
			{
				yield return null;
				timePassed += Time.deltaTime;				
			}

			++lightState;
			// After state 5's wait, state 5 stays visible through the pause, and only then is
			// state 1 set.
			if (lightState > 5) {
				timePassed = 0.0f;
				while (timePassed < lightPauseTime) {
					yield return null;
					timePassed	+=	Time.deltaTime;					
				}
				lightState = 1;
			}
			animController.CurrentStateIndex = lightState;
			yield return null;
			
		}
	}
}
