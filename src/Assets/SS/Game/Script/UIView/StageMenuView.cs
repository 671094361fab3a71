/*
 * Runs the stage-selection panel. SetData records whether the list is for an event or the story,
 * starts an optional expiry countdown, and builds the stage list once from the activity data. When
 * a list button gets focus, the track info area is filled with the name, goal time, win
 * requirement, description, difficulty pips, rewards and minimap. Selecting a button forwards its
 * index and stage ID through onStageSelect. Set reads stagesData at the focused button, so SetData
 * must have built the list first. The enter and leave animations rearrange layered animation slots
 * so the panel parts and stage buttons play outward from the button closest to the centre.
 */
using System;
using System.Collections.Generic;
using Twitchy;
using Twitchy.Animation;
using Twitchy.Localization;
using Twitchy.Math;
using Twitchy.UI;
using UnityEngine;
using UnityEngine.UI;

public class StageMenuView : UIPanelView
{
    /// <summary>
    /// Raised when the event countdown runs out, after onEventExpired has disabled the timer.
    /// </summary>
    public System.Action OnEventExpired;

    [SerializeField]
    protected TwitchyAnimationController buttonsAnimController;
    /// <summary>
    /// Filled in PlayViewEnterAnimation with each stage button's animation component, in
    /// GetButtonsAndClones order; the leave animation indexes the same list.
    /// </summary>
    protected List<TwitchyCustomLinearAnimation> buttonAnims;

    protected Dictionary<string, object> raceGroupData;
    /// <summary>
    /// Entries of the activity's STAGES list, each a dictionary read here for STAGE_ID, TRACK_ID,
    /// NAME, RANK and STAM.
    /// </summary>
    protected List<object> stagesData;

    /// <summary>
    /// Stage IDs kept in the same order as stagesData, so a button index maps straight to the ID
    /// passed to onStageSelect.
    /// </summary>
    protected string[] stagesRaceIDs;

    /// <summary>
    /// Taken from STAGE_COUNT rather than the list length; HasNextStage compares against it.
    /// </summary>
    int totalStages;
    /// <summary>
    /// Set by SetData; chooses activity or story stage lookups, the stamina icon and the background
    /// sprite.
    /// </summary>
    bool eventMode;

    /// <summary>
    /// Guards setStageListScroller so handlers are subscribed and buttons created only on the first
    /// successful SetData.
    /// </summary>
    protected bool isListScrollerSet = false;
    [SerializeField]
    private WDListScroller stageListScroller;

    /// <summary>
    /// Cached from the panel controller's layered slots on enter, so leave can put them back in
    /// reversed layer order.
    /// </summary>
    protected TwitchyAnimation trackContainerAnim;
    protected TwitchyAnimation stageListScrollerAnim;
    protected TwitchyAnimation focusArrowGroupAnim;

    [SerializeField]
    private Sprite[] staminaSprites;

    [SerializeField]
    private ItemCellSetter itemCellSetter;

    [SerializeField]
    private UITimer eventTimer;
    [SerializeField]
    TwitchyCustomLinearAnimation timerAnimation;
    /// <summary>
    /// True only when SetData found an END_DATE whose year is not 9999; it gates the timer strip's
    /// show and hide animation.
    /// </summary>
    bool hasTimer;

    /// <summary>
    /// Interface slot 0 holds the track info texts (name, goal time, requirement, description) and
    /// the difficulty changers.
    /// </summary>
    protected Twitchy.TwitchyGeneralInterface stageTrackInfoInterface
    {
        get
        {
            return interfaces[0];
        }
    }
    /// <summary>
    /// Interface slot 1 holds the track minimap image and its reveal animation.
    /// </summary>
    protected Twitchy.TwitchyGeneralInterface stageTrackMiniMapDisplay
    {
        get
        {
            return interfaces[1];
        }
    }
    [SerializeField]
    protected Sprite sp_event_background;

    /// <summary>
    /// Receives the selected button index and that stage's ID.
    /// </summary>
    public System.Action<int, string> onStageSelect;


    /// <summary>
    /// Returns null when the scroller's container has no focused button.
    /// </summary>
    public Button GetFocusStageButton()
    {
        ListScrollerCollections.ListScroller_Button focBtn = stageListScroller.ButtonContainer.CurrentFocusButton;

        if (focBtn != null)
        {
            return focBtn.gameObject.GetComponent<Button>();
        }

        return null;
    }

    /// <summary>
    /// Example: with totalStages 5, index 3 has a next stage and index 4 does not.
    /// </summary>
    public bool HasNextStage(int idx)
    {
        return idx + 1 < totalStages;
    }

    /// <summary>
    /// Takes the same path as a player tap, including the click sound.
    /// </summary>
    public void ForceStageSelect(int idx)
    {
        HandleOnStageSelect(idx);
    }

    void HandleOnStageSelect(int integer)
    {
        AudioManager.PlaySFX(AudioManager.SFXEnum.GeneralBtnClick);
        // The index is used unchanged on stagesRaceIDs, so it must be below the number of stage
        // entries.
        onStageSelect(integer, stagesRaceIDs[integer]);
    }

    void HandleOnStageFocused(int idx)
    {
        // The entry is found through the scroller's CurrentFocusRealButtonIndex, the same index
        // Set uses.
        string stageID = (string)((Dictionary<string, object>)stagesData[stageListScroller.CurrentFocusRealButtonIndex])["STAGE_ID"];

        Dictionary<string, object> stageData;

        // Event mode reads activity stage data and otherwise story stage data; either must supply
        // star_time, win_type and win_value.
        if (eventMode)
            stageData = GameDataManager.StageDataManager.GetActivityStage(stageID);
        else
            stageData = GameDataManager.StageDataManager.GetStoryStage(stageID);

        string trackId = (string)((Dictionary<string, object>)stagesData[stageListScroller.CurrentFocusRealButtonIndex])["TRACK_ID"];
        Dictionary<string, object> trackData = GameDataManager.StageDataManager.GetTrack(trackId);

        // track name
        stageTrackInfoInterface.Txts[0].text = TwitchyDynamicLocalizer.Get((string)trackData["name"]);

        // goal time
        int secs = Convert.ToInt32(stageData["star_time"]) / 1000;
        // star_time is in milliseconds; 95000 gives 95 seconds, which becomes "01" and "35" in the
        // MINUTES_FORMAT template.
        stageTrackInfoInterface.Txts[1].text = string.Format(TwitchyDynamicLocalizer.Get("MINUTES_FORMAT"), (secs / 60).ToString("00"), (secs % 60).ToString("00"));

        // requirements
        string reqType = (string)stageData["win_type"];
        int reqValue = Convert.ToInt32(stageData["win_value"]);
        string reqStr = string.Empty;

        // A count of 1 uses the "first" string; any other count uses the general string.
        if (reqType == "win_opponent") // win the game
        {
            if (reqValue == 1)
                reqStr = string.Format(TwitchyDynamicLocalizer.Get("win_opp_req_first"), reqValue);
            else
                reqStr = string.Format(TwitchyDynamicLocalizer.Get("win_opp_req"), reqValue);
        }
        else // time-based
        {
            // Any other win_type is treated as a time limit in seconds. Values up to 60 show
            // seconds only; larger ones split into minutes and seconds, so 150 becomes 2 and 30.
            if (reqValue <= 60)
            {
                reqStr = string.Format(TwitchyDynamicLocalizer.Get("time_att_req_sec"), reqValue);
            }
            else
            {
                reqStr = string.Format(TwitchyDynamicLocalizer.Get("time_att_req"), reqValue / 60, reqValue % 60);
            }

        }
        stageTrackInfoInterface.Txts[2].text = reqStr;

        // description
        stageTrackInfoInterface.Txts[3].text = TwitchyDynamicLocalizer.Get(stageID + "_DECS");

        // difficulty
        int difficulty = Convert.ToInt32(trackData["difficulty"]);
        // Lights the leading changers. Difficulty 3 with five changers sets states 1,1,1,0,0, and
        // a difficulty above the changer count lights them all.
        for (int i = 0; i < stageTrackInfoInterface.changers.Length; ++i)
        {
            if (i < difficulty)
                stageTrackInfoInterface.changers[i].CurrentStateIndex = 1;
            else
                stageTrackInfoInterface.changers[i].CurrentStateIndex = 0;

        }

        // track reward
        Dictionary<string, object> stageAct = GameDataManager.StageDataManager.GetStageActivationData(stageID);
        // Only the first reward group in the activation data's rewards list is shown.
        SetStageitem((List<object>)stageAct["rewards"]);

        // track photo
        stageTrackMiniMapDisplay.anims[0].AcceptStopAllAnimation();
        // Stops and hides the minimap (state 0) first, then loads the sprite and reveals it (state
        // 1), so the new sprite is framed only after the hide finishes.
        stageTrackMiniMapDisplay.anims[0].AcceptSetRequestedStateIndex(0, () =>
        {
            ResourcesManager.GetTrackMiniMapSprite(trackId,
                        (Sprite _stageTrackMiniMapSpr) =>
                        {
                            stageTrackMiniMapDisplay.GetComponent<TwitchyPhotoFrame>().FrameSprite(_stageTrackMiniMapSpr);
                            stageTrackMiniMapDisplay.anims[0].RequestedStateIndex = 1;
                        }
                    );
        });
    }

    /// <summary>
    /// An empty list leaves the item cells as they were.
    /// </summary>
    void SetStageitem(List<object> list)
    {
        if (list.Count > 0)
        {
            List<object> items = (List<object>)list[0];

            // Fills one cell per reward. It returns false for gems, coins and exp without touching
            // the cell, and true for every other type.
            itemCellSetter.SetItems(items.Count, delegate (int itemIdx, ItemCell rewardItem)
            {
                var itemData = (Dictionary<string, object>)items[itemIdx];

                PartItemCell cell = (PartItemCell)rewardItem;
                string rewardType = (string)itemData["rewardType"];

                if (rewardType == "gems")
                {
                    return false;
                }
                else if (rewardType == "coins")
                {
                    return false;
                }
                else if (rewardType == "exp")
                {
                    return false;
                }
                else if (rewardType == "part" || rewardType == "rndpart" || rewardType == "frag" || rewardType == "rndfrag")
                {
                    // Random variants share the plain cell type: rndpart becomes part and rndfrag
                    // becomes frag.
                    string type = rewardType.Replace("rnd", string.Empty);
                    cell.Type = Util.ParseTo<PartItemCell.ItemType>(type);

                    string itemId = (string)itemData["rewardItemId"];

                    Dictionary<string, object> dict = GameDataManager.PartsDataManager.GetPartsDict(itemId);

                    // Parts without a grade key keep their cell type but get no icon, text or
                    // rank.
                    if (dict.ContainsKey("grade"))
                    {
                        int grade = System.Convert.ToInt32(dict["grade"]);

                        PartsType parttype = PartsDataManager.GetPartsTypeByPartId(itemId);

                        string part_iconId = itemId;

                        Dictionary<string, object> partDict = GameDataManager.PartsDataManager.GetPartsDict(itemId);
                        // The icon uses the part's modelId when present, and otherwise the item ID
                        // itself.
                        if (partDict.ContainsKey("modelId"))
                        {
                            part_iconId = (string)partDict["modelId"];
                        }

                        UIResourceManager.SetPartIcon(part_iconId, cell.IconImage, parttype, true);

                        cell.Text = string.Empty;

                        cell.rank = UIResourceManager.GetGradeIcon((GradeStar)grade);

                        // sticker
                        if (parttype == PartsType.body)
                        {
                            // Body parts tint the icon with the stored color integer and put the
                            // sticker icon on the cover image.
                            string partBackGroundIconPath = dict["sticker"].ToString();

                            int iconColorInt = Convert.ToInt32(dict["color"]);

                            cell.IconImage.color = Util.IntToColor(iconColorInt);

                            UIResourceManager.SetPartIcon(partBackGroundIconPath, cell.IconCoverImg, parttype, true);
                        }
                    }

                }
                else if (rewardType == "mat" || rewardType == "rndmat")
                {
                    // Both mat and rndmat show as materials, with a grade rank and a material
                    // icon.
                    cell.Type = PartItemCell.ItemType.mat;

                    string itemId = (string)itemData["rewardItemId"];

                    Dictionary<string, object> dict = GameDataManager.PartsDataManager.GetMaterialData(itemId);
                    int grade = System.Convert.ToInt32(dict["grade"]);

                    cell.rank = UIResourceManager.GetGradeIcon((GradeStar)grade);

                    UIResourceManager.SetMaterialIcon(itemId, cell.IconImage, true);
                }
                return true;

            });
        }
    }


    /// <summary>
    /// Runs once per instance; later calls keep the first actData and focus.
    /// </summary>
    protected void setStageListScroller(Dictionary<string, object> actData, string _lastStageIDSelected)
    {
        if (isListScrollerSet)
        {
            return;

        }
        else
        {
            isListScrollerSet = true;
        }

        stageListScroller.Can = MainUIController.Instance.FrontUICanvas;

        // Subscribing only here, behind the guard, keeps the handlers from being added twice.
        stageListScroller.onButtonSelected += HandleOnStageSelect;
        stageListScroller.onButtonFocused += HandleOnStageFocused;

        stagesData = (List<object>)actData["STAGES"];
        totalStages = System.Convert.ToInt32(actData["STAGE_COUNT"]);
        // Sized from the list length, not STAGE_COUNT.
        stagesRaceIDs = new string[stagesData.Count];

        stageListScroller.buttonSetter = (idx, btn) =>
        {
            // idx wraps modulo the stage count, so idx 7 with 5 stages reads stage 2.
            int _idx = idx % stagesData.Count;

            Dictionary<string, object> itemData = (Dictionary<string, object>)stagesData[_idx];

            int stageRank = Convert.ToInt32(itemData["RANK"]);
            // Images 1 to 3 are the rank stars; rank 2 enables the first two and hides the third.
            for (int i = 1; i <= 3; ++i)
                btn.Imgs[i].enabled = i <= stageRank;

            if (eventMode)
                btn.Imgs[4].sprite = staminaSprites[1];
            else
                btn.Imgs[4].sprite = staminaSprites[0]; // default, to keep the instances unique

            // Text 1 shows the stamina cost, for example "X5".
            btn.Txts[1].text = "X" + Convert.ToInt32(itemData["STAM"]);
        };

        List<ListScrollerCollections.ListScroller_ButtonData> _btnDatas =
            new List<ListScrollerCollections.ListScroller_ButtonData>();
        // Stays -1 when no stage matches _lastStageIDSelected.
        int _raceIdxFocue = -1;
        for (int i = 0; i < stagesRaceIDs.Length; ++i)
        {
            Dictionary<string, object> itemData = (Dictionary<string, object>)stagesData[i];

            ListScrollerCollections.ListScroller_ButtonData _btnData = new ListScrollerCollections.ListScroller_ButtonData((string)itemData["NAME"]);

            stagesRaceIDs[i] = (string)itemData["STAGE_ID"];
            if ((string)itemData["STAGE_ID"] == _lastStageIDSelected)
            {
                _raceIdxFocue = i;
            }
            _btnDatas.Add(_btnData);


        }

        // More than three stages passes true as the second argument; three or fewer pass false.
        if (_btnDatas.Count > 3)
        {
            stageListScroller.AcceptCreateButtons(_btnDatas, true, 0, true);
        }
        else
        {
            stageListScroller.AcceptCreateButtons(_btnDatas, false, 0, true);
        }

        // The button-change sound is muted while the initial focus is set, then restored to its
        // previous setting.
        bool tempPlayChangeSFX = stageListScroller.IsPlayBtnChangeSFX;
        stageListScroller.IsPlayBtnChangeSFX = false;
        if (_raceIdxFocue < 0)
        {
            // With no match, the last stage gets focus.
            stageListScroller.AcceptFocusButtonImmediately(stagesRaceIDs.Length - 1);
        }
        else
        {
            stageListScroller.AcceptFocusButtonImmediately(_raceIdxFocue);
        }
        stageListScroller.IsPlayBtnChangeSFX = tempPlayChangeSFX;

    }

    /// <summary>
    /// Event mode uses the event background; story mode uses the base sprite.
    /// </summary>
    public override Sprite BackgroundSprite
    {
        get
        {
            if (eventMode)
                return sp_event_background;
            else
                return sp_background;
        }
    }

    protected override void Set()
    {
        // Connects the countdown's expiry to onEventExpired each time the panel is set.
        eventTimer.OnExpiredTimer = onEventExpired;
        List<ListScrollerCollections.ListScroller_Button> buttons = stageListScroller.GetButtonsAndClones();
        for (int i = 0; i < buttons.Count; i++)
        {
            for (int j = 0; j < buttons[i].Txts.Count; ++j)
            {
                // Records each button text's current string in textDict; Dictionary.Add throws if
                // the same Text is recorded twice.
                textDict.Add(buttons[i].Txts[j], buttons[i].Txts[j].text);
            }
        }

        MainUIController.Instance.BackgroundController.SetMainBG(BackgroundSprite, () => { });

        // The minimap starts hidden and the sprite callback reveals it; here the sprite goes
        // straight into imgs[0] rather than through the photo frame.
        stageTrackMiniMapDisplay.anims[0].CurrentStateIndex = 0;

        string trackId = (string)((Dictionary<string, object>)stagesData[stageListScroller.CurrentFocusRealButtonIndex])["TRACK_ID"];
        Dictionary<string, object> trackData = GameDataManager.StageDataManager.GetTrack(trackId);
        stageTrackInfoInterface.Txts[0].text = Twitchy.Localization.TwitchyDynamicLocalizer.Get((string)trackData["name"]);
        ResourcesManager.GetTrackMiniMapSprite(trackId,
                      (Sprite _stageTrackMiniMapSpr) =>
                      {
                          stageTrackMiniMapDisplay.imgs[0].sprite = _stageTrackMiniMapSpr;

                          stageTrackMiniMapDisplay.anims[0].RequestedStateIndex = 1;
                      }
                  );

        // base.Set runs last, after the background, track name and minimap load have been started.
        base.Set();
    }

    public void SetData(Dictionary<string, object> _raceGroupData, bool _eventMode, string _actID, string _stageID)
    {
        // The mode is stored first because the background, stamina icons and stage lookups read it
        // later.
        eventMode = _eventMode;

        raceGroupData = _raceGroupData;

        if (eventMode)
            FlurryTopManager.LogEnterPage("Race Select", "Activity Stage");
        else
            FlurryTopManager.LogEnterPage("Race Select", "Story Stage");

        // Nothing is built, and no timer is set, when _raceGroupData lacks _actID.
        if (_raceGroupData.ContainsKey(_actID))
        {
            var _textData = (Dictionary<string, object>)raceGroupData[_actID];

            // END_DATE is parsed from a string. Year 9999 shows the stage list without a
            // countdown.
            DateTime expireTime = Convert.ToDateTime((string)_textData["END_DATE"]);
            if (expireTime.Year != 9999)
            {
                hasTimer = true;
                SetTimer(expireTime);
            }

            setStageListScroller(_textData, _stageID);
        }
    }

    public override void PlayViewEnterAnimation(Action _callback)
    {
        // The timer strip resets to hidden and animates in only when a timer was set.
        timerAnimation.CurrentStateIndex = 0;
        if (hasTimer)
            timerAnimation.RequestedStateIndex = 1;

        // set animations
        trackContainerAnim = panelChangeAnimationController.LayeredAnimations[0, 0];
        stageListScrollerAnim = panelChangeAnimationController.LayeredAnimations[1, 0];
        focusArrowGroupAnim = panelChangeAnimationController.LayeredAnimations[1, 1];

        // set buttons enter
        panelChangeAnimationController.LayeredAnimations[0, 0] = trackContainerAnim;
        panelChangeAnimationController.LayeredAnimations[0, 1] = null;

        panelChangeAnimationController.LayeredAnimations[1, 0] = stageListScrollerAnim;
        panelChangeAnimationController.LayeredAnimations[1, 1] = focusArrowGroupAnim;

        // set stage buttons
        List<ListScrollerCollections.ListScroller_Button> buttons = stageListScroller.GetButtonsAndClones();
        buttonAnims = new List<TwitchyCustomLinearAnimation>();
        for (int i = 0; i < buttons.Count; ++i)
        {
            buttonAnims.Add(buttons[i].gameObject.GetComponent<TwitchyCustomLinearAnimation>());
        }

        // Layer 0 holds the button closest to the centre. Each layer i pairs the buttons i steps
        // after and before it, wrapping around. Count / 2 is integer division before CeilToInt, so
        // 7 buttons give layers 1 to 3.
        buttonsAnimController.LayeredAnimations[0, 0] = buttonAnims[stageListScroller.ButtonContainer.CurrentClosestButtonIndex];

        for (int i = 1; i <= Mathf.CeilToInt(buttonAnims.Count / 2); ++i)
        {
            buttonsAnimController.LayeredAnimations[i, 0] = buttonAnims[MathGeneral.IndexLoop(buttonAnims.Count, stageListScroller.ButtonContainer.CurrentClosestButtonIndex, i)];
            buttonsAnimController.LayeredAnimations[i, 1] = buttonAnims[MathGeneral.IndexLoop(buttonAnims.Count, stageListScroller.ButtonContainer.CurrentClosestButtonIndex, -i)];
        }

		// After the panel enter finishes, every button is set to state 1, scroller optimisations
		// restart, and the caller is notified.
		Action readyCallBack = () => {
            for (int i = 0; i < buttons.Count; ++i)
            {
                buttonAnims[i].CurrentStateIndex = 1;
            }

			stageListScroller.StartAllOptimizations();

            if (_callback != null)
            {
                _callback();
            }

		};

        base.PlayViewEnterAnimation(readyCallBack);
    }

    public override void PlayViewLeaveAnimation(Action _callback)
    {
        // Hides the timer, blocks input and stops optimisations before anything animates out.
        if (hasTimer)
            timerAnimation.RequestedStateIndex = 0;

        stageListScroller.IsInteractable = false;
        stageListScroller.StopAllOptimizations();

        // set animations
        panelChangeAnimationController.LayeredAnimations[0, 0] = stageListScrollerAnim;
        panelChangeAnimationController.LayeredAnimations[0, 1] = focusArrowGroupAnim;

        panelChangeAnimationController.LayeredAnimations[1, 0] = trackContainerAnim;
        panelChangeAnimationController.LayeredAnimations[1, 1] = null;

        // set stage buttons
        buttonsAnimController.LayeredAnimations[0, 0] = buttonAnims[stageListScroller.ButtonContainer.CurrentClosestButtonIndex];

        for (int i = 1; i <= Mathf.CeilToInt(buttonAnims.Count / 2); ++i)
        {
            buttonsAnimController.LayeredAnimations[i, 0] = buttonAnims[MathGeneral.IndexLoop(buttonAnims.Count, stageListScroller.ButtonContainer.CurrentClosestButtonIndex, i)];
            buttonsAnimController.LayeredAnimations[i, 1] = buttonAnims[MathGeneral.IndexLoop(buttonAnims.Count, stageListScroller.ButtonContainer.CurrentClosestButtonIndex, -i)];
        }

        // Plays the panel from state 1 back to state 0. When the leave animation is off, the
        // callback runs at once.
        if (panelChangeAnimationController != null && isWillPlayLeavePanelAnimation)
        {
            panelChangeAnimationController.AcceptStopAllAnimation();
            panelChangeAnimationController.CurrentStateIndex = 1;
            panelChangeAnimationController.AcceptSetRequestedStateIndex(0, () =>
            {
                if (_callback != null)
                {
                    _callback();
                }
            }
            );
        }
        else if (_callback != null)
        {
            _callback();
        }
    }

    public void SetTimer(DateTime expireTime)
    {
        // An end time at or before UTC now disables the timer instead of starting a countdown.
        if ((expireTime - DateTime.UtcNow).TotalSeconds > 0)
        {
            eventTimer.SetCountDownTimer(expireTime);
        }
        else
        {
            eventTimer.DisableTimer();
        }
    }

    void onEventExpired()
    {
        // The timer is disabled before listeners are notified.
        eventTimer.DisableTimer();
        if (OnEventExpired != null)
            OnEventExpired();
    }

}
