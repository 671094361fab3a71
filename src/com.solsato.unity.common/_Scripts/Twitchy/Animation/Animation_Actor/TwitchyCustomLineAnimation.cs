/*
 * Moves AnimatedGO's local position along the straight line from a captured start to that start
 * plus targetDelta, with the AnimationCurve mapping progress to a point on that line. Set captures
 * the start once. ReportState snaps to the curve's value at 0, 0.5 or 1 for the fixed states. The
 * Run coroutine animates frame by frame and repeats its pass as long as the requested state stays
 * Animate.
 */
using UnityEngine;
using System.Collections;

namespace Twitchy.Animation
{
    public class TwitchyCustomLineAnimation : TwitchyAnimationActor
    {
        /// <summary>
        /// Offset added to the captured start position; for a start of (0, 1, 0) and a delta of (2,
        /// 0, 0) the target is (2, 1, 0).
        /// </summary>
        [SerializeField] protected Vector3 targetDelta;

        protected Vector3 targetPos;
        protected Vector3 startPos;

        [SerializeField] protected AnimationCurve customAnimationPath;
        public AnimationCurve CustomAnimationPath { get { return customAnimationPath; } set { customAnimationPath = value; } }

        protected override void ReportState()
        {
            // Start calls Set only when isAutoSet is on, so otherwise the start position is
            // captured here on first use.
            if (!isSet)
                Set();

            switch (stateAry[CurrentStateIndex])
            {
                case AnimationStates.Animate:
                    break;
                case AnimationStates.AtAnimationStart:
                    this.AnimatedGO.transform.localPosition = Vector3.Lerp(startPos, targetPos, CustomAnimationPath.Evaluate(0f));
                    break;

                case AnimationStates.AtAnimationMiddle:
                    this.AnimatedGO.transform.localPosition = Vector3.Lerp(startPos, targetPos, CustomAnimationPath.Evaluate(0.5f));
                    break;

                case AnimationStates.AtAnimationEnd:
                    this.AnimatedGO.transform.localPosition = Vector3.Lerp(startPos, targetPos, CustomAnimationPath.Evaluate(1f));
                    break;

                case AnimationStates.AtReverseAnimationStart:
                    // Reverse states mirror the forward ones, so the reverse start shows the
                    // curve's end value and the reverse end its start value.
                    this.AnimatedGO.transform.localPosition = Vector3.Lerp(startPos, targetPos, CustomAnimationPath.Evaluate(1f));
                    break;

                case AnimationStates.AtReverseAnimationMiddle:
                    this.AnimatedGO.transform.localPosition = Vector3.Lerp(startPos, targetPos, CustomAnimationPath.Evaluate(0.5f));
                    break;

                case AnimationStates.AtReverseAnimationEnd:
                    this.AnimatedGO.transform.localPosition = Vector3.Lerp(startPos, targetPos, CustomAnimationPath.Evaluate(0f));
                    break;

                case AnimationStates.ReverseAnimate:
                    RequestedStateIndex = CurrentStateIndex;
                    break;
            }
        }

        protected override IEnumerator Run(Delegate.VoidDelegate _callback)
        {
            // Looping states become current as the run begins; any other requested state is made
            // current only after the passes end.
            if (stateAry[RequestedStateIndex] == AnimationStates.Animate ||
                stateAry[RequestedStateIndex] == AnimationStates.ReverseAnimate)
            {
                CurrentStateIndex = RequestedStateIndex;
            }

            do
            {
                float intervalTimePassed = 0f;

                // Progress is elapsed time over intervalTime; with intervalTime 2 and 0.5 seconds
                // elapsed the curve is sampled at 0.25, or at 0.75 when reversed.
                while (intervalTimePassed < intervalTime)
                {
                    float lerpRatio;
                    if (isAnimReversed)
                        lerpRatio = CustomAnimationPath.Evaluate(1f - (intervalTimePassed / intervalTime));
                    else
                        lerpRatio = CustomAnimationPath.Evaluate(intervalTimePassed / intervalTime);

                    AnimatedGO.transform.localPosition = Vector3.Lerp(startPos, targetPos, lerpRatio);

                    yield return null;
                    // Time is added after the yield, so the first frame of each pass shows the
                    // curve at 0, or at 1 when reversed.
                    intervalTimePassed += Time.deltaTime;
                }

                // The last frame inside the loop stops short of full progress, so this snaps to
                // the exact end value of the pass.
                if (isAnimReversed)
                    AnimatedGO.transform.localPosition = Vector3.Lerp(startPos, targetPos, CustomAnimationPath.Evaluate(0f));
                else
                    AnimatedGO.transform.localPosition = Vector3.Lerp(startPos, targetPos, CustomAnimationPath.Evaluate(1f));
            }
            while (stateAry[RequestedStateIndex] == AnimationStates.Animate);

            currentStateIndex = RequestedStateIndex;
            Delegate.SafeCall(_callback);
        }

        protected override void Set()
        {
            // The guard keeps the first captured start, so a later call cannot move the line to
            // wherever the object has since moved.
            if (isSet)
                return;

            isSet = true;

            startPos = animatedGO.transform.localPosition;
            targetPos = startPos + targetDelta;
        }
        
        void Start()
        {
            if (!isSet &&
                isAutoSet)
                Set();

            if (!isStartInstant)
                return;

            // Requests state 0 as soon as the component starts.
            RequestedStateIndex = 0;
        }
    }
}
