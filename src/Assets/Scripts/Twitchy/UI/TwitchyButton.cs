/*
 * Connects a Unity UI Button to its TwitchyChanger and TwitchyAnimation components, so that clicks
 * and pointer enter/exit move them to configured state indices. It also reports clicks on child
 * TwitchyButtons as index callbacks. Set installs the listeners. A click plays the first sound,
 * pushes onDownChangersStateIdx to changers and animations when their auto-run flags are on, marks
 * isClickedRecently and then raises onClick. AtExit reads and clears that flag. State and SetState
 * push a state to every changer and animation whatever the auto-run flags say.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Twitchy;

namespace Twitchy.UI {
	public class TwitchyButton : TwitchyObject {

		[SerializeField]
		protected bool isAutoRunTwitchyChangers;

		[SerializeField]
		protected bool isAutoRunTwitchyAnims;

		[SerializeField]
		protected bool isOnDownAndOnExitPlayChangesAndAnims;

		[SerializeField]
		protected int onDownChangersStateIdx = 1;

		[SerializeField]
		protected int onUnDownChangersStateIdx = 0;

		[SerializeField]
		protected Button btn;

		// Sound
		[SerializeField]
		protected AudioSource sfxAudioSource;
		[SerializeField]
		protected AudioClip[] sfxs;

		// Changer
		[SerializeField]
		protected TwitchyChanger[] twitchyChangerAry;

		// Anim
		[SerializeField]
		protected TwitchyAnimation[] twitchyAnimations;

		[SerializeField]
		protected TwitchyGeneralInterface[] interfaces;

		/// <summary>
		/// Child buttons whose clicks Set wires to onSubBtnClicked, reported by their position in
		/// this list.
		/// </summary>
		[SerializeField]
		protected List<TwitchyButton> btns = new List<TwitchyButton>();

		/// <summary>
		/// Set by AtClick and cleared by the next AtExit, so leaving the button right after a click
		/// does not revert to onUnDownChangersStateIdx.
		/// </summary>
		protected bool isClickedRecently = false;

		protected int state;

		public Delegate.GameObjectDelegate onClick;

		public System.Action<int> onSubBtnClicked;

		/// <summary>
		/// On first read, falls back to the Button on this GameObject and caches it in btn.
		/// </summary>
		public Button Btn {
			get {
				if (btn == null) {
					btn = gameObject.GetComponent<Button>();
				}
				return btn;
			}
		}

		public TwitchyChanger[] TwitchyChangerAry {
			get {
				return twitchyChangerAry;
			}
		}

		public TwitchyAnimation[] TwitchyAnimations {
			get {
				return twitchyAnimations;
			}
		}

		public TwitchyGeneralInterface[] Interfaces {
			get {
				return interfaces;
			}
		}

		public List<TwitchyButton> Btns {
			get {
				return btns;
			}
		}

		public TwitchyButton this[int _index] {
			get {
				return Btns[_index];
			}
			set {
				Btns[_index] = value;
			}
		}

		public int State {
			get {
				return state;
			}
			set {
				state = value;
				SetState(value, true);
			}
		}

		/// <summary>
		/// Only the first clip is ever played; an empty array plays nothing.
		/// </summary>
		protected virtual void PlaySFX() {
			if (sfxs.Length > 0) {
				sfxAudioSource.clip = sfxs[0];
				sfxAudioSource.Play();
			}
		}

		protected virtual void PlayChangers(int _animStateIdx) {
			if (isAutoRunTwitchyChangers) {
				for (int i = 0; i < twitchyChangerAry.Length; i++) {
					twitchyChangerAry[i].CurrentStateIndex = _animStateIdx;
				}
			}
		}

		protected virtual void PlayAnimations(int _animStateIdx) {
			if (isAutoRunTwitchyAnims) {
				for (int i = 0; i < twitchyAnimations.Length; i++) {
					twitchyAnimations[i].RequestedStateIndex = _animStateIdx;
				}
			}
		}

		/// <summary>
		/// Listeners are added only when the btn field is already assigned, because the lazy lookup
		/// in Btn is not used here. Pointer enter is routed to AtDown.
		/// </summary>
		protected override void Set() {
			if (btn != null) {
				btn.onClick.AddListener(() => {
					AtClick();
				});
				PointerEventListener.Get(gameObject).onEnter = (_go) => {
					AtDown();
				};
				PointerEventListener.Get(gameObject).onExit = (_go) => {
					AtExit();
				};
			}

			for (int i = 0; i < btns.Count; i++) {
				// Per-iteration copy of the index, so each closure reports its own position rather
				// than the final value of i.
				int j = i;
				btns[i].onClick += (_go) => {
					if (onSubBtnClicked != null) {
						onSubBtnClicked(j);
					}
				};
			}
		}

		protected virtual void OnEnable() {
		    ReportSet();
		}

		public virtual void AtClick() {
			PlaySFX();
			PlayChangers(onDownChangersStateIdx);
			PlayAnimations(onDownChangersStateIdx);
			isClickedRecently = true;
			Delegate.SafeCall(onClick, gameObject);
		}

		public virtual void AtDown() {
			if (isOnDownAndOnExitPlayChangesAndAnims) {
				PlayChangers(onDownChangersStateIdx);
				PlayAnimations(onDownChangersStateIdx);
			}
		}
		public virtual void AtExit() {
			if (isClickedRecently) {
			} else if (isOnDownAndOnExitPlayChangesAndAnims) {
				PlayChangers(onUnDownChangersStateIdx);
				PlayAnimations(onUnDownChangersStateIdx);
			}
			isClickedRecently = false;
		}

		/// <summary>
		/// Changers always jump straight to the state. Animations get RequestedStateIndex when
		/// _isAnim is true; otherwise their CurrentStateIndex is set directly.
		/// </summary>
		public void SetState(int _state, bool _isAnim) {
			state = _state;
			for (int j = 0; j < twitchyChangerAry.Length; j++) {
				twitchyChangerAry[j].CurrentStateIndex = state;
			}
			if (_isAnim) {
				for (int i = 0; i < twitchyAnimations.Length; i++) {
					twitchyAnimations[i].RequestedStateIndex = state;
				}
			} else {
				for (int i = 0; i < twitchyAnimations.Length; i++) {
					twitchyAnimations[i].CurrentStateIndex = state;
				}
			}
		}
	}
}
