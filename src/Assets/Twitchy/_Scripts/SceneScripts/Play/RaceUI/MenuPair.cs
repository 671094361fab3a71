using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

using Twitchy.Localization;

public class MenuPair : MonoBehaviour
{
    protected MenuShortcut menuView;

    public MenuShortcut MenuShortcut
    {
        get { return menuView;}
    }

    protected PlayerInfoBar playerInfoPanel;

    public PlayerInfoBar PlayerInfo
    {
        get { return playerInfoPanel; }
    }

    protected MenuShortcut.MenuBtnIdx currentMenuBtnIdxSelected = MenuShortcut.MenuBtnIdx.NONE;


    public void GoToShortcut(MenuShortcut.MenuBtnIdx _shortcut)
    {
        this.MenuShortcut.HighLightButton(_shortcut);

        GoToShortcutDestination(_shortcut);
    }

    protected void GoToShortcutDestination(MenuShortcut.MenuBtnIdx _shortcut)
    {
        currentMenuBtnIdxSelected = _shortcut;

        MainUIController.Instance.MoveToAction(Enum.GetName(typeof(MenuShortcut.MenuBtnIdx), _shortcut));
    }

    protected void handleOnClickShortcutButton(int btnIdx)
    {
		// 如果點選相同的按鈕
		if (btnIdx == (int)MenuShortcut.MenuBtnIdx.RACE && MainUIController.Instance.UIFsm.ActiveStateName == "Main")
        {
            return;
        }
        if (btnIdx == (int)MenuShortcut.MenuBtnIdx.CHAMPION && MainUIController.Instance.UIFsm.ActiveStateName == "ActEventMenu")
        {
            return;
        }
        if (btnIdx == (int)MenuShortcut.MenuBtnIdx.CAR && MainUIController.Instance.UIFsm.ActiveStateName == "CarSelect3DWorld")
        {
            return;
        }
        if (btnIdx == (int)MenuShortcut.MenuBtnIdx.SHOP && MainUIController.Instance.UIFsm.ActiveStateName == "Shop")
        {
            return;
        }
        if (btnIdx == (int)MenuShortcut.MenuBtnIdx.FRIEND)
        {
            if (MainUIController.Instance.UIFsm.ActiveStateName == "Friends" || MainUIController.Instance.UIFsm.ActiveStateName == "AddFriends")
            {
                return;
            }
        }
        if (btnIdx == (int)MenuShortcut.MenuBtnIdx.GUILD && MainUIController.Instance.UIFsm.ActiveStateName == "Guild")
        {
            return;
        }

        string functionName = Util.GetName((MenuShortcut.MenuBtnIdx)btnIdx);

		bool _canUnlock = GameDataManager.SystemSettingManager.CheckFunctionUnlock(functionName);

        if (!_canUnlock)
		{
			PopupController.AddMessagePopup (" ", TwitchyDynamicLocalizer.Get(functionName + "_NOT_READY"), string.Empty, PopupController.PopupActionEnum.Queue);
            return;
		}
    

		if (MainUIController.Instance.AnyViewPlayingAnimation())
        {
            TwitchyDebug.Log("View In Canvas is playing animation!");

            return;
        }

        menuView.HighLightButton(btnIdx);

		AudioManager.PlaySFX (AudioManager.SFXEnum.GeneralBtnClick);

        GoToShortcutDestination((MenuShortcut.MenuBtnIdx)btnIdx);
    }

	protected void handleOnClickPlayerInfoBtn(int _btnIdx)
	{
		if (_btnIdx == (int)PlayerInfoBar.PlayerInfoBtn.AVATAR && MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.AvatarSelect) == null) {
			if (GameDataManager.SystemSettingManager.CheckFunctionUnlock ("AVATAR")) {
				MainUIController.Instance.MoveToAction ("AVATAR_SELECT");
			}
		} else if (_btnIdx == (int)PlayerInfoBar.PlayerInfoBtn.COIN || _btnIdx == (int)PlayerInfoBar.PlayerInfoBtn.DIAMOND) {
			if (MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.Shop) == null) {
				MainUIController.Instance.MoveTo ("SHOP/CURRENCY");
			}
		}
	}

	//==========
	// Interface
    public void SetMenuShortcut(MenuShortcut _menuShortcut)
    {
        menuView = _menuShortcut;

        menuView.OnClickPanelButton = handleOnClickShortcutButton;
    }

    public void SetPlayerInfo(PlayerInfoBar _playerInfoPanel)
    {
        playerInfoPanel = _playerInfoPanel;

        playerInfoPanel.OnClickPanelButton = handleOnClickPlayerInfoBtn;
    }

    //==============

    void OnDestroy()
    {
        if (playerInfoPanel != null)
        {
            Destroy(playerInfoPanel.gameObject);
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {         
            MainUIController.Instance.HandleOnClickBackButton();
        }
    }

    //Called when went back to main page
    public void AtMainPage()
    {
        currentMenuBtnIdxSelected = MenuShortcut.MenuBtnIdx.NONE;
    }


    private bool showDailyBonus = false;

    public void ShowDailyBonus(float delayTime, Action callback)
    {
        Dictionary<string, object> data = GameDataManager.PlayerDataManager.DailyBonusData;

        if (data == null || !data.ContainsKey("items"))
        {   
            callback();
            return;
        }

        List<object> items = (List<object>)data["items"];
        
        if (items.Count > 0)
        {
            TweenBridge.delayedCall(delayTime, (_)=>{
                if (!showDailyBonus)
                {
                    ShowDailyBonus(data, callback);          
                }
                else
                {
                    callback();
                }
            });
        }
        else
        {
            callback();
        }
    }

    public void ShowDailyBonus(Dictionary<string, object> data, Action callback)
    {
        showDailyBonus = true;

        Action leaveDailyBonusPanel = ()=>{
            showDailyBonus = false;

            // 離開每日精選
            ChangePanelSubmission.NewLeavePanelSubmission(
                MainUIController.PageEnum.DailyBonus,
                ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        };

        // 開啟每日精選
        ChangePanelSubmission.NewEnterPanelSubmission(
            MainUIController.PageEnum.DailyBonus,
            ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);

        DailyBonusPanel view = (DailyBonusPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.DailyBonus);
        view.SetStartingData(data);

        PopPanelDimBackgroundPanel backgroung = (PopPanelDimBackgroundPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PopPanelDimBackground);
        backgroung.OnClickDimBackground += leaveDailyBonusPanel;

        view.OnClickBackButton += leaveDailyBonusPanel;

        view.OnGotItem = (hasItem)=> {  

            // 若離開每日精選時是否有領獎
            // 紀錄已經領過獎
            if (hasItem)
            {
                GameDataManager.PlayerDataManager.GotDailyBonusItems(callback);
            }
            else
            {
                callback();
            }
        };    
    }

    public void ShowMenuPair(Action _callback)
    {
        int check = 2;

        Action _ifCheckedCallback = () =>
        {
            check--;

            if (check <= 0)
            {
                if (_callback != null)
                {
                    _callback();
                }
            }
        };

        this.MenuShortcut.gameObject.SetActive(true);
        this.MenuShortcut.PlayViewEnterAnimation(_ifCheckedCallback);

        PlayerInfo.gameObject.SetActive(true);
        PlayerInfo.PlayViewEnterAnimation(_ifCheckedCallback);
    }


    public void HideMenuPair(Action _callback)
    {
        int check = 2;

        Action _ifCheckedCallback = () =>
        {
            check--;

            if (check <= 0)
            {
                if (_callback != null)
                {
                    _callback();
                }

                this.MenuShortcut.gameObject.SetActive(false);
                PlayerInfo.gameObject.SetActive(false);

            }

        };

        this.MenuShortcut.PlayViewLeaveAnimation(_ifCheckedCallback);

        PlayerInfo.PlayViewLeaveAnimation(_ifCheckedCallback);
    }

}
