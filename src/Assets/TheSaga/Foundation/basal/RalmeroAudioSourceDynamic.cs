/*
 * Plays the AudioClip listed for a state. A state request plays the clip at RequestedStateIndex,
 * and ReportState plays the clip at CurrentStateIndex. Null entries play nothing, and the list
 * needs an entry for every index used.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class RalmeroAudioSourceDynamic : Ralmero.RalmeroAnimation 
{

	[SerializeField]
	protected AudioSource audioSource;
	[SerializeField]
    protected List<AudioClip> stateAudioClip = new List<AudioClip>();
    public List<AudioClip> StateAudioClip
    {
        get { return stateAudioClip; }
    }

	protected override void ReportRunAnimation (Delegate.VoidDelegate _callback, bool _isUseSmoothFPS)
	{
		base.ReportRunAnimation (_callback, _isUseSmoothFPS);
		// Run starts directly here, without the frame-helper wait.
		StartCoroutine (Run (_callback));
	}

	protected override IEnumerator Run (Delegate.VoidDelegate _callback)
	{
        if (StateAudioClip[RequestedStateIndex] != null)
		{
            audioSource.clip = StateAudioClip[RequestedStateIndex];
			audioSource.Play ();
		}
		yield return null;
	}

	protected override void ReportState ()
	{
        if (StateAudioClip[CurrentStateIndex] != null)
		{
            audioSource.clip = StateAudioClip[CurrentStateIndex];
			audioSource.Play ();
		}
	}

}
