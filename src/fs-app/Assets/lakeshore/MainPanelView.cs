/*
 * Main screen panel that turns touch-plane drag, end-drag and tap events into public car
 * callbacks. It shows or hides buttons from the base class's list by fixed index. It also inserts
 * an avatar enter animation, opens a social page with a web fallback, and fills offer cells. Set
 * subscribes the touch handlers before the base setup runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Twitchy;
using Twitchy.UI;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MainPanelView : UIPanelView {

	/// <summary>
	/// Layer indices into the panel's layered animation table; avatarAnimLayerLvl is the layer
	/// SetAnimations writes.
	/// </summary>
	[SerializeField]
	protected int carAnimLayerLvl = 1;

	[SerializeField]
	protected int avatarAnimLayerLvl = 0;

	[SerializeField]
	protected TapGesture tapGest;

	[SerializeField]
	protected TwitchyTouchPlane touchPlane;

	[SerializeField]
	protected Image promotionImg;

	[SerializeField]
	protected ItemCellSetter offerCellSetter;

	[SerializeField]
	protected ScrollBanner mainScrollBanner;
	public ScrollBanner MainBanner { get { return mainScrollBanner; } }

	/// <summary>
	/// Cleared on the first drag; nothing in this file sets it back to true.
	/// </summary>
	protected bool isShadowShown = true;

	public Action<Vector2> onCarDrag = null;

	public Action<Vector2> onCarEndDrag = null;

	public Action onCarTapped = null;

	public void SetDailyBonusVisible(bool visible){
		// The base button list uses fixed slots: 1 daily bonus, 2 fan page, 3 video.
		var dailyBonusBtn = this.buttonList[1];
		dailyBonusBtn.gameObject.SetActive(visible);
	}

	public void SetFanPageButtonVisible(bool visible) {
		var fanPageBtn = this.buttonList[2];
		fanPageBtn.gameObject.SetActive(visible);
	}

	public void SetVideoButtonVisible(bool visible){
		var videoBtn = this.buttonList[3];
		videoBtn.gameObject.SetActive(visible);
	}

	protected override void Set () {
		touchPlane.onDrag += handleOnDrag;
		touchPlane.onEndDrag += handleOnEndDrag;
		touchPlane.onTapped += handleTapped;
		base.Set();
	}

	protected override void OnEnable () {
		base.OnEnable();
		FlurryTopManager.LogEnterPage ("Main", "Main");
	}

	protected override void OnDisable () {
		base.OnDisable();
		MainUIController.Instance.BackgroundController.BkgdParticleSystem.AcceptEnd();
	}

	public void SetAnimations (TwitchyAnimation _avatarEnterAnim) {
		SetAnimsDefaultStates ();
		// Defaults are restored first, so only slot 0 of the avatar layer differs from them.
		panelChangeAnimationController.LayeredAnimations [avatarAnimLayerLvl, 0] = _avatarEnterAnim;
	}

	protected override bool HandleOnGlobalBackButtonClick (bool isPlayLeaveAnimation, Delegate.VoidDelegate _callback) {
		// Raises the back callback and returns true; the animation flag and callback passed in are
		// not used.
		OnClickBackButton?.Invoke ();
		return true;
	}

	protected void handleOnDrag (PointerEventData _eventData, Vector2 _drag) {
		onCarDrag?.Invoke (_drag);

		if (isShadowShown) {
			isShadowShown = false;
		}
	}

	protected void handleOnEndDrag (PointerEventData _eventData, Vector2 _drag) {
		onCarEndDrag?.Invoke (_drag);
	}

	protected void handleTapped (PointerEventData _eventData) {
		onCarTapped?.Invoke ();
	}

	public void EnableBtn (int btnIndex, bool _isEnable) {
		internalButtonAry[btnIndex].Btn.interactable = _isEnable;
		// Animation state 1 marks an enabled button and state 0 a disabled one.
		internalButtonAry [btnIndex].TwitchyAnimations [0].CurrentStateIndex = _isEnable ? 1 : 0;
	}

	/// <summary>
	/// Set whenever the application-pause callback fires; read once by OpenFacebookPageEnumerator.
	/// </summary>
	bool leftApp;
	public void OpenFacebookPage () {
		StartCoroutine (OpenFacebookPageEnumerator ());
	}

	/// <summary>
	/// Tries the app link, then waits one second. A pause in that time means the app opened, so the
	/// flag is cleared; otherwise the web page is opened.
	/// </summary>
	IEnumerator OpenFacebookPageEnumerator () {
		Application.OpenURL ("fb://page/000000000000000");
		yield return new WaitForSeconds (1f);
		// check if app is opened
		if (leftApp) {
			leftApp = false;
		} else {
			Application.OpenURL ("https://www.facebook.com/ExampleRacingGame");
		}
	}

	void OnApplicationPause () {
		leftApp = true;
	}
	static Action aon;
	public void AddOffer (Dictionary<string, object> dictionary) {
	}

	public void SetOffers (int offerCount, ItemCellSetter.ItemSetterDelegate itemSetter) {
		// The empty completion callback means nothing runs after the offers are filled.
		offerCellSetter.SetItems (offerCount, itemSetter, () => { });
	}
}
