/*
 * Drives the player header bar, which has a full and a mini layout whose texts are updated
 * together: level and experience, coin and gem counts, and a ticket counter with its refill
 * countdown. ChangeTicketType binds that counter to one of three timers by unhooking all of them
 * and subscribing to the chosen one. ShowGiftPoints replaces the counter with a gift point count.
 * SetMiniMode and the overridden enter and leave animations choose which layout animation plays
 * and track whether the bar is hidden.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Twitchy.Localization;

/// <summary>
/// Player info bar.
/// </summary>
public partial class PlayerInfoBar : UIPanelView
{
	#region Panel Data
	protected TicketTimer.TicketTypeEnum currentTicketTimer;
	public Image img_avatarThumb;
	public Slider expBar;
	public Slider miniExpBar;
	[SerializeField]
	protected UIAnimationBox loaderPanel;
	#endregion

	#region Panel Functions
	/// <summary>
	/// Showing starts the loader animation; hiding stops it and clears the loader text so old text
	/// doesn't show next time.
	/// </summary>
	public void SetLoaderVisible (bool visible) {
		if (visible) {
			loaderPanel.gameObject.SetActive (true);
			loaderPanel.StartAnimation (null, false);
		} else {
			loaderPanel.StopAnimation ();
			loaderPanel.gameObject.SetActive (false);
			SetTextValue ((int)PlayerInfoBar.e_Value.LoaderText, string.Empty);
		}
	}

	public void SetLoaderText (string text) {
		SetTextValue ((int)PlayerInfoBar.e_Value.LoaderText, text);
	}

	public void UpdatePlayerName (string name) {
		this.valueAry [(int)e_Value.PlayerName].text = name;
	}
	
	public void UpdateAvatarIcon (Sprite _icon) {
		this.img_avatarThumb.sprite = _icon;
	}

	public void UpdataPlayerExp (int level, int exp, int max) {
		this.valueAry [(int)e_Value.Level].text = string.Empty + level;
		this.valueAry [(int)e_Value.MiniLevel].text = "LV." + level; //Mini Bar
		// A max of 0 marks the top level: the text shows the LEVEL_MAX string and both bars are
		// empty, which also avoids dividing by zero.
		if (max == 0) {
			this.valueAry [(int)e_Value.Exp].text = TwitchyDynamicLocalizer.Get ("LEVEL_MAX");
			this.expBar.value = 0;
			this.miniExpBar.value = 0; //Mini Bar
		} else {
			this.valueAry [(int)e_Value.Exp].text = string.Empty + exp + "/" + max;
			// The bar fills by fraction: exp 30 of max 120 gives 0.25.
			this.expBar.value = (float)exp / (float)max;
			this.miniExpBar.value = (float)exp / (float)max; //Mini Bar
		}
	}

	public void UpdataPlayerCurrency (int coinVal, int gemVal) {
		UpdatePlayerCoin (coinVal);
		UpdatePlayerGem (gemVal);
	}

	public void UpdatePlayerCoin (int coinVal) {
		// The G format prints the plain integer without group separators.
		this.valueAry [(int)e_Value.Coin].text = coinVal.ToString ("G");
		this.valueAry [(int)e_Value.MiniCoin].text = coinVal.ToString ("G"); //Mini Bar
	}

	public void UpdatePlayerGem (int gemVal) {
		this.valueAry [(int)e_Value.Gem].text = gemVal.ToString ("G");
		this.valueAry [(int)e_Value.MiniGem].text = gemVal.ToString ("G"); //Mini Bar
	}

	public void UpdataPlayerEnergy (int current, int max) {
		this.valueAry [(int)e_Value.Energy].text = string.Empty + current + "/" + max;
		this.valueAry [(int)e_Value.MiniEnergy].text = string.Empty + current + "/" + max; //Mini Bar
	}

	public void UpdateReplenishTime (string _timeLeft) {
		this.valueAry [(int)e_Value.ReplenishTime].text = _timeLeft;
		this.valueAry [(int)e_Value.MiniReplenishTime].text = _timeLeft; //Mini Bar
	}
	#endregion

	#region Ticket Timer
	protected void HandleValueChange (int _currentValue, int _maxValue) {
		UpdataPlayerEnergy (_currentValue, _maxValue);
	}

	protected void HandleTimerChange (int _timeLeft) {
		// A time of 0 hides both countdowns and clears their text; any other value shows them with
		// TicketTimer's formatting of the time left.
		if (_timeLeft == 0) {
			this.Interfaces [(int)e_Interface.StaminaLeftTimer].gameObject.SetActive (false);
			this.Interfaces [(int)e_Interface.MiniStaminaLeftTimer].gameObject.SetActive (false);
			UpdateReplenishTime (string.Empty);
		} else {
			this.Interfaces [(int)e_Interface.StaminaLeftTimer].gameObject.SetActive (true);
			this.Interfaces [(int)e_Interface.MiniStaminaLeftTimer].gameObject.SetActive (true);
			UpdateReplenishTime (TicketTimer.RetrieveTimeRepresentation (_timeLeft));
		}
	}

	/// <summary>
	/// These flags record which timer's OnValueChange currently holds this bar's handler, so a
	/// switch removes just what was added.
	/// </summary>
	private bool staminaHandleAdded = false;
	private bool eventKeyHandleAdded = false;
	private bool pvcTicketHandleAdded = false;
	/// <summary>
	/// Changes the type of the ticket.
	/// </summary>
	/// <param name="_newTicketTimer">New ticket type.</param>
	public void ChangeTicketType (TicketTimer.TicketTypeEnum _newTicketTimer) {
		// OnTick is assigned, not added to, so setting it to null drops whatever handler was
		// there.
		showingGiftPoints = false;
		currentTicketTimer = _newTicketTimer;
		StaminaTimer.OnTick = null;
		if (staminaHandleAdded) {
			StaminaTimer.OnValueChange -= HandleOnUpdataStamina;
			staminaHandleAdded = false;
		}
		EventKeyTimer.OnTick = null;
		if (eventKeyHandleAdded) {
			EventKeyTimer.OnValueChange -= HandleOnUpdataEventKey;
			eventKeyHandleAdded = false;
		}
		PVCTicketTimer.OnTick = null;
		if (pvcTicketHandleAdded) {
			PVCTicketTimer.OnValueChange -= HandleOnUpdataPVCTicket;
			pvcTicketHandleAdded = false;
		}
		// The countdown is cleared before the new timer's OnTick can report a fresh time.
		HandleTimerChange (0);
		if (_newTicketTimer == TicketTimer.TicketTypeEnum.Stamina) {
			Interfaces [(int)e_Interface.Stamina].Imgs [0].sprite = UIResourceManager.GetStaminaIcon (StaminaType.Stamina);
			Interfaces [(int)e_Interface.MiniStamina].Imgs [0].sprite = UIResourceManager.GetStaminaIcon (StaminaType.Stamina);
			// The counter is filled from the timer's current value right away instead of waiting
			// for its next change.
			HandleValueChange (StaminaTimer.Value, StaminaTimer.MaxValue);
			StaminaTimer.OnTick = remainingTime => {
				HandleTimerChange (remainingTime);
			};
			StaminaTimer.OnValueChange += HandleOnUpdataStamina;
			staminaHandleAdded = true;
		} else if (_newTicketTimer == TicketTimer.TicketTypeEnum.EventKey) {
			Interfaces [(int)e_Interface.Stamina].Imgs [0].sprite = UIResourceManager.GetStaminaIcon (StaminaType.EventKey);
			Interfaces [(int)e_Interface.MiniStamina].Imgs [0].sprite = UIResourceManager.GetStaminaIcon (StaminaType.EventKey);
			HandleValueChange (EventKeyTimer.Value, EventKeyTimer.MaxValue);
			EventKeyTimer.OnTick = remainingTime => {
				HandleTimerChange (remainingTime);
			};
			EventKeyTimer.OnValueChange += HandleOnUpdataEventKey;
			eventKeyHandleAdded = true;
		} else if (_newTicketTimer == TicketTimer.TicketTypeEnum.PVCTicket) {
			Interfaces [(int)e_Interface.Stamina].Imgs [0].sprite = UIResourceManager.GetStaminaIcon (StaminaType.PVCTicket);
			Interfaces [(int)e_Interface.MiniStamina].Imgs [0].sprite = UIResourceManager.GetStaminaIcon (StaminaType.PVCTicket);
			HandleValueChange (PVCTicketTimer.Value, PVCTicketTimer.MaxValue);
			PVCTicketTimer.OnTick = remainingTime => {
				HandleTimerChange (remainingTime);
			};
			PVCTicketTimer.OnValueChange += HandleOnUpdataPVCTicket;
			pvcTicketHandleAdded = true;
		}
	}

	public void UpdateGiftPoints (int _giftPoints) {
		// Ignored unless ShowGiftPoints has put the bar into gift point mode; only the full-size
		// text is updated.
		if (showingGiftPoints) {
			this.valueAry [(int)e_Value.Energy].text = string.Empty + _giftPoints;
		}
	}

	bool showingGiftPoints = false;
	public void ShowGiftPoints (int giftpoints) {
		showingGiftPoints = true;
		// Unhooks the timers so they no longer overwrite the counter, then shows the gift point
		// icon and count in both layouts; ChangeTicketType turns this mode off.
		StaminaTimer.OnTick = null;
		if (staminaHandleAdded) {
			StaminaTimer.OnValueChange -= HandleOnUpdataStamina;
		}
		EventKeyTimer.OnTick = null;
		if (eventKeyHandleAdded) {
			EventKeyTimer.OnValueChange -= HandleOnUpdataEventKey;
		}
		PVCTicketTimer.OnTick = null;
		if (pvcTicketHandleAdded) {
			PVCTicketTimer.OnValueChange -= HandleOnUpdataPVCTicket;
		}
		HandleTimerChange (0);
		Interfaces [(int)e_Interface.Stamina].Imgs [0].sprite = UIResourceManager.GetCurrencyIcon (StoreDataManager.Currency.giftpoints);
		Interfaces [(int)e_Interface.MiniStamina].Imgs [0].sprite = UIResourceManager.GetCurrencyIcon (StoreDataManager.Currency.giftpoints);
		this.valueAry [(int)e_Value.Energy].text = string.Empty + giftpoints;
		this.valueAry [(int)e_Value.MiniEnergy].text = string.Empty + giftpoints;
	}
	#endregion

	/// <summary>
	/// True while the bar is off screen; the end of the leave animation sets it and the end of the
	/// enter animation clears it.
	/// </summary>
	private bool _hideInfo = true;

	protected void OnApplicationPause (bool _pauseStatus) {
		if (_pauseStatus) {
			return;
		}
	}

	private void OnDestroy () { OnDestory (); }

	private void OnDestory ()
	{
		// Handlers are removed on destroy so the timers stop calling into this object; in C#,
		// removing a handler that was never added does nothing.
		StaminaTimer.OnTick = null;
		StaminaTimer.OnValueChange -= HandleOnUpdataStamina;
		EventKeyTimer.OnTick = null;
		EventKeyTimer.OnValueChange -= HandleOnUpdataEventKey;
		PVCTicketTimer.OnTick = null;
		PVCTicketTimer.OnValueChange -= HandleOnUpdataPVCTicket;
	}

	private void HandleOnUpdataStamina () {
		HandleValueChange (StaminaTimer.Value, StaminaTimer.MaxValue);
	}

	private void HandleOnUpdataEventKey () {
		HandleValueChange (EventKeyTimer.Value, EventKeyTimer.MaxValue);
	}

	private void HandleOnUpdataPVCTicket () {
		HandleValueChange (PVCTicketTimer.Value, PVCTicketTimer.MaxValue);
	}

	bool _isMiniMode = false;
	/// <summary>
	/// Ignored during the enter animation. When the bar is hidden the mode is only recorded for the
	/// next enter; when it is shown, the bar leaves in the old layout and enters in the new one.
	/// </summary>
	public void SetMiniMode (bool isMiniMode) {
		if (isPlayingEnterPanelAnimation) {
			return;
		}
		if (_hideInfo) {
			_isMiniMode = isMiniMode;
		} else {
			PlayViewLeaveAnimation (() => {
			});
			_isMiniMode = isMiniMode;
			PlayViewEnterAnimation ();
		}
	}

	public override void PlayViewEnterAnimation (Action callback = null) {
		ReportSet ();
		if (panelChangeAnimationController != null) {
			SetAnimsDefaultStates ();
			// Animations[1] is the mini layout's animation and Animations[0] the full one.
			var anim = _isMiniMode ? panelChangeAnimationController.Animations [1] : panelChangeAnimationController.Animations [0];
			// Jumping to step 0 first makes the animation always run from step 0 to step 1 rather
			// than from wherever it stopped.
			anim.CurrentStateIndex = this.enterAnimationStatesSteps [0];
			this.isPlayingEnterPanelAnimation = true;
			anim.AcceptSetRequestedStateIndex (this.enterAnimationStatesSteps [1], () => {
				this.isPlayingEnterPanelAnimation = false;
				_hideInfo = false;
				if (callback != null) {
					callback();
				}
				if (this.OnEnterAnimComplete != null) {
					this.OnEnterAnimComplete ();
				}
			});

		} else {
			// Without an animation controller the bar counts as shown at once and the callbacks
			// run immediately.
			_hideInfo = false;
			if (callback != null) {
				callback();
			}
			if (this.OnEnterAnimComplete != null) {
				this.OnEnterAnimComplete ();
			}
		}
	}

	public override void PlayViewLeaveAnimation (Action callback = null) {
		// The leave animation plays step 1 back to step 0 in the current layout, after stopping
		// anything still running on it.
		if (panelChangeAnimationController != null && isWillPlayLeavePanelAnimation)
		{
			var anim = _isMiniMode ? panelChangeAnimationController.Animations [1] : panelChangeAnimationController.Animations [0];
			anim.AcceptStopAllAnimation ();
			anim.CurrentStateIndex = this.enterAnimationStatesSteps [1];
			this.isPlayingLeavePanelAnimation = true;
			anim.AcceptSetRequestedStateIndex (this.enterAnimationStatesSteps [0], () => {
				_hideInfo = true;
				this.isPlayingLeavePanelAnimation = false;
				if (callback != null) {
					callback();
				}
				if (this.OnLeaveAnimComplete != null) {
					this.OnLeaveAnimComplete ();
				}
			}, true);
		} else {
			// Without a controller, or when the leave animation is turned off, the bar is marked
			// hidden and the callbacks run at once.
			_hideInfo = true;
			if (callback != null) {
				callback();
			}
			if (this.OnLeaveAnimComplete != null) {
				this.OnLeaveAnimComplete ();
			}
		}
	}
}
