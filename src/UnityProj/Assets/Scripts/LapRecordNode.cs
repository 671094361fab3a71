/*
 * Shows one lap row with its label and a lap time in milliseconds. The time is formatted as
 * minutes, seconds and milliseconds, and a negative time shows as a dashed placeholder.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LapRecordNode : MonoBehaviour
{
    [SerializeField]
    private Text lapText;
    [SerializeField]
    private Text timeText;

    private int lap;
    private int time;

    public int Lap
    {
        get { return lap; }
        set {
            lap = value;
            lapText.text = "LAP " + (lap + 1);
        }
    }

    public string Lable
    {
        get { return lapText.text; }
        set { lapText.text = value; }
    }

    public int Time
    {
        get { return time; }
        set {
            time = value;
            if (time < 0)
            {
                timeText.text = "--:--.---";
            }
            else
            {
                TimeSpan t = TimeSpan.FromMilliseconds(time);
                // Example: 83456 ms shows as 01:23.456. Minutes wraps at the hour, so 3600000 ms
                // shows 00:00.000.
                timeText.text = string.Format("{0:00}:{1:00}.{2:000}", t.Minutes, t.Seconds, t.Milliseconds);
            }
        }
    }
}
