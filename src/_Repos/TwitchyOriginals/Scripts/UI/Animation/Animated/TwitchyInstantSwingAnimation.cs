using UnityEngine;

namespace Twitchy.UI
{
    public class TwitchyInstantSwingAnimation : TwitchyAnimationActor
    {
        [SerializeField]
        protected Vector3 targetDelta;

        /// <summary>
        /// World position captured by Set; both legs and the immediate snaps are measured from it.
        /// </summary>
        protected Vector3 startPos;

        [SerializeField]
        protected bool isUsingCustomAnimationPath = false;

        protected AnimationCurve customAnimationPath;

        protected Tweener beginInterval;
        protected Tweener halfInterval;

        #region ACCESSOR
        public bool IsUsingCustomAnimationPath
        {
            get
            {
                return isUsingCustomAnimationPath;
            }
        }

        public AnimationCurve CustomAnimationPath
        {
            get
            {
                return customAnimationPath;
            }

            set
            {
                customAnimationPath = value;
            }
        }

        /// <summary>
        /// The setter starts the tween for the new leg at once, so assigning 1 or 2 moves the
        /// object; assigning 0 stops the chain without starting a tween.
        /// </summary>
        public int AnimationProcessIndex
        {
            get
            {
                return animationProcessIndex;
            }

            set
            {
                animationProcessIndex = value;
                ReportAnimationProcess();
            }
        }
        #endregion



        #region REPORT METHODS
        #region ANIMATION
        private void HalfInterval()
        {
            halfInterval = TweenBridge.move(animatedGO
                , startPos, intervalTime / 2.0f);

            halfInterval.AddOnCompleteCallback(ReportNextAnimation);
        }
        private void BeginInterval()
        {
            beginInterval = TweenBridge.move(animatedGO
                , targetDelta + startPos, intervalTime / 2.0f);

            beginInterval.AddOnCompleteCallback(ReportNextAnimation);
        }
        #endregion

        protected void ReportAnimationProcess()
        {
            if (AnimationProcessIndex == 1)
            {
                BeginInterval();
            }
            else if (AnimationProcessIndex == 2)
            {
                HalfInterval();
            }
        }
        /// <summary>
        /// Chooses the next leg after one finishes. After leg 1 (at the offset), AtAnimationMiddle
        /// stops there; any other state goes back with leg 2. After leg 2 (back at the start),
        /// AtAnimationStart or AtAnimationEnd stops; any other state, such as Animate, goes out
        /// again, so Animate swings until the state changes. A None state returns before any leg is
        /// chosen, which ends the chain.
        /// </summary>
        protected void ReportNextAnimation()
        {
            if(animationState == TwitchyAnimation.AnimationStates.None)
            {
                return;
            }

            if (AnimationProcessIndex == 1)
            {
                if (stateAry[CurrentStateIndex] == TwitchyAnimation.AnimationStates.AtAnimationMiddle)
                {
                    AnimationProcessIndex = 0;
                }
                else
                {
                    AnimationProcessIndex = 2;
                }
            }
            else if (AnimationProcessIndex == 2)
            {
                if (
                    stateAry[CurrentStateIndex] == TwitchyAnimation.AnimationStates.AtAnimationEnd
                    || stateAry[CurrentStateIndex] == TwitchyAnimation.AnimationStates.AtAnimationStart
                    )
                {
                    AnimationProcessIndex = 0;
                }
                else
                {
                    AnimationProcessIndex = 1;
                }
            }
        }

        /// <summary>
        /// AtAnimationMiddle begins with the outward leg, so it comes to rest at the offset.
        /// AtAnimationStart and AtAnimationEnd begin with the return leg, so they come to rest at
        /// the start position.
        /// </summary>
        protected override void ReportState()
        {
            animationState = stateAry[CurrentStateIndex];
            if (beginInterval != null) // one of the tween's callbacks will be called, so cancel it
            {
                beginInterval.cancel();
            }
            if (halfInterval != null)
            {
                halfInterval.cancel();
            }
            if (animationState == TwitchyAnimation.AnimationStates.Animate)
            {
                AnimationProcessIndex = 1;
            }
            else if (animationState == TwitchyAnimation.AnimationStates.AtAnimationMiddle)
            {
                AnimationProcessIndex = 1;
            }
            else if (animationState == TwitchyAnimation.AnimationStates.AtAnimationStart)
            {
                AnimationProcessIndex = 2;
            }
            else if (animationState == TwitchyAnimation.AnimationStates.AtAnimationEnd)
            {
                AnimationProcessIndex = 2;
            }
            else if (animationState == TwitchyAnimation.AnimationStates.None)
            {
                if(beginInterval != null)
                {
                    beginInterval.cancel();
                }
                if (halfInterval != null)
                {
                    halfInterval.cancel();
                }
            }
        }
        #endregion

        #region TWITCHY ANIMATION OVERRIDE
        /// <summary>
        /// Only yields once; the movement is driven by the tweens that the leg setter starts.
        /// </summary>
        protected override System.Collections.IEnumerator Run(Delegate.VoidDelegate _callback)
        {
            yield return null;
        }
        protected override void Set()
        {
            startPos = animatedGO.transform.position;
        }
        #endregion

        #region MONO BEHAVIOUR OVERRIDE
        /// <summary>
        /// Start position is recorded before anything else, so the first leg has a reference point.
        /// An instant start then launches the outward leg and marks the state as Animate.
        /// </summary>
        private void Start()
        {
            if (!isSet)
            {
                Set();
            }

            if (!isStartInstant)
            {
                return;
            }
            AnimationProcessIndex = 1;
            animationState = TwitchyAnimation.AnimationStates.Animate;
        }
        #endregion

        #region ACCEPT METHODS
        /// <summary>
        /// Writes the field directly, so no tween starts. The object is placed where the given leg
        /// begins: 1 snaps to the start position and 2 snaps to the offset. Any other value leaves
        /// the position unchanged.
        /// </summary>
        public void AccecptImmediateAnimationState(int _animationState)
        {
            animationProcessIndex = _animationState;
            if (animationProcessIndex == 1)
            {
                AnimatedGO.transform.position = startPos;
            }
            else if (animationProcessIndex == 2)
            {
                AnimatedGO.transform.position = startPos + targetDelta;
            }
        }
        #endregion
    }
}
