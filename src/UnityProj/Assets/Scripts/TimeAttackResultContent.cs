/*
 * Shows a time-attack result: the run time, the best time and per-lap times, where a negative best
 * time means none is recorded. Init shows placeholders and builds the lap rows, and SetFinalResult
 * stores the outcome. StartResultAnimation reveals the lap times one by one and flips the run time
 * on a win; when that beats the best, it plays a new-record animation and flips the best time to
 * it. SkipAnimation reaches the same end state at once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Twitchy;
using Twitchy.UI;


public class TimeAttackResultContent : MonoBehaviour
{
    [SerializeField]
    private TwitchyImageColorDynamic titleAnimation;
    [SerializeField]
    private FlipCounter time;
    [SerializeField]
    private FlipCounter bestTime;
    
    [SerializeField]
    private UIAnimationBox newRecordAnimation;

    [SerializeField]
    private LapRecordBox lapRecord;

    private bool _isWin;

    private int timeVal;
    private int bestTimeVal;
    private int[] lapTimes;


    public void Init(int pBestTime, int numLap)
    {
        this.gameObject.SetActive(true);
        this.time.ValueText = "--:--.---";
        this.bestTimeVal = pBestTime;
        
        if (bestTimeVal < 0)
        {
            this.bestTime.ValueText = "--:--.---";
        }
        else
        {
            this.bestTime.Value = this.bestTimeVal;
        }

        this.lapRecord.SetupLaps(numLap);
    }

    public void SetFinalResult(bool isWin, int pTime, int[] pLapTimes)
    {
        this._isWin = isWin;
        this.timeVal = pTime;
        this.lapTimes = pLapTimes;
    }

    public void StartResultAnimation(Action callback)
    {
        AudioManager.ChangeBGM(AudioManager.BGMEnum.RacingScore);
        this.titleAnimation.AcceptSetRequestedStateIndex(1, delegate {
            this.AddLapRecord(0, () =>
            {
                this.SetTime(0, this.timeVal, () =>
                {
                    // A new record needs a win and either a faster time or no earlier best.
                    // Example: a best of 65000 and a run of 63000 flip the best-time counter from
                    // 65000 to 63000.
                    if (this._isWin && (this.timeVal < this.bestTimeVal || this.bestTimeVal < 0))
                    {
                        this.newRecordAnimation.StartAnimation(() =>
                        {
                            this.bestTime.StartFilp(this.bestTimeVal, this.timeVal, () =>
                            {
                                callback();
                            });
                        }, false);
                    }
                    else
                    {
                        callback();
                    }
                });
            });
        });
    }

    private void SetTime(int i, int timeVal, Action callback)
    {
        if (this._isWin)
        {
            this.time.StartFilp(0, timeVal, () =>
            {
                callback();
            });
        }
        else
        {
            // A lost run shows dashes instead of a time and moves on at once.
            this.time.ValueText = "--:--.---";
            callback();
        }
    }

    private void AddLapRecord(int index, Action callback)
    {
        // Reveals one lap every 0.2 seconds through delayed calls on the lap box object, recursing
        // until every entry is handled. A zero entry leaves its row unset, and index 0 fills lap 1
        // because SetLapTime is 1-based.
        if (index >= lapTimes.Length)
        {
            callback();
            return;
        }

        TweenBridge.delayedCall(this.lapRecord.gameObject, 0.2f, () =>
        {
            if (lapTimes[index] != 0)
            {
                this.lapRecord.SetLapTime(index+1, lapTimes[index]);
            }

            AddLapRecord(index + 1, callback);
        });
    }

    private void PlayNewRecordAnimation(Action callback)
    {
    }

    public void SkipAnimation()
    {
        // Cancels pending delayed lap reveals before filling all the lap rows at once.
        TweenBridge.cancel(this.lapRecord.gameObject);
        for (int i = 0; i < lapTimes.Length; i++)
        {
            if (lapTimes[i] != 0)
            {
                this.lapRecord.SetLapTime(i + 1, lapTimes[i]);
            }
        }
        

        if (this._isWin)
        {
            this.time.Skip(this.timeVal);

            //New record
            if (this.timeVal < this.bestTimeVal || this.bestTimeVal < 0)
            {
                newRecordAnimation.SkipAnimation();
                this.bestTime.Skip(this.timeVal);
            }
            else
            {
                this.bestTime.Skip(-1);
            }
        }
        else
        {
            this.time.ValueText = "--:--.---";
        }
    }

}
