/*
 * Time attack race-select panel. It sets best and last lap times, delegates track details to a
 * UITrackInfoBox, runs a countdown and labels the start button. It also toggles an expandable
 * records area: ShowAllRecords tweens allRecordTransform's size between two serialized sizes, and
 * showAllRecords flips only when the tween completes. While a tween runs, the Records button stays
 * disabled so toggles cannot overlap, and any other button click while the area is expanded
 * collapses it first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Twitchy;
using Twitchy.UI;
using Twitchy.Localization;

/// <summary>
/// Controller of /Hierarchy for TimeAttackPanel.prefab 
/// </summary>
public class TimeAttackPanel : UIPanelView
{
    /// <summary>
    /// These values index ButtonList and are compared with the idx passed to OnClickButton, so
    /// their order must match the panel's button list.
    /// </summary>
    public enum ButtonAction
    {
        StartRace = 0,
        CarInfo,
        Reward,
        Leaderboard,
        Records,
        BestCar,
        LastCar
    }

    public UnityEngine.UI.Text ReadyButtonLable
    {
        get { return valueAry[0]; }
    }

    [SerializeField]
    protected UITrackInfoBox trackHolder;
    [SerializeField]
    protected GameObject rulesHolder;
    [SerializeField]
    protected UITimer raceTimer;

    [SerializeField]
    protected LapRecordNode bestRecord;
    [SerializeField]
    protected LapRecordNode lastRecord;
    [SerializeField]
    protected RectTransform allRecordTransform;
    [SerializeField]
    protected Vector2 showAllRecordSize;
    [SerializeField]
    protected Vector2 hideAllRecordSize;
    
    /// <summary>
    /// Becomes true only after an expand tween finishes and false only after a collapse tween
    /// finishes; it keeps its old value while a tween runs.
    /// </summary>
    private bool showAllRecords;

    public void SetPlayerInfo(Dictionary<string, object> info)
    {
    }

    /// <summary>
    /// A missing lastRecord or bestRecord key sets that node's time to -1; a present entry must
    /// carry a time convertible to int.
    /// </summary>
    public void SetTimeRecords(Dictionary<string, object> timeRecords)
    {
        if (timeRecords.ContainsKey("lastRecord"))
        {
            Dictionary<string, object> lastInfo = (Dictionary<string, object>)timeRecords["lastRecord"];
            int time = Convert.ToInt32(lastInfo["time"]);
            lastRecord.Time = time;
        }
        else
        {
            lastRecord.Time = -1;
        }

        if (timeRecords.ContainsKey("bestRecord"))
        {
            Dictionary<string, object> bestInfo = (Dictionary<string, object>)timeRecords["bestRecord"];
            int time = Convert.ToInt32(bestInfo["time"]);
            bestRecord.Time = time;
        }
        else
        {
            bestRecord.Time = -1;
        }
    }

    public void SetTrackData(Dictionary<string, object> taRaceData, Sprite trackMiniMapSpr)
    {
        trackHolder.SetData(taRaceData, trackMiniMapSpr);
    }

    public void SetRaceTimer(DateTime expireTime)
    {
        // Only an expiry in the future starts the countdown; an expiry at or before now disables
        // the timer instead. Because the check uses DateTime.UtcNow, expireTime must be a UTC time
        // for it to be right.
        if ((expireTime - DateTime.UtcNow).TotalSeconds > 0)
        {
            raceTimer.OnExpiredTimer += onExpiredTimer;
            raceTimer.SetCountDownTimer(expireTime);
        }
        else
        {
            raceTimer.DisableTimer();
        }
    }

    public void SetStartButton(string btnText, Sprite costType, int cost)
    {
        // Text slot 0 holds the label, text slot 1 the cost number, and image 0 the currency
        // sprite passed as costType.
        interfaces[0].Txts[0].text = btnText;
        interfaces[0].Txts[1].text = cost.ToString();
        interfaces[0].Imgs[0].sprite = costType;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Logs a page-enter analytics event each time the panel is enabled.
        FlurryTopManager.LogEnterPage("Race Select", "Pvp");
    }

    protected override void OnClickButton(int idx)
    {
        // Any button other than Records collapses an expanded list first. ShowAllRecords(false,
        // false) still sees showAllRecords as true here, so it takes the collapse branch.
        if (idx != (int)ButtonAction.Records && this.showAllRecords)
        {
            ShowAllRecords(false, false);
        }

        base.OnClickButton(idx);
    }

    private void onExpiredTimer()
    {
        raceTimer.DisableTimer();
    }

    public void ShowAllRecords(bool hasBest = false, bool hasLast = false)
    {
        // Records stays disabled for the whole tween and is re-enabled in whichever completion
        // callback runs.
        ButtonList[(int)ButtonAction.Records].interactable = false;

        // On collapse, the car buttons and the last record are hidden immediately, then the area
        // shrinks from showAllRecordSize to hideAllRecordSize; hasBest and hasLast play no part on
        // this path.
        if (this.showAllRecords)
        {
            ButtonList[(int)ButtonAction.BestCar].interactable = false;
            ButtonList[(int)ButtonAction.BestCar].gameObject.SetActive(false);

            ButtonList[(int)ButtonAction.LastCar].interactable = false;
            ButtonList[(int)ButtonAction.LastCar].gameObject.SetActive(false);

            this.lastRecord.gameObject.SetActive(false);

            // The tween's value t feeds Vector2.Lerp, so t = 0.5 sets the size to the midpoint of
            // the two serialized sizes.
            TweenBridge.value(this.bestRecord.gameObject, (t) =>
            {
                this.allRecordTransform.sizeDelta = Vector2.Lerp(this.showAllRecordSize, this.hideAllRecordSize, t);
            }, 0.0f, 1.0f, 0.3f).setOnComplete(() =>
            {
                this.showAllRecords = false;
                ButtonList[(int)ButtonAction.Records].interactable = true;
            });
        }
        else
        {
            // On expand, the area grows first. Only on completion are the car buttons shown, with
            // BestCar and LastCar made interactable according to hasBest and hasLast, and
            // lastRecord shown again.
            TweenBridge.value(this.bestRecord.gameObject, (t) =>
            {
                this.allRecordTransform.sizeDelta = Vector2.Lerp(this.hideAllRecordSize, this.showAllRecordSize, t);
            }, 0.0f, 1.0f, 0.3f).setOnComplete(() =>
            {
                this.showAllRecords = true;

                ButtonList[(int)ButtonAction.BestCar].interactable = hasBest;
                ButtonList[(int)ButtonAction.BestCar].gameObject.SetActive(true);

                ButtonList[(int)ButtonAction.LastCar].interactable = hasLast;
                ButtonList[(int)ButtonAction.LastCar].gameObject.SetActive(true);

                ButtonList[(int)ButtonAction.Records].interactable = true;

                this.lastRecord.gameObject.SetActive(true);
            });
        }
    }
}
