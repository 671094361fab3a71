/*
 * PvP confirmation panel with a loading label and slider. Its enter and leave animations also
 * drive a decorative portrait animation taken from the first back-canvas decoration.
 */
using System; 
using UnityEngine;
using UnityEngine.UI;
using Twitchy.Localization;

public class PvpConfirmPanel : UIPanelView {
	#pragma warning disable 0649
		//method fields
		//references
		[SerializeField]
		public	Text 	txt_loading;
		[SerializeField]
		public	Slider 	slr_loading;
	#pragma warning restore 0649
	//method properties
	public 	Twitchy.TwitchyGeneralInterface PvpPortraits	{
		get { return backCanvasDecorativeGOAry[0].GetComponent<Twitchy.TwitchyGeneralInterface>();}
	}
	//method wrappers
	//specail
	
	//general
	public void SetLoadingText(string text) {
		this.txt_loading.text = text;
	}
	public void SetLoadingPercentage(float percentage) {
		// The value is passed straight to the slider, so its valid range is whatever the slider's
		// min and max are set to.
		this.slr_loading.value = percentage;
	}
	protected void Start() {
		
		SetAutoLocalization ();
	}

	//animation method***************************************
	public override  void PlayViewEnterAnimation(Action callback)	{
		Twitchy.TwitchyGeneralInterface turtchyDecor = backCanvasDecorativeGOAry[0].GetComponent<Twitchy.TwitchyGeneralInterface>();
		
		// Snapping to state 0 and requesting state 1 replays the portrait entrance from the start
		// before the base panel enters; the leave animation mirrors this from 1 to 0.
		turtchyDecor.anims[0].CurrentStateIndex = 0;
		turtchyDecor.anims[0].RequestedStateIndex = 1;
		base.PlayViewEnterAnimation(callback);
	}

	public override  void PlayViewLeaveAnimation(Action callback) {
		Twitchy.TwitchyGeneralInterface turtchyDecor = backCanvasDecorativeGOAry[0].GetComponent<Twitchy.TwitchyGeneralInterface>();
		
		turtchyDecor.anims[0].CurrentStateIndex = 1;
		turtchyDecor.anims[0].RequestedStateIndex = 0;
		base.PlayViewLeaveAnimation(callback);
	}



}
