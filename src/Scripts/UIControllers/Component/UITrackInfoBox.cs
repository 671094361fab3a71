/*
 * Shows one stage's track summary in a reusable box. SetData frames the minimap sprite and looks
 * up the track record by the stage's track_id. It then writes the localized name, type, win
 * requirement and description into text slots 0 to 3 of dataInterface and lights the difficulty
 * indicators. Which text appears where depends on the order of Txts and changers in the serialized
 * dataInterface.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Twitchy;
using Twitchy.UI;
using Twitchy.Localization;

/// <summary>
/// Controller of /Component for TrackInfoBox.prefab 
/// </summary>
public class UITrackInfoBox : MonoBehaviour
{
    #region Component fields

    [SerializeField]
    private TwitchyGeneralInterface         dataInterface;
    [SerializeField]
    private TwitchyPhotoFrame mapFrame;

    #endregion

    #region Methods

    public void SetData(Dictionary<string, object> stageData, Sprite trackMiniMapSpr)
    {
        this.mapFrame.FrameSprite(trackMiniMapSpr);
        // The holder is enabled after framing so the minimap is visible whatever its earlier
        // enabled state was.
        this.mapFrame.SpriteHolder.enabled = true;

        string _stageID = (string)stageData["stage_id"];
        string _trackID = (string)stageData["track_id"];

        Dictionary<string, object> taRaceData = GameDataManager.StageDataManager.GetTrack(_trackID);
        TwitchyDynamicLocalizer.AutoLocalize(dataInterface.Txts[0], (string)taRaceData["name"]);
        TwitchyDynamicLocalizer.AutoLocalize(dataInterface.Txts[1], (string)taRaceData["type"]);

        string _winType = (string)stageData["win_type"];
        int _winValue = Convert.ToInt32(stageData["win_value"]);
        string _raceRequirement = string.Empty;
        // Any win_type other than win_opponent is treated as time attack, with win_value in
        // seconds. For example, 45 uses the seconds string, and 125 becomes 2 minutes 5 seconds
        // (125 / 60 = 2, 125 % 60 = 5); exactly 60 still uses the seconds string.
        if (_winType == "win_opponent")
        {
            // Win by finish position
            if (_winValue == 1)
                _raceRequirement = string.Format(TwitchyDynamicLocalizer.Get("win_opp_req_first"), _winValue);
            else
                _raceRequirement = string.Format(TwitchyDynamicLocalizer.Get("win_opp_req"), _winValue);
        }
        else
        {
            // Time attack mode
            if (_winValue <= 60)
                _raceRequirement = string.Format(TwitchyDynamicLocalizer.Get("time_att_req_sec"), _winValue);
            else
                _raceRequirement = string.Format(TwitchyDynamicLocalizer.Get("time_att_req"), _winValue / 60, _winValue % 60);
        }
        dataInterface.Txts[2].text = _raceRequirement;

        // The description key is the stage id with "_DECS" appended.
        TwitchyDynamicLocalizer.AutoLocalize(dataInterface.Txts[3], _stageID + "_DECS");

        int difficulty = Convert.ToInt32(taRaceData["difficulty"]);

        // The first difficulty changers get state 1 and the rest get state 0, so difficulty 3 with
        // 5 changers gives 1,1,1,0,0.
        for (int i = 0; i < dataInterface.changers.Length; ++i)
        {
            if (i < difficulty)
                dataInterface.changers[i].CurrentStateIndex = 1;
            else
                dataInterface.changers[i].CurrentStateIndex = 0;
        }
    }

    #endregion
}
