/*
 * Animates AnimatedGO's position, scale and rotation together, from values captured by Set toward
 * offset, scaled and rotated targets, with one AnimationCurve shaping all three.
 * ReportCurrentAnimationFrame applies a completion ratio to each enabled channel, and the reverse
 * variant passes it 1 minus the ratio. Both ReportState's fixed poses and the Run coroutine's
 * frame-by-frame passes go through these two methods. Run repeats its pass while the requested
 * state is Animate, and OnDisable clears both state indices.
 */
using UnityEngine;
using System.Collections;

namespace Twitchy.Animation
{
    public class TwitchyCustomLinearAnimation : TwitchyAnimationActor
    {
        [SerializeField] protected Vector3 targetPosDelta;
        public Vector3 TargetPosDelta { get { return targetPosDelta; } set { targetPosDelta = value; } }

        [SerializeField] protected Vector3 targetRotDelta;

        protected Vector3 targetPos;
        protected Vector3 startPos;

        protected Vector3 targetScale;
        protected Vector3 startScale;

        protected Quaternion targetRot;
        protected Quaternion startRot;

        [SerializeField] protected AnimationCurve customAnimationPath;
        public AnimationCurve CustomAnimationPath { get { return customAnimationPath; } set { customAnimationPath = value; } }

        [SerializeField] protected bool isMoveAnim = true;

        [SerializeField] protected bool isScaleAnim = true;
        /// <summary>
        /// Multiplied per axis into the start scale; a start scale of (2, 2, 2) with a ratio of
        /// (1.5, 1, 1) gives a target of (3, 2, 2).
        /// </summary>
        [SerializeField] protected Vector3 targetScaleRatio = new Vector3(1, 1, 1);

        [SerializeField] protected bool isRotAnim = true;

        protected void ReportCurrentAnimationFrame(float _completionRatio)
        {
            if (isMoveAnim)
                this.AnimatedGO.transform.localPosition = Vector3.Lerp(startPos, targetPos, CustomAnimationPath.Evaluate(_completionRatio));

            if (isScaleAnim)
                this.AnimatedGO.transform.localScale = Vector3.Lerp(startScale, targetScale, CustomAnimationPath.Evaluate(_completionRatio));

            // Rotation is skipped when no rotation delta is set. It writes the world rotation,
            // while position and scale are local.
            if (isRotAnim &&
                targetRotDelta != Vector3.zero)
                this.AnimatedGO.transform.rotation = Quaternion.Lerp(startRot, targetRot, CustomAnimationPath.Evaluate(_completionRatio));
        }

        protected void ReportCurrentReverseAnimationFrame(float _completionRatio)
        {
            // A reverse ratio of 0 therefore shows the forward end pose, and 1 shows the start
            // pose.
            ReportCurrentAnimationFrame(1f - _completionRatio);
        }

        protected override void ReportState()
        {
            if (!isSet)
                Set();

            switch (stateAry[CurrentStateIndex])
            {
                case AnimationStates.Animate:
                    break;
                case AnimationStates.AtAnimationStart:
                    ReportCurrentAnimationFrame(0f);
                    break;
                case AnimationStates.AtAnimationMiddle:
                    ReportCurrentAnimationFrame(0.5f);
                    break;
                case AnimationStates.AtAnimationEnd:
                    ReportCurrentAnimationFrame(1f);
                    break;
                case AnimationStates.AtReverseAnimationStart:
                    ReportCurrentReverseAnimationFrame(0f);
                    break;
                case AnimationStates.AtReverseAnimationMiddle:
                    ReportCurrentReverseAnimationFrame(0.5f);
                    break;
                case AnimationStates.AtReverseAnimationEnd:
                    ReportCurrentReverseAnimationFrame(1f);
                    break;
                case AnimationStates.ReverseAnimate:
                    RequestedStateIndex = CurrentStateIndex;
                    break;
            }
            // Aligns the requested index with the current one after a fixed pose is shown.
            requestedStateIndex = currentStateIndex;
        }

        protected override IEnumerator Run(Delegate.VoidDelegate _callback)
        {
            // An out-of-range request is logged and still calls back, so a caller waiting on the
            // callback is not left waiting.
            if (stateAry.Length <= RequestedStateIndex)
            {
                TwitchyDebug.Log("TwitchyCustomLinearAnimation: state " + RequestedStateIndex + " not found from stateAry of " + stateAry.Length);
                Delegate.SafeCall(_callback);
                yield break;
            }
            if (stateAry[RequestedStateIndex] == AnimationStates.Animate ||
                stateAry[RequestedStateIndex] == AnimationStates.ReverseAnimate)
            {
                currentStateIndex = RequestedStateIndex;
            }

            do
            {
                float intervalTimePassed = 0f;

                while (intervalTimePassed < intervalTime)
                {
                    // With intervalTime 0.5 and 0.1 seconds elapsed the ratio is 0.2, which the
                    // reverse path turns into 0.8.
                    if (isAnimReversed)
                        ReportCurrentReverseAnimationFrame((intervalTimePassed / intervalTime));
                    else
                        ReportCurrentAnimationFrame((intervalTimePassed / intervalTime));

                    yield return null;
                    intervalTimePassed += Time.deltaTime;
                }

                // Snaps to the exact end pose, since the last in-loop frame stops short of ratio
                // 1.
                if (isAnimReversed)
                    ReportCurrentReverseAnimationFrame(1);
                else
                    ReportCurrentAnimationFrame(1);

                ReportAfterAnimationChangersStateIndex();

                // Yields once more, so each repeated pass starts on a new frame even when
                // intervalTime is 0.
                yield return null;
            }
            while (stateAry[RequestedStateIndex] == AnimationStates.Animate);

            currentStateIndex = requestedStateIndex;
            Delegate.SafeCall(_callback);
        }

        protected override void Set()
        {
            if (isSet)
                return;

            isSet = true;

            startPos = animatedGO.transform.localPosition;
            targetPos = startPos + targetPosDelta;

            startScale = AnimatedGO.transform.localScale;
            targetScale = new Vector3(
                startScale.x * targetScaleRatio.x,
                startScale.y * targetScaleRatio.y,
                startScale.z * targetScaleRatio.z);

            startRot = AnimatedGO.transform.rotation;

            targetRot = startRot;
            // Quaternion is a struct, so adding the Euler delta changes only this local copy,
            // which then becomes the target rotation.
            targetRot.eulerAngles += targetRotDelta;
        }

        protected void OnDisable()
        {
            // Leaves no state marked current or requested once the object is disabled.
            currentStateIndex = -1;
            requestedStateIndex = -1;
        }

        void Start()
        {
            if (!isSet &&
                isAutoSet)
                Set();

            if (!isStartInstant)
                return;

            // Clears the current index before requesting state 0, so state 0 is not already the
            // current one.
            currentStateIndex = -1;
            RequestedStateIndex = 0;
        }
    }
}
