/*
 * Drives the top bar: a back button, an option button, a title box, a row of tab buttons with one
 * highlighted, notice badges and a team emblem. The option button and title box each have an
 * animation that goes to state 1 to enter and state 0 to leave. OnEnable caches both animations,
 * and the show, hide and enter/leave overrides depend on them. Hiding snaps an animation back to
 * state 0 while its object is briefly active, so the next show plays from the start.
 */
using System;
using System.Collections.Generic;
using Twitchy;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MenuShortcut : UIPanelView
{
    public enum MenuBtnIdx
    {
        /// <summary>
        /// NONE matches the -1 that currentIdx uses when no button is highlighted.
        /// </summary>
        NONE = -1,
        MAIN_PAGE,
        RACE,
        CUSTOMIZE,
        SHOP,
        SOCIAL,
        GUILD,
        CHAMPION,
        CAR,
        FRIEND
    }

    [SerializeField]
    protected Button backButton;

    [SerializeField]
    protected Button optionButton;
    protected TwitchyAnimation optionButtonAnimation;

    [SerializeField]
    GameObject mainButtons;

    [SerializeField]
    protected GameObject titleBox;
    protected TwitchyAnimation titleBoxAnimation;
    [SerializeField]
    protected Transform titleBoxPosCache;

    [SerializeField]
    protected WDButton[] wdButtonAry;

    [SerializeField]
    protected Vector2 titleBoxAnimPos;

    protected int currentIdx = -1;

    [SerializeField]
    protected LayoutElement[] buttonLayoutElements;

    public string TitleBoxString { get { return this.valueAry[0].text; } }

    [SerializeField]
    protected Image teamIcon;
    WDButton[] WDButtonAry { get { return wdButtonAry; } }

    public void ClearTeamIcon()
    {
        teamIcon.enabled = false;
    }

    public void SetTeamIcon(Dictionary<string, object> emblem)
    {
        if (emblem == null)
            ClearTeamIcon();
        else
        {
            // The emblem is copied with a blank "logogram", so the caller's dictionary is not
            // changed. The icon shows only when a sprite comes back.
            var emblem_noLogo = new Dictionary<string, object>(emblem);
            emblem_noLogo["logogram"] = "";
            EmblemManager.LoadEmblemSprite("teamEmblem", emblem_noLogo, sp =>
            {
                teamIcon.sprite = sp;
                teamIcon.enabled = (sp != null);
            }, false);
        }
    }



    public int CurrentIdx { get { return currentIdx; } }
    public bool IsTitleUsedCurrently
    {
        get
        {
            // The title counts as in use only when its box is active and it has text.
            return this.titleBox.gameObject.activeSelf && !Util.IsNullOrEmpty(this.valueAry[0].text);
        }
    }
    public bool IsOptionUsedCurrently
    {
        get
        {
            // The option button counts as in use when it is active and its animation has reached
            // state 1.
            return this.optionButton.IsActive() && this.optionButtonAnimation.CurrentStateIndex == 1;
        }
    }

    [SerializeField]
    protected Text[] noticeValueAry;
    protected void SetNoticeValue(int _noticeValueTextIndex, int _value)
    {
        // A value of 0 hides the whole badge, meaning the text's parent object, instead of showing
        // "0".
        if (_value == 0)
        {
            this.noticeValueAry[_noticeValueTextIndex].transform.parent.gameObject.SetActive(false);
        }
        else
        {
            this.noticeValueAry[_noticeValueTextIndex].transform.parent.gameObject.SetActive(true);
            this.noticeValueAry[_noticeValueTextIndex].text = _value.ToString();
        }
    }

    protected override void OnClickButton(int idx)
    {
        base.OnClickButton(idx);
    }

    public void HighLightButton(MenuBtnIdx idx)
    {
        HighLightButton((int)idx);
    }
    public void HighLightButton(int idx)
    {
        // Highlighting the current button again, or passing -1, does nothing.
        if (idx == this.CurrentIdx || idx == -1)
            return;

        this.currentIdx = idx;
        for (int i = 0; i < WDButtonAry.Length; i++)
        {
            var spriteChanger = (Twitchy.UI.TwitchySpriteChanger)WDButtonAry[i].TwitchyChangerAry[0];
            var linearAnimation = (Twitchy.Animation.TwitchyCustomLinearAnimation)WDButtonAry[i].TwitchyChangerAry[1];
            // The chosen button animates to state 1, is drawn above its siblings and widens to
            // 130. The others go back to 120.
            if (this.currentIdx == i)
            {
                spriteChanger.IsVisible = true;
                linearAnimation.AcceptSetRequestedStateIndex(1, null);
                WDButtonAry[i].transform.SetAsLastSibling();
                buttonLayoutElements[i].preferredWidth = 130;
            }
            else
            {
                spriteChanger.IsVisible = false;
                // A button that was heading to state 1 animates back to 0. Any other button is set
                // to 0 at once.
                if (linearAnimation.RequestedStateIndex == 1)
                {
                    linearAnimation.AcceptSetRequestedStateIndex(0, null);
                }
                else
                {
                    linearAnimation.CurrentStateIndex = 0;
                }
                buttonLayoutElements[i].preferredWidth = 120;
            }

        }
    }

    /// <summary>
    /// Clears the highlight on every button using the same reset as the unselected branch above.
    /// </summary>
    public void UnHighLightButton()
    {
        this.currentIdx = -1;
        for (int i = 0; i < WDButtonAry.Length; i++)
        {
            var linearAnimation = (Twitchy.Animation.TwitchyCustomLinearAnimation)WDButtonAry[i].TwitchyChangerAry[1];
            ((Twitchy.UI.TwitchySpriteChanger)WDButtonAry[i].TwitchyChangerAry[0]).IsVisible = false;
            if (linearAnimation.RequestedStateIndex == 1)
            {
                linearAnimation.AcceptSetRequestedStateIndex(0, null);
            }
            else
            {
                linearAnimation.CurrentStateIndex = 0;
            }
            buttonLayoutElements[i].preferredWidth = 120;
        }
    }

    public void AddBackButtonListener(UnityAction callback)
    {
        this.backButton.onClick.AddListener(callback);
    }

    public void RemoveBackButtonListener(UnityAction callback)
    {
        this.backButton.onClick.RemoveListener(callback);
    }

    public void RemoveAllBackButtonListener()
    {
        this.backButton.onClick.RemoveAllListeners();
    }

    public void SetOptionButtonText(string title)
    {
        this.valueAry[2].text = title;
    }

    public void SetOptionButton(string title, bool visible, bool runAnim = true, UnityAction _callback = null)
    {
        this.valueAry[2].text = title;

        // Hiding activates the button only long enough to reset its animation to state 0, then
        // drops every click listener.
        if(!visible)
        {
            this.optionButton.gameObject.SetActive(true);
            this.optionButtonAnimation.CurrentStateIndex = 0;
            this.optionButton.gameObject.SetActive(false);
            this.optionButton.onClick.RemoveAllListeners();
        }
        else
        {
            if(_callback != null)
            {
                // Showing keeps any existing listeners, so each call with a callback adds one
                // more.
                this.optionButton.onClick.AddListener(_callback);
            }
        }

        this.optionButton.gameObject.SetActive(visible);
        // The enter animation runs only if the button is active in the hierarchy, not just set
        // active itself.
        if (this.optionButton.gameObject.activeInHierarchy && runAnim)
        {
            AcceptRunOptionAnimation(true, null);
        }
    }

    public void RemoveAllOptionListeners()
    {
        this.optionButton.onClick.RemoveAllListeners();
    }

    public void SetTitle(string title, bool visible, bool runAnim = true)
    {
        // A null or empty title leaves the previous text in place.
        if (title != string.Empty && !string.IsNullOrEmpty(title))
        {
            this.valueAry[0].text = title;
        }

        if (!visible)
        {
            // The title box is reset to state 0 while briefly active, so the next show animates in
            // from the start.
            this.titleBox.gameObject.SetActive(true);
            this.titleBoxAnimation.CurrentStateIndex = 0;
            this.titleBox.gameObject.SetActive(false);
        }

        this.titleBox.gameObject.SetActive(visible);
        if (this.titleBox.gameObject.activeInHierarchy && runAnim)
        {
            AcceptRunTitleAnimation(true, null);
        }
        
    }

    public void SetShortcutVisible(bool isVisible)
    {
        this.mainButtons.SetActive(isVisible);
    }

    public void SetBackButtonVisible(bool visible)
    {
        this.backButton.gameObject.SetActive(visible);
    }

    protected void Display()
    {
        // Hides the first six notice badges by giving each a value of 0.
        for (int i = 0; i < 6; i++)
        {
            SetNoticeValue(i, 0);
        }
    }

    protected override void Set()
    {
        base.Set();

        SetAnimsDefaultStates();
    }

    protected override void OnEnable()
    {
        // Both animation components are cached before the base OnEnable and Display run, so later
        // calls can use them.
        titleBoxAnimation = titleBox.GetComponent<TwitchyAnimation>();
		optionButtonAnimation = optionButton.GetComponent<TwitchyAnimation>();

        base.OnEnable();
        Display();
    }

    public void AcceptRunAnimation(TwitchyAnimation anim, bool _isEnter, Delegate.VoidDelegate _callback)
    {
        // Running animations are stopped before the new target state is requested.
        anim.AcceptStopAllAnimation();
        if (_isEnter)
        {
            anim.AcceptSetRequestedStateIndex(1, _callback);
        }
        else
        {
            anim.AcceptSetRequestedStateIndex(0, _callback);
        }
    }

    public void AcceptRunOptionAnimation(bool _isEnter, Delegate.VoidDelegate _callback)
    {
        AcceptRunAnimation(this.optionButtonAnimation, _isEnter, delegate {
            // The callback makes the option button clickable after an enter and unclickable after
            // a leave, then calls the caller's callback.
            this.optionButton.interactable = _isEnter;
            if (_callback != null)
            {
                _callback();
            }
        });
    }

    public void AcceptRunTitleAnimation(bool _isEnter, Delegate.VoidDelegate _callback)
    {
        AcceptRunAnimation(this.titleBoxAnimation, _isEnter, _callback);
    }

    public override void PlayViewEnterAnimation(Action callback)
    {
        // The title box's transform animation goes into the layered slot at titleBoxAnimPos (x, y)
        // only while the box is active. Otherwise the slot is cleared so the hidden title does not
        // animate.
        if (this.titleBox.gameObject.activeSelf)
        {
            this.panelChangeAnimationController.LayeredAnimations[(int)this.titleBoxAnimPos.x, (int)this.titleBoxAnimPos.y] = this.titleBox.GetComponent<Twitchy.Animation.TwitchyTransformDynamic>();
        }
        else
        {
            this.panelChangeAnimationController.LayeredAnimations[(int)this.titleBoxAnimPos.x, (int)this.titleBoxAnimPos.y] = null;
        }
        base.PlayViewEnterAnimation(callback);
    }

    public override void PlayViewLeaveAnimation(Action callback)
    {
        if (this.titleBox.gameObject.activeSelf)
        {
            this.panelChangeAnimationController.LayeredAnimations[(int)this.titleBoxAnimPos.x, (int)this.titleBoxAnimPos.y] = this.titleBox.GetComponent<Twitchy.Animation.TwitchyTransformDynamic>();
        }
        else
        {
            this.panelChangeAnimationController.LayeredAnimations[(int)this.titleBoxAnimPos.x, (int)this.titleBoxAnimPos.y] = null;
        }
        base.PlayViewLeaveAnimation(callback);
    }

    public void PlayButtonHighlightAnimation(int btnIdx)
    {
        // Scales the button to 1.1 over 0.4 seconds and back, looping until it is stopped.
        var tweener = TweenBridge.scale(this.buttonList[btnIdx].gameObject, Vector3.one * 1.1f, 0.4f);
        tweener.setLoopPingPong();
    }

    public void StopButtonHighlightAnimation(int btnIdx)
    {
        // Cancels the button's tweens and restores its normal scale.
        TweenBridge.cancel(this.buttonList[btnIdx].gameObject);
        this.buttonList[btnIdx].transform.localScale = Vector3.one;
    }
}
