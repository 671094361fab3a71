/*
 * Base for animated state changers. Assigning RequestedStateIndex stores the index, calls
 * ReportRunAnimation, then pushes the same index to every active RalmeroAnimation in
 * NextChangerAry, so a chain starts together. The three ReportRunAnimation overloads funnel into
 * one hook that does nothing here. By default, Run waits one frame and then hands the index to
 * AfterAnimChangerAry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Ralmero
{

    public abstract class RalmeroAnimation : RalmeroChanger
    {
        public enum AnimationStates
        {
            Rest,//0
            Animate,//1
            AtAnimationStart,//2
            AtAnimationMiddle,//3
            AtAnimationEnd,//4
            ReverseAnimate,//5
            AtReverseAnimationStart,//6
            AtReverseAnimationMiddle,//7
            AtReverseAnimationEnd,//8
            None//9
        }

        [SerializeField]
        protected bool isStartInstant;

        [Tooltip("Animators that will animate after this animator has completed its animation.")]
        [SerializeField]
        protected Twitchy.TwitchyChanger[] AfterAnimChangerAry;



        /// <summary>
        /// The Accept methods write this field directly and then call the report steps themselves.
        /// </summary>
        protected int requestedStateIndex;

        public override int RequestedStateIndex
        {
            get { return requestedStateIndex; }
            set
            {
                requestedStateIndex = value;
                ReportRunAnimation();
                ReportNextChangersRequestedStateIndex();
            }
        }

        protected int animationProcessIndex;
        protected AnimationStates animationState;
        protected bool isAnimReversed;

        [Tooltip("If true, will use RalmeroFrameHelper to wait a few frames until the animation could perform smoothly. Do not set this to true if you want the animation to perform immediately.")]
        [SerializeField]
        protected bool isUseSmoothFPS = true;
        public bool IsUseSmoothFPS
        {
            get { return isUseSmoothFPS; }
        }

        /// <summary>
        /// Both short overloads fill in a null callback and the IsUseSmoothFPS field where an
        /// argument is missing.
        /// </summary>
        protected virtual void ReportRunAnimation()
        {
            ReportRunAnimation((Delegate.VoidDelegate)null, IsUseSmoothFPS);
        }

        protected virtual void ReportRunAnimation(Delegate.VoidDelegate _callback)
        {
            ReportRunAnimation(_callback, IsUseSmoothFPS);
        }

        /// <summary>
        /// Empty hook; overriding classes start the actual animation here.
        /// </summary>
        protected virtual void ReportRunAnimation(Delegate.VoidDelegate _callback, bool _isUseSmoothFPS)
        {

        }

        protected virtual void ReportNextChangersRequestedStateIndex()
        {
            for (int i = 0; i < NextChangerAry.Length; i++)
            {
                // The IsAssignableFrom test works like an is-check. Entries that are inactive or
                // not RalmeroAnimation are skipped and not set.
                if (NextChangerAry[i].gameObject.activeInHierarchy && typeof(RalmeroAnimation).IsAssignableFrom(NextChangerAry[i].GetType()))
                {
                    ((RalmeroAnimation)NextChangerAry[i]).RequestedStateIndex = RequestedStateIndex;
                }
            }
        }

        /// <summary>
        /// Unlike the next-changer pass, entries that fail the test still receive the index, but as
        /// CurrentStateIndex with no animation. An inactive RalmeroAnimation falls into that branch
        /// too.
        /// </summary>
        protected virtual void ReportAfterAnimationChangersStateIndex()
        {
            for (int i = 0; i < AfterAnimChangerAry.Length; i++)
            {

                if (AfterAnimChangerAry[i].gameObject.activeInHierarchy && typeof(RalmeroAnimation).IsAssignableFrom( AfterAnimChangerAry[i].GetType() ) )
                {
                    ((RalmeroAnimation)AfterAnimChangerAry[i]).RequestedStateIndex = RequestedStateIndex;
                }else
                {
                    AfterAnimChangerAry[i].CurrentStateIndex = RequestedStateIndex;
                }
            }
        }

        /// <summary>
        /// The default run waits one frame, then passes the index to AfterAnimChangerAry.
        /// </summary>
        protected virtual IEnumerator Run(Delegate.VoidDelegate _callback)
        {
            yield return null;
            ReportAfterAnimationChangersStateIndex();
        }

        /// <summary>
        /// Same effect as the setter, but the caller supplies the callback and the smooth-frame
        /// choice for this run.
        /// </summary>
        public virtual void AcceptSetRequestedStateIndex(int _stateIndex, Delegate.VoidDelegate _callback, bool _isUseSmoothFPS)
        {
            requestedStateIndex = _stateIndex;
            ReportRunAnimation(_callback, _isUseSmoothFPS);
            ReportNextChangersRequestedStateIndex();
        }

        /// <summary>
        /// Non-virtual; it takes the smooth-frame choice from the IsUseSmoothFPS field through the
        /// two-argument ReportRunAnimation.
        /// </summary>
        public void AcceptSetRequestedStateIndex(int _stateIndex, Delegate.VoidDelegate _callback)
        {
            requestedStateIndex = _stateIndex;
            ReportRunAnimation(_callback);
            ReportNextChangersRequestedStateIndex();
        }

        /// <summary>
        /// Stops every coroutine on this component, including any pending Run.
        /// </summary>
        public virtual void AcceptStopAllAnimation()
        {
            StopAllCoroutines();
        }
    }
}
