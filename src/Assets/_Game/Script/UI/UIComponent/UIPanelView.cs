/*
 * Base behaviour for a UI panel that animates in and out through an animation controller, forwards
 * clicks from two button arrays as indexed callbacks, and applies auto-localization to mapped
 * Texts and Images. PlayViewEnterAnimation first runs one-time setup through ReportSet, then moves
 * the controller from the first entry of enterAnimationStatesSteps to the second, and the leave
 * animation runs the reverse. While either animation plays, button clicks are dropped. OnEnable
 * wires the list buttons and spawns decorative prefab copies into the background canvas; OnDisable
 * removes the listeners and destroys the copies.
 */
using UnityEngine;
using UnityEngine.UI;
using Twitchy;
using Twitchy.Animation;
using Twitchy.Iterators;
using Twitchy.Localization;
using Twitchy.UI;
using System;

public class UIPanelView : MonoBehaviour
{
	public enum PanelAnimIndex { MainAnimIndex, CustomAnimIndex }

	/// <summary>
	/// Clicks are reported through OnClickPanelButton with the button's array index.
	/// </summary>
	[SerializeField]
	protected Button[] buttonList;

	/// <summary>
	/// Clicks are reported through OnClickInternalPanelButton with the array index; null entries
	/// are skipped.
	/// </summary>
	[SerializeField]
	protected TwitchyButton[] internalButtonAry; 
	[SerializeField] protected bool isButtonListPlaySFX = true;
	/// <summary>
	/// When true, the back-button handler reports the press as consumed unless the view is static.
	/// </summary>
	[SerializeField] protected bool isInternalView = true;

	[SerializeField] protected TwitchyGeneralInterface[] interfaces;
	[SerializeField] protected Text[] valueAry;

	[SerializeField]
	protected TwitchyAnimationController panelChangeAnimationController;
	[SerializeField]
	protected bool isWillPlayEnterPanelAnimation = true;
	[SerializeField]
	protected bool isWillPlayLeavePanelAnimation = true;
	/// <summary>
	/// Runtime copies of pfb_backCanvasDecorativeGOAry, created in OnEnable and destroyed in
	/// OnDisable.
	/// </summary>
	protected GameObject[] backCanvasDecorativeGOAry;
	[SerializeField] protected GameObject[] pfb_backCanvasDecorativeGOAry;
	[SerializeField]
	protected bool changeBackground;
	[SerializeField]
	protected bool changeBackgroundMusic;
	[SerializeField]
	protected bool isDynamicChangeBG = false;
	[SerializeField]
	protected bool loopBackgroundMusic = true;
	[SerializeField]
	protected AudioManager.BGMEnum bgm;
	[SerializeField]
	protected Sprite sp_background;
	/// <summary>
	/// The enter animation jumps to entry 0 and animates to entry 1, and the leave animation does
	/// the reverse, so both entries must exist whenever a controller is assigned.
	/// </summary>
	[SerializeField]
	protected int[] enterAnimationStatesSteps = new int[]{0, 1};
	[SerializeField]
	protected RectTransform cacheTransform;
	[SerializeField]
    protected bool isCoverView;
	/// <summary>
	/// A static view ignores the back button: the handler returns false without animating or
	/// calling anything.
	/// </summary>
	[SerializeField]
    protected bool isStaticView;

	[SerializeField]
	protected bool isPlayingEnterPanelAnimation ;
	[SerializeField]
	protected bool isPlayingLeavePanelAnimation ;
	protected bool isPanelShown = false;

	/// <summary>
	/// Set by ReportSet so Set runs only on the first enter animation or AcceptSet; AcceptReset
	/// calls Set regardless.
	/// </summary>
	protected bool isSet;
	protected bool isAnimDefaultStateSet = false;
	private bool isInternalBtnsSet = false;

	/// <summary>
	/// Maps each Text to a localization key and each Image to a sprite list; both are applied in
	/// SetAutoLocalization.
	/// </summary>
	[HideInInspector] [SerializeField] protected TextDictionary textDict = new TextDictionary ();
	[HideInInspector] [SerializeField] protected ImageLocalizeDictionary imageLocalizeDict = new ImageLocalizeDictionary();

	[Serializable]
	public class TextDictionary : TwitchyPseudoSerializableDictionary<Text, string>
	{
	}

	[Serializable]
	public class ImageLocalizeDictionary : TwitchyPseudoSerializableDictionary<Image, SpriteListWrapper>
	{
	}

	public System.Action OnEnterAnimComplete;
    public System.Action OnLeaveAnimComplete;

	public Action<int> OnClickPanelButton;

	public Action<int> OnClickInternalPanelButton;
	
    public Action OnClickBackButton;

	public Button[] ButtonList { get { return buttonList; } }
	public TwitchyButton[] InternalButtonAry { get { return internalButtonAry; } }
	public TwitchyGeneralInterface[] Interfaces { get { return interfaces; } }
    public bool IsDynamicChangeBG { get { return isDynamicChangeBG; } }
    public bool IsCoverView {get{return isCoverView;}}
    public bool IsInternalView { get { return isInternalView; } }
    public bool IsStaticView { get { return isStaticView; } }
    public bool IsViewReady { get { return isSet; } }
    
	/// <summary>
	/// Out-of-range indexes and empty slots are ignored.
	/// </summary>
	public void SetTextValue(int idx, string value)
	{
		if (idx > -1 && idx < valueAry.Length ){
			if(valueAry[idx]!=null) valueAry[idx].text = value;
		}
	} 

    public bool IsWillPlayEnterPanelAnimation { get { return isWillPlayEnterPanelAnimation; } }
    public bool IsWillPlayLeavePanelAnimation { get { return isWillPlayLeavePanelAnimation; } }

    public bool IsPlayingEnterPanelAnimation{get{ return isPlayingEnterPanelAnimation; }}
    public bool IsPlayingLeavePanelAnimation{get{ return isPlayingLeavePanelAnimation; }}

    //当面板播放进入动画开始的时候就可以视作显示状态
    public bool IsPanelShown { get { return isPanelShown || isPlayingEnterPanelAnimation; } }
    public AudioManager.BGMEnum BGM { get { return bgm; } }
	public int[] EnterAnimationStatesSteps { get { return enterAnimationStatesSteps; } }

	public TextDictionary TextDict { get { return textDict; } }
	public ImageLocalizeDictionary ImageLocalizeDict { get { return imageLocalizeDict; } }

	[SerializeField]
	protected bool menuBackButtonHandle = false;
	/// <summary>
	/// Returned by the back-button handler for non-internal views, telling the caller whether this
	/// panel consumed the press.
	/// </summary>
	public bool MenuBackButtonHandled{
		get{
			return menuBackButtonHandle;
		}
		set{
			menuBackButtonHandle = value;
		}
	}

	public bool NeedChangeBackground { get { return changeBackground; } }
	public bool NeedChangeBackgroundMusic { get { return changeBackgroundMusic; } }
	public bool NeedLoopBackgroundMusic { get { return loopBackgroundMusic; } }

	public virtual Sprite BackgroundSprite { get { return sp_background; } }

	/// <summary>
	/// Falls back to this object's transform, which must be a RectTransform or the cast throws.
	/// </summary>
	public RectTransform CacheTransform
{
	get
		{
			if (cacheTransform == null)
			{
				// Only safe to use transform from MonoBehaviour.Awake or after.
				cacheTransform = (RectTransform)transform;
			}
			return cacheTransform;
		}
	}


	protected virtual void ReportSet()
	{
		if (isSet) return;
		isSet = true;
		this.Set();
	}

    public bool HandleOnGlobalBackButtonClick(bool _isPlayLeaveAnimation)
    {
        return this.HandleOnGlobalBackButtonClick(_isPlayLeaveAnimation, null);
    }

    public bool HandleOnGlobalBackButtonClick(Delegate.VoidDelegate _callback)
    {
        return this.HandleOnGlobalBackButtonClick(true, _callback);
    }

    public bool HandleOnGlobalBackButtonClick()
    {
        return this.HandleOnGlobalBackButtonClick(true, null);
	}

	/// <summary>
	/// With animation, the callback and OnClickBackButton run only when the leave animation
	/// completes; without it, only OnClickBackButton runs and the callback is not invoked. The
	/// return value is given at once and does not wait for the animation.
	/// </summary>
	protected virtual bool HandleOnGlobalBackButtonClick(bool isPlayLeaveAnimation, Delegate.VoidDelegate _callback)
    {
        if(isStaticView){
            return false;
        }
        if (isPlayLeaveAnimation)
        {
            this.PlayViewLeaveAnimation(()=>{
                Delegate.SafeCall(_callback);
                if (OnClickBackButton != null){
                    OnClickBackButton();
                }
            });
        }else{
            if (OnClickBackButton != null){
                OnClickBackButton();
            }
        }
        if (this.isInternalView){
            return true;
        }
        return menuBackButtonHandle;
	}

	protected virtual void SetInternalBtns(){
		// Set can run again through AcceptReset, and without this guard each run would add another
		// click handler to every internal button.
		if (isInternalBtnsSet) return;
		isInternalBtnsSet = true;
		for (int i = 0; i < internalButtonAry.Length; i++) {
			if (internalButtonAry [i] != null)
			{
				// Copies the loop variable so each handler reports its own index instead of the
				// last value of i.
				int tmpIdx = i;
				internalButtonAry [i].onClick += (pfb_backCanvasDecorativeGOAry)=>{
					if (isPlayingEnterPanelAnimation || isPlayingLeavePanelAnimation) return;
					if(OnClickInternalPanelButton!=null) OnClickInternalPanelButton(tmpIdx);
				};
			}
		}
	}

	/// <summary>
	/// Hands each mapped Text with its key and each mapped Image with its sprite list to the
	/// dynamic localizer.
	/// </summary>
	protected virtual void SetAutoLocalization(){
		foreach (var pair in textDict.pseudoDict)
		{
			TwitchyDynamicLocalizer.AutoLocalize (pair.Key, pair.Value);
		}
		foreach (var pair in imageLocalizeDict.pseudoDict)
		{
			TwitchyDynamicLocalizer.AutoLocalizeImage (pair.Key, pair.Value.list);
		}
	}

	/// <summary>
	/// Localization is reapplied on every call, while the internal buttons are wired only on the
	/// first.
	/// </summary>
	protected virtual void Set ()
	{
        SetAutoLocalization ();

		SetInternalBtns();
	}

	protected virtual void OnEnable(){
		for(int i=0;i<buttonList.Length;i++){
			// Copies the loop variable so each listener reports its own button index.
			int idx = i;
			buttonList [i].onClick.AddListener (()=>{
				OnClickButton(idx);
			});
		}
		backCanvasDecorativeGOAry = new GameObject[pfb_backCanvasDecorativeGOAry.Length];
		for(int i=0;i<pfb_backCanvasDecorativeGOAry.Length;i++){
			backCanvasDecorativeGOAry[i] = GameObject.Instantiate(pfb_backCanvasDecorativeGOAry[i]);
			// Passes each copy to the main UI background controller, so MainUIController.Instance
			// must exist whenever the panel is enabled.
			MainUIController.Instance.BackgroundController.AcceptAddGOToBackCanvas(backCanvasDecorativeGOAry[i]);
		}
	}
	protected virtual void OnDisable(){
		foreach (var btn in buttonList)
		{
			// Removes every listener on these buttons, including any added by other code, not only
			// those from OnEnable.
			btn.onClick.RemoveAllListeners ();
		}
		if(backCanvasDecorativeGOAry!=null){
			for(int i=0;i<backCanvasDecorativeGOAry.Length;i++){
				GameObject.Destroy(backCanvasDecorativeGOAry[i]);
			}
		}
		backCanvasDecorativeGOAry = null;
	}

	protected virtual void OnClickButton (int idx)
	{
		// Clicks during an enter or leave animation are dropped, so no callback runs until the
		// animation completes.
		if (isPlayingEnterPanelAnimation || isPlayingLeavePanelAnimation) return;

		if(isButtonListPlaySFX)
		{
			AudioManager.PlaySFX(AudioManager.SFXEnum.GeneralBtnClick);
		}

		if(OnClickPanelButton!=null) OnClickPanelButton(idx);
	}

	/// <summary>
	/// Same as the one-argument overload, except the caller decides on the click sound and dropped
	/// clicks are logged.
	/// </summary>
	protected virtual void OnClickButton(int idx, bool _isWithSFX){
		if (isPlayingEnterPanelAnimation || isPlayingLeavePanelAnimation){
			TwitchyDebug.Log("OnClickButton: isPlayingEnterPanelAnimation || isPlayingLeavePanelAnimation");
			return;
		}
		if (_isWithSFX)
		{
			AudioManager.PlaySFX(AudioManager.SFXEnum.GeneralBtnClick);
		}

		if (OnClickPanelButton != null) OnClickPanelButton(idx);
	}

    public void PlayViewEnterAnimation()
	{
        PlayViewEnterAnimation(null);
	}

    public virtual void PlayViewEnterAnimation(System.Action callback)
	{
		// Runs first so localization and internal button wiring are in place before the panel
		// shows.
		ReportSet();
		if (panelChangeAnimationController != null)
		{
			SetAnimsDefaultStates ();
			// Jumps straight to the start state so the request below always animates from entry 0,
			// even if a leave animation left the controller elsewhere.
			panelChangeAnimationController.CurrentStateIndex = enterAnimationStatesSteps[0];
			isPlayingEnterPanelAnimation = true;
			panelChangeAnimationController.AcceptSetRequestedStateIndex(enterAnimationStatesSteps[1], ()=>{
				isPlayingEnterPanelAnimation = false;
				HandleOnPlayEnterAnimationComplete(callback);
			});
		}
		else
		{
			HandleOnPlayEnterAnimationComplete(callback);
		}
	}

	/// <summary>
	/// Marks the panel shown before the caller's callback and then OnEnterAnimComplete run.
	/// </summary>
	protected virtual void HandleOnPlayEnterAnimationComplete(System.Action callback){
		isPanelShown = true;
		if (callback != null) callback();
		if (OnEnterAnimComplete != null) OnEnterAnimComplete();
	}

    public void PlayViewLeaveAnimation()
	{
        PlayViewLeaveAnimation(null);
	}

    public virtual void PlayViewLeaveAnimation(System.Action callback)
    {
        // The panel counts as hidden as soon as leaving starts, before any animation.
        isPanelShown = false;
        if (panelChangeAnimationController != null)
		{
			if (isWillPlayLeavePanelAnimation)
			{
				// Stops running animations and jumps to entry 1 so the leave always starts from
				// the shown state.
				panelChangeAnimationController.AcceptStopAllAnimation ();
				panelChangeAnimationController.CurrentStateIndex = enterAnimationStatesSteps [1];
				isPlayingLeavePanelAnimation = true;
				panelChangeAnimationController.AcceptSetRequestedStateIndex (enterAnimationStatesSteps [0], () => {
					isPlayingLeavePanelAnimation = false;
					this.HandleOnPlayLeaveAnimationComplete (callback);
				}, true);
			}
			else
			{
				HandleOnPlayLeaveAnimationComplete (callback);
			}
		}
		else
		{
			this.HandleOnPlayLeaveAnimationComplete(callback);
		}
	}

	protected virtual void HandleOnPlayLeaveAnimationComplete(System.Action callback){
		if (callback != null) callback();
		if (OnLeaveAnimComplete != null) OnLeaveAnimComplete();
    }

	/// <summary>
	/// Setting CurrentStateIndex jumps straight to the state, while setting RequestedStateIndex
	/// lets the controller animate toward it. Unlike the enter and leave methods, this requires a
	/// controller.
	/// </summary>
	public virtual void PlayAnimation (int _requestIdx, bool _isCompleteImmediately = false)
	{
		SetAnimsDefaultStates ();

		if (_isCompleteImmediately)
		{
			panelChangeAnimationController.CurrentStateIndex = _requestIdx;
		}
		else
		{
			panelChangeAnimationController.RequestedStateIndex = _requestIdx;
		}
	}
	/// <summary>
	/// Requires panelChangeAnimationController to be assigned.
	/// </summary>
	public int CurrentPanelChangeAnimationIdx
	{
		get {return panelChangeAnimationController.CurrentStateIndex  ;}
	}

	public virtual void DestroyView()
	{
		GameObject.Destroy(this.gameObject);
	}

	/// <summary>
	/// Unlike AcceptSet, reruns Set even after setup, reapplying localization.
	/// </summary>
	public virtual void AcceptReset(){
		Set ();
	}
	public virtual void AcceptSet(){
		ReportSet ();
	}

	/// <summary>
	/// Runs once per panel, recording each TwitchyTransformDynamic layer's current state as its
	/// default before the first animation; other layer types are left as they are. Requires a
	/// controller.
	/// </summary>
	public void SetAnimsDefaultStates()
	{
		if (isAnimDefaultStateSet)
		{
			return;
		}

		isAnimDefaultStateSet = true;
		// also reset animations
		for (int i = 0; i < panelChangeAnimationController.LayeredAnimations.GetTotalCellNum(); i++)
		{
			if (panelChangeAnimationController.LayeredAnimations[i] is TwitchyTransformDynamic)
			{
				((TwitchyTransformDynamic)panelChangeAnimationController.LayeredAnimations[i]).SetDefaultStateAsCurrent();
			}
		}
	}
}
