/*
 * Builds a scrolling avatar chooser from the avatar IDs and sprites handed to SetData, which must
 * run before Set because Set reads beginningAvatarsIDs and avatarsSprites. Set fills one text box
 * per ID in avatarDataBoxContainer and creates one list button per ID in characterListScroller. It
 * also wires the scroller's callbacks: scrolling disables the internal buttons, and focusing
 * enables them again and moves the data boxes to the focused avatar. List movement is passed on to
 * the data boxes at nine tenths of its distance. Internal button 0 reports the focused avatar ID
 * through onCharacterSelected, but only while an avatar is focused.
 */
using System;
using System.Collections.Generic;
using Twitchy;
using Twitchy.Animation;
using UnityEngine;
using UnityEngine.Events;
using Newtonsoft.Json.Linq;
using Twitchy.Localization;
using ListScrollerCollections;

public class FirstAvatarSelectPanel : NewPlayerPanel
{
    /// <summary>
    /// One entry per avatar ID, in the same order as beginningAvatarsIDs, so a button index is also
    /// an index into that list.
    /// </summary>
    protected List<ListScroller_ButtonData> buttonsData;

    protected List<string> beginningAvatarsIDs;
    protected Dictionary<string, object> avatarsDatas;
    protected Dictionary<string, Sprite> avatarsSprites;

    public Sprite[] sps_charEnable;
    public string[] strs_avatarNameKey;
    public string[] strs_avatarDescKey;

    /// <summary>
    /// Index into beginningAvatarsIDs of the avatar last focused by the list scroller; it is read
    /// when internal button 0 is clicked.
    /// </summary>
    int selectedCharIdx;

    public UITextBox titleBox;
    protected UITextBox[] dataBoxAry;

    [SerializeField]
    protected ListScroller characterListScroller;
    [SerializeField]
    protected TwitchyScroller avatarDataBoxContainer;
    [SerializeField]
    protected TwitchyAnimationController buttonsAnimController;
    protected List<Twitchy.Animation.TwitchyCustomLinearAnimation> buttonAnims;

    public System.Action<string> onCharacterSelected;
    /// <summary>
    /// False from the start of a scroll until the next focus; while it is false, a click on
    /// internal button 0 reports nothing.
    /// </summary>
    protected bool isHaveAvatarFocused = true;

    /// <summary>
    /// Runs as the list scroller's onButtonFocused callback. AvatarFocused runs before the equality
    /// check, so focusing the same index again still enables the buttons after a scroll.
    /// </summary>
    public void SelectCharacter(int idx)
    {
        AvatarFocused();
        if (this.selectedCharIdx == idx)
            return;
        this.selectedCharIdx = idx;
    }
    protected void MoveDataBox(Vector3 _vector)
    {
        // Scales the list movement to nine tenths so the data boxes trail the buttons; for
        // example, a move of (100, 0, 0) becomes (90, 0, 0).
        _vector = _vector / 10 * 9;     //Set Parallax
        avatarDataBoxContainer.AcceptMoveItemsInLocalSpace(_vector, false);
    }
    protected void enableOrDisableSelectBtn(bool _isEnable)
    {
        // Animation state 1 shows the select button as enabled and state 0 shows it as disabled.
        internalButtonAry[0].Btn.enabled = _isEnable;
        ((TwitchyAnimation)internalButtonAry[0].TwitchyChangerAry[0]).RequestedStateIndex = _isEnable ? 1 : 0;
    }
    protected override void Set()
    {
        // The container gets its item count before AcceptSet, and Items is read right after, so
        // these steps must stay in this order.
        avatarDataBoxContainer.SetItemsCount(beginningAvatarsIDs.Count);
        avatarDataBoxContainer.AcceptSet();

        dataBoxAry = new UITextBox[beginningAvatarsIDs.Count];
        for (int i = 0; i < beginningAvatarsIDs.Count; i++)
        {
            dataBoxAry[i] = avatarDataBoxContainer.Items[i].GetComponent<UITextBox>();
            // Each box shows the avatar ID for both of its texts.
            dataBoxAry[i].ShowText(beginningAvatarsIDs[i], beginningAvatarsIDs[i]);
        }

        buttonsData = new List<ListScroller_ButtonData>();
        for (int i = 0; i < beginningAvatarsIDs.Count; i++)
        {
            // Throws KeyNotFoundException if an ID has no entry in avatarsSprites.
            buttonsData.Add(new ListScroller_ButtonData( beginningAvatarsIDs[i], avatarsSprites[ beginningAvatarsIDs[i] ]));
        }

        characterListScroller.Can = MainUIController.Instance.FrontUICanvas;
        characterListScroller.onButtonFocused = SelectCharacter;
        characterListScroller.onStartScrolling = AvatarScrolling;
        characterListScroller.onButtonsMove = MoveDataBox;
        characterListScroller.AcceptCreateButtons(buttonsData, true, 0, true);

        // Reports the ID at selectedCharIdx; the isHaveAvatarFocused check keeps a click made
        // mid-scroll from reporting a stale index.
        internalButtonAry[0].Btn.onClick.AddListener(() =>
        {
            if (this.onCharacterSelected != null 
                && isHaveAvatarFocused)
                onCharacterSelected(beginningAvatarsIDs[this.selectedCharIdx]);
        });
        base.Set();
    }
    /// <summary>
    /// Stores the references only; Set builds the UI from them afterwards.
    /// </summary>
    public void SetData(List<string> _beginningAvatarIDs, Dictionary<string, object> _avatarsDatas, Dictionary<string, Sprite> _avatarsSprites)
    {
        beginningAvatarsIDs = _beginningAvatarIDs;
        avatarsDatas = _avatarsDatas;
        avatarsSprites = _avatarsSprites;
    }
    protected void AvatarScrolling()
    {
        // While the list moves, buttons 1 and 2 and the select button are disabled and their
        // animations are driven to state 0.
        isHaveAvatarFocused = false;

        internalButtonAry[1].Btn.enabled = false;
        internalButtonAry[2].Btn.enabled = false;
        ((TwitchyAnimation)internalButtonAry[1].TwitchyChangerAry[0]).RequestedStateIndex = 0;
        ((TwitchyAnimation)internalButtonAry[2].TwitchyChangerAry[0]).RequestedStateIndex = 0;
        enableOrDisableSelectBtn(false);
    }
    protected void AvatarFocused()
    {
        isHaveAvatarFocused = true;

        internalButtonAry[1].Btn.enabled = true;
        internalButtonAry[2].Btn.enabled = true;
        ((TwitchyAnimation)internalButtonAry[1].TwitchyChangerAry[0]).RequestedStateIndex = 1;
        ((TwitchyAnimation)internalButtonAry[2].TwitchyChangerAry[0]).RequestedStateIndex = 1;
        enableOrDisableSelectBtn(true);

        // Aligns the data box focus with the list's real focused button index, so the box shown
        // matches the focused avatar.
        avatarDataBoxContainer.CurrentFocusButtonIndex = characterListScroller.CurrentFocusRealButtonIndex;
    }
    public void EnableScollers(bool _isEnable)
    {
        // Only the list scroller is toggled; the data box container stays active.
        characterListScroller.gameObject.SetActive(_isEnable);
    }
    public override void PlayViewEnterAnimation(Action _callback)
    {
        ReportSet();
        // Data boxes go back to their resting positions after ReportSet, so the enter animation
        // starts from those positions.
        avatarDataBoxContainer.AcceptResetItemsVisualPos();

        // The CustomAnimIndex slot on layer 0 gets the animation of the data box nearest the
        // centre, so only the box in view animates with the panel.
        panelChangeAnimationController.LayeredAnimations[0, (int)UIPanelView.PanelAnimIndex.CustomAnimIndex] = avatarDataBoxContainer.Items[avatarDataBoxContainer.GetClosestItemIdx()].GetComponent<Twitchy.Animation.TwitchyCustomLineAnimation>();
        panelChangeAnimationController.LayeredAnimations[0, (int)UIPanelView.PanelAnimIndex.CustomAnimIndex].AcceptReset();

        List<ListScroller_Button> list = characterListScroller.GetButtonsAndClones();
        buttonAnims = new List<Twitchy.Animation.TwitchyCustomLinearAnimation>();
        for (int i = 0; i < list.Count; i++)
        {
            // buttonAnims is rebuilt from the buttons and their clones, then indexed by
            // CurrentClosestButtonIndex to pick the button that animates on layer 0.
            buttonAnims.Add(list[i].gameObject.GetComponent<Twitchy.Animation.TwitchyCustomLinearAnimation>());
        }
        buttonsAnimController.LayeredAnimations[0, 0] = buttonAnims[characterListScroller.ButtonContainer.CurrentClosestButtonIndex];

        // The select button stays disabled until the enter animation's callback enables it; the
        // caller's callback runs after that.
        enableOrDisableSelectBtn(false);

        Action callback = () =>
        {
            enableOrDisableSelectBtn(true);
            if (_callback != null)
                _callback();
        };
        base.PlayViewEnterAnimation(callback);
    }
    public override void PlayViewLeaveAnimation(Action _callback)
    {
        // Sets up the same animation slots as on entry, for the box and button nearest the centre
        // at the time the panel leaves.
        panelChangeAnimationController.LayeredAnimations[0, (int)UIPanelView.PanelAnimIndex.CustomAnimIndex] = avatarDataBoxContainer.Items[avatarDataBoxContainer.GetClosestItemIdx()].GetComponent<Twitchy.Animation.TwitchyCustomLineAnimation>();
        panelChangeAnimationController.LayeredAnimations[0, (int)UIPanelView.PanelAnimIndex.CustomAnimIndex].AcceptReset();

        List<ListScroller_Button> list = characterListScroller.GetButtonsAndClones();
        for (int i = 0; i < list.Count; i++)
        {
            buttonAnims.Add(list[i].gameObject.GetComponent<Twitchy.Animation.TwitchyCustomLinearAnimation>());
        }
        buttonsAnimController.LayeredAnimations[0, 0] = buttonAnims[characterListScroller.ButtonContainer.CurrentClosestButtonIndex];

        // Disabled so the select button can't be clicked while the panel leaves.
        enableOrDisableSelectBtn(false);

        base.PlayViewLeaveAnimation(_callback);
    }
}
