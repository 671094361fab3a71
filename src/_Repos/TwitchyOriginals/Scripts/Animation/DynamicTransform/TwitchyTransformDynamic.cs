/*
 * Animates a list of GameObjects between numbered states, where each state can move, rotate and
 * scale them. Per-state settings are kept in parallel serialized lists indexed by state number,
 * and per-item start and target values in lists indexed by item position. Set and
 * ReportRunAnimation record the items' current transforms as start values. ReportCurrentFrame
 * blends from those start values toward the requested state's targets along that state's curve.
 * ReportState resolves the targets for the current state and, for most animation modes, poses the
 * items at a fixed point of the animation.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Twitchy.Animation
{
    public class TwitchyTransformDynamic : TwitchyDynamic
    {
        /// <summary>
        /// State index used at startup: Awake makes it both the current and the requested state,
        /// and SetDefaultStateAsCurrent writes into its slot of the target lists.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        protected int defaultState = 0;
        /// <summary>
        /// Index into items of the object whose local transform SetDefaultStateAsCurrent copies, so
        /// it must be below items.Count.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        protected int defaultItemIdx = 0;

        /// <summary>
        /// The per-state lists from here down are indexed by state number, so each needs an entry
        /// for every state that can be requested or become current.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        protected List<bool> isStateMoveAnim = new List<bool>();
        [HideInInspector]
        [SerializeField]
        protected List<bool> isStateMoveLocal = new List<bool>();
        [HideInInspector]
        [SerializeField]
        protected List<bool> isStateMoveByDelta = new List<bool>();
        /// <summary>
        /// Offset added to an item's start position when the state moves by delta; otherwise
        /// stateTargetPos is the absolute target shared by all items.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        protected List<Vector3> stateTargetPosDeltas = new List<Vector3>();
        [HideInInspector]
        [SerializeField]
        protected List<Vector3> stateTargetPos = new List<Vector3>();

        [HideInInspector]
        [SerializeField]
        protected List<bool> isStateRotAnim = new List<bool>();
        [HideInInspector]
        [SerializeField]
        protected List<bool> isStateRotLocal = new List<bool>();
        /// <summary>
        /// Euler angles in degrees; every item rotates toward the same value, read in local or
        /// world space according to isStateRotLocal.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        protected List<Vector3> stateTargetRots = new List<Vector3>();

        [HideInInspector]
        [SerializeField]
        protected List<bool> isStateScaleAnim = new List<bool>();
        [HideInInspector]
        [SerializeField]
        protected List<Vector3> stateTargetScales = new List<Vector3>();

        /// <summary>
        /// The per-item lists below must stay the same length as this one, because the loops index
        /// them with the same i.
        /// </summary>
        [SerializeField]
        protected List<GameObject> items = new List<GameObject>();

        /// <summary>
        /// Start values for each item, filled by Set and refreshed by ReportRunAnimation, in the
        /// space chosen by the state's local flags; scale is always local.
        /// </summary>
        protected List<Vector3> startPoss;
        protected List<Vector3> startRots;
        protected List<Vector3> startScales;

        /// <summary>
        /// Resolved target position for each item; with delta movement each item gets its own
        /// target, otherwise every entry is the same absolute point.
        /// </summary>
        protected List<Vector3> targetPoss = new List<Vector3>();

        #region ACCESSOR
        public List<bool> IsStateMoveAnim
        {
            get
            {
                return isStateMoveAnim;
            }
        }

        public List<bool> IsStateMoveLocal
        {
            get
            {
                return isStateMoveLocal;
            }
        }

        public List<bool> IsStateMoveByDelta
        {
            get
            {
                return isStateMoveByDelta;
            }
        }

        public List<Vector3> StateTargetPosDeltas
        {
            get
            {
                return stateTargetPosDeltas;
            }
        }

        public List<Vector3> StateTargetPos
        {
            get
            {
                return stateTargetPos;
            }
        }

        public List<bool> IsStateRotAnim
        {
            get
            {
                return isStateRotAnim;
            }
        }

        public List<bool> IsStateRotLocal
        {
            get
            {
                return isStateRotLocal;
            }
        }

        public List<Vector3> StateTargetRots
        {
            get
            {
                return stateTargetRots;
            }
        }

        public List<bool> IsStateScaleAnim
        {
            get
            {
                return isStateScaleAnim;
            }
        }

        public List<Vector3> StateTargetScales
        {
            get
            {
                return stateTargetScales;
            }
        }

        public int DefaultState
        {
            get
            {
                return defaultState;
            }

            set
            {
                defaultState = value;
            }
        }

        public int DefaultItemIdx
        {
            get
            {
                return defaultItemIdx;
            }

            set
            {
                defaultItemIdx = value;
            }
        }

        public List<GameObject> Items
        {
            get
            {
                return items;
            }
        }
        #endregion

        #region REPORT METHODS
        /// <summary>
        /// A negative requested index means no state is pending, so the method returns before the
        /// base call. Otherwise the curve value for the ratio is the blend weight. Example: with a
        /// linear curve at ratio 0.5, start (0,0,0) and target (2,0,0), the item lands at (1,0,0).
        /// </summary>
        protected override void ReportCurrentFrame(float _completionRatio)
        {
            if(RequestedStateIndex < 0)
            {
                return;
            }

            for (int i=0; i<Items.Count; i++)
            {
                if (IsStateMoveAnim[RequestedStateIndex])
                {
                    if (IsStateMoveLocal[RequestedStateIndex])
                    {
                        Items[i].transform.localPosition = Vector3.Lerp(startPoss[i]
                            , targetPoss[i]
                            , AnimCurves[RequestedStateIndex].Evaluate(_completionRatio));
                    }
                    else
                    {
                        Items[i].transform.position = Vector3.Lerp(startPoss[i]
                            , targetPoss[i]
                            , AnimCurves[RequestedStateIndex].Evaluate(_completionRatio));
                    }
                }
                if (IsStateRotAnim[RequestedStateIndex])
                {
                    if (IsStateRotLocal[RequestedStateIndex])
                    {
                        // Euler angles are blended one component at a time, so going from 350 to
                        // 10 degrees passes through 180 instead of taking the 20-degree path.
                        Items[i].transform.localEulerAngles = Vector3.Lerp(startRots[i]
                            , stateTargetRots[RequestedStateIndex]
                            , AnimCurves[RequestedStateIndex].Evaluate(_completionRatio));
                    }
                    else
                    {
                        Items[i].transform.eulerAngles = Vector3.Lerp(startRots[i]
                            , stateTargetRots[RequestedStateIndex]
                            , AnimCurves[RequestedStateIndex].Evaluate(_completionRatio));
                    }
                }
                if (IsStateScaleAnim[RequestedStateIndex])
                {
                    Items[i].transform.localScale = Vector3.Lerp(startScales[i]
                        , stateTargetScales[RequestedStateIndex]
                        , AnimCurves[RequestedStateIndex].Evaluate(_completionRatio));
                }
            }

            base.ReportCurrentFrame(_completionRatio);
        }
        /// <summary>
        /// Rebuilds each item's target position for the current state using the start positions
        /// recorded earlier. It then copies the current index into the requested one, so the frame
        /// methods read the current state's settings.
        /// </summary>
        protected override void ReportState()
        {
            ReportSet();

            for (int i = 0; i < Items.Count; i++)
            {
                if (isStateMoveByDelta[currentStateIndex])
                {
                    targetPoss[i] = startPoss[i] + stateTargetPosDeltas[CurrentStateIndex];
                }
                else
                {
                    targetPoss[i] = stateTargetPos[CurrentStateIndex];
                }
            }
            requestedStateIndex = currentStateIndex;

            TwitchyAnimation.AnimationStates animState
                = AnimStates[CurrentStateIndex];

            // Animate leaves the items where they are; each fixed-pose mode passes its ratio
            // straight to a frame method, so 0.5 applies the curve's value at the midpoint.
            if (animState == TwitchyAnimation.AnimationStates.Animate)
            {
                
            }
            else if (animState == TwitchyAnimation.AnimationStates.AtAnimationStart)
            {
                ReportCurrentFrame(0.0f);
            }
            else if (animState == TwitchyAnimation.AnimationStates.AtAnimationMiddle)
            {
                ReportCurrentFrame(0.5f);
            }
            else if (animState == TwitchyAnimation.AnimationStates.AtAnimationEnd)
            {
                ReportCurrentFrame(1.0f);
            }
            else if (animState == TwitchyAnimation.AnimationStates.AtReverseAnimationStart)
            {
                ReportCurrentReverseFrame(0.0f);
            }
            else if (animState == TwitchyAnimation.AnimationStates.AtReverseAnimationMiddle)
            {
                ReportCurrentReverseFrame(0.5f);
            }
            else if (animState == TwitchyAnimation.AnimationStates.AtReverseAnimationEnd)
            {
                ReportCurrentReverseFrame(1.0f);
            }
            else if (animState == TwitchyAnimation.AnimationStates.ReverseAnimate)
            {
                // This branch assigns through the property rather than the field.
                RequestedStateIndex = CurrentStateIndex;
            }
        }
        /// <summary>
        /// Records each item's transform at the moment the animation is launched, so the blend
        /// starts from where the item actually is, not from where Set last saw it. Example: start
        /// (1,2,0) with delta (0,1,0) gives target (1,3,0). The start values are read in the same
        /// space that ReportCurrentFrame later writes.
        /// </summary>
        protected override void ReportRunAnimation(Delegate.VoidDelegate _callback
            , bool _isUseSmoothFPS)
        {
            ReportSet();
            for (int i=0; i < Items.Count; i++)
            {
                // A null entry keeps its previous start and target values and is skipped.
                if(Items[i] == null)
                {
                    continue;
                }

                // Positions and targets are recaptured only for states that move; rotation and
                // scale are recaptured only when their own flags are set.
                if (isStateMoveAnim[RequestedStateIndex])
                {
                    if (isStateMoveLocal[RequestedStateIndex])
                    {
                        startPoss[i] = Items[i].transform.localPosition;
                    }
                    else
                    {
                        startPoss[i] = Items[i].transform.position;
                    }
                    if (isStateMoveByDelta[RequestedStateIndex])
                    {
                        targetPoss[i] = startPoss[i] + stateTargetPosDeltas[RequestedStateIndex];
                    }
                    else
                    {
                        targetPoss[i] = stateTargetPos[RequestedStateIndex];
                    }
                }
                if (isStateRotAnim[RequestedStateIndex])
                {
                    if (isStateRotLocal[RequestedStateIndex])
                    {
                        startRots[i] = Items[i].transform.localRotation.eulerAngles;
                    }
                    else
                    {
                        startRots[i] = Items[i].transform.rotation.eulerAngles;
                    }
                }
                if (isStateScaleAnim[RequestedStateIndex])
                {
                    startScales[i] = Items[i].transform.localScale;
                }
            }
            base.ReportRunAnimation(_callback, _isUseSmoothFPS);
        }
        #endregion
        #region MONO BEHAVIOUR OVERRIDE
        /// <summary>
        /// With auto-set on, the default item's current pose becomes the default state's target.
        /// With instant start on, the state after the default is requested, but only if it exists.
        /// Example: defaultState 0 and stateNum 3 request state 1, while stateNum 1 requests
        /// nothing.
        /// </summary>
        protected void Start()
        {
            if (isAutoSet)
            {
                SetDefaultStateAsCurrent();
            }

            if (!isStartInstant)
            {
                return;
            }
            if(stateNum > (defaultState + 1))
            {
                RequestedStateIndex = defaultState + 1;
            }            
        }
        #endregion
        /// <summary>
        /// Creates new start lists holding one entry per item and appends one target per item,
        /// using the current state's local and delta flags. The later index-based writes in
        /// ReportRunAnimation and ReportState depend on these entries already existing.
        /// </summary>
        protected override void Set()
        {
            startPoss = new List<Vector3>();
            startRots = new List<Vector3>();
            startScales = new List<Vector3>();

            for (int i=0; i<Items.Count; i++)
            {
                if (IsStateMoveLocal[CurrentStateIndex])
                {
                    startPoss.Add(Items[i].transform.localPosition);
                    if (IsStateMoveByDelta[CurrentStateIndex])
                    {
                        targetPoss.Add(Items[i].transform.localPosition + StateTargetPosDeltas[CurrentStateIndex]);
                    }
                    else
                    {
                        targetPoss.Add(StateTargetPos[CurrentStateIndex]);
                    }
                }
                else
                {
                    startPoss.Add(Items[i].transform.position);
                    if (IsStateMoveByDelta[CurrentStateIndex])
                    {
                        targetPoss.Add(Items[i].transform.position + StateTargetPosDeltas[CurrentStateIndex]);
                    }
                    else
                    {
                        targetPoss.Add(StateTargetPos[CurrentStateIndex]);
                    }
                }
                if (IsStateRotLocal[CurrentStateIndex])
                {
                    startRots.Add(Items[i].transform.localRotation.eulerAngles);
                }
                else
                {
                    startRots.Add(Items[i].transform.rotation.eulerAngles);
                }
                // Scale is always captured in local space, because ReportCurrentFrame writes only
                // localScale.
                startScales.Add(Items[i].transform.localScale);
            }
            base.Set();
        }
        /// <summary>
        /// Runs before Start, so the current and requested indices already point at the default
        /// state when Start or SetDefaultStateAsCurrent read it.
        /// </summary>
        protected void Awake()
        {     
            currentStateIndex = defaultState;
            requestedStateIndex = defaultState;
        }
        #region STATE UTILITY METHODS
        /// <summary>
        /// Copies local position, local Euler angles and local scale regardless of the state's
        /// local flags. It needs defaultItemIdx inside items and defaultState inside the three
        /// target lists.
        /// </summary>
        public void SetDefaultStateAsCurrent()
        {
            stateTargetPos[defaultState] = items[defaultItemIdx].transform.localPosition;
            stateTargetRots[defaultState] = items[defaultItemIdx].transform.localEulerAngles;
            stateTargetScales[defaultState] = items[defaultItemIdx].transform.localScale;
        }
        #endregion
    }
}
