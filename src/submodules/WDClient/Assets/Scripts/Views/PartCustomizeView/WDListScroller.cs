/*
 * Extends ListScroller with scroll sounds and switchable hiding of button GameObjects through the
 * custom visibility area. Set subscribes to the base's closest-button and focus events, and each
 * of them plays the scroll sound. A focus on the same button within closeBtnClickTime seconds of
 * the last sound is skipped, so one button does not sound twice. Stopping the optimizations also
 * reactivates every button.
 */
using ListScrollerCollections;
using UnityEngine;

public class WDListScroller : ListScroller
{
    [SerializeField]
    protected WDListScroller_CustomVisibilityArea listScrollerCustomVisibilityArea;

    protected int lastButtonMadeSoundIndex;

    protected float lastMadeSoundTime;
    [SerializeField]
    protected float closeBtnClickTime = 0.3f;
    [SerializeField]
    protected bool isOptimizedByDefault = true;
    [SerializeField]
    protected bool isPlayBtnChangeSFX = true;

    public bool IsPlayBtnChangeSFX
    {
        get
        {
            return isPlayBtnChangeSFX;
        }
        set
        {
            isPlayBtnChangeSFX = value;
        }
    }
    
    protected override void Set()
    {
        base.Set();
        onButtonClosestChanged += HandleOnButtonClosestChanged;
        onButtonFocused += HandleOnButtonFocused;

        // Because the timer starts here, a focus on button 0 (the default of
        // lastButtonMadeSoundIndex) within closeBtnClickTime after setup is silent.
        lastMadeSoundTime = Time.time;
        if (isOptimizedByDefault)
            listScrollerCustomVisibilityArea.StartBtnGOHiding();
    }

    protected void HandleOnButtonClosestChanged(int _buttonIndex)
    {
        // Recorded even when isPlayBtnChangeSFX is false, so the focus check keeps using the
        // latest scroll position.
        lastButtonMadeSoundIndex = _buttonIndex;
        lastMadeSoundTime = Time.time;

        if(isPlayBtnChangeSFX)
            AudioManager.PlaySFX(AudioManager.SFXEnum.ListScroller_Scroll);
    }

    protected void HandleOnButtonFocused(int _buttonIndex)
    {
        // Example: with closeBtnClickTime 0.3, scrolling lands on button 4 at t=10.0. A focus on
        // button 4 at t=10.2 returns silently, and at t=10.4 it plays.
        if (lastButtonMadeSoundIndex == _buttonIndex && lastMadeSoundTime + closeBtnClickTime > Time.time)
        {
            return;
        }
        else
        {
            lastButtonMadeSoundIndex = _buttonIndex;
        }

        lastMadeSoundTime = Time.time;
        if(isPlayBtnChangeSFX)
            AudioManager.PlaySFX(AudioManager.SFXEnum.ListScroller_Scroll);
    }

    public void StopAllOptimizations()
    {
        listScrollerCustomVisibilityArea.StopBtnGOHiding();
        // Buttons may have been deactivated by the hiding, so each one is switched back on; a null
        // list is skipped.
        if (buttonContainer.Buttons != null)
        {
            for (int i = 0; i < buttonContainer.Buttons.Count; i++)
            {
                buttonContainer.Buttons[i].gameObject.SetActive(true);
            }
        }
    }

    public void StartAllOptimizations()
    {
        listScrollerCustomVisibilityArea.StartBtnGOHiding();
    }
}
