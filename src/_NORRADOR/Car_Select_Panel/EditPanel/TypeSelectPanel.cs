/*
 * Drives the scrolling list of part-type buttons and the hint box that describes the focused type.
 * SetData builds the buttons, makes locked types non-interactable and subscribes the focus and
 * select handlers. Focusing a type updates the hint text and raises onTypeFocused; selecting plays
 * a click sound and raises onTypeSelect. The enter animation builds buttonAnims, which the leave
 * animation reuses, so enter must run before leave.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using Twitchy.Animation;
using Twitchy.Localization;
using ListScrollerCollections;
using Twitchy;
using Twitchy.Math;

public class TypeSelectPanel : UIPanelView {
    /// <summary>
    /// Maps the indices of types that cannot be edited to the hint text shown for them; SetData
    /// also uses the keys to pick which buttons are non-interactable.
    /// </summary>
    protected Dictionary<int, string> partsNotEditableHint;

    [SerializeField]
    protected WDListScroller typeSelecter;
    [SerializeField]
    protected RectTransform typeDisplayArea;
    [SerializeField]
    protected TwitchyGeneralInterface hintBox;
    [SerializeField]
    protected TwitchyAnimationController buttonsAnimController;

    /// <summary>
    /// Per-button linear animations, filled by PlayViewEnterAnimation in the order of the
    /// scroller's buttons and clones.
    /// </summary>
    protected List<Twitchy.Animation.TwitchyCustomLinearAnimation> buttonAnims;

    public Action<int> onTypeFocused;
    public Delegate.IntDelegate onTypeSelect;

    #region ===Public Properties===
    public RectTransform TypeDisplayArea {
        get {
            return typeDisplayArea;
        }
    }
    #endregion

    #region ===Public functions===
    public void HandleOnSelectType(int _selectedTypeIdx) {
        AudioManager.PlaySFX(AudioManager.SFXEnum.GeneralBtnClick);
        Delegate.SafeCall(onTypeSelect, _selectedTypeIdx);
    }
    #endregion

    #region ===Event Handling===
    protected void atTypeFocused(int _idx) {
        // Locked types show their own hint, prefixed with two spaces. Other types use the
        // localized text stored under the type's GetName value followed by _desc. In both cases
        // the hint box is asked to open (state 1).
        if (partsNotEditableHint.ContainsKey(_idx)) {
            hintBox.txts [0].text = "  " + partsNotEditableHint [_idx];
            hintBox.anims[0].RequestedStateIndex = 1;
        } else {
            hintBox.txts [0].text = TwitchyDynamicLocalizer.Get(((EditablePartTypeEnum)_idx).GetName() + "_desc");
            hintBox.anims[0].RequestedStateIndex = 1;
        }
        if (onTypeFocused != null) {
            onTypeFocused(_idx);
        }
    }
    #endregion

    #region ===Overrides===
    protected override void OnEnable() {
        base.OnEnable();
        FlurryTopManager.LogEnterPage("Edit", "Type Select");
    }
    #endregion

    #region ===Overridable Functions===
    protected override void Set() {
        // Each text of every button, clones included, is recorded with its current text in
        // textDict before base.Set runs.
        List<ListScroller_Button> buttons = typeSelecter.GetButtonsAndClones();
        for (int i = 0; i < buttons.Count; i++) {
            for (int j = 0; j < buttons[i].Txts.Count; j++) {
                textDict.Add(buttons[i].Txts[j], buttons[i].Txts[j].text);
            }
        }
        base.Set();
    }

    public void SetData(string[] _buttonLabels, Sprite[] _buttonsSprites, 
                        Dictionary<int, string> _partsNotEditableHint) {
        partsNotEditableHint = _partsNotEditableHint;
        typeSelecter.Can = MainUIController.Instance.FrontUICanvas;
        List<ListScroller_ButtonData> datas = new List<ListScroller_ButtonData>();
        // One data entry per label, in order, so button i gets label i and, further down, sprite
        // i.
        for (int i = 0; i < _buttonLabels.Length; ++i) {
            ListScroller_ButtonData data = new ListScroller_ButtonData(_buttonLabels [i]);
            datas.Add(data);
        }
        // Each key of the hint dictionary is used as a position in datas. Keys must therefore lie
        // between 0 and the label count minus 1, or the List indexer throws.
        foreach (var partsHint in partsNotEditableHint) {
            datas[partsHint.Key].isInteractable = false;
        }
        typeSelecter.AcceptCreateButtons(datas, true, 0, true);
        List<ListScroller_Button> buttons = typeSelecter.GetButtons();
        for (int i = 0; i < buttons.Count; ++i) {
            (buttons [i] as ListScroller_Button).Imgs [1].sprite = _buttonsSprites [i];
        }
        // These += calls add the handlers again on every SetData call, so calling it twice makes
        // focus and select fire twice.
        typeSelecter.onButtonSelected += HandleOnSelectType;
        typeSelecter.onButtonFocused += atTypeFocused;
        // DEV. NOTE: this will initiate every active descPanels
        hintBox.anims[0].CurrentStateIndex = 1;
        hintBox.anims[0].CurrentStateIndex = 0;
    }

    public override void PlayViewEnterAnimation(Action _callback) {
        List<ListScroller_Button> buttons = typeSelecter.GetButtonsAndClones();
        buttonAnims = new List<Twitchy.Animation.TwitchyCustomLinearAnimation>();
        for (int i = 0; i < buttons.Count; ++i) {
            buttonAnims.Add((buttons[i] as ListScroller_Button).gameObject.GetComponent<Twitchy.Animation.TwitchyCustomLinearAnimation>());
        }
        // Layer 0 holds the focused button's animation, and layer i holds the buttons i steps away
        // on either side, so the animation spreads outward from the focus. buttonAnims.Count / 2
        // is integer division: with 7 buttons it is 3, so layers 1 to 3 are filled; with 6 buttons
        // it is also 3.
        buttonsAnimController.LayeredAnimations[0, 0] = buttonAnims[typeSelecter.ButtonContainer.CurrentClosestButtonIndex];
        for (int i = 1; i <= Mathf.CeilToInt(buttonAnims.Count / 2); i++) {

            buttonsAnimController.LayeredAnimations[i, 0] = buttonAnims[MathGeneral.IndexLoop(buttonAnims.Count,
                                                                                              typeSelecter.ButtonContainer.CurrentClosestButtonIndex, i)];
            buttonsAnimController.LayeredAnimations[i, 1] = buttonAnims[MathGeneral.IndexLoop(buttonAnims.Count,
                                                                                              typeSelecter.ButtonContainer.CurrentClosestButtonIndex, -i)];
        }
        // After entering, every button is set straight to state 1 and scroller optimizations
        // restart; PlayViewLeaveAnimation stops them again.
        Action onComplete = () => {
            for (int i = 0; i < buttons.Count; i++) {
                buttonAnims [i].CurrentStateIndex = 1;
            }
            typeSelecter.StartAllOptimizations();
            if (_callback != null) { _callback(); }
        };
        base.PlayViewEnterAnimation(onComplete);
    }

    public override void PlayViewLeaveAnimation(Action _callback) {
        // Interaction and optimizations stop before the buttons are layered around the current
        // focus, in the same way as on entry.
        typeSelecter.IsInteractable = false;
        typeSelecter.StopAllOptimizations();
        buttonsAnimController.LayeredAnimations[0, 0] = buttonAnims[typeSelecter.ButtonContainer.CurrentClosestButtonIndex];
        for (int i = 1; i <= Mathf.CeilToInt(buttonAnims.Count / 2); i++) {
            buttonsAnimController.LayeredAnimations[i, 0] = buttonAnims[MathGeneral.IndexLoop(buttonAnims.Count,
                                                                                              typeSelecter.ButtonContainer.CurrentClosestButtonIndex, i)];
            buttonsAnimController.LayeredAnimations[i, 1] = buttonAnims[MathGeneral.IndexLoop(buttonAnims.Count,
                                                                                              typeSelecter.ButtonContainer.CurrentClosestButtonIndex, -i)];
        }
        // An open hint box joins layer 0 so that it closes together with the focused button.
        if (panelChangeAnimationController != null && hintBox.anims [0].CurrentStateIndex == 1) {
            panelChangeAnimationController.LayeredAnimations.AcceptLayerAddCell(0, hintBox.anims [0]);
        }
        // When a panel change animation will play, it is stopped, jumped to state 1 and animated
        // to 0, and _callback runs at its end; otherwise _callback runs at once.
        if (panelChangeAnimationController != null && isWillPlayEnterPanelAnimation) {
            panelChangeAnimationController.AcceptStopAllAnimation();
            panelChangeAnimationController.CurrentStateIndex = 1;
            panelChangeAnimationController.AcceptSetRequestedStateIndex(0, () => {
                if (_callback != null) {
                    _callback();
                }
            });
        } else {
            if (_callback != null) {
                _callback();
            }
        }
    }
    #endregion
    public void SetTypeFocused(int _idx) {
        typeSelecter.AcceptFocusButton(_idx);
    }
    public void ForceTypeSelect(int i) {
        HandleOnSelectType(i);
    }
    /// <summary>
    /// Returns null when the container has no button at that index.
    /// </summary>
    public Button GetTypeButton(int _idx) {
        ListScroller_Button button = typeSelecter.ButtonContainer.GetButton(_idx); 
        if (button != null) {
            return button.gameObject.GetComponent<Button>();
        }
        return null;
    }
    /// <summary>
    /// Without _playSFX, the scroller's change-sound flag is switched off only for the focus call
    /// and then restored to its previous value.
    /// </summary>
    public void SetTypeImmediateFocused(int _idx, bool _playSFX = false) {
        if (_playSFX) {
            typeSelecter.AcceptFocusButtonImmediately(_idx);
        } else {
            bool keepPlayButtonChange = typeSelecter.IsPlayBtnChangeSFX;
            typeSelecter.IsPlayBtnChangeSFX = false;
            typeSelecter.AcceptFocusButtonImmediately(_idx);
            typeSelecter.IsPlayBtnChangeSFX = keepPlayButtonChange;
        }
    }
}
