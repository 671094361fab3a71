/*
 * Plays the UIAnimationBox components under this object in sequenceGroup order. Boxes in one group
 * start back to back, and the next group starts only when the last box of the current group
 * reports completion. The list is collected from children on Start, and again lazily in Reset or
 * PlaySequenceAnimation if it is empty. The caller's callback runs after the final box finishes,
 * optionally delayed through TweenBridge.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class SequenceAnimationBox : MonoBehaviour
{
	[SerializeField] List<UIAnimationBox> animationBoxList = new List<UIAnimationBox>();
	/// <summary>
	/// Position in animationBoxList that the recursive SequenceAnimation advances;
	/// PlaySequenceAnimation resets it to 0.
	/// </summary>
	int currentIdx = 0;
    /// <summary>
    /// Delay passed to TweenBridge.delayedCall before the final callback; at 0 the callback is
    /// handed straight to the last box.
    /// </summary>
    [SerializeField] private float callbackDelay;
    public float CallbackDelay {
        get { return callbackDelay; }
        set { callbackDelay = value; }
    }
	// Use this for initialization
	void Start ()
	{
		// Get All Anim components from children and add to AnimationBoxList
        GetUIAnimationBoxs();
	}

    /// <summary>
    /// Includes inactive children. OrderBy is stable, so boxes with equal groups keep their
    /// hierarchy order. If none are found, the existing list is left as it was.
    /// </summary>
    void GetUIAnimationBoxs()
    {
        var allAnimationBoxList = new List<UIAnimationBox>();
        UIAnimationBox[] fetchResult = this.gameObject.GetComponentsInChildren<UIAnimationBox>(true);
        if (fetchResult.Length > 0)
        {
            allAnimationBoxList.AddRange(fetchResult);
        }
        else
        {
            return;
        }

        animationBoxList = allAnimationBoxList.OrderBy(item => item.sequenceGroup).ToList<UIAnimationBox>();;

    }

    /// <summary>
    /// Collects boxes once more if the list is empty, and resets nothing when there are still none.
    /// </summary>
    public void Reset()
    {
        if (animationBoxList.Count == 0)
        {
            GetUIAnimationBoxs();
            if (animationBoxList.Count == 0)
            {
                return;
            }
        }

        for (int i = 0; i < animationBoxList.Count; i++)
        {
            animationBoxList[i].Reset();
        }
    }

	/// <summary>
	/// With no boxes at all the callback is invoked at once, so a caller waiting on it still
	/// continues.
	/// </summary>
	public void PlaySequenceAnimation (Action callback, bool reverse = false)
	{
		currentIdx = 0;
        if (animationBoxList.Count == 0)
        {
            //===============================================
            // Add for continue while no attach animationbox
            //===============================================
            GetUIAnimationBoxs();
            if (animationBoxList.Count == 0)
            {
				if(callback != null)
				{
					callback();
				}
                return;
            }
        }

		SequenceAnimation(callback, reverse);
	}

	// Helper function
	void SequenceAnimation (Action callback, bool reverse = false)
	{
		// Groups [0,0,1] play like this: box 0 starts and the index moves on at once, box 1 starts
		// with a completion callback, and box 2 starts only after box 1 finishes.
		if (currentIdx < animationBoxList.Count) {
			if (currentIdx < animationBoxList.Count - 1) {
				//Get Current of sequenceGroup
				if (animationBoxList [currentIdx].sequenceGroup != animationBoxList [currentIdx + 1].sequenceGroup) {
					animationBoxList [currentIdx].StartAnimation (()=> {
						currentIdx += 1;
						SequenceAnimation (callback, reverse);
					}, reverse);
				} else {
					animationBoxList [currentIdx].StartAnimation (null, reverse);
					currentIdx += 1;
					SequenceAnimation (callback, reverse);
				}
			} else {
                // The last box carries the caller's callback, either directly or wrapped in the
                // delay.
                if (callbackDelay != 0)
                {
                    animationBoxList[currentIdx].StartAnimation(() => {
                            TweenBridge.delayedCall(callbackDelay, callback);
                    }, reverse);
                }
                else
                {
                    animationBoxList[currentIdx].StartAnimation(callback, reverse);
                }
			}
		}
	}
}
