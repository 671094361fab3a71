/*
 * Fades UI Graphics and Shadow effect colors toward a per-state target color, with per-state flags
 * to change only alpha or only RGB. Set records one start color per graphic and per shadow.
 * ReportRunAnimation refreshes those starts just before the base class begins a run, and
 * ReportCurrentFrame then lerps from them toward the requested state's color along that state's
 * curve. ReportState snaps straight to the current state's color. Every per-state list, including
 * the base class curves, is indexed by state index and needs an entry for each state.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Twitchy.UI
{
    public class TwitchyImageColorDynamic : TwitchyDynamic
    {
        /// <summary>
        /// When both flags are set for a state, alpha-only wins, since it is tested first.
        /// </summary>
        [HideInInspector] [SerializeField] protected List<bool> isStateChangeRGBOnly = new List<bool>();
        public List<bool> IsStateChangeRGBOnly { get { return isStateChangeRGBOnly; } }

        [HideInInspector] [SerializeField] protected List<bool> isStateChangeAplhaOnly = new List<bool>();
        public List<bool> IsStateChangeAplhaOnly { get { return isStateChangeAplhaOnly; } }


        [HideInInspector] [SerializeField] protected List<Color> stateColors = new List<Color>();
        public List<Color> StateColors { get { return stateColors; } }

        /// <summary>
        /// Hold one entry per graphic and per shadow, in the same order, as captured by Set.
        /// </summary>
        protected List<Color> startColors;
        protected List<Color> startShadowColors;

        [SerializeField] protected List<Graphic> graphics = new List<Graphic>();
        public List<Graphic> Graphics { get { return graphics; } }

        [SerializeField] protected List<Shadow> shadows = new List<Shadow>();
        public List<Shadow> Shadows { get { return shadows; } }

        protected override void ReportState()
        {
            // With no state colors, nothing is snapped, but the base call still runs.
            if (StateColors.Count > 0)
            {
                if (isStateChangeAplhaOnly[CurrentStateIndex])
                {
                    for (int i = 0; i < graphics.Count; i++)
                    {
                        // Color is a struct, so the copy is edited and assigned back; the graphic
                        // keeps its RGB and takes the state's alpha.
                        Color againReferenceColor = graphics[i].color;
                        againReferenceColor.a = StateColors[CurrentStateIndex].a;
                        graphics[i].color = againReferenceColor;
                    }
                    for (int i = 0; i < shadows.Count; i++)
                    {
                        Color againReferenceColor = shadows[i].effectColor;
                        againReferenceColor.a = StateColors[CurrentStateIndex].a;
                        shadows[i].effectColor = againReferenceColor;
                    }
                }
                else if (isStateChangeRGBOnly[CurrentStateIndex])
                {
                    for (int i = 0; i < graphics.Count; i++)
                    {
                        Color againReferenceColor = graphics[i].color;
                        againReferenceColor.r = StateColors[CurrentStateIndex].r;
                        againReferenceColor.g = StateColors[CurrentStateIndex].g;
                        againReferenceColor.b = StateColors[CurrentStateIndex].b;
                        graphics[i].color = againReferenceColor;
                    }
                    for (int i = 0; i < shadows.Count; i++)
                    {
                        Color againReferenceColor = shadows[i].effectColor;
                        againReferenceColor.r = StateColors[CurrentStateIndex].r;
                        againReferenceColor.g = StateColors[CurrentStateIndex].g;
                        againReferenceColor.b = StateColors[CurrentStateIndex].b;
                        shadows[i].effectColor = againReferenceColor;
                    }
                }
                else
                {
                    for (int i = 0; i < graphics.Count; i++)
                    {
                        graphics[i].color = StateColors[CurrentStateIndex];
                    }
                    for (int i = 0; i < shadows.Count; i++)
                    {
                        shadows[i].effectColor = StateColors[CurrentStateIndex];
                    }
                }
            }
            // The base call then sets the requested index to the current one.
            base.ReportState();
        }

        protected override void ReportCurrentFrame(float _completionRatio)
        {
            // Uses the requested state, because a run animates toward the state being entered.
            if (isStateChangeAplhaOnly[RequestedStateIndex])
            {
                for (int i = 0; i < graphics.Count; i++)
                {
                    // The target keeps the graphic's present RGB; with a start alpha of 1, a state
                    // alpha of 0 and a curve value of 0.25, alpha becomes 0.75.
                    Color againReferenceColor = graphics[i].color;
                    againReferenceColor.a = StateColors[RequestedStateIndex].a;

                    graphics[i].color = Color.Lerp(startColors[i], againReferenceColor, AnimCurves[RequestedStateIndex].Evaluate(_completionRatio));
                }

                for (int i = 0; i < shadows.Count; i++)
                {
                    Color againReferenceColor = shadows[i].effectColor;
                    againReferenceColor.a = StateColors[RequestedStateIndex].a;

                    shadows[i].effectColor = Color.Lerp(startShadowColors[i], againReferenceColor, AnimCurves[RequestedStateIndex].Evaluate(_completionRatio));
                }
            }
            else if (isStateChangeRGBOnly[RequestedStateIndex])
            {
                for (int i = 0; i < graphics.Count; i++)
                {
                    // The target keeps the graphic's present alpha and takes only the state's RGB.
                    Color againReferenceColor = graphics[i].color;
                    againReferenceColor.r = StateColors[RequestedStateIndex].r;
                    againReferenceColor.g = StateColors[RequestedStateIndex].g;
                    againReferenceColor.b = StateColors[RequestedStateIndex].b;

                    graphics[i].color = Color.Lerp(startColors[i], againReferenceColor, AnimCurves[RequestedStateIndex].Evaluate(_completionRatio));
                }

                for (int i = 0; i < shadows.Count; i++)
                {
                    Color againReferenceColor = shadows[i].effectColor;
                    againReferenceColor.r = StateColors[RequestedStateIndex].r;
                    againReferenceColor.g = StateColors[RequestedStateIndex].g;
                    againReferenceColor.b = StateColors[RequestedStateIndex].b;

                    shadows[i].effectColor = Color.Lerp(startShadowColors[i], againReferenceColor, AnimCurves[RequestedStateIndex].Evaluate(_completionRatio));
                }
            }
            else
            {
                // With neither flag set, the whole color, alpha included, is lerped to the state
                // color.
                for (int i = 0; i < graphics.Count; i++)
                {
                    graphics[i].color = Color.Lerp(startColors[i], StateColors[RequestedStateIndex], AnimCurves[RequestedStateIndex].Evaluate(_completionRatio));
                }

                for (int i = 0; i < shadows.Count; i++)
                {
                    shadows[i].effectColor = Color.Lerp(startShadowColors[i], StateColors[RequestedStateIndex], AnimCurves[RequestedStateIndex].Evaluate(_completionRatio));
                }
            }
        }

        protected override void ReportRunAnimation(Delegate.VoidDelegate _callback, bool _isUseSmoothFPS)
        {
            ReportSet();

            // Taking the start colors from the present ones lets an interrupted fade carry on from
            // where it stopped instead of jumping back; the lists must already have an entry per
            // graphic and per shadow.
            for (int i = 0; i < graphics.Count; i++)
                startColors[i] = graphics[i].color;

            for (int i = 0; i < shadows.Count; i++)
                startShadowColors[i] = shadows[i].effectColor;

            base.ReportRunAnimation(_callback, _isUseSmoothFPS);
        }

        protected override void Set()
        {
            // The lists are rebuilt on every call, so changes to graphics or shadows are picked up
            // the next time Set runs.
            startColors = new List<Color>();
            for (int i = 0; i < graphics.Count; i++)
                startColors.Add(graphics[i].color);

            startShadowColors = new List<Color>();
            for (int i = 0; i < shadows.Count; i++)
                startShadowColors.Add(shadows[i].effectColor);
        }
    }
}
