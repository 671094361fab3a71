/*
 * Sets every GameObject in gameObjectAry active or inactive by the flag at the current state's
 * index in enableStateAry, which holds one flag per state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Twitchy.UI
{
    public class TwitchyGOEnableChanger : TwitchyChanger
    {
        [SerializeField] protected GameObject[] gameObjectAry;
        [SerializeField] protected bool[] enableStateAry;

        protected override void ReportState()
        {
            for (int i = 0, iLen = gameObjectAry.Length; i < iLen; i++)
            {
                gameObjectAry[i].SetActive(enableStateAry[CurrentStateIndex]);
            }
        }
    }
}
