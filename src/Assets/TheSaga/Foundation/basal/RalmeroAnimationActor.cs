/*
 * Base for actors that animate a target object through a table of states indexed by state number.
 * A request for the state that is already current only calls the callback. Otherwise the table
 * entry for the requested index decides whether the run is reversed, and Run starts either now or
 * on a later frame through RalmeroFrameHelper.
 */
using System;
using UnityEngine;


namespace Ralmero
{
    public abstract class RalmeroAnimationActor : Twitchy.TwitchyAnimation
    {
        [SerializeField]
        protected GameObject animatedGO;
        /// <summary>
        /// Falls back to this component's own GameObject when none is assigned.
        /// </summary>
        public GameObject AnimatedGO
        {
            get
            {
                if (animatedGO == null)
                {
                    animatedGO = this.gameObject;
                }
                return animatedGO;
            }
        }

        [SerializeField]
        protected float intervalTime = 1.0f;
        [SerializeField]
        protected AnimationStates[] stateAry = new AnimationStates[1]{ AnimationStates.Animate};


        protected override void ReportRunAnimation(Delegate.VoidDelegate _callback, bool _isUseSmoothFPS)
        {
            base.ReportRunAnimation(_callback, _isUseSmoothFPS);

            bool isUseSmoothFPS = _isUseSmoothFPS;


            if (RequestedStateIndex == CurrentStateIndex)
            {
                Delegate.SafeCall(_callback);
                return;
            }


            if (stateAry[RequestedStateIndex] == AnimationStates.ReverseAnimate 
                || stateAry[RequestedStateIndex] == AnimationStates.AtReverseAnimationStart
                || stateAry[RequestedStateIndex] == AnimationStates.AtReverseAnimationMiddle
                || stateAry[RequestedStateIndex] == AnimationStates.AtReverseAnimationEnd
                )
            {
                isAnimReversed = true;
            }
            else
            {
                isAnimReversed = false;
            }

            if (isUseSmoothFPS)
            {
                Utility.RalmeroFrameHelper.Instance.AcceptRun(() =>
                {
                    // Unity's == returns true for a destroyed component, so a run queued before
                    // destruction is dropped.
                    if (this == null) { return; }

                    StartCoroutine(Run(_callback));
                });
            }
            else
            {
                StartCoroutine(Run(_callback));
            }

        }
    }

}
