/*
 * Drives a tutorial dialog made of two parts: a message box that slides in and out through a
 * two-state panel animation, and an optional pulsing copy of a real button that sits over the dim
 * background and tracks the original's position. RunDialogTutorial and ShowHints open the box.
 * Clicking its button plays the leave animation and then raises onTutorialEnd, unless the box was
 * showing a hint. Clicking the highlighted copy removes the copy and also raises onTutorialEnd.
 * The disableButton, dialogEntering and dialogLeaving flags gate clicks, so one press cannot start
 * overlapping animations.
 */
using UnityEngine;
using UnityEngine.UI;
using Twitchy.Localization;
using System;
using Twitchy.Animation;

public class TutorialPopup : UIPanelView {

	public System.Action onTutorialEnd;
	//method fields	
	//references
	public	Transform		btnHolder;
	[SerializeField]
	private	Image 	dimBackground;
	//var fields
			Vector3 	origSzie;
			bool			disableButton;
			bool			hints;

			bool			dialogEntering;
			bool			dialogLeaving;

	private	UnityEngine.UI.Button cloneBtn;
	//method properties
	//method wrappers
	public Image 	DimBackground{
		get { return dimBackground;			}
	}
	//general

	protected override void OnClickButton (int idx){
		// Clicks are ignored while an animation runs or after the first click, so the leave
		// animation and its callback fire once per shown dialog.
		if (disableButton || dialogEntering || dialogLeaving){
			return;
		}
		disableButton = true;
		buttonList [0].interactable = false;
		buttonList [0].gameObject.SetActive	(false);
		PlayDialogLeaveAnimation(delegate(){
			// A hint dismissal only clears the hint flag; onTutorialEnd is raised only when a
			// regular tutorial step is dismissed.
			if(!hints && onTutorialEnd != null)
				onTutorialEnd();
			hints = false;
		});
	}
	public void SetMessage		(string msg){
		valueAry[0].text = msg;
	}
	public void ShowHints (string msg)
	{		
		disableButton = false;
		// Marks this dialog as a hint so that the next dismissal does not end the tutorial step.
		hints =	true;
		RunDialogTutorial (msg);
		valueAry[0].text	= msg;
		buttonList [0].interactable = true;
		buttonList [0].gameObject	.	SetActive (true);		
		PlayDialogEnterAnimation (delegate () {			
		});
	}

	void HandleOnClockCloneButton ()
	{
		StopButtonAnimation();
		if(onTutorialEnd != null)
			onTutorialEnd();
	}

	protected override void OnEnable ()	{
		base.OnEnable();
	}

	public void SetStartDialog	(string str)	{	valueAry[0].text = str;	}
	public void RunDialogTutorial(string str)	{
		disableButton = false;
		valueAry[0].text = str;
		// The button appears only after the enter animation finishes; with no animation controller
		// the callback runs at once.
		PlayDialogEnterAnimation (delegate () {
			buttonList [0].interactable = true;
			buttonList [0].gameObject	.	SetActive (true);		
		});
	} 

	void PlayDialogEnterAnimation	(Action callback)	{
		if(panelChangeAnimationController != null){
			dialogEntering					= true;
			
			SetAnimsDefaultStates	();

			// Forcing state 0 before requesting state 1 replays the entrance from the start, even
			// if the panel was already showing.
			panelChangeAnimationController.CurrentStateIndex = 0;
			panelChangeAnimationController.AcceptSetRequestedStateIndex(1, delegate(){
				dialogEntering = false;										
				if(callback != null)
					callback();
			});
		}else{										
			if(callback != null)
				callback();
		}
	}

	void PlayDialogLeaveAnimation(Action callback)					{
		if(panelChangeAnimationController != null)	{
			dialogLeaving = true;
			
			// Running animations are stopped first, so the 1-to-0 leave transition is not
			// overridden by an enter still in progress.
			panelChangeAnimationController.AcceptStopAllAnimation();
			panelChangeAnimationController.CurrentStateIndex = 1;
			panelChangeAnimationController.AcceptSetRequestedStateIndex(0, delegate(){
				dialogLeaving = false;		
				if(callback != null)
					callback();
			},true);
		}else{															
			if(callback != null)
				callback();
		}
	}

	void StopButtonAnimation(){
		// With no tracked clone, every child of btnHolder is treated as a leftover highlight and
		// destroyed, with its tween cancelled first.
		if(cloneBtn == null){
			for (int i = btnHolder.childCount - 1; i >= 0; --i) {
				btnHolder.GetChild(i).gameObject.cancel();
				GameObject.Destroy(btnHolder.GetChild(i).gameObject);
			}
		}else{
			cloneBtn.gameObject.cancel();
			GameObject.Destroy(cloneBtn.gameObject);
			cloneBtn = null;
		}
	}
	//long winded way of duplicating a botton
	public void RunButtonTutorial(Button btnRef, bool	fixScale = false, bool fixColor = false, float delaySeconds = 0f)	{
		disableButton				= false;
		var targetRect 				= (RectTransform)btnRef.transform;
		// The clone is first created under the original's parent, so the copied anchors, size and
		// position line up. It is then reparented into btnHolder while keeping its world position.
		cloneBtn = Instantiate(btnRef, targetRect.parent);
		var twitchyAnim = cloneBtn.GetComponent<Twitchy.TwitchyAnimation>();
		if(twitchyAnim != null){
			twitchyAnim.RequestedStateIndex = 1;
		}
		var twitchyTransform = cloneBtn.GetComponent<TwitchyTransformDynamic>();
		// The clone's dynamic transform component is removed; the follower added below keeps the
		// clone positioned over the original instead.
		if(twitchyTransform != null)
			Destroy(twitchyTransform);
		var cloneRect = (RectTransform)cloneBtn.transform;
		cloneRect.anchorMax	= targetRect.anchorMax;
		cloneRect.anchorMin = targetRect.anchorMin;
		cloneRect.SetSize(new Vector2(targetRect.GetWidth(), targetRect.GetHeight()));
		cloneRect.position	= targetRect.position;
		cloneRect.sizeDelta = targetRect.sizeDelta;
		cloneRect.SetParent(btnHolder, true);
		cloneBtn.gameObject.AddComponent<TutorialFollower>().SetMaster(btnRef.gameObject);
		if(fixScale){
			cloneRect.localScale = Vector3.one;
		}else{
			cloneRect.localScale = targetRect.localScale;
		}
		if(fixColor){
			var graphs = cloneBtn.GetComponentsInChildren<Graphic>();
			foreach (var item in graphs) {
				item.color = Color.white;
			}
		}

		cloneBtn.interactable = true;
		cloneBtn.onClick.AddListener(HandleOnClockCloneButton);
		// Pulses in a ping-pong loop between the clone's scale and 5% larger over 0.4 seconds,
		// e.g. a scale of 1 grows to 1.05.
		cloneBtn.gameObject.scale (cloneBtn.transform.localScale * 1.05f, 0.4f)	.	setLoopPingPong();
	}

	protected override bool HandleOnGlobalBackButtonClick (bool isPlayLeaveAnimation, Delegate.VoidDelegate _callback)
	{
		// Returns true without running any of the base back-button handling.
		return true;
	}

	private class TutorialFollower : MonoBehaviour{
		GameObject master;

		public void SetMaster(GameObject m){
			master = m;
		}

		public void Update()
		{
			// Copies the master's world position every frame, so the highlight stays over the
			// original button as it moves.
			transform.position = master.transform.position;
		}
	}
}
