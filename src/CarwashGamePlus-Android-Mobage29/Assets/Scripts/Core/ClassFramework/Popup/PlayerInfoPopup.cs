/*
 * Shows a player's profile, team and car in the car room, with a mode-dependent set of action
 * buttons. setPopupData accepts either a TeamManager profile or a raw dictionary for player and
 * team, then loads the car's stats and part icons. Clicking a part swaps the stats view for that
 * part's details, and CANCEL swaps back. Team roles drive the kick, promote and demote buttons
 * through the four-argument SetButtonVisible. Entering stages the 3D car and hides its shadow;
 * leaving restores the shadow and hides the car.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Twitchy.Localization;
using MiniJSON;

public class PlayerInfoPopup : MessagePopup
{
    /// <summary>
    /// Values are indices into ButtonList, so the button order must match, from CANCEL at 0 to
    /// DEMOTE at 7.
    /// </summary>
    public enum ButtonIdx {
        CANCEL = 0,
        GUILD,
        RACE,
        ADD_FRIEND,
        DEL_FRIEND,
        KICK_OUT,
        PROMOTE,
        DEMOTE
    }
    [SerializeField]
    protected SelectCarPanel_CarDataDisplay carDataDisplay;
    [SerializeField]
    protected CarPartsBox carPartsDisplay;
    [SerializeField]
    protected Image teamEmblemImage;
    [SerializeField]
    protected Image teamLevelImage;
    [SerializeField]
    protected PartsDetailsBox partsDetailsBox;

    /// <summary>
    /// Car shown by the popup, replaced from CAR_DATA on every setPopupData and read again when a
    /// part icon is clicked.
    /// </summary>
    RaceCarData targetRaceCarData;
    public RaceCarData TargetRaceCarData { get { return targetRaceCarData; } }
    /// <summary>
    /// PlayerId and the four-argument SetButtonVisible read this, and only the CLASS_DATA branch of
    /// setPopupData sets it.
    /// </summary>
    TeamManager.TeamMemberProfile currentPlayerProfile;
    public string PlayerId { get { return currentPlayerProfile.PlayerID; } }
    /// <summary>
    /// Shadow state saved when the enter animation ends and restored when the leave animation ends.
    /// </summary>
    bool carShadowActive;

    /// <summary>
    /// Does not call base.setPopupData, so MessagePopup's NO_CANCEL and OK-label handling, the
    /// generic field copy and refreshDisplay never run here.
    /// </summary>
    public override void setPopupData(Dictionary<string, object> _originalData)
    {
        // MODE runs first because SetMode hides every button; the RACE and team checks below then
        // override its choices.
        if (_originalData.ContainsKey("MODE"))
        {
            SetMode((string)_originalData["MODE"]);
        }
        // RACE visibility depends only on NO_RACE and replaces whatever SetMode chose for it.
        if (_originalData.ContainsKey("NO_RACE"))
        {
            SetButtonVisible(false, ButtonIdx.RACE);
        }
        else
        {
            SetButtonVisible(true, ButtonIdx.RACE);
        }

        // CLASS_DATA only picks the branch; the profile is read from INFO_DATA, which must then
        // hold a TeamMemberProfile.
        if (_originalData.ContainsKey("CLASS_DATA"))
        {
            currentPlayerProfile = (TeamManager.TeamMemberProfile)_originalData["INFO_DATA"];
            valueAry[0].text = currentPlayerProfile.Name;
            valueAry[1].text = "ID:" + currentPlayerProfile.PlayerID;

            if (_originalData.ContainsKey("TEAM_INFO"))
            {
                TeamManager.TeamInfo teamInfo = (TeamManager.TeamInfo)_originalData["TEAM_INFO"];
                // The level sprite is fixed at level 1, while the emblem loads asynchronously and
                // enables its image only when the sprite arrives.
                teamLevelImage.sprite = EmblemManager.GetLevelSprite(1);
                EmblemManager.LoadEmblemSprite(teamInfo.TeamID, MiniJsonTools.JsonToDictionary(teamInfo.Emblem), sp =>
                {
                    teamEmblemImage.enabled = true;
                    teamEmblemImage.sprite = sp;
                });
                SetTextValue(2, teamInfo.Name);
                SetTextValue(3, TwitchyDynamicLocalizer.Get(currentPlayerProfile.Status.GetName()));
            }
            else
            {
                SetTextValue(4, TwitchyDynamicLocalizer.Get("NO_TEAM"));
                SetTextValue(3, string.Empty);
                // Index 1 is the GUILD button, hidden when the player has no team.
                ButtonList[1].gameObject.SetActive(false);
            }
        }
        else
        {
            // Here INFO_DATA is a parsed dictionary that must have name; friendCode and playerId
            // are optional.
            Dictionary<string, object> infoDict = (Dictionary<string, object>)_originalData["INFO_DATA"];
            valueAry[0].text = (string)infoDict["name"];
            if (infoDict.ContainsKey("friendCode"))
            {
                valueAry[1].text = "ID:" + (string)infoDict["friendCode"];
            }
            else
            {
                valueAry[1].text = string.Empty;
            }

            if (_originalData.ContainsKey("TEAM_INFO"))
            {
                Dictionary<string, object> teamInfoDict = (Dictionary<string, object>)_originalData["TEAM_INFO"];
                EmblemManager.LoadEmblemSprite((string)teamInfoDict["teamId"], (Dictionary<string, object>)teamInfoDict["emblem"], sp =>
                {
                    teamEmblemImage.enabled = true;
                    teamEmblemImage.sprite = sp;
                });
                SetTextValue(2, (string)teamInfoDict["name"]);

                // Searches the team's members for this playerId and shows that member's access as
                // a localized status; if none matches, text slot 3 is left unchanged.
                if (infoDict.ContainsKey("playerId"))
                {
                    string playerId = (string)infoDict["playerId"];
                    List<object> members = (List<object>)teamInfoDict["members"];
                    for (int i = 0; i < members.Count; i++)
                    {
                        var memberInfoDict = (Dictionary<string, object>)members[i];
                        if (memberInfoDict["playerId"].ToString() == playerId)
                        {
                            // Convert.ToInt32 is used because a parsed JSON number need not arrive
                            // as an int.
                            SetTextValue(3, TwitchyDynamicLocalizer.Get(((TeamManager.MemberStatus)Convert.ToInt32(memberInfoDict["access"])).GetName()));
                            break;
                        }
                    }
                }

            }
            else
            {
                SetTextValue(2, TwitchyDynamicLocalizer.Get("NO_TEAM"));
                SetTextValue(3, string.Empty);
                ButtonList[1].gameObject.SetActive(false);
            }
        }

        // CAR_DATA is required in both branches; its partsDict feeds the part icons and the
        // details box.
        targetRaceCarData = (RaceCarData)_originalData["CAR_DATA"];

        // Optional second car passed to the stats view as comparison values.
        if (_originalData.ContainsKey("COMPATE_DATA")) {
            carDataDisplay.SetCompareValues((RaceCarData)_originalData ["COMPATE_DATA"]);
        }

        carPartsDisplay.SetPartsData(targetRaceCarData.partsDict);

        // The details box's mod button is enabled only when MOD_DATA is present.
        if (_originalData.ContainsKey("MOD_DATA"))
        {
            partsDetailsBox.DisableModButton = false;
        }
        else
        {
            partsDetailsBox.DisableModButton = true;
        }
        carPartsDisplay.onClickPart = HandleOnClickPartIcon;
        // Ends with the stats view shown and the part details hidden, the same state CANCEL
        // returns to.
        carDataDisplay.AcceptDisplayValues(targetRaceCarData);
        carDataDisplay.gameObject.SetActive(true);
        partsDetailsBox.gameObject.SetActive(false);
    }

    /// <summary>
    /// Leaves only CANCEL visible, then SELF, FRIEND and SENT add GUILD and RACE, and PLAYER and
    /// PENDING also add ADD_FRIEND. Any other mode leaves CANCEL alone.
    /// </summary>
    void SetMode (string mode)
    {
        SetAllButtonVisible (false);
        SetButtonVisible (true, ButtonIdx.CANCEL);
        switch (mode) {
            case "SELF":
                SetButtonVisible(ButtonIdx.GUILD, ButtonIdx.RACE);
                break;
            case "FRIEND":
                SetButtonVisible(ButtonIdx.GUILD, ButtonIdx.RACE);
                break;
            case "SENT":
                SetButtonVisible(ButtonIdx.GUILD, ButtonIdx.RACE);
                break;
            case "PLAYER":
                SetButtonVisible(ButtonIdx.GUILD, ButtonIdx.RACE, ButtonIdx.ADD_FRIEND);
                break;
            case "PENDING":
                SetButtonVisible(ButtonIdx.GUILD, ButtonIdx.RACE, ButtonIdx.ADD_FRIEND);
                break;
        }
    }

    public void SetAllButtonVisible (bool visible)
    {
        for (int i = 0; i < ButtonList.Length; ++i) {
            ButtonList [i].gameObject.SetActive (visible);
        }
    }

    public void SetButtonVisible(bool visible, ButtonIdx btnIdx)
    {
        ButtonList[(int)btnIdx].gameObject.SetActive(visible);
    }

    /// <summary>
    /// Only turns the listed buttons on and never hides any, so callers hide first, as SetMode
    /// does.
    /// </summary>
    public void SetButtonVisible (params ButtonIdx[] btnIdxList)
    {
        for (int i = 0; i < btnIdxList.Length; ++i) {
            ButtonList [(int)btnIdxList[i]].gameObject.SetActive (true);
        }
    }

    /// <summary>
    /// Sets KICK_OUT (5), PROMOTE (6) and DEMOTE (7) from the viewer's role. If memberId is the
    /// displayed player, their status is updated first and written to text slot 5. The viewer's
    /// status is memberStatus when playerId equals memberId, else playerStatus. A LEADER viewing a
    /// SUB_LEADER gets all three; viewing a MEMBER gets kick and promote with demote hidden. For
    /// other statuses demote is left as it was. A viewer who is the displayed player, or who is not
    /// LEADER, gets all three hidden.
    /// </summary>
    public void SetButtonVisible(string playerId, TeamManager.MemberStatus playerStatus, string memberId, TeamManager.MemberStatus memberStatus)
    {
        if (currentPlayerProfile.PlayerID == memberId)
        {
            currentPlayerProfile.Status = memberStatus;
            SetTextValue(5, TwitchyDynamicLocalizer.Get(currentPlayerProfile.Status.GetName()));
        }
        if (playerId == memberId)
        {
            if (memberStatus == TeamManager.MemberStatus.LEADER && currentPlayerProfile.PlayerID != memberId) {
                ButtonList [5].gameObject.SetActive (true);
                ButtonList [6].gameObject.SetActive (true);
                if (currentPlayerProfile.Status == TeamManager.MemberStatus.MEMBER) {
                    ButtonList [7].gameObject.SetActive (false);
                } else if (currentPlayerProfile.Status == TeamManager.MemberStatus.SUB_LEADER) {
                    ButtonList [7].gameObject.SetActive (true);
                }
            } else {
                ButtonList[5].gameObject.SetActive(false);
                ButtonList[6].gameObject.SetActive(false);
                ButtonList[7].gameObject.SetActive(false);
            }
        }
        else
        {
            if (playerStatus == TeamManager.MemberStatus.LEADER && currentPlayerProfile.PlayerID != playerId)
            {
                ButtonList [5].gameObject.SetActive (true);
                ButtonList [6].gameObject.SetActive (true);
                if (currentPlayerProfile.Status == TeamManager.MemberStatus.MEMBER) {
                    ButtonList [7].gameObject.SetActive (false);
                } else if (currentPlayerProfile.Status == TeamManager.MemberStatus.SUB_LEADER) {
                    ButtonList[7].gameObject.SetActive(true);
                }
            } else {
                ButtonList[5].gameObject.SetActive(false);
                ButtonList[6].gameObject.SetActive(false);
                ButtonList[7].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Ignored while an enter or leave animation plays. OnClickPanelButton hears every index before
    /// the switch, only CANCEL does local work, and nothing here closes the popup.
    /// </summary>
    protected override void OnClickButton(int idx)
    {
        if (isPlayingEnterPanelAnimation || isPlayingLeavePanelAnimation)
            return;
        if (isButtonListPlaySFX) AudioManager.PlaySFX(AudioManager.SFXEnum.GeneralBtnClick);
        if (OnClickPanelButton != null) OnClickPanelButton(idx);
        switch ((ButtonIdx)idx)
        {
            case ButtonIdx.CANCEL:
                // Returns from a part's details to the whole-car stats and reselects all car parts
                // in the room.
                carPartsDisplay.SetUnselected();
                carDataDisplay.gameObject.SetActive(true);
                partsDetailsBox.HideModDetail();
                partsDetailsBox.gameObject.SetActive(false);
                CarRoomController.Instance.SelelctAllCarPart();
                break;
            case ButtonIdx.RACE:
                break;
            case ButtonIdx.GUILD:
                break;
            case ButtonIdx.ADD_FRIEND:
                break;
            case ButtonIdx.DEL_FRIEND:
                break;
            case ButtonIdx.KICK_OUT:
                break;
            case ButtonIdx.PROMOTE:
                break;
            case ButtonIdx.DEMOTE:
                break;
        }
    }

    /// <summary>
    /// Uses only the first entry's identity for the profile picture; an empty list leaves the image
    /// untouched.
    /// </summary>
    void SetOtherIdAvatar(List<object> otherIds, Image avatarImage)
    {
        if (otherIds.Count > 0)
        {
            Dictionary<string, object> idDict = (Dictionary<string, object>)otherIds[0];
            FacebookManager.SetProfilePicture((string)idDict["identity"], avatarImage);
        }
    }

    /// <summary>
    /// A part the car has swaps the stats view for that part's details and highlights it in the
    /// room. A part type missing from partsDict resets to the whole-car view.
    /// </summary>
    void HandleOnClickPartIcon(EditablePartTypeEnum partType)
    {
        partsDetailsBox.HideModDetail();
        if (targetRaceCarData.partsDict.ContainsKey(partType))
        {
            PartsData pd = targetRaceCarData.partsDict[partType];
            partsDetailsBox.SetData(TwitchyDynamicLocalizer.Get(pd.id), pd);
            carDataDisplay.gameObject.SetActive(false);
            partsDetailsBox.gameObject.SetActive(true);
            carPartsDisplay.SetSelected(partType);
            CarRoomController.Instance.SelectCarPart(partType);
        }
        else
        {
            carPartsDisplay.SetUnselected();
            carDataDisplay.gameObject.SetActive(true);
            partsDetailsBox.gameObject.SetActive(false);
            CarRoomController.Instance.SelelctAllCarPart();
        }
    }

    protected override void HandleOnPlayEnterAnimationComplete(System.Action callback)
    {
        OnBackToTop();
        // The shadow's state is saved before hiding it, so leaving restores its earlier state
        // rather than forcing it on.
        carShadowActive = CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.gameObject.activeSelf;
        CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.gameObject.SetActive(false);
        base.HandleOnPlayEnterAnimationComplete(callback);
    }

    protected override void HandleOnPlayLeaveAnimationComplete(System.Action callback)
    {
        // OnCovered resets and hides the car before the saved shadow state is restored.
        OnCovered();
        CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.gameObject.SetActive(carShadowActive);
        base.HandleOnPlayLeaveAnimationComplete(callback);
    }

    public override void OnCovered()
    {
        // Resets the car's rotation to zero before hiding it, so the next OnBackToTop shows it
        // unrotated.
        CarRoomController.Instance.CustomModelCar.transform.localEulerAngles = Vector3.zero;
        CarRoomController.Instance.SetCustomCarVisible(false);
    }

    public override void OnBackToTop()
    {
        // Shows the car with select-car lighting and all parts selected, and moves the camera to
        // the PlayerInfo point. It also sets the third animation's state index to 1.
        CarRoomController.Instance.ShowCar();
        LightingController.SetSelectCar();
        CarRoomController.Instance.SelelctAllCarPart();
        CarRoomController.Instance.LookAtFreely(CustomizingRoom.CameraPointID.PlayerInfo, 0);
        CarRoomController.Instance.CustomModelCarUIInterface.Anims[2].CurrentStateIndex = 1;
    }
}
