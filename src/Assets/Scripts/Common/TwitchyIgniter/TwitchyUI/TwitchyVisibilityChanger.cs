using UnityEngine;
using UnityEngine.UI;

namespace Twitchy.UI
{
    public class TwitchyVisibilityChanger : TwitchyChanger
    {
        // ----- PUBLIC METHOD AREA S -----
        // ----- PUBLIC METHOD AREA E -----
        // ----- PUBLIC ACCESSOR AREA S -----
        public Image[] ImgAry { get { return imgAry; } }
        // ----- PUBLIC ACCESSOR AREA E -----

        // ----- PROTECTED METHOD AREA S -----
        protected override void ReportState()
        {
            for (int idx = 0; idx < imgAry.Length; idx++)
            {
                // Only alpha is driven by the current state, so alphaStateAry needs an entry for
                // every state.
                imgAry[idx].color = TwitchyArtist.ChangeColor(imgAry[idx].color, -1, -1, -1, alphaStateAry[CurrentStateIndex]);
            }
        }
        // ----- PROTECTED METHOD AREA E -----
        // ----- PROTECTED FIELD AREA S -----
        [SerializeField] protected float[] alphaStateAry;
        [SerializeField] protected Image[] imgAry;
        // ----- PROTECTED FIELD AREA E -----
    }
}
