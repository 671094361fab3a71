using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using Twitchy.Localization;

/// <summary>
/// Team edit setting Popup UI, which is being used for create team and edit the team infomation.
/// This popup will be opened with different <see cref="CreateTeamPanel"/>, first one for create team, others for editing.
/// The different available information is based on the popup, which is created in <see cref="Twitchy.UIController.MainUIController"/>class.
/// </summary>
public class TeamEditPopup : MessagePopup
{
    /// <summary>
    /// The button index in <see cref="PopupPanel"/> button list.
    /// </summary>
    public enum ButtonIdx
    {
        /// <summary>
        /// Values must match positions in ButtonList, because OnClickButton casts the raw index to
        /// this enum. setPopupData toggles ButtonList[1] and [2] as Create and ConfirmEdit.
        /// </summary>
        EditEmblem  = 0,
        Create      = 1,
        ConfirmEdit = 2,
        EditName    = 3,
    }

    /// <summary>
    /// The callback delegate that will be invoked when click the create button.
    /// </summary>
    public Action<string, string, bool, Dictionary<string, object>> createCallback;

    /// <summary>
    /// Get the team emblem's data in <see cref="EmblemManager.EmblemPartStyle"/> format.
    /// </summary>
    private Dictionary<string, object> emblemSetting;

    /// <summary>
    /// Set the emblem icon of team.
    /// </summary>
    [SerializeField]
    private Image teamEmblemImg;

    /// <summary>
    /// Set the level icon of team.
    /// </summary>
    [SerializeField]
    private Image teamLevelImg;

    /// <summary>
    /// Get the team name that you want to create.
    /// </summary>
    [SerializeField]
    private InputField titleField;

    /// <summary>
    /// Get the description for team that you want to create.
    /// </summary>
    [SerializeField]
    private InputField descField;

    /// <summary>
    /// Get the the value of public toggle for team that you want to create.
    /// </summary>
    [SerializeField]
    private Toggle publicToggle;

    /// <summary>
    /// Turned off when the popup is opened in edit mode.
    /// </summary>
    [SerializeField]
    private GameObject publicToggleObject;
    
    /// <summary>
    /// Different popup setting for team edit panel, it will be assigned in <see cref="Twitchy.UIController.MainUIController"/>class.
    /// </summary>
    [SerializeField]
    private CreateTeamPanel createTeamPanel;

    /// <summary>
    /// The description shown while the team name is being edited.
    /// </summary>
    [SerializeField]
    private GameObject teamNameDesc;

    /// <summary>
	/// Initialize the internal data.
    /// If mode is "edit", popup information will be different compare to default mode.
	/// </summary>
	/// <param name="_originalData">Original data, which is designed in <see cref="Twitchy.UIController.MainUIController"/>class.</param>
    public override void setPopupData(Dictionary<string, object> _originalData)
    {
        // Only the exact string "EDIT" opens edit mode; any other value, or no MODE, opens create
        // mode.
        if(_originalData.ContainsKey("MODE") && (string)_originalData["MODE"] == "EDIT")
        {
            SetTextValue(0, TwitchyDynamicLocalizer.Get("EDIT_TEAM_INFO"));
            ButtonList[1].gameObject.SetActive(false);
            ButtonList[2].gameObject.SetActive(true);

            // In edit mode the name is read-only. TEAM_NAME, TEAM_MSG and TEAM_PUBLIC are all
            // required.
            titleField.interactable = false;
            titleField.text = (string)_originalData["TEAM_NAME"];
            descField.text = (string)_originalData["TEAM_MSG"];
            // Convert.ToBoolean accepts a bool, a number (non-zero is true) or a "True"/"False"
            // string.
            publicToggle.isOn = Convert.ToBoolean(_originalData["TEAM_PUBLIC"]);
            publicToggleObject.SetActive(false);
        }
        else
        {
            SetTextValue(0, TwitchyDynamicLocalizer.Get("CREATE_TEAM_INFO"));
            ButtonList[1].gameObject.SetActive(true);
            ButtonList[2].gameObject.SetActive(false);
            titleField.interactable = true;
        }
        // EMBLEM is required in both modes. It is the emblem data handed to createCallback unless
        // the emblem is edited afterwards.
        emblemSetting = (Dictionary<string, object>)_originalData["EMBLEM"];

        // The sprite arrives through a callback, so the emblem image may change after this method
        // returns.
        EmblemManager.LoadEmblemSprite("TEMP", emblemSetting, delegate (Sprite t2d)
        {
            SetTeamEmblem(t2d);
        }, true);

        teamNameDesc.SetActive(false);
    }

    protected override void OnEnable()
    {
        // The listener is added on enable and removed on disable, so reopening the popup never
        // stacks duplicate handlers.
        titleField.onEndEdit.AddListener(HandleOnEndEditTeamName);

        base.OnEnable();
    }

    protected override void OnDisable()
    {
        titleField.onEndEdit.RemoveListener(HandleOnEndEditTeamName);

        base.OnDisable();
    }

    /// <summary>
    /// Set the emblem icon.
    /// </summary>
    /// <param name="sp">The image that you want to set to emblem icon for team.</param>
    public void SetTeamEmblem(Sprite sp)
    {
        teamEmblemImg.sprite = sp;
    }

    /// <summary>
    /// Set the level icon, since it will be used in open team and new team panel.
    /// But, team level feature is hidden for now.
    /// </summary>
    /// <param name="sp">The image that you want to set to level icon for team.</param>
    public void SetTeamLevel(Sprite sp)
    {
        teamLevelImg.sprite = sp;
    }

    /// <summary>
    /// Override the OnClickButton function in <see cref="PopupPanel"/>class.
    /// Handle all the different button functionality.
    /// </summary>
    /// <param name="idx">The index of button that you want to click.</param>
    protected override void OnClickButton(int idx)
    {
        // Base handling runs first for every button, including the ones that return early below.
        base.OnClickButton(idx);

        switch((ButtonIdx)idx)
        {
            case ButtonIdx.EditEmblem:
                HandleOnEditGuildEmblem();
                break;
            case ButtonIdx.Create:
                // Only an empty name is rejected here; no other name rule is checked in this
                // method.
                if(Util.IsNullOrEmpty(titleField.text))
                {
                    PopupController.AddMessagePopup(string.Empty,
                                                    TwitchyDynamicLocalizer.Get("TEAM_NAME_EMPTY"),
                                                    string.Empty,
                                                    PopupController.PopupActionEnum.Overlap);
                    return;
                }

                int unlockLv, cost;
                StoreDataManager.Currency currencyType;
                // If no CreateTeam setting is found, the level and cost checks are skipped and
                // creation goes ahead.
                if(GameDataManager.SystemSettingManager.GetUnlockLevelAndCost(
                        "CreateTeam", out unlockLv, out cost, out currencyType))
                {
                    if(GameDataManager.PlayerDataManager.PlayerLevel < unlockLv)
                    {
                        PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("CREATE_TEAM_LEVEL_LIMIT"), string.Empty, PopupController.PopupActionEnum.Overlap);
                        return;
                    }
                    if(cost > GameDataManager.PlayerDataManager.GetCurrency(currencyType))
                    {
                        GameDataManager.StoreDataManager.ShowCurrencyNotEnoughPopup(currencyType, (bool gotoAdd) =>
                        {
                            if(gotoAdd)
                            {
                                // When the player accepts, this popup is removed before the shop
                                // opens.
                                PopupController.DeletePopup(this);
                                MainUIController.Instance.MoveTo("SHOP/CURRENCY");
                            }
                        }, PopupController.PopupActionEnum.Overlap);
                        return;
                    }
                }
                // createCallback is optional, but the popup still responds when none is set.
                if(createCallback != null)
                {
                    createCallback(titleField.text, descField.text, publicToggle.isOn, emblemSetting);
                }
                OnPopupResponded(PopupPanel.ResponseEnum.Default);
                break;
            case ButtonIdx.ConfirmEdit:
                if(createCallback != null)
                {
                    createCallback(titleField.text, descField.text, publicToggle.isOn, emblemSetting);
                }
                OnPopupResponded(PopupPanel.ResponseEnum.Default);
                break;
            case ButtonIdx.EditName:
                // EditName has no effect in edit mode, because the name field is not interactive
                // there.
                if(titleField.interactable)
                {
                    titleField.ActivateInputField();
                    titleField.Select();

                    teamNameDesc.SetActive(true);
                }
                break;
        }
    }

    /// <summary>
    /// After end edit team name, deactivated the description.
    /// </summary>
    /// <param name="text"></param>
    private void HandleOnEndEditTeamName(string text)
    {
        teamNameDesc.SetActive(false);
    }

    /// <summary>
    /// Edit the emblem of team on team edit panel.
    /// </summary>
    private void HandleOnEditGuildEmblem()
    {
        EmblemEditPopup popup = (EmblemEditPopup)PopupController.AddPopup(new Dictionary<string, object>
                                                                        {
                                                                            { "TYPE", "EmblemEdit" },
                                                                            { "EMBLEM", emblemSetting }
                                                                        },
                                                                        PopupController.PopupActionEnum.Overlap);
        popup.onConfirmEdit = delegate (Dictionary<string, object> emblemData)
        {
            EmblemManager.LoadEmblemSprite(string.Empty, emblemData, delegate (UnityEngine.Sprite t2d)
            {
                // emblemSetting is replaced only after the new sprite loads, so the shown emblem
                // and the data sent to createCallback change together.
                emblemSetting = emblemData;
                SetTeamEmblem(t2d);
            }, true);
        };
    }
}
