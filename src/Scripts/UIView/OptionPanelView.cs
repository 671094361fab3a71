/*
 * Drives the options screen: the player name, player ID and version labels, BGM and SFX volume
 * sliders, a skip-dialog toggle and buttons for language, social account links, account deletion,
 * secret code and two web pages. Nothing is done here directly: the sliders, toggle, name field
 * and most buttons only forward to public Action fields that an outside controller fills in. Each
 * forward checks for null, so an unassigned action simply does nothing. Slider listeners are
 * attached in Set, button handlers in SetInternalBtns, and the name listener is added on enable
 * and removed on disable.
 */
using UnityEngine;
using UnityEngine.UI;
using Twitchy;
using System;
using Twitchy.Localization;

public class OptionPanelView : UIPanelView
{
    public Action<string> OnNameEdited;

    [SerializeField]
    private InputField nameInputField;

    [SerializeField]
    private ScrollRect scrollRect;

    [SerializeField]
    private UITableCell packageCellPrefab;

    [SerializeField]
    private Slider[] sliderAry;

    [SerializeField]
    private Toggle skipDialogToggle;

    [SerializeField]
    private GameObject seperationLineGo;

    [SerializeField]
    private GameObject[] snsLoginOptionGOList;

    public Action<bool> onToggleSkipDialog;

    public Action onChangeLanguage;

    public Action OnClickGooglePlusBtn;

    public Action OnClickFacebookConnectBtn;

    public Action OnClickDeleteAccountBtn;

    public Action OnClickShowSecretCodeBtn;

    public Action<float> onBGMVolumeChange;

    public Action<float> onSFXVolumeChange;

    /// <summary>
    /// Set name in input when active
    /// </summary>
    /// <param name="_playerName"></param>
    /// <param name="_playerID"></param>
    public void SetData(string _playerName, string _playerID)
    {
        nameInputField.text = _playerName;
        // valueAry slots used by this panel: 1 player ID, 2 and 3 the two Facebook button labels,
        // 4 version text.
        valueAry[1].text = _playerID;
    }

    public void SetVersion(string bundleVersion)
    {
        valueAry[4].text = TwitchyDynamicLocalizer.Get("VERSION") + bundleVersion;
    }

    public void DisableSNSLogin()
    {
        // Hides the separator line and every social login option object, not just makes them
        // non-interactive.
        seperationLineGo.SetActive(false);
        for (int i = 0; i < snsLoginOptionGOList.Length; i++)
        {
            snsLoginOptionGOList[i].SetActive(false);
        }
    }

    protected override void OnEnable()
    {
        if(nameInputField != null)
        {
            // Paired with RemoveListener in OnDisable so that repeated enable and disable cycles
            // do not stack duplicate name handlers.
            nameInputField.onEndEdit.AddListener(HandleOnEndEditName);
        }
        base.OnEnable();

        // Flurry Tracking
        FlurryTopManager.LogEnterPage("Option", "Main");
    }

    protected override void OnDisable()
    {
        if (nameInputField != null)
        {
            nameInputField.onEndEdit.RemoveListener(HandleOnEndEditName);
        }
    }

    /// <summary>
    /// Slider index 0 is the BGM volume and 1 is the SFX volume; any other index is ignored.
    /// </summary>
    protected void handleOnValueChanged(int _i, float _value)
    {
        if (_i == 0)
        {
            if (onBGMVolumeChange != null)
            {
                onBGMVolumeChange(_value);
            }
        }
        else if(_i == 1)
        {
            if (onSFXVolumeChange != null)
            {
                onSFXVolumeChange(_value);
            }
        }
    }

    protected override void Set()
    {
        base.Set();

        // Slider Change
        for (int i = 0; i < sliderAry.Length; i++)
        {
            // The loop variable is copied so each closure keeps its own slider index instead of
            // sharing one.
            int currentIndex = i;
            sliderAry[i].onValueChanged.AddListener((float _changedValue)=>
            {
                handleOnValueChanged(currentIndex, _changedValue);
            });
        }

        // These are set after the listeners are attached, so a value that differs from the
        // slider's current one fires onValueChanged and passes the stored volume back out through
        // the volume actions.
        sliderAry[0].value = AudioManager.GetBGMVolume();
        sliderAry[1].value = AudioManager.GetSFXVolume();
    }

    protected override void SetInternalBtns()
    {
        // Change Language
        internalButtonAry[0].onClick = (GameObject _go) =>
        {
            if(onChangeLanguage != null)
            {
                onChangeLanguage();
            }
        };

        // Google Connect
        internalButtonAry[1].onClick = (GameObject _go) =>
        {
            if(OnClickGooglePlusBtn != null)
                OnClickGooglePlusBtn();
        };

        // Facebook connect
        internalButtonAry[2].onClick = (GameObject _go) =>
        {
            if (OnClickFacebookConnectBtn != null)
                OnClickFacebookConnectBtn();
        };

        // Delete Account
        internalButtonAry[3].onClick = (GameObject _go) =>
        {
            if(OnClickDeleteAccountBtn != null)
                OnClickDeleteAccountBtn();
        };

        // 密码口令
        internalButtonAry[4].onClick = (GameObject _go) =>
        {
            if (OnClickShowSecretCodeBtn != null)
                OnClickShowSecretCodeBtn();
        };

        // 用户协议
        internalButtonAry[6].onClick = (GameObject _go) =>
        {
            Application.OpenURL(GlobalSettings.tosLink);
        };

        // 隐私政策
        internalButtonAry[7].onClick = (GameObject _go) =>
        {
            Application.OpenURL(GlobalSettings.privacyLink);
        };

        // Toggle changes from the player, and from SetSkipDialog when the value changes, are sent
        // on through onToggleSkipDialog.
        skipDialogToggle.onValueChanged.AddListener(HandleOnToggleSkipDialog);
        base.SetInternalBtns();
    }

    /// <summary>
    /// Index 1 of the animation state is the enabled look and 0 the disabled one; by default the
    /// change is applied at once.
    /// </summary>
    public void EnableOrDisableGooglePlusConnectBtn(bool _isEnable, bool _isImmediate = true)
    {
        internalButtonAry[1].Btn.interactable = _isEnable;

        if (_isImmediate)
        {
            internalButtonAry[1].TwitchyAnimations[0].CurrentStateIndex = _isEnable ? 1 : 0;
        }
        else
        {
            internalButtonAry[1].TwitchyAnimations[0].RequestedStateIndex = _isEnable ? 1 : 0;
        }
    }

    public void EnableOrDisableFacebookConnectBtn(bool _isEnable, bool _isImmediate = true)
    {
        internalButtonAry[2].Btn.interactable = _isEnable;

        if (_isImmediate)
        {
            internalButtonAry[2].TwitchyAnimations[0].CurrentStateIndex = _isEnable ? 1 : 0;
        }
        else
        {
            internalButtonAry[2].TwitchyAnimations[0].RequestedStateIndex = _isEnable ? 1 : 0;
        }
    }

    public void SetFacebookConnectBtnLable(bool fbConnected)
    {
        // Exactly one of the two labels is shown: slot 3 when connected, slot 2 when not.
        valueAry[2].gameObject.SetActive(!fbConnected);
        valueAry[3].gameObject.SetActive(fbConnected);
    }

    public void SetSkipDialog(bool skip)
    {
        skipDialogToggle.isOn = skip;
    }

    public void EnableSecretCodeBtn(bool _isEnable)
    {
        // The secret-code button is hidden entirely, whereas the language button below is only
        // made non-interactable.
        internalButtonAry[4].gameObject.SetActive(_isEnable);
    }

    public void EnableChangeLanguageBtn(bool _isEnable)
    {
        internalButtonAry[0].Btn.interactable = _isEnable;
    }

    private void HandleOnEndEditName(string newName)
    {
        if (OnNameEdited != null)
            OnNameEdited(newName);
    }

    private void HandleOnToggleSkipDialog(bool value)
    {
        if (onToggleSkipDialog != null)
            onToggleSkipDialog(value);
    }
}
