/*
 * Writes the current state's string into every listed Text, so strings needs an entry for each
 * state index.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Twitchy.UI
{
    public class TwitchyTextChanger : TwitchyChanger
    {
        [SerializeField]
        protected string[] strings;
        [SerializeField]
        protected Text[] txts;

        #region ACCESSOR
        public Text[] Txts
        {
            get
            {
                return txts;
            }
        }
        #endregion

        #region REPORT METHODS
        protected override void ReportState()
        {
            for (int i = 0; i < txts.Length; i++)
            {
                txts[i].text = strings[CurrentStateIndex];
            }
        }
        #endregion
    }
}
