/*
 * Animates a list of GameObjects between numbered states, where each state has its own move,
 * rotate and scale settings held in parallel per-state lists. Set captures each item's current
 * transform into per-item start and target lists. ReportRunAnimation re-captures those starts and
 * computes targets for the requested state. The Run coroutine then calls ReportCurrentFrame each
 * frame with a 0..1 completion ratio that lerps every item from start toward target. ReportState
 * instead snaps items onto a fixed point of the current state's animation. Runtime lists are
 * indexed by item position and settings lists by state index, so each needs an entry for every
 * item or state the code reaches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Twitchy.Animation
{
    public class TwitchyTransformDynamicAdv : TwitchyDynamic
    {
        // ----- PUBLIC METHOD AREA S -----
        // ----- PUBLIC METHOD AREA E -----

        // ----- PUBLIC ACCESSOR AREA S -----
        public List<bool> IsStateMoveAnim { get { return isStateMoveAnim; } }
        public List<bool> IsStateMoveLocal { get { return isStateMoveLocal; } }
        public List<bool> IsStateMoveByDelta { get { return isStateMoveByDelta; } }
        /// <summary>
        /// Per-state target position. When the state's by-delta flag is set it is an offset added
        /// to each item's own start; otherwise it is one absolute position shared by all items. The
        /// space is local or world, as the state's local flag selects.
        /// </summary>
        public List<Vector3> StateTargetPossValues { get { return stateTargetPossValues; } }

        public List<bool> IsStateRotAnim { get { return isStateRotAnim; } }
        public List<bool> IsStateRotLocal { get { return isStateRotLocal; } }
        public List<bool> IsStateRotByDelta { get { return isStateRotByDelta; } }
        /// <summary>
        /// Per-state Euler angles. By delta they are added to each item's start Euler angles before
        /// conversion, so a start yaw of 30 plus (0,90,0) gives a yaw of 120; otherwise every item
        /// gets the same absolute rotation.
        /// </summary>
        public List<Vector3> StateTargetRotsValues { get { return stateTargetRotsValues; } }

        public List<bool> IsStateScaleAnim { get { return isStateScaleAnim; } }
        /// <summary>
        /// Scale targets are always absolute local scales shared by all items; scale has no
        /// by-delta or local flag.
        /// </summary>
        public List<Vector3> StateTargetScalesValues { get { return stateTargetScalesValues; } }

        public int DefaultState { set { defaultState = value; } get { return defaultState; } }
        public int DefaultItemIdx { set { defaultItemIdx = value; } get { return defaultItemIdx; } }
        /// <summary>
        /// The order of this list fixes each item's index in the runtime lists. Set sizes those
        /// lists from it, so they must be rebuilt after items are added.
        /// </summary>
        public List<GameObject> Items { get { return items; } }
        // ----- PUBLIC ACCESSOR AREA E -----

        // ----- PROTECTED METHOD AREA S -----
        protected override void ReportState()
        {
            // Set the targets
            ReportSet();
            // Targets are recomputed from the stored starts, not the live transforms, so a
            // by-delta state lands at start plus offset even if the items have moved since.
            // Positions and rotations are retargeted for every item whatever the state's anim
            // flags say.
            for (int idx = 0; idx < Items.Count; idx++)
            {
                if (isStateMoveByDelta[currentStateIndex])
                {
                    targetPoss[idx] = startPoss[idx] + stateTargetPossValues[CurrentStateIndex];
                }
                else
                {
                    targetPoss[idx] = stateTargetPossValues[CurrentStateIndex];
                }
            }

            for (int idx = 0; idx < Items.Count; idx++)
            {
                if (isStateRotByDelta[currentStateIndex])
                {
                    // Example: a start of (0,45,0) with a state value of (0,90,0) gives a target
                    // of Quaternion.Euler(0,135,0).
                    targetRots[idx] = Quaternion.Euler(startRots[idx].eulerAngles + stateTargetRotsValues[CurrentStateIndex]);
                }
                else
                {
                    targetRots[idx] = Quaternion.Euler(stateTargetRotsValues[CurrentStateIndex]);
                }
            }

            // Request state transfer
            requestedStateIndex = currentStateIndex;
            // The requested index was just set to the current one, so ReportCurrentFrame reads the
            // current state's settings. The At... kinds pose the items at ratio 0, 0.5 or 1,
            // forward or reverse, while Animate leaves them untouched.
            switch (AnimStates[CurrentStateIndex])
            {
                case AnimationStates.Animate:
                    break;
                case AnimationStates.AtAnimationStart:
                    ReportCurrentFrame(0);
                    break;
                case AnimationStates.AtAnimationMiddle:
                    ReportCurrentFrame(0.5f);
                    break;
                case AnimationStates.AtAnimationEnd:
                    ReportCurrentFrame(1);
                    break;
                case AnimationStates.AtReverseAnimationStart:
                    ReportCurrentReverseFrame(0);
                    break;
                case AnimationStates.AtReverseAnimationMiddle:
                    ReportCurrentReverseFrame(0.5f);
                    break;
                case AnimationStates.AtReverseAnimationEnd:
                    ReportCurrentReverseFrame(1);
                    break;
                case AnimationStates.ReverseAnimate:
                    RequestedStateIndex = CurrentStateIndex;
                    break;
            }
        }

        /// <summary>
        /// Poses every item at the given completion ratio of the requested state. The ratio goes
        /// through that state's animation curve, and the result lerps position, rotation and scale
        /// from the captured starts. Example: with a linear curve, ratio 0.5, start (0,0,0) and
        /// target (2,0,0) give (1,0,0). Unity's Lerp clamps its factor to 0..1, so curve values
        /// outside that range hold the item at its start or target.
        /// </summary>
        protected override void ReportCurrentFrame(float _completionRatio)
        {
            // A negative requested index means no state is requested; nothing is posed and the
            // base is not called.
            if (RequestedStateIndex < 0)
            {
                return;
            }

            // Calc current frame
            for (int i = 0; i < Items.Count; i++)
            {
                if (isStateMoveAnim[RequestedStateIndex])
                {
                    // ReportRunAnimation captures start and target in the space this same flag
                    // selects, so the write goes to localPosition or position to match.
                    if (isStateMoveLocal[RequestedStateIndex])
                    {
                        Items[i].transform.localPosition = Vector3.Lerp(startPoss[i], targetPoss[i], AnimCurves[RequestedStateIndex].Evaluate(_completionRatio));
                    }
                    else
                    {
                        Items[i].transform.position = Vector3.Lerp(startPoss[i], targetPoss[i], AnimCurves[RequestedStateIndex].Evaluate(_completionRatio));
                    }
                }

                if (isStateRotAnim[RequestedStateIndex])
                {
                    if (isStateRotLocal[RequestedStateIndex])
                    {
                        Items[i].transform.localRotation = Quaternion.Lerp(startRots[i], targetRots[i], AnimCurves[RequestedStateIndex].Evaluate(_completionRatio));
                    }
                    else
                    {
                        Items[i].transform.rotation = Quaternion.Lerp(startRots[i], targetRots[i], AnimCurves[RequestedStateIndex].Evaluate(_completionRatio));
                    }
                }

                if (IsStateScaleAnim[RequestedStateIndex])
                {
                    // Scale lerps toward the state's single absolute target scale, not toward a
                    // per-item target.
                    Items[i].transform.localScale = Vector3.Lerp(startScales[i], stateTargetScalesValues[RequestedStateIndex], AnimCurves[RequestedStateIndex].Evaluate(_completionRatio));
                }
            }
            base.ReportCurrentFrame(_completionRatio);
        }

        /// <summary>
        /// Prepares a run toward the requested state. Each item's live transform becomes the start,
        /// read in local or world space per the state's flags, and targets are recomputed from it.
        /// Only channels the state animates are captured, so entries for other channels keep their
        /// earlier values; the base then receives the callback.
        /// </summary>
        protected override void ReportRunAnimation(Delegate.VoidDelegate _callback, bool _isUseSmoothFPS)
        {
            ReportSet();
            for (int i = 0; i < Items.Count; i++)
            {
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
                        targetPoss[i] = startPoss[i] + stateTargetPossValues[RequestedStateIndex];
                    }
                    else
                    {
                        targetPoss[i] = stateTargetPossValues[RequestedStateIndex];
                    }
                }

                if (isStateRotAnim[RequestedStateIndex])
                {
                    if (isStateRotLocal[RequestedStateIndex])
                    {
                        // Rebuilds the rotation from its Euler angles; by-delta targets are formed
                        // by adding to these same angles.
                        startRots[i] = Quaternion.Euler(Items[i].transform.localRotation.eulerAngles);
                    }
                    else
                    {
                        startRots[i] = Quaternion.Euler(Items[i].transform.rotation.eulerAngles);
                    }

                    if (isStateRotByDelta[RequestedStateIndex])
                    {
                        targetRots[i] = Quaternion.Euler(startRots[i].eulerAngles + stateTargetRotsValues[RequestedStateIndex]);
                    }
                    else
                    {
                        targetRots[i] = Quaternion.Euler(stateTargetRotsValues[RequestedStateIndex]);
                    }
                }

                if (isStateScaleAnim[RequestedStateIndex])
                {
                    // Scale starts come from localScale only, matching the localScale write in
                    // ReportCurrentFrame.
                    startScales[i] = Items[i].transform.localScale;
                }
            }

            base.ReportRunAnimation(_callback, _isUseSmoothFPS);
        }

        /// <summary>
        /// Coroutine that plays the requested state over that state's entry in intervalTimes,
        /// advancing elapsed time by Time.deltaTime each frame. Animate and ReverseAnimate states
        /// loop for as long as the state keeps that kind, and they commit the current state and
        /// fire the callback up front. Every other kind plays once and commits at the end.
        /// </summary>
        protected override IEnumerator Run(Delegate.VoidDelegate _callback)
        {
            // Keeps the callback from firing twice, since looping states report it before the loop
            // starts.
            bool isCallbackReported = false;
            // Immediately forward
            if (animStates[RequestedStateIndex] == AnimationStates.Animate || animStates[RequestedStateIndex] == AnimationStates.ReverseAnimate)
            {
                currentStateIndex = requestedStateIndex;
                Delegate.SafeCall(_callback);
                isCallbackReported = true;
            }

            // The direction and target state are copied at start. A later request can then be
            // spotted by comparing the copy with the live requestedStateIndex.
            bool isThreadAnimReversed = isAnimReversed;
            int threadRequestedStateIdx = requestedStateIndex;
            float intervalTimesPassed = 0;
            do
            {
                // Example with a 2 s interval: frames are drawn at elapsed 0, then one deltaTime
                // later and so on while elapsed stays below 2. The ratio-1 pose for one-shot
                // states is left to the finish step below.
                while (intervalTimesPassed < intervalTimes[threadRequestedStateIdx])
                {
                    // Time lag? skip
                    if (requestedStateIndex != threadRequestedStateIdx)
                    {
                        // A newer request supersedes this run. A one-shot state is snapped to its
                        // end pose so it never stays half done, the callback fires if still
                        // pending, and the coroutine exits without committing currentStateIndex.
                        if (animStates[threadRequestedStateIdx] != AnimationStates.Animate && animStates[threadRequestedStateIdx] != AnimationStates.ReverseAnimate)
                        {
                            if (isThreadAnimReversed)
                            {
                                ReportCurrentReverseFrame(1.0f);
                            }
                            else
                            {
                                ReportCurrentFrame(1.0f);
                            }
                        }
                        if (!isCallbackReported)
                            Delegate.SafeCall(_callback);
                        yield break;
                    }

                    if (isThreadAnimReversed)
                    {
                        ReportCurrentReverseFrame(intervalTimesPassed / intervalTimes[RequestedStateIndex]);
                    }
                    else
                    {
                        ReportCurrentFrame(intervalTimesPassed / intervalTimes[RequestedStateIndex]);
                    }
                    // Time is added after the yield, so the first drawn frame is always at ratio
                    // 0.
                    yield return null;
                    intervalTimesPassed += Time.deltaTime;
                }

                // Finish the frame
                if (animStates[threadRequestedStateIdx] != AnimationStates.Animate && animStates[threadRequestedStateIdx] != AnimationStates.ReverseAnimate)
                {
                    // One-shot states end exactly at ratio 1, in the same direction they played.
                    if (isThreadAnimReversed)
                    {
                        ReportCurrentReverseFrame(1.0f);
                    }
                    else
                    {
                        ReportCurrentFrame(1.0f);
                    }
                }
                else
                {
                    // Looping states re-base by-delta rotations from the live transform, so each
                    // cycle turns one further delta: yaw 0 to 90, then 90 to 180.
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (isStateRotAnim[RequestedStateIndex] && isStateRotByDelta[RequestedStateIndex])
                        {
                            if (isStateRotLocal[RequestedStateIndex])
                            {
                                startRots[i] = Quaternion.Euler(Items[i].transform.localRotation.eulerAngles);
                            }
                            else
                            {
                                startRots[i] = Quaternion.Euler(Items[i].transform.rotation.eulerAngles);
                            }
                            targetRots[i] = Quaternion.Euler(startRots[i].eulerAngles + stateTargetRotsValues[RequestedStateIndex]);
                        }
                    }
                    // Carries the overshoot into the next cycle: an elapsed time of 2.05 with a 2
                    // s interval restarts at 0.05 instead of 0.
                    intervalTimesPassed -= intervalTimes[threadRequestedStateIdx];
                }
            } while (animStates[threadRequestedStateIdx] == AnimationStates.Animate || animStates[threadRequestedStateIdx] == AnimationStates.ReverseAnimate);

            // Forward state
            currentStateIndex = requestedStateIndex;
            // A state that started as a loop already reported, so in practice only one-shot runs
            // fire here. currentStateIndex is committed just before, so listeners see the new
            // state.
            if (!isCallbackReported)
                Delegate.SafeCall(_callback);
        }

        /// <summary>
        /// Rebuilds every runtime list from scratch with exactly one entry per item, reading the
        /// current transforms under the default state's flags. Entries are added whatever the anim
        /// flags say, which keeps indices aligned with Items for all other methods.
        /// </summary>
        protected override void Set()
        {
            startPoss = new List<Vector3>();
            targetPoss = new List<Vector3>();
            startRots = new List<Quaternion>();
            targetRots = new List<Quaternion>();
            startScales = new List<Vector3>();

            // Both indices point at the default, so the flags read below and the next
            // ReportCurrentFrame use the same state.
            currentStateIndex = defaultState;
            requestedStateIndex = defaultState;
            for (int i = 0; i < Items.Count; i++)
            {
                if (IsStateMoveLocal[CurrentStateIndex])
                {
                    startPoss.Add(Items[i].transform.localPosition);
                    if (IsStateMoveByDelta[CurrentStateIndex])
                    {
                        targetPoss.Add(Items[i].transform.localPosition + stateTargetPossValues[CurrentStateIndex]);
                    }
                    else
                    {
                        targetPoss.Add(stateTargetPossValues[CurrentStateIndex]);
                    }
                }
                else
                {
                    startPoss.Add(Items[i].transform.position);
                    if (IsStateMoveByDelta[CurrentStateIndex])
                    {
                        targetPoss.Add(Items[i].transform.position + stateTargetPossValues[CurrentStateIndex]);
                    }
                    else
                    {
                        targetPoss.Add(stateTargetPossValues[CurrentStateIndex]);
                    }
                }

                if (isStateRotLocal[CurrentStateIndex])
                {
                    startRots.Add(Quaternion.Euler(Items[i].transform.localRotation.eulerAngles));
                    if (isStateRotByDelta[CurrentStateIndex])
                    {
                        targetRots.Add(Quaternion.Euler(Items[i].transform.localRotation.eulerAngles + stateTargetRotsValues[CurrentStateIndex]));
                    }
                    else
                    {
                        targetRots.Add(Quaternion.Euler(stateTargetRotsValues[CurrentStateIndex]));
                    }
                }
                else
                {
                    startRots.Add(Quaternion.Euler(Items[i].transform.rotation.eulerAngles));
                    if (isStateRotByDelta[CurrentStateIndex])
                    {
                        targetRots.Add(Quaternion.Euler(Items[i].transform.rotation.eulerAngles + stateTargetRotsValues[CurrentStateIndex]));
                    }
                    else
                    {
                        targetRots.Add(Quaternion.Euler(stateTargetRotsValues[CurrentStateIndex]));
                    }
                }

                // Start scales are always captured as localScale; there is no space or delta
                // choice for scale.
                startScales.Add(Items[i].transform.localScale);
            }

            base.Set();
        }

        protected void Awake()
        {
            // ReportSet runs at Awake, which Unity calls before Start requests a state.
            if (isAutoSet)
            {
                ReportSet();
            }
        }

        protected void Start()
        {
            if (isStartInstant == false)
            {
                return;
            }

            // Requests the state after the default only if it exists: a default of 0 with stateNum
            // 2 requests state 1, while stateNum 1 requests nothing.
            if(stateNum>defaultState+1)
            {
                RequestedStateIndex = defaultState + 1;
            }
        }
        // ----- PROTECTED METHOD AREA E -----
        // ----- PROTECTED FIELD AREA S -----
        // Runtime data
        protected List<Vector3> targetPoss;
        /// <summary>
        /// Per-item start positions, in local or world coordinates depending on the local flag of
        /// the state they were captured for.
        /// </summary>
        protected List<Vector3> startPoss;
        protected List<Quaternion> targetRots;
        protected List<Quaternion> startRots;
        /// <summary>
        /// Per-item start local scales; the scale target comes from the per-state list instead of a
        /// per-item list.
        /// </summary>
        protected List<Vector3> startScales;

        // Internal
        [HideInInspector][SerializeField] protected int defaultState = 0;
        [HideInInspector][SerializeField] protected int defaultItemIdx = 0;
        /// <summary>
        /// Per-state settings, indexed by state index and hidden from the default inspector. Each
        /// list needs an entry for every state that becomes current or requested.
        /// </summary>
        [HideInInspector][SerializeField] protected List<bool> isStateMoveAnim = new List<bool>();
        [HideInInspector][SerializeField] protected List<bool> isStateMoveLocal = new List<bool>();
        [HideInInspector][SerializeField] protected List<bool> isStateMoveByDelta = new List<bool>();
        [HideInInspector][SerializeField] protected List<Vector3> stateTargetPossValues = new List<Vector3>();
        [HideInInspector][SerializeField] protected List<bool> isStateRotAnim = new List<bool>();
        [HideInInspector][SerializeField] protected List<bool> isStateRotLocal = new List<bool>();
        [HideInInspector][SerializeField] protected List<bool> isStateRotByDelta = new List<bool>();
        [HideInInspector][SerializeField] protected List<Vector3> stateTargetRotsValues = new List<Vector3>();
        [HideInInspector][SerializeField] protected List<bool> isStateScaleAnim = new List<bool>();
        [HideInInspector][SerializeField] protected List<Vector3> stateTargetScalesValues = new List<Vector3>();

        // Public
        [SerializeField] protected List<GameObject> items = new List<GameObject>();
        // ----- PROTECTED FIELD AREA E -----
    }
}
