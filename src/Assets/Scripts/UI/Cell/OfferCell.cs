/*
 * An option cell with a label image and an expiry countdown. When the countdown ends, it reports
 * its button index and itself to the registered callbacks and then deactivates itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class OfferCell : OptionCell, ICellTimer
{
    private Action<int, ItemCell> OnTimerExpired;

    [SerializeField] protected UITimer timer;
    [SerializeField] protected GameObject timerFrame;
    [SerializeField] protected Image lableImg;

    public void SetTimer(DateTime expireTime)
    {
        // The cell is shown first, since an earlier expiry may have deactivated it.
        gameObject.SetActive(true);
        timer.OnExpiredTimer = OnExpiredCallback;

        var diffTimespan = expireTime - DateTime.UtcNow;

        timer.SetCountDownTimer(expireTime);
    }

    public void SetTimer(DateTime expireTime, Action<int, ItemCell> expireCallback)
    {
        // The callback is added before the timer starts, so it is already in place when expiry
        // fires.
        OnTimerExpired += expireCallback;
        SetTimer(expireTime);
    }

    private void OnExpiredCallback()
    {
        if (OnTimerExpired != null)
        {
            OnTimerExpired(buttonIdx, this);
        }

        gameObject.SetActive(false);
    }

    public virtual Sprite Lable
    {
        get { return lableImg.sprite; }
        set
        {
            lableImg.enabled = value != null;
            if (lableImg.enabled)
                lableImg.sprite = value;
        }
    }

    public Image LableImg
    {
        get { return lableImg; }
    }
}
