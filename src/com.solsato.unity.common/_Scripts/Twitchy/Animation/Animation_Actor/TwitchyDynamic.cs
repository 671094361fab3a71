/*
 * Abstract base for animations whose per-state settings sit in parallel lists indexed by state
 * index: an interval time, an AnimationCurve and an AnimationStates value for each state.
 * ReportRunAnimation picks the direction from the requested state and starts the Run coroutine,
 * either at once or through TwitchyFrameHelper. Run reports completion ratios through
 * ReportCurrentFrame, which subclasses override and which by default goes to
 * onCurrentFrameReported. A run ends early once a newer request changes requestedStateIndex.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Twitchy
{
    public abstract class TwitchyDynamic : TwitchyAnimation 
    {
        [HideInInspector] [SerializeField] protected int stateNum;
        public int StateNum { get { return stateNum; } set { stateNum = value; } }

        /// <summary>
        /// Receives each completion ratio from 0 to 1, already mirrored for reverse runs.
        /// </summary>
        public Action<float> onCurrentFrameReported;

        /// <summary>
        /// intervalTimes, animCurves and animStates each need an entry for every state index that
        /// can be requested.
        /// </summary>
        [HideInInspector] [SerializeField] protected List<float> intervalTimes = new List<float>();
        public List<float> IntervalTimes { get { return intervalTimes; } }

        [HideInInspector] [SerializeField] protected List<AnimationCurve> animCurves = new List<AnimationCurve>();
        public List<AnimationCurve> AnimCurves { get { return animCurves; } }

        [HideInInspector] [SerializeField] protected List<AnimationStates> animStates = new List<AnimationStates>();
        public List<AnimationStates> AnimStates { get { return animStates; } }

        protected override void ReportState()
        {
            requestedStateIndex = currentStateIndex;
        }

        protected virtual void ReportCurrentFrame(float _completionRatio)
        {
            if (onCurrentFrameReported != null)
                onCurrentFrameReported(_completionRatio);
        }
        
        protected virtual void ReportCurrentReverseFrame(float _completionRatio)
        {
            ReportCurrentFrame(1 - _completionRatio);
        }

        protected override IEnumerator Run(Delegate.VoidDelegate _callback)
        {
            bool isCallbackReported = false;
            // Looping states become current and call back at once, so callers are not held until
            // the loop stops; other states call back when their pass ends.
            if (animStates[RequestedStateIndex] == AnimationStates.Animate ||
                animStates[RequestedStateIndex] == AnimationStates.ReverseAnimate)
            {
                currentStateIndex = requestedStateIndex;
                Delegate.SafeCall(_callback);
                isCallbackReported = true;
            }

            // Direction and requested index are captured so that a later request can be told apart
            // from the one this coroutine is running.
            bool isThreadAnimReversed = isAnimReversed;
            int threadRequestedStateIdx = requestedStateIndex;
            do
            {
                float intervalTimesPassed = 0f;

                while (intervalTimesPassed < intervalTimes[threadRequestedStateIdx])
                {
                    if (requestedStateIndex != threadRequestedStateIdx) // process has been interupted
                    {
                        // Looping states leave the last frame as it was; one-shot states are first
                        // finished at their end frame.
                        if (animStates[threadRequestedStateIdx] != AnimationStates.Animate &&
                            animStates[threadRequestedStateIdx] != AnimationStates.ReverseAnimate) // has not reported current frame
                        {
                            if (isThreadAnimReversed)
                                ReportCurrentReverseFrame(1f);
                            else
                                ReportCurrentFrame(1f);
                        }

                        if (!isCallbackReported)
                            Delegate.SafeCall(_callback);
                        yield break;
                    }

                    // Until an interruption, RequestedStateIndex equals the captured index, so the
                    // ratio uses the same interval as the loop bound.
                    if (isThreadAnimReversed)
                        ReportCurrentReverseFrame(intervalTimesPassed / intervalTimes[RequestedStateIndex]);
                    else
                        ReportCurrentFrame(intervalTimesPassed / intervalTimes[RequestedStateIndex]);

                    yield return null;

                    intervalTimesPassed += Time.deltaTime;
                }

                // Only one-shot states snap to their end frame; a looping pass starts over from
                // ratio 0 instead.
                if (animStates[threadRequestedStateIdx] != AnimationStates.Animate &&
                    animStates[threadRequestedStateIdx] != AnimationStates.ReverseAnimate) // has not reported current frame
                {
                    if (isThreadAnimReversed)
                        ReportCurrentReverseFrame(1f);
                    else
                        ReportCurrentFrame(1f);
                }
            }
            while (animStates[RequestedStateIndex] == AnimationStates.Animate);

            // The deferred callback runs one frame after the final state is made current.
            currentStateIndex = requestedStateIndex;
            yield return null;
            if (!isCallbackReported)
                Delegate.SafeCall(_callback);
        }

        protected override void ReportRunAnimation(Delegate.VoidDelegate _callback, bool _isUseSmoothFPS)
        {
            if (this == null) // unity editor prepared to exit
                return;
            // A coroutine cannot be started on an inactive GameObject, so nothing is run.
            if (!this.gameObject.activeInHierarchy)
                return;

            base.ReportRunAnimation(_callback, _isUseSmoothFPS);

            bool isUseSmoothFPS = _isUseSmoothFPS;
            // All three reverse states and ReverseAnimate run backwards; every other state runs
            // forwards.
            if (animStates[RequestedStateIndex] == AnimationStates.ReverseAnimate ||
                animStates[RequestedStateIndex] == AnimationStates.AtReverseAnimationStart ||
                animStates[RequestedStateIndex] == AnimationStates.AtReverseAnimationMiddle ||
                animStates[RequestedStateIndex] == AnimationStates.AtReverseAnimationEnd)
            {
                isAnimReversed = true;
            }
            else
                isAnimReversed = false;

            if (isUseSmoothFPS) // For events that take longer than one frame time, facilitate the frame counter
            {
                // The run may start later, so the delegate checks again that the object still
                // exists and is active.
                Utility.TwitchyFrameHelper.Instance.AcceptRun(
                    delegate() { 
                        {
                            if (this == null) // unity editor prepared to exit
                                return;
                            if (!this.gameObject.activeInHierarchy)
                                return;

                            StartCoroutine(Run(_callback));    
                        }
                    });
            }
            else
                StartCoroutine(Run(_callback));
        }

        protected void Awake()
        {
            // Sets up on Awake only when isAutoSet is on.
            if (isAutoSet)
                ReportSet();
        }
    }
}
