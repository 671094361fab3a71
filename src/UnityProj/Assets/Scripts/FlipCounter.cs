/*
 * Shows an integer in a Text, either as a plain number or as a mm:ss.fff time; StartFilp tweens
 * the shown value between two numbers and Skip jumps straight to one, both through the Value
 * setter.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A number in the result boxes that counts ("flips") from one value to another.
/// As a time counter it shows milliseconds as mm:ss.fff, and a negative time as --:--.---
/// </summary>
public class FlipCounter : MonoBehaviour
{
    [SerializeField]
    private Text valueText;
    [SerializeField]
    private bool isTime;
    [SerializeField]
    private float flipTime = 0.5f;

    private int value;

    public int Value
    {
        get { return value; }
        set
        {
            this.value = value;
            // Every assignment reformats the text, so tween steps and skips update the display at
            // once.
            this.valueText.text = this.Format(value);
        }
    }

    public string ValueText
    {
        get { return this.valueText.text; }
        // Setting ValueText changes only the label; Value keeps its previous number.
        set { this.valueText.text = value; }
    }

    private string Format(int val)
    {
        if (!this.isTime)
        {
            return val.ToString();
        }

        if (val < 0)
        {
            return "--:--.---";
        }

        TimeSpan t = TimeSpan.FromMilliseconds(val);
        // Hours are dropped: 3,723,456 ms is 1 h 2 min 3.456 s and shows as "02:03.456".
        return string.Format("{0:00}:{1:00}.{2:000}", t.Minutes, t.Seconds, t.Milliseconds);
    }

    public void StartFilp(int from, int to, Action callback)
    {
        // Cancelling first stops an earlier flip on this object from writing over the new one.
        TweenBridge.cancel(this.gameObject);
        this.Value = from;
        TweenBridge.value(this.gameObject, (float f) =>
        {
            this.Value = Mathf.RoundToInt(f);
        }, from, to, this.flipTime).setOnComplete(() =>
        {
            // Setting the exact end value covers any rounding left by the last tween step.
            this.Value = to;
            if (callback != null)
            {
                callback();
            }
        });
    }

    public void Skip(int val)
    {
        // Cancelling skips the tween's completion, so a running StartFilp never calls its
        // callback.
        TweenBridge.cancel(this.gameObject);
        this.Value = val;
    }
}
