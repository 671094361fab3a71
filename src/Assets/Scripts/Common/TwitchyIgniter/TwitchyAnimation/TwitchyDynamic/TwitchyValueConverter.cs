/*
 * Relays its own state to chained objects through a lookup table instead of animating anything
 * itself. Each forwarding method maps the index through convertedValues. An index inside the table
 * becomes that entry, an entry of -1 stops all forwarding, and an index past the end passes
 * through unchanged.
 */
using UnityEngine;

namespace Twitchy
{
    public class TwitchyValueConverter : TwitchyAnimation
    {
        // ----- PUBLIC METHOD AREA S -----
        // ----- PUBLIC METHOD AREA E -----
        // ----- PUBLIC ACCESSOR AREA S -----
        // ----- PUBLIC ACCESSOR AREA E -----

        // ----- PROTECTED METHOD AREA S -----
        protected override void ReportNextChangersRequestedStateIndex()
        {
            // Example with convertedValues {2, -1}: requested 0 forwards 2, requested 1 forwards
            // nothing, and requested 3 forwards 3. convertedValues must be assigned, since its
            // Length is read before anything else.
            if (requestedStateIndex < convertedValues.Length && convertedValues[requestedStateIndex] == -1)
                return;

            for (int i = 0; i < NextChangerAry.Length; i++)
            {
                // Only chained objects that are active in the hierarchy and derive from
                // TwitchyAnimation receive a request; the rest are left alone.
                if (NextChangerAry[i].gameObject.activeInHierarchy)
                {
                    if (typeof(TwitchyAnimation).IsAssignableFrom(NextChangerAry[i].GetType()))
                    {
                        if (requestedStateIndex < convertedValues.Length)
                        {
                            ((TwitchyAnimation)NextChangerAry[i]).RequestedStateIndex = convertedValues[requestedStateIndex];
                        }
                        else
                        {
                            ((TwitchyAnimation)NextChangerAry[i]).RequestedStateIndex = requestedStateIndex;
                        }
                    }
                }
            }
        }

        protected override void ReportAfterAnimationChangersStateIndex()
        {
            if (requestedStateIndex < convertedValues.Length && convertedValues[requestedStateIndex] == -1)
                return;

            for (int i = 0; i < AfterAnimChangerAry.Length; i++)
            {
                // Unlike the next changers, objects that cannot take a request here, being
                // inactive or not animations, get their current state set directly.
                if (AfterAnimChangerAry[i].gameObject.activeInHierarchy && typeof(TwitchyAnimation).IsAssignableFrom(AfterAnimChangerAry[i].GetType()))
                {
                    if (requestedStateIndex < convertedValues.Length)
                    {
                        ((TwitchyAnimation)AfterAnimChangerAry[i]).RequestedStateIndex = convertedValues[requestedStateIndex];
                    }
                    else
                    {
                        ((TwitchyAnimation)AfterAnimChangerAry[i]).RequestedStateIndex = requestedStateIndex;
                    }
                }
                else
                {
                    if (requestedStateIndex < convertedValues.Length)
                    {
                        AfterAnimChangerAry[i].CurrentStateIndex = convertedValues[requestedStateIndex];
                    }
                    else
                    {
                        AfterAnimChangerAry[i].CurrentStateIndex = requestedStateIndex;
                    }
                }
            }
        }

        protected override void ReportRunNextChangers()
        {
            // Maps the current state rather than the requested one, and sets every next changer's
            // current state whether or not it is active.
            if (currentStateIndex < convertedValues.Length && convertedValues[currentStateIndex] == -1)
                return;

            for (int i = 0; i < NextChangerAry.Length; i++)
            {
                if (currentStateIndex < convertedValues.Length)
                {
                    NextChangerAry[i].CurrentStateIndex = convertedValues[currentStateIndex];
                }
                else
                {
                    NextChangerAry[i].CurrentStateIndex = currentStateIndex;
                }
            }
        }

        /// <summary>
        /// Left empty: the converter has no visuals of its own and only forwards indices.
        /// </summary>
        protected override void ReportState()
        {
        }
        // ----- PROTECTED METHOD AREA E -----
        // ----- PROTECTED FIELD AREA S -----
        [SerializeField] protected int[] convertedValues = null;
        // ----- PROTECTED FIELD AREA E -----
    }
}
