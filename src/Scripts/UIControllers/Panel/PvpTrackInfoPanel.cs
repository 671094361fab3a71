/*
 * Panel showing a PvP stage's track details together with a lane-change toggle. SetData caches the
 * stage dictionary and minimap sprite, then fills interfaces[0] with track name, type, win
 * requirement, description and difficulty, using the same rules as UITrackInfoBox. The Set and
 * SetAutoLocalization overrides read those cached values, so they depend on SetData having run
 * first; a null stageData would throw in SetAutoLocalization. Player changes to the toggle are
 * forwarded through OnChangeLane.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Twitchy;
using Twitchy.UI;
using Twitchy.Localization;

/// <summary>
/// Controller of /Hierarchy for TrackInfoPanel.prefab 
/// </summary>
public class PvpTrackInfoPanel : UIPanelView
{
    /// <summary>
    /// Invoked with the toggle's new value when changeLaneToggle changes; with no subscriber the
    /// change is ignored.
    /// </summary>
    public Action<bool> OnChangeLane;

    #region Data fields

    protected Dictionary<string, object> stageData;
    protected Sprite trackMiniMapSpr;

    #endregion

    #region Component fields

    [SerializeField]
    private Toggle changeLaneToggle;

    #endregion

    #region Override methods

    protected override void SetInternalBtns()
    {
        // The toggle handler is registered before the base setup runs.
        changeLaneToggle.onValueChanged.AddListener(HandleOnLaneToggleChanged);
        base.SetInternalBtns();
    }

    protected override void SetAutoLocalization()
    {
        // txt_trackName
        textDict.Add(interfaces[0].Txts[0], (string)stageData["track_id"]);

        base.SetAutoLocalization();
    }

    // Handles the data field settings which needed programatical setting
    protected override void Set()
    {
        // Set the cached sprite to interfaces[1]
        interfaces[1].GetComponent<TwitchyPhotoFrame>().FrameSprite(trackMiniMapSpr);

        base.Set();
    }

    #endregion


    #region Methods
    public void SetData(Dictionary<string, object> _stageData, Sprite _trackMiniMapSpr)
    {
        // Both values are cached for the later Set and SetAutoLocalization overrides.
        trackMiniMapSpr = _trackMiniMapSpr;
        stageData = _stageData;

        string _stageID = (string)stageData["stage_id"];
        string _trackID = (string)stageData["track_id"];

        Dictionary<string, object> _trackData = GameDataManager.StageDataManager.GetTrack(_trackID);
        TwitchyDynamicLocalizer.AutoLocalize(interfaces[0].Txts[0], (string)_trackData["name"]);
        TwitchyDynamicLocalizer.AutoLocalize(interfaces[0].Txts[1], (string)_trackData["type"]);

        string _orderType = (string)stageData["win_type"];
        int _winVal = Convert.ToInt32(stageData["win_value"]);
        string _raceRequirement = string.Empty;
        // Under win_opponent, a win_value of 1 uses the first-place string and 3 uses the general
        // one. Other types read win_value as seconds and split values above 60 into minutes and
        // seconds, so 90 becomes 1 and 30.
        if (_orderType == "win_opponent")
        {
            // Win by finish position
            if (_winVal == 1)
                _raceRequirement = string.Format(TwitchyDynamicLocalizer.Get("win_opp_req_first"), _winVal);
            else
                _raceRequirement = string.Format(TwitchyDynamicLocalizer.Get("win_opp_req"), _winVal);
        }
        else
        {
            // Time attack mode
            if (_winVal <= 60)
                _raceRequirement = string.Format(TwitchyDynamicLocalizer.Get("time_att_req_sec"), _winVal);
            else
                _raceRequirement = string.Format(TwitchyDynamicLocalizer.Get("time_att_req"), _winVal / 60, _winVal % 60);
        }
        interfaces[0].Txts[2].text = _raceRequirement;

        TwitchyDynamicLocalizer.AutoLocalize(interfaces[0].Txts[3], _stageID + "_DECS");

        int difficulty = Convert.ToInt32(_trackData["difficulty"]);
        // Changers whose index is below the difficulty show state 1; the rest show state 0.
        for (int i = 0; i < interfaces[0].changers.Length; ++i)
        {
            if (i < difficulty)
                interfaces[0].changers[i].CurrentStateIndex = 1;
            else
                interfaces[0].changers[i].CurrentStateIndex = 0;
        }
    }

    public void SetChangeLane(bool isOn)
    {
        // Setting isOn from code fires onValueChanged when the value actually changes, so this
        // also reaches OnChangeLane once the listener is attached.
        changeLaneToggle.isOn = isOn;
    }

    #endregion


    #region Event processors

    /// <summary>
    /// Processes the change of toggle value by player
    /// </summary>
    void HandleOnLaneToggleChanged(bool isOn)
    {
        // Callback the toggle on event handler
        if (OnChangeLane != null)
            OnChangeLane(isOn);
    }

    #endregion
}
