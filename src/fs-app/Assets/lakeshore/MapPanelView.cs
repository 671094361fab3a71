/*
 * Race-selection map panel that highlights one WDButton group at a time and shows tip text for it.
 * Mode names are mapped to panel button clicks. currentPoint records the highlighted group so that
 * repeated calls can be skipped.
 */
using System;
using Twitchy;
using Twitchy.UI;
using UnityEngine;
using UnityEngine.UI;
using Twitchy.Localization;

public class MapPanelView : UIPanelView {
	/// <summary>
	/// -1 means no point has been highlighted yet.
	/// </summary>
	public int CurrentHighlightPoint { get { return currentPoint; } }
	protected static bool isStart = false;

	protected int currentPoint = -1;

	[SerializeField]
	protected WDButton[] wdButtonGroupAry;

	[SerializeField]
	private Text tipTitle;

	[SerializeField]
	private Text tipDect;
	protected override void OnEnable () {
		base.OnEnable ();
		FlurryTopManager.LogEnterPage ("Race Select", "Map");
	}

	public void HighLightMapPoint (int idx, bool isPlaySFX = true) {
		// Re-selecting the current point returns early, with no sound or visual change.
		if (currentPoint == idx) return;
		if (isPlaySFX) {
			AudioManager.PlaySFX (AudioManager.SFXEnum.GeneralBtnClick);
		}
		// Only points 0 and 2 have tip texts; other indices keep the previous tip.
		if (idx == 0) {
			tipTitle.text = TwitchyDynamicLocalizer.Get ("STORY");
			tipDect.text = TwitchyDynamicLocalizer.Get ("TIPS_STORY");
		} else if (idx == 2) {
			tipTitle.text = TwitchyDynamicLocalizer.Get ("EVENT");
			tipDect.text = TwitchyDynamicLocalizer.Get ("TIPS_EVENT");
		}
		// Each group's changers share one layout: 0 and 1 are sprite states, 2 and 3 are
		// visibility, 4 is a state index, and 5 is an animation.
		for (int i = 0; i < wdButtonGroupAry.Length; i++) {
			if (i == idx) {
				((TwitchySpriteChanger)wdButtonGroupAry[i].TwitchyChangerAry[0]).CurrentStateIndex = 1;
				((TwitchySpriteChanger)wdButtonGroupAry[i].TwitchyChangerAry[1]).CurrentStateIndex = 1;
				((TwitchySpriteChanger)wdButtonGroupAry[i].TwitchyChangerAry[2]).IsVisible = true;
				((TwitchySpriteChanger)wdButtonGroupAry[i].TwitchyChangerAry[3]).IsVisible = true;
				wdButtonGroupAry[i].TwitchyChangerAry[4].CurrentStateIndex = 1;
				// The animation is restarted from state 0 only when state 1 is not already
				// requested.
				if (((TwitchyAnimation)wdButtonGroupAry[i].TwitchyChangerAry[5]).RequestedStateIndex != 1) {
					((TwitchyAnimation)wdButtonGroupAry[i].TwitchyChangerAry[5]).CurrentStateIndex = 0;
					((TwitchyAnimation)wdButtonGroupAry[i].TwitchyChangerAry[5]).RequestedStateIndex = 1;
				}
			} else {
				((TwitchySpriteChanger)wdButtonGroupAry[i].TwitchyChangerAry[0]).CurrentStateIndex = 0;
				((TwitchySpriteChanger)wdButtonGroupAry[i].TwitchyChangerAry[1]).CurrentStateIndex = 0;
				((TwitchySpriteChanger)wdButtonGroupAry[i].TwitchyChangerAry[2]).IsVisible = false;
				((TwitchySpriteChanger)wdButtonGroupAry[i].TwitchyChangerAry[3]).IsVisible = false;
				wdButtonGroupAry[i].TwitchyChangerAry[4].CurrentStateIndex = 0;
				((TwitchyAnimation)wdButtonGroupAry[i].TwitchyChangerAry[5]).CurrentStateIndex = 0;
			}
		}
		currentPoint = idx;
	}

	public void MoveTo (string mode) {
		// Maps ACTIVITY to button 2, PVP to 1 and TA to 4; STORY is accepted with no button call,
		// and any other string throws.
		if (mode == "STORY") {
		} else if (mode == "ACTIVITY") {
			OnClickPanelButton (2);
		} else if (mode == "PVP") {
			OnClickPanelButton (1);
		} else if (mode == "TA") {
			OnClickPanelButton (4);
		} else {
			throw new ArgumentOutOfRangeException ();
		}
	}
}
