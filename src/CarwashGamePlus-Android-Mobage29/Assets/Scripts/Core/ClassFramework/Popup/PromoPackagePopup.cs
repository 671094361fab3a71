/*
 * Promo offer popup filled through SetData, with the generic refresh emptied. It shows the image,
 * price and purchase limit, and counts down to expiry. When the timer expires it stops the timer
 * and responds as internal button 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Twitchy.ObjHandler;
using Twitchy.Localization;

public class PromoPackagePopup : MessagePopup
{
    [SerializeField]
    private RawImage promoImg;
    [SerializeField]
    private UITimer offerTimer;

    protected override void refreshDisplay(){
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Assigned on each enable, so the expiry handler is attached whenever the popup becomes
        // active.
        offerTimer.OnExpiredTimer = onExpiredTimer;
    }

    public void SetData(Texture2D img, string priceText, DateTime expireTime, int limit, int total)
    {
        promoImg.texture = img;
        promoImg.enabled = true;
        valueAry[0].text = priceText;
        valueAry[0].enabled = true;
        // With total -1, a limit of -1 shows NO_LIMIT and any other limit ONE_TIME_ONLY. Otherwise
        // limit 1 and total 3 fill OFFER_LIMIT with "1/3".
        if (total == -1)
        {
            if (limit == -1)
            {
                valueAry[1].text = TwitchyDynamicLocalizer.Get("NO_LIMIT");
            }
            else
            {
                valueAry[1].text = TwitchyDynamicLocalizer.Get("ONE_TIME_ONLY");
            }
        }
        else
        {
            valueAry[1].text = string.Format(TwitchyDynamicLocalizer.Get("OFFER_LIMIT"), limit + "/" + total);
        }
        offerTimer.SetCountDownTimer(expireTime);
    }

    public override void setPopupData(Dictionary<string, object> _originalData)
    {
        if (_originalData.ContainsKey("NO_CANCEL")) {
            canCancel = false;
        }

        base.setPopupData(_originalData);
    }

    void onExpiredTimer()
    {
        offerTimer.DisableTimer();
        // Index 0 maps through internalBtnResponsePairs, or to Default when that table is empty.
        OnPopupResponded(0);
    }
}
