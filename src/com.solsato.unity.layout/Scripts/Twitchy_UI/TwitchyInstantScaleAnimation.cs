/*
 * Pulses AnimatedGO's scale between a start scale and an enlarged target using tweens from
 * TweenBridge, each half of a pulse taking half of intervalTime. Setting AnimationProcessIndex
 * starts a tween: 1 grows to the target and 2 shrinks back. Each tween's completion calls
 * ReportNextAnimation, which picks the next index from animationState. Animate alternates 1 and 2
 * without end, AtAnimationStart and AtAnimationEnd stop after a full grow and shrink, and
 * AtAnimationMiddle stops at the enlarged size. ReportState and Run cancel running tweens and pick
 * the first step for the new state.
 */
using System.Collections;
using UnityEngine;

namespace Twitchy.UI
{
    public class TwitchyInstantScaleAnimation : TwitchyAnimationActor
    {
        /// <summary>
        /// Fraction added per axis; an increase of (0.2, 0.2, 0.2) on a start scale of (1, 1, 1)
        /// gives a target of (1.2, 1.2, 1.2).
        /// </summary>
        [SerializeField] protected Vector3 targetRatioIncrease;
        protected Vector3 targetScale;
        protected Vector3 startScale;

        /// <summary>
        /// The setter starts the matching tween even when the index does not change; index 0 starts
        /// none.
        /// </summary>
        public int AnimationProcessIndex { get { return animationProcessIndex; } set { animationProcessIndex = value; ReportAnimationProcess(); } }

        /// <summary>
        /// Handles to the last grow and shrink tweens, kept so a state change can cancel them.
        /// </summary>
        protected Tweener beginInterval;
        protected Tweener halfInterval;

        protected void HalfInterval()
        {
            // Shrinks back to the start scale over half the interval, so a full grow and shrink
            // takes intervalTime.
            halfInterval = TweenBridge.scale(AnimatedGO, startScale, intervalTime / 2);
            halfInterval.AddOnCompleteCallback(ReportNextAnimation);
        }

        protected void BeginInterval()
        {
            beginInterval = TweenBridge.scale(AnimatedGO, targetScale, intervalTime / 2);
            beginInterval.AddOnCompleteCallback(ReportNextAnimation);
        }

        protected void ReportAnimationProcess()
        {
            // Only 1 and 2 start a tween; any other index leaves the scale where it is.
            switch (AnimationProcessIndex)
            {
                case 1:
                    BeginInterval();
                    break;
                case 2:
                    HalfInterval();
                    break;
            }
        }

        protected void ReportNextAnimation()
        {
            // Runs when a tween finishes, so the chain of tweens continues until a state stops it.
            switch (animationState)
            {
                case AnimationStates.Rest:
                    // Index 0 starts no tween, so the chain stops here.
                    AnimationProcessIndex = 0;

                    if (beginInterval != null) // one of the tween's callbacks will be called, so cancel it
                        beginInterval.cancel();
                    if (halfInterval != null)
                        halfInterval.cancel();
                    break;
                case AnimationStates.Animate:
                    switch (AnimationProcessIndex)
                    {
                        case 0:
                            AnimationProcessIndex = 1;
                            break;

                        case 1:
                            AnimationProcessIndex = 2;
                            break;

                        // After a shrink the cycle grows again, so Animate pulses until the state
                        // changes.
                        case 2:
                            AnimationProcessIndex = 1;
                            break;

                        default:
                            AnimationProcessIndex = 0;
                            break;
                    }
                    break;

                case AnimationStates.AtAnimationStart:
                    switch (AnimationProcessIndex)
                    {
                        case 0:
                            AnimationProcessIndex = 1;
                            break;

                        case 1:
                            AnimationProcessIndex = 2;
                            break;

                        // Switching to Rest starts no tween, so the object stays at the start
                        // scale where the shrink left it.
                        case 2:
                            animationState = AnimationStates.Rest;
                            break;

                        default:
                            AnimationProcessIndex = 0;
                            break;
                    }
                    break;
                case AnimationStates.AtAnimationEnd:
                    switch (AnimationProcessIndex)
                    {
                        case 0:
                            AnimationProcessIndex = 1;
                            break;

                        case 1:
                            AnimationProcessIndex = 2;
                            break;

                        case 2:
                            animationState = AnimationStates.Rest;
                            break;

                        default:
                            AnimationProcessIndex = 0;
                            break;
                    }
                    break;

                case AnimationStates.AtAnimationMiddle:
                    switch (AnimationProcessIndex)
                    {
                        case 0:
                            AnimationProcessIndex = 1;
                            break;

                        // Stops after the grow, leaving the object at the enlarged scale.
                        case 1:
                            animationState = AnimationStates.Rest;
                            break;

                        case 2:
                            AnimationProcessIndex = 1;
                            break;

                        default:
                            AnimationProcessIndex = 0;
                            break;
                    }
                    break;
            }
        }

        protected override void ReportState()
        {
            // The current state is copied into animationState so that ReportNextAnimation steers
            // the tween chain by it.
            animationState = stateAry[CurrentStateIndex];

            switch (animationState)
            {
                case AnimationStates.Rest:
                    if (beginInterval != null) // one of the tween's callbacks will be called, so cancel it
                        beginInterval.cancel();
                    if (halfInterval != null)
                        halfInterval.cancel();

                    AnimationProcessIndex = 0;
                    break;
                case AnimationStates.Animate:
                    if (beginInterval != null) // one of the tween's callbacks will be called, so cancel it
                        beginInterval.cancel();
                    if (halfInterval != null)
                        halfInterval.cancel();

                    // From 0 or 1 the cycle restarts with a grow; from 2 it continues with a
                    // shrink.
                    switch (AnimationProcessIndex)
                    {
                        case 0:
                            AnimationProcessIndex = 1;
                            break;
                        case 1:
                            AnimationProcessIndex = 1;
                            break;
                        default:
                            AnimationProcessIndex = 2;
                            break;
                    }
                    break;
                case AnimationStates.AtAnimationStart:
                    if (beginInterval != null) // one of the tween's callbacks will be called, so cancel it
                        beginInterval.cancel();
                    if (halfInterval != null)
                        halfInterval.cancel();

                    // Writing the field rather than the property starts no tween; the scale is set
                    // directly, and index 2 means a later Animate resumes with a shrink.
                    animationProcessIndex = 2;
                    gameObject.transform.localScale = startScale;
                    break;

                case AnimationStates.AtAnimationEnd:
                    if (beginInterval != null) // one of the tween's callbacks will be called, so cancel it
                        beginInterval.cancel();
                    if (halfInterval != null)
                        halfInterval.cancel();

                    animationProcessIndex = 2;
                    gameObject.transform.localScale = targetScale;
                    break;
                case AnimationStates.AtAnimationMiddle:
                    if (beginInterval != null)
                        beginInterval.cancel();
                    if (halfInterval != null)
                        halfInterval.cancel();

                    // Starts a grow, which for AtAnimationMiddle is the last tween.
                    AnimationProcessIndex = 1;
                    break;
            }
        }

        protected override IEnumerator Run(Delegate.VoidDelegate _callback)
        {
            // Unlike ReportState, Run sets AtAnimationStart and AtAnimationEnd through the
            // property, so they begin with a shrink tween instead of jumping straight to a scale.
            animationState = stateAry[RequestedStateIndex];

            switch (animationState)
            {
                case AnimationStates.Rest:
                    if (beginInterval != null) // one of the tween's callbacks will be called, so cancel it
                        beginInterval.cancel();
                    if (halfInterval != null)
                        halfInterval.cancel();

                    AnimationProcessIndex = 0;
                    break;
                case AnimationStates.Animate:
                    if (beginInterval != null) // one of the tween's callbacks will be called, so cancel it
                        beginInterval.cancel();
                    if (halfInterval != null)
                        halfInterval.cancel();

                    switch (AnimationProcessIndex)
                    {
                        case 0:
                            AnimationProcessIndex = 1;
                            break;
                        case 1:
                            AnimationProcessIndex = 1;
                            break;
                        default:
                            AnimationProcessIndex = 2;
                            break;
                    }
                    break;
                case AnimationStates.AtAnimationStart:
                    if (beginInterval != null) // one of the tween's callbacks will be called, so cancel it
                        beginInterval.cancel();
                    if (halfInterval != null)
                        halfInterval.cancel();

                    AnimationProcessIndex = 2;
                    break;
                case AnimationStates.AtAnimationEnd:
                    if (beginInterval != null) // one of the tween's callbacks will be called, so cancel it
                        beginInterval.cancel();
                    if (halfInterval != null)
                        halfInterval.cancel();

                    AnimationProcessIndex = 2;
                    break;
                case AnimationStates.AtAnimationMiddle:
                    if (beginInterval != null) // one of the tween's callbacks will be called, so cancel it
                        beginInterval.cancel();
                    if (halfInterval != null)
                        halfInterval.cancel();

                    AnimationProcessIndex = 1;
                    break;
            }

            // The tweens carry the animation, so the coroutine only waits one frame.
            yield return null;
        }

        void Awake()
        {
            // The start scale is taken once here, so scale changes made later outside the tweens
            // do not move the pulse's range.
            startScale = gameObject.transform.localScale;
            targetScale = new Vector3(
                startScale.x + startScale.x * targetRatioIncrease.x,
                startScale.y + startScale.y * targetRatioIncrease.y,
                startScale.z + startScale.z * targetRatioIncrease.z);

            if (!isStartInstant) // immediate animation on awake
                return;

            // Starts a grow and sets Animate, so the pulse repeats from the first frame.
            AnimationProcessIndex = 1;
            animationState = AnimationStates.Animate;
        }
    }
}
