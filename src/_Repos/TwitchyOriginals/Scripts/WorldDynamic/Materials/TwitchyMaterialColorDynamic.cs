/*
 * Sets the colour of a list of Materials per state, either the whole colour or only its alpha.
 * ReportState applies the current state's colour at once. ReportRunAnimation records each
 * material's colour, and ReportCurrentFrame blends from that recorded colour toward the requested
 * state's colour along the state's curve. Changing a Material asset's colour affects every
 * renderer that uses that material.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Twitchy.WorldDynamic
{
    public class TwitchyMaterialColorDynamic : TwitchyDynamic
    {
        /// <summary>
        /// Indexed by state. When true, only the alpha of the state colour is applied and each
        /// material keeps its own RGB; for example, red (1,0,0,1) with state colour (0,1,0,0.5)
        /// becomes (1,0,0,0.5).
        /// </summary>
        [HideInInspector]
        [SerializeField]
        protected List<bool> isStateChangeAplhaOnly = new List<bool>();

        [HideInInspector]
        [SerializeField]
        protected List<Color> stateColors = new List<Color>();

        [SerializeField]
        protected List<Material> mats = new List<Material>();

        /// <summary>
        /// One recorded colour per material, created by Set and overwritten by ReportRunAnimation;
        /// its length must match mats.
        /// </summary>
        protected List<Color> startColors;

        #region ACCESSOR
        public List<bool> IsStateChangeAplhaOnly
        {
            get
            {
                return isStateChangeAplhaOnly;
            }
        }

        public List<Color> StateColors
        {
            get
            {
                return stateColors;
            }
        }

        public List<Material> Mats
        {
            get
            {
                return mats;
            }
        }
        #endregion
        #region REPORT METHODS
        protected override void ReportState()
        {
            // With no state colours configured, no colour changes, but the base state handling
            // still runs.
            if (StateColors.Count > 0)
            {
                if (isStateChangeAplhaOnly[CurrentStateIndex])
                {
                    for (int i = 0; i < Mats.Count; i++)
                    {
                        Color targetColor = Mats[i].color;
                        targetColor.a = StateColors[CurrentStateIndex].a;
                        Mats[i].color = targetColor;
                    }
                }
                else
                {
                    for (int i = 0; i < Mats.Count; i++)
                    {
                        Mats[i].color = StateColors[CurrentStateIndex];
                    }
                }
            }
            base.ReportState();
        }
        /// <summary>
        /// The curve value at the ratio weights the blend. In alpha-only mode the target takes its
        /// RGB from the material's present colour, so only the alpha moves away from the recorded
        /// start colour in that mode.
        /// </summary>
        protected override void ReportCurrentFrame(float _completionRatio)
        {
            if (isStateChangeAplhaOnly[RequestedStateIndex])
            {
                for (int i = 0; i < Mats.Count; i++)
                {
                    Color targetColor = Mats[i].color;
                    targetColor.a = StateColors[RequestedStateIndex].a;
                    Mats[i].color = Color.Lerp(startColors[i]
                        , targetColor
                        , AnimCurves[RequestedStateIndex].Evaluate(_completionRatio));
                }
            }
            else
            {
                for (int i = 0; i < Mats.Count; i++)
                {
                    Mats[i].color = Color.Lerp(startColors[i]
                        , StateColors[RequestedStateIndex]
                        , AnimCurves[RequestedStateIndex].Evaluate(_completionRatio));
                }
            }
        }
        protected override void ReportRunAnimation(Delegate.VoidDelegate _callback
            , bool _isUseSmoothFPS)
        {
            ReportSet();
            for (int i = 0; i < Mats.Count; i++)
            {
                startColors[i] = Mats[i].color;
            }
            base.ReportRunAnimation(_callback, _isUseSmoothFPS);
        }
        #endregion

        #region TWITCHY DYNAMIC OVERRIDE
        /// <summary>
        /// Allocates a new list with each material's present colour, so ReportRunAnimation can
        /// overwrite the entries by index.
        /// </summary>
        protected override void Set()
        {
            startColors = new List<Color>();

            for (int i = 0; i < Mats.Count; i++)
            {
                startColors.Add(Mats[i].color);
            }
        }
        #endregion
    }
}
