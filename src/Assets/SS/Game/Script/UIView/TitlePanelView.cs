/*
 * Runs the title screen. Once the enter animation finishes, the start prompt's alpha pulses back
 * and forth until the leave animation pauses it. Other methods write the player ID and version
 * texts, open or close an options overlay, and enable or disable ButtonList entries by fixed
 * index. Button 2 is active only while the overlay is shown. Set hides two objects when the
 * current server ID is PROD_CN and shows them otherwise.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TitlePanelView : UIPanelView
{
    [SerializeField]
    public Image img_start;
	[SerializeField]
	public Button btn_start;
    [SerializeField]
    protected AudioClip touchToStartSFX;

    [SerializeField]
    protected GameObject facebookGO;
    [SerializeField]
    protected GameObject dlcGO;

    private bool optionShow;

    private void UpdateImageAlpha(float value)
    {
        // Value 0 gives opaque white and 1 gives fully transparent white; only alpha changes.
        img_start.color = Color.white - Color.black * value;
    }

    public void SetPlayerId(string playerId)
    {
        // A null or empty ID clears the label instead of showing the prefix alone.
        if (Util.IsNullOrEmpty(playerId))
        {
            valueAry[0].text = string.Empty;
        }
        else
        {
            valueAry[0].text = Twitchy.Localization.TwitchyDynamicLocalizer.Get("PLAYER_ID") + " : " + playerId;
        }
    }

    public void SetVersion(string bundleVersion)
    {
        valueAry[1].text = Twitchy.Localization.TwitchyDynamicLocalizer.Get("VERSION") + bundleVersion;
    }

    public bool OptionShow { get { return optionShow; } }
    public void ShowOption()
    {
        Interfaces[0].Imgs[0].enabled = true;

        // optionShow and button 2 change only after the open animation completes.
        Interfaces[0].Anims[0].AcceptSetRequestedStateIndex(1, () =>
        {
            optionShow = true;
            buttonList[2].gameObject.SetActive(true);
        });
    }

    public void HideOption()
    {
        // The overlay image, flag and button 2 are switched off only after the close animation
        // completes.
        Interfaces[0].Anims[0].AcceptSetRequestedStateIndex(0, () =>
        {
            optionShow = false;

            Interfaces[0].Imgs[0].enabled = false;
            buttonList[2].gameObject.SetActive(false);
        });
    }

    protected override void Set()
    {
        base.Set();

        if (ServerCommManager.CurrentServerID == ServerCommManager.SERVER_ID.PROD_CN)
        {
            facebookGO.SetActive(false);
            dlcGO.SetActive(false);
        }
        else
        {
            facebookGO.SetActive(true);
            dlcGO.SetActive(true);
        }
    }

    public override void PlayViewEnterAnimation(Action callback)
    {
        // The overlay starts hidden and closed on every enter.
        Interfaces[0].Imgs[0].enabled = false;
        Interfaces[0].Anims[0].CurrentStateIndex = 0;

        Action _callback = () =>
            {
                // Ping-pongs the alpha between opaque and transparent, taking one second each way.
                TweenBridge.value(img_start.gameObject, UpdateImageAlpha, 0f, 1f, 1.0f).setLoopPingPong();

                if (callback != null)
                {
                    callback();
                }
            };

        base.PlayViewEnterAnimation(_callback);
    }

    public override void PlayViewLeaveAnimation(Action callback)
    {
        // Pauses the alpha tween; the image keeps whatever alpha it had.
        TweenBridge.pause(img_start.gameObject);

        base.PlayViewLeaveAnimation(callback);
    }

    public void EnableFBLogin(bool _isEnable)
    {
        ButtonList[5].interactable = _isEnable;
    }

    public void EnableCleanDLC(bool _isEnable)
    {
        ButtonList[3].interactable = _isEnable;
    }

    public void EnablePlayerPass(bool _isEnable)
    {
        ButtonList[4].interactable = _isEnable;
    }

    public void EnableOption(bool _isEnable)
    {
        ButtonList[1].gameObject.SetActive(_isEnable);
    }

}
