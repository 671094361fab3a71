/*
 * Groups TwitchyAnimations into ordered layers and moves them all to one state, layer by layer.
 * Set rebuilds the animations list and accumulativeLayerSizes into a layer grid, and every read of
 * LayeredAnimations repeats that rebuild. A state request starts ChangeRequestedState, or its
 * reversed twin, either now or through RalmeroFrameHelper. Each one walks the grid, asks every
 * active child to change state and waits timeWaitPerLayer between layers. It also counts
 * completions, so the caller's callback fires once, when every cell has reported or the timeout
 * expires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Ralmero
{

    public class RalmeroAnimationController : Twitchy.TwitchyAnimation
    {
        
        protected RalmeroList2dfier<Twitchy.TwitchyAnimation> list2dfier;
        [SerializeField]
        protected float timeWaitPerLayer = 0.1f;
        [SerializeField]
        protected bool isWillTimeOut = true;
        [Tooltip("The time that the animation controller will considered all animations has completed regardless of whether that is the case.")]
        [SerializeField]
        protected float timeOut = 5.0f;
        /// <summary>
        /// Every read rebuilds the grid, so loops that read it in their conditions rebuild it on
        /// each check.
        /// </summary>
        public RalmeroList2dfier<Twitchy.TwitchyAnimation> LayeredAnimations
        {
            get
            {
                Set();

                return list2dfier;
            }
        }



        [HideInInspector]
        [SerializeField]
        protected List<Twitchy.TwitchyAnimation> animations = new List<Twitchy.TwitchyAnimation>();
        public List<Twitchy.TwitchyAnimation> Animations
        {
            get { return animations; }
        }
        [HideInInspector]
        [SerializeField]
        protected List<int> accumulativeLayerSizes = new List<int>();
        public List<int> AccumulativeLayerSizes
        {
            get { return accumulativeLayerSizes; }
        }


        //Change the all animations states to the same as this object 
        protected override void ReportState()
        {
            // Uses the cached grid, so Set must already have run. Null and inactive cells are
            // skipped.
            for (int i = 0; i < list2dfier.LayerNum; i++)
            {
                for (int j = 0; j < list2dfier.GetCellNum(i); j++)
                {
                    if (list2dfier[i, j] != null )
                    {
                        if (list2dfier[i, j].gameObject.activeInHierarchy)
                        {
                            list2dfier[i, j].CurrentStateIndex = currentStateIndex;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The shorter overloads default to forward order with true for the smooth-frame argument.
        /// </summary>
        protected override void ReportRunAnimation()
        {
            ReportRunAnimation((Delegate.VoidDelegate)null, false, true);
        }

        protected override void ReportRunAnimation(Delegate.VoidDelegate _callback)
        {
            ReportRunAnimation(_callback, false, true);
        }
        /// <summary>
        /// Overrides the base overload whose bool is the smooth-frame flag; in this class the same
        /// slot means reversed run order.
        /// </summary>
        protected override void ReportRunAnimation(Delegate.VoidDelegate _callback, bool _isRunOrderReversed )
        {
            ReportRunAnimation(_callback, _isRunOrderReversed, true);
        }
        protected void ReportRunAnimation(Delegate.VoidDelegate _callback, bool _isRunOrderReversed, bool _isUseSmoothFPS)
        {
            // Copied now, so a new request made before a deferred start cannot change which state
            // this run targets.
            int targetStateIndex = requestedStateIndex;

            // Whether the start waits on RalmeroFrameHelper is decided by the IsUseSmoothFPS
            // field.
            if (IsUseSmoothFPS)
            {
                if (_isRunOrderReversed)
                {
                    Utility.RalmeroFrameHelper.Instance.AcceptRun(() =>
                    {
                        // Drops the run if this controller was destroyed while waiting.
                        if (this == null) { return; }

                        StartCoroutine(ChangeRequestedState_withReversedOrder(targetStateIndex, _callback));
                    });
                }
                else
                {
                    Utility.RalmeroFrameHelper.Instance.AcceptRun(() =>
                    {
                        if (this == null) { return; }

                        StartCoroutine(ChangeRequestedState(targetStateIndex, _callback));
                    });
                }
            }else
            {
                if (_isRunOrderReversed)
                {
                    StartCoroutine(ChangeRequestedState_withReversedOrder(targetStateIndex, _callback));
                }
                else
                {
                    StartCoroutine(ChangeRequestedState(targetStateIndex, _callback));
                }
            }
        }



        /// <summary>
        /// Replaces the base Run with a single-frame wait, so AfterAnimChangerAry is not reported
        /// from here.
        /// </summary>
        protected override IEnumerator Run(Delegate.VoidDelegate _callback)
        {

            yield return null;
        }
        
        /// <summary>
        /// Worked case: layers of 3 and 2 cells give a totalAnimNum of 5. If one cell is inactive,
        /// it counts as done at once, and the callback fires when the other four report back.
        /// </summary>
        protected IEnumerator ChangeRequestedState(int _requestedStateIndex, Delegate.VoidDelegate _callback)
        {
            // Shared by the timeout and completion closures, so the callback and the
            // currentStateIndex update happen at most once per run.
            bool isCallbackCalled = false;
            // Counts every cell, null or inactive ones included, because the else branch below
            // counts those as done.
            int totalAnimNum = LayeredAnimations.GetTotalCellNum();
            int completedAnimNum = 0;

            if (isWillTimeOut)
            {
                // The timeout keeps running after completion; when it expires it finds
                // isCallbackCalled set and does nothing.
                StartCoroutine(ProcessTimeOut(timeOut, () =>
                {
                    if (!isCallbackCalled)
                    {
                        isCallbackCalled = true;

                        currentStateIndex = _requestedStateIndex;

                        if (_callback != null)
                        {
                            _callback();
                        }
                    }
                }
                ));
            }

            // With no layers the callback runs at once, and this path leaves currentStateIndex
            // unchanged.
            if (list2dfier.LayerNum == 0)
            {
                if (!isCallbackCalled)
                {
                    isCallbackCalled = true;
                    if (_callback != null)
                    {
                        _callback();
                    }
                }
            }

            for (int i = 0; i < list2dfier.LayerNum; i++)
            {
                for (int j = 0; j < list2dfier.GetCellNum(i); j++)
                {
                    if (list2dfier[i, j] != null && list2dfier[i, j].gameObject.activeInHierarchy)
                    {
                        // A nested RalmeroAnimationController reads this false as forward order.
                        list2dfier[i, j].AcceptSetRequestedStateIndex(_requestedStateIndex, () =>
                        {
                            completedAnimNum++;
                            if (completedAnimNum == totalAnimNum)
                            {
                                if (!isCallbackCalled)
                                {
                                    isCallbackCalled = true;

                                    currentStateIndex = _requestedStateIndex;

                                    Delegate.SafeCall(_callback);

                                }
                            }
                        }
                            , false);
                    }
                    else
                    {
                        // Null or inactive cells count as finished immediately, which can complete
                        // the run without any waiting.
                        completedAnimNum++;
                        if (completedAnimNum == totalAnimNum)
                        {
                            if (!isCallbackCalled)
                            {
                                isCallbackCalled = true;

                                currentStateIndex = _requestedStateIndex;

                                Delegate.SafeCall(_callback);
                            }
                        }
                    }
                }
                // The <= test starting from zero means at least one frame passes, even when
                // timeWaitPerLayer is 0.
                float _timePassed = 0.0f;
                while (_timePassed <= timeWaitPerLayer)
                {
                    yield return null;
                    _timePassed += Time.deltaTime;
                }
            }
        }
        /// <summary>
        /// Time is summed from Time.deltaTime, so it follows scaled game time; 5 s at 60 fps is
        /// about 300 frames.
        /// </summary>
        protected IEnumerator ProcessTimeOut(float _timeOut, Action _callback)
        {
            float _timePassed = 0.0f;
            while (_timePassed < _timeOut)
            {
                yield return null;
                _timePassed += Time.deltaTime;
            }
            if (_callback != null)
            {
                _callback();
            }
            yield break;
        }
        /// <summary>
        /// Mirror of ChangeRequestedState that walks layers and cells from last to first.
        /// </summary>
        protected IEnumerator ChangeRequestedState_withReversedOrder(int _requestedStateIndex, Delegate.VoidDelegate _callback)
        {
            bool isCallbackCalled = false;
            int totalAnimNum = LayeredAnimations.GetTotalCellNum();
            int completedAnimNum = 0;

            if (isWillTimeOut)
            {
                StartCoroutine(ProcessTimeOut(timeOut, () =>
                    {
                        if (!isCallbackCalled)
                        {
                            isCallbackCalled = true;

                            currentStateIndex = _requestedStateIndex;

                            if (_callback != null)
                            {
                                _callback();
                            }
                        }
                    }
                ));
            }

            if (list2dfier.LayerNum == 0)
            {
                if (!isCallbackCalled)
                {
                    isCallbackCalled = true;
                    if (_callback != null)
                    {
                        _callback();
                    }
                }
            }

            for (int i = (list2dfier.LayerNum - 1); i >= 0; i--)
            {
                for (int j = (list2dfier.GetCellNum(i) - 1); j >= 0; j--)
                {
                    if (list2dfier[i, j] != null && list2dfier[i, j].gameObject.activeInHierarchy)
                    {
                        // Nested controllers are also told to run in reversed order, so the
                        // reversal reaches every depth.
                        if (list2dfier[i, j] is RalmeroAnimationController)
                        {
                            ( (RalmeroAnimationController)list2dfier[i, j] ).AcceptSetRequestedStateIndex(_requestedStateIndex, () =>
                            {
                                completedAnimNum++;
                                if (completedAnimNum == totalAnimNum)
                                {
                                    if (!isCallbackCalled)
                                    {
                                        isCallbackCalled = true;

                                        currentStateIndex = _requestedStateIndex;

                                        Delegate.SafeCall(_callback);
                                    }
                                }
                            }
                                , true, false);
                        }
                        else
                        {
                            // Other animations get the three-argument call with false.
                            list2dfier[i, j].AcceptSetRequestedStateIndex(_requestedStateIndex, () =>
                            {
                                completedAnimNum++;
                                if (completedAnimNum == totalAnimNum)
                                {
                                    if (!isCallbackCalled)
                                    {
                                        isCallbackCalled = true;

                                        currentStateIndex = _requestedStateIndex;

                                        Delegate.SafeCall(_callback);

                                    }
                                }
                            }
                                , false);
                        }
                    }
                    else
                    {
                        completedAnimNum++;
                        if (completedAnimNum == totalAnimNum)
                        {
                            if (!isCallbackCalled)
                            {
                                isCallbackCalled = true;
                                
                                currentStateIndex = _requestedStateIndex;

                                Delegate.SafeCall(_callback);
                            }
                        }
                    }
                }
                float _timePassed = 0.0f;
                while (_timePassed <= timeWaitPerLayer)
                {
                    yield return null;
                    _timePassed += Time.deltaTime;
                }
            }
        }

        protected override void Set()
        {
            // Builds a fresh grid from the serialized lists on each call.
            list2dfier = new RalmeroList2dfier<Twitchy.TwitchyAnimation>(animations, accumulativeLayerSizes);
        }

        protected void OnEnable()
        {

            ReportSet();
        }






        /// <summary>
        /// Overrides the base method whose bool is the smooth-frame flag; here it selects reversed
        /// order, and the smooth-frame argument is fixed at true.
        /// </summary>
        public override void AcceptSetRequestedStateIndex(int _stateIndex, Delegate.VoidDelegate _callback, bool _isRunOrderReversed)
        {
            AcceptSetRequestedStateIndex(_stateIndex, _callback, _isRunOrderReversed, true);
        }

        /// <summary>
        /// Unlike the base Accept methods, this does not forward the index to NextChangerAry.
        /// </summary>
        public void AcceptSetRequestedStateIndex(int _stateIndex, Delegate.VoidDelegate _callback, bool _isRunOrderReversed, bool _isUseSmoothFPS)
        {
            requestedStateIndex = _stateIndex;
            ReportRunAnimation(_callback, _isRunOrderReversed, _isUseSmoothFPS);
        }
        /// <summary>
        /// Forwards the stop to each non-null child, while this controller's own coroutines, such
        /// as a pending timeout, keep running.
        /// </summary>
        public override void AcceptStopAllAnimation()
        {
            for (int i = 0; i < LayeredAnimations.LayerNum; i++)
            {
                for (int j = 0; j < LayeredAnimations.GetCellNum(i); j++)
                {
                    if (LayeredAnimations[i, j] != null)
                    {
                        LayeredAnimations[i, j].AcceptStopAllAnimation();
                    }
                }
            }
        }

        /// <summary>
        /// Calls AcceptReset on each non-null child, whether active or not.
        /// </summary>
        public void AcceptResetAnimation()
        {
            for (int i = 0; i < LayeredAnimations.LayerNum; i++)
            {
                for (int j = 0; j < LayeredAnimations.GetCellNum(i); j++)
                {
                    if (LayeredAnimations[i, j] != null)
                    {
                        LayeredAnimations[i, j].AcceptReset();
                    }
                }
            }
        }
    }

}
