/*
 * Runs the main menu page as a PlayMaker FSM action. On first entry it wires the panel, ad and car
 * events, shows a loader page and runs pageLoading as numbered steps, each started from the
 * previous step's callback: ad request and avatar, banners, icons, mails, then offer images for
 * each of the three offer kinds. LoadMailData splits the server mail list into systemMails and
 * three offerMails lists, keyed into mailData. The news panel, offer buttons, offer popups and
 * purchases all index into these shared collections, so LoadMailData must have run before any of
 * them. atBeginLeave removes the ad handlers, and OnExit tears down the panel, the car pose and
 * the cached offer textures.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Twitchy;
using HutongGames.PlayMaker;
using Twitchy.Localization;

[HutongGames.PlayMaker.ActionCategory("GameUI")]
public class MainPageAction : TwitchyAction
{
	/// <summary>
	/// Passed to ResourcesManager.GetAvatarSprite in loading step 0; the resulting sprite is kept
	/// in avatarSprite and handed to the background in moveToMainPage.
	/// </summary>
	[UIHint(HutongGames.PlayMaker.UIHint.Tag)]
	public FsmString avatarId;

	public FsmEvent customizeEvent;

	protected Sprite avatarSprite;

	protected MainPanelView mainPanel;

	private UIPanelView loader;

	/// <summary>
	/// This flag and isCarPartsSet gate playCarEnterAnim. moveToMainPage sets this one and the
	/// SetupPlayerCar callback sets the other, in either order, and both then call
	/// playCarEnterAnim, so only the second to arrive starts the animation.
	/// </summary>
	protected bool isCarAnimReadyToPlay;

	protected bool isCarPartsSet;

	/// <summary>
	/// True while the car turns on its own; the first drag event stops the rotation once and the
	/// end of the drag restarts it.
	/// </summary>
	private bool isCarRotAnimRunning = true;

	/// <summary>
	/// Set while the back-button quit confirm is open, so repeated back presses don't stack popups;
	/// any response clears it.
	/// </summary>
	protected bool isQuitPopupShown;

	/// <summary>
	/// Set while the loading step 3 mail request is outstanding and cleared by HandleGetMails,
	/// whatever the result.
	/// </summary>
	protected bool isLoadingMails = false;

	/// <summary>
	/// Declaration order matters: LoadMailData uses (int)offerType as the index into offerMails,
	/// and ShowOfferButtons casts the index back to get the icon name, so starterpack, special and
	/// iap map to lists 0, 1 and 2 and to loading steps 4, 5 and 6.
	/// </summary>
	public enum OfferType
	{
		starterpack,
		special,
		iap
	}

	//List that stores the MailID of each specified type
	Dictionary<string, Dictionary<string, object>> mailData;
	/// <summary>
	/// Ids of the kept non-offer mails, in server order; the news panel gets this list, so a
	/// clicked index there is a position in this list.
	/// </summary>
	List<string> systemMails;
	/// <summary>
	/// Always three inner lists once LoadMailData has run, one per OfferType value, each holding
	/// offer mail ids.
	/// </summary>
	List<List<string>> offerMails;

	/// <summary>
	/// Banner entries for the "main" page in the current language; HandleOnClickBanner reads them
	/// again by the tapped index.
	/// </summary>
	List<Dictionary<string, object>> bannerData;

	MailsPanel newsPanel;
	/// <summary>
	/// Number of unread non-offer mails counted by the last LoadMailData; HandleGetMails shows it
	/// as the badge on the mail button.
	/// </summary>
	int newMailsCount = 0;
	/// <summary>
	/// Offer textures keyed by mail id. Only mails with an entry here can open an offer popup, and
	/// OnExit destroys the textures.
	/// </summary>
	Dictionary<string, Texture2D> offerImgList;
	/// <summary>
	/// Set once an automatic ShowAllOffers run has passed the last offer type; later runs with
	/// checkShown then return at once.
	/// </summary>
	bool offerShown;

	public void RetrieveData()
	{
		PlayerData.AcceptLoadMyPlayerData();
	}

	/// <summary>
	/// Does nothing until both the page and the car parts are ready. Setting the current state of
	/// Anims[1] to 0 and requesting state 1 plays the entry animation from its start.
	/// </summary>
	protected void playCarEnterAnim()
	{
		if (!isCarAnimReadyToPlay || !isCarPartsSet) { return; }
		CarRoomController.Instance.CustomModelCarUIInterface.Anims[1].CurrentStateIndex = 0;
		CarRoomController.Instance.CustomModelCarUIInterface.Anims[1].RequestedStateIndex = 1;
	}

	#region loading
	/// <summary>
	/// Each case starts async work and calls pageLoading with _loadItemIdx + 1 from its callback,
	/// so the steps run strictly in order. Any index past 6 reaches default, which runs _callback
	/// once; for example, the end of step 6 calls pageLoading(7). _completionRatioCallback is only
	/// passed along here.
	/// </summary>
	protected override void pageLoading(int _loadItemIdx, System.Action _callback, System.Action<float> _completionRatioCallback)
	{
		switch (_loadItemIdx)
		{
			case 0:
				// Requested early so the video button can turn on when the ad finishes loading.
				AdManager.RequestAd("homepagevideo");
				ResourcesManager.GetAvatarSprite(avatarId.Value, (_avatarSprite) =>
				{
					avatarSprite = _avatarSprite;
					pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
				});
				break;
			case 1:
				loader.SetTextValue(0, "LOAD_BANNER".Get());
				GetBannerImages(() =>
				{
					pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
				});
				break;
			case 2:
				ResourcesManager.LoadIcon("mainpageicon", (success) =>
				{
					pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
				});
				break;
			case 3:

				// The loader view was fetched in the addPage callback of firstPageEntering, before
				// pageLoading started.
				loader.SetTextValue(0, "LOAD_MAILS".Get());
				isLoadingMails = true;
				PlayerAPIHandler.GetMailMessages((success) =>
					{
						HandleGetMails(success);
						// HandleGetMails only rebuilds the lists when the request succeeded and
						// mainPanel is set. On the first entry offerMails can still be null, so
						// LoadMailData(null) creates three empty lists that steps 4 to 6 can
						// index.
						if (offerMails == null)
						{
							LoadMailData(null);
						}
						pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
					});
				break;
			case 4:
				// Steps 4, 5 and 6 load images for offer types 0, 1 and 2. ShowOfferButtons runs
				// after each one, once the next step has been started, so a type's button can
				// appear as soon as its images arrive.
				LoadOfferImg(offerMails[0],0, ()=>
						{
							pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
							ShowOfferButtons();
						});
				break;
			case 5:
				LoadOfferImg(offerMails[1], 0, () =>
				{
					pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
					ShowOfferButtons();
				});
				break;
			case 6:
				LoadOfferImg(offerMails[2], 0, () =>
				{
					pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
					ShowOfferButtons();
				});
				break;
			default:
				if (_callback != null)
				{
					_callback();
				}
				break;
		}
	}

	/// <summary>
	/// With null banners it only calls back and leaves the banner UI alone. With an empty list it
	/// shows one default sprite. Otherwise it takes one sprite name per entry from "img".
	/// GetSprites stores each sprite at its index, and the completion callback hands all of them to
	/// the banner, binds the click handler and then calls back.
	/// </summary>
	private void GetBannerImages(System.Action callback)
	{
		bannerData = GameDataManager.SystemSettingManager.GetBanners("main", DynamicLocalizer.Language);

		if (bannerData==null)
		{
			callback();
			return;
		}

		string[] nameList = new string[bannerData.Count];

		if (bannerData.Count == 0)
		{
			// bannerData stays empty in this case, so the Count check in HandleOnClickBanner
			// ignores taps on the default banner.
			nameList = new string[1];
			nameList[0] = "PromoBanner01";
		}
		else
		{
			for (int i = 0; i < bannerData.Count; i++)
			{
				Dictionary<string, object> data = bannerData[i];
				nameList[i] = data["img"].ToString();
			}
		}

		Sprite[] sprites = new Sprite[nameList.Length];

		ResourcesManager.GetSprites(0, nameList, (idx,sp)=>{sprites[idx] = sp;},()=>
			{
				mainPanel.MainBanner.SetBannerImages(sprites);
				mainPanel.MainBanner.OnClickBanner = HandleOnClickBanner;
				callback();
			});
	}

	/// <summary>
	/// An index past the end of bannerData is ignored. "game" moves the UI to the page named in
	/// value, "url" opens value in the browser, and any other type is only logged.
	/// </summary>
	private void HandleOnClickBanner(int idx)
	{
		if (bannerData.Count > idx)
		{
			Dictionary<string, object> data = bannerData[idx];
			string type = data["type"].ToString();

			if (type == "game")
			{
				string value = data["value"].ToString();
				MainUIController.Instance.MoveTo(value);
			}
			else if (type == "url")
			{
				Application.OpenURL(data["value"].ToString());
			}

			TwitchyDebug.Log("HandleOnClickBanner:" + data["value"].ToString());
		}
	}

	#endregion

	/// <summary>
	/// Runs once loading has finished. Each menu-pair animation plays only when its panel-change
	/// animation index is 0 and the controller's NeedPlayMenuPairAnim flag is set; the flag is
	/// cleared after the shortcut menu plays.
	/// </summary>
	protected void moveToMainPage()
	{
		MainUIController.Instance.BackgroundController.SetAvatar(avatarSprite,true);

		CarRoomController.Instance.ShowCar();
		CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.gameObject.SetActive(true);
		CarRoomController.Instance.CustomModelCarUIInterface.StartRotate();
		// Set before playCarEnterAnim is called below; if the car parts are still loading, the
		// SetupPlayerCar callback starts the animation later.
		isCarAnimReadyToPlay = true;
		if (MainUIController.MenuPair.PlayerInfo.CurrentPanelChangeAnimationIdx == 0 && MainUIController.Instance.NeedPlayMenuPairAnim) { MainUIController.MenuPair.PlayerInfo.PlayViewEnterAnimation(); }
		if (MainUIController.MenuPair.MenuShortcut.CurrentPanelChangeAnimationIdx == 0 && MainUIController.Instance.NeedPlayMenuPairAnim) 
		{ 
			MainUIController.MenuPair.MenuShortcut.PlayViewEnterAnimation();
			MainUIController.Instance.NeedPlayMenuPairAnim = false;
		}
		mainPanel.PlayViewEnterAnimation();
		playCarEnterAnim();
	}

	/// <summary>
	/// Resets the readiness flags before the base call, then binds the main panel, car, ad and
	/// loader work. The loader page is added last, and its callback runs the whole loading chain.
	/// </summary>
	protected override void firstPageEntering()
	{	
        MainUIController.MenuPair.MenuShortcut.HighLightButton(MenuShortcut.MenuBtnIdx.MAIN_PAGE);
        MainUIController.MenuPair.PlayerInfo.SetMiniMode(false);

		TwitchyDebug.Log("systemLanguage"+Util.GetName(Application.systemLanguage));

		isCarAnimReadyToPlay = false;
		isCarPartsSet = false;
		isLoadingMails = false;

		base.firstPageEntering();

		MainUIController.Instance.BackgroundController.BkgdParticleSystem.AcceptStart (300);

		mainPanel = MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.Main) as MainPanelView;
		mainPanel.OnClickPanelButton = HandleOnClickMainPanelViewButton;

		mainPanel.onCarDrag += handleOnCarDrag;
		mainPanel.onCarEndDrag += handleOnCarEndDrag;

		mainPanel.onCarTapped += handleOnCarTapped;
		mainPanel.OnEnterAnimComplete +=  handleOnEnterAnimComplete;

		mainPanel.OnClickBackButton += handleOnClickBackButton;

		// The daily bonus button shows only when a bonus is available and the tutorial is done.
		if(GameDataManager.PlayerDataManager.HasDailyBonus() && GameDataManager.PlayerDataManager.TutorialDone)
		{
			mainPanel.SetDailyBonusVisible(true);
		}
		else
		{
			mainPanel.SetDailyBonusVisible(false);
		}
		
		mainPanel.SetAnimations(MainUIController.Instance.BackgroundController.AvatarEnterAnim);

		MainUIController.Instance.SetShortcutVisible(true);

		mainPanel.PlayAnimation(0,true);

		// Setting state 0 here means that when playCarEnterAnim later requests state 1, the entry
		// animation starts from its first state.
		CarRoomController.Instance.CustomModelCarUIInterface.Anims[1].CurrentStateIndex = 0;

		CarRoomController.Instance.SetCustomCarVisible(true);
		CarRoomController.Instance.PreviewCar();
		CarRoomController.Instance.SelelctAllCarPart();
		// Car setup is async; its callback marks the parts ready and tries the entry animation.
		CarManager.SetupPlayerCar(CarRoomController.Instance.CustomModelCar, GameDataManager.PlayerDataManager.MainCarId, (string carName) =>
		{ 
			isCarPartsSet = true;
			playCarEnterAnim();
		});
		
		MainUIController.MenuPair.AtMainPage();
		MainUIController.MenuPair.PlayerInfo.ShowGiftPoints(GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.giftpoints));
		
		// Sets the first visibility; afterwards HandleAdLoaded and HandleAdAvailabilityChanged
		// keep it current.
		if(AdManager.IsAdReady("homepagevideo"))
		{
			mainPanel.SetVideoButtonVisible(true);
		}
		else
		{
			mainPanel.SetVideoButtonVisible(false);
		}

		// The fan page button is hidden when connected to the PROD_CN server.
		if (ServerCommManager.CurrentServerID == ServerCommManager.SERVER_ID.PROD_CN)
		{
			mainPanel.SetFanPageButtonVisible(false);
		}

		// These handlers dereference mainPanel, which OnExit destroys, so each subscription here
		// is paired with a removal in atBeginLeave.
		AdManager.Instance.AdAvailabilityChanged += HandleAdAvailabilityChanged;
		AdManager.Instance.AdRewardReceived += HandleAdRewardReceived;
		AdManager.Instance.AdLoaded += HandleAdLoaded;

		// The completion callback removes the loader first, then plays the entry animations and
		// refreshes the offer buttons with the loaded data.
		addPage(MainUIController.PageEnum.Loader, null, () =>
			{
				loader = MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.Loader) as UIPanelView;
				pageLoading(() =>
					{
						removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);

						moveToMainPage();
						ShowOfferButtons();
					});
			},ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);

		// The team emblem is set only when the player has a team id.
		if(!Util.IsNullOrEmpty(GameDataManager.PlayerDataManager.TeamId))
		MainUIController.MenuPair.MenuShortcut.SetTeamIcon((Dictionary<string, object>)GameDataManager.PlayerDataManager.TeamBasicData["emblem"]);
	}

	/// <summary>
	/// Ignores placementId and always checks the home page video placement.
	/// </summary>
	private void HandleAdLoaded(string placementId)
	{
		if (AdManager.IsAdReady("homepagevideo"))
		{
			mainPanel.SetVideoButtonVisible(true);
		}
		else
		{
			mainPanel.SetVideoButtonVisible(false);
		}
	}

	/// <summary>
	/// Does nothing if the panel is gone or playing its leave animation. The reward arrives as a
	/// mail, so it fetches mail under a loader, updates the badge, then tells the player; a new ad
	/// is requested at once for the next view.
	/// </summary>
	private void HandleAdRewardReceived(string placementId)
	{
		if (mainPanel == null || mainPanel.IsPlayingLeavePanelAnimation)
		{
			return;
		}

		TwitchyDebug.Log("HandleAdRewardReceived");

		addPage(MainUIController.PageEnum.Loader, null, () =>
			{
				PlayerAPIHandler.GetMailMessages((success) =>
				{
					HandleGetMails(success);
					removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
					PopupController.AddMessagePopup(" ", "AD_REWARD_TO_MAIL".Get());
				});
			},ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
		AdManager.RequestAd("homepagevideo");
	}

	/// <summary>
	/// Uses the placement that raised the event, not the fixed home page placement.
	/// </summary>
	public void HandleAdAvailabilityChanged(string placementId)
	{
		mainPanel.SetVideoButtonVisible(AdManager.IsAdReady(placementId));
	}

	public void HandleAdDirectivesRefreshed(string placementId)
	{
		if(AdManager.IsAdReady("homepagevideo"))
		{
			mainPanel.SetVideoButtonVisible(true);
		}
		else
		{
			mainPanel.SetVideoButtonVisible(false);
		}
	}

	/// <summary>
	/// The base call runs first, then the player data load and the main-menu lighting.
	/// </summary>
	public override void OnEnter ()
	{
		base.OnEnter ();
		RetrieveData();

		LightingController.SetMainMenu();
	}

	/// <summary>
	/// The ad handlers are removed before the base leave, and requesting state 0 sends the car
	/// animation back toward its first state.
	/// </summary>
	protected override void atBeginLeave(string _executingEvent)
	{
		AdManager.Instance.AdAvailabilityChanged -= HandleAdAvailabilityChanged;
		AdManager.Instance.AdRewardReceived -= HandleAdRewardReceived;
		AdManager.Instance.AdLoaded -= HandleAdLoaded;

        MainUIController.MenuPair.PlayerInfo.SetMiniMode(true);
        CarRoomController.Instance.CustomModelCarUIInterface.Anims[1].RequestedStateIndex = 0;

		base.atBeginLeave(_executingEvent);
	}

	/// <summary>
	/// Resets the car and shadow to zero rotation so the next entry starts from the default pose.
	/// It then destroys each cached offer texture found under an offer id and removes its key.
	/// </summary>
	public override void OnExit ()
	{
		base.OnExit ();

		MainUIController.Instance.BackgroundController.SetAvatarVisible(false);
		MainUIController.Instance.DestroyPanelView(MainUIController.PanelViewID.Main);

		CarRoomController.Instance.CustomModelCar.transform.localEulerAngles = Vector3.zero;
		CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.transform.localEulerAngles = Vector3.zero;
		CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.gameObject.SetActive(false);
		CarRoomController.Instance.SetCustomCarVisible(false);

		//clean offer image
		if (offerImgList != null)
		{
			// offerImgList is only created in LoadOfferImg, which runs after loading step 3 has
			// set offerMails.
			for (int i = 0; i < offerMails.Count; i++)
			{
				for (int j = 0; j < offerMails[i].Count; j++)
				{
					if (offerImgList.ContainsKey(offerMails[i][j]))
					{
						Object.Destroy(offerImgList[offerMails[i][j]]);
						offerImgList.Remove(offerMails[i][j]);
					}
				}
			}
		}

		ResourcesManager.UnloadIcon("mainpageicon");
	}

	/// <summary>
	/// The turn is y = -drag.x / Screen.width * 360 degrees, so a drag across the full screen width
	/// turns the car once. For example, dragging 270 pixels right on a 1080-pixel screen gives -90.
	/// The value is added to the current angle on each event, so _drag is treated as the movement
	/// since the last event. The shadow gets the same turn so it stays aligned.
	/// </summary>
	protected void handleOnCarDrag(Vector2 _drag)
	{
		if (isCarRotAnimRunning) 
        { 
            isCarRotAnimRunning = false;
            CarRoomController.Instance.CustomModelCarUIInterface.StopRotate(); 
        }
		Transform _customModelCarTransform = CarRoomController.Instance.CustomModelCar.transform;
		Transform _carShadowTransform = CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.transform;

		float y = -_drag.x / Screen.width * 360f;
		_customModelCarTransform.localEulerAngles = new Vector3(_customModelCarTransform.localEulerAngles.x, _customModelCarTransform.localEulerAngles.y + y, _customModelCarTransform.localEulerAngles.z);
		_carShadowTransform.localEulerAngles = new Vector3(_carShadowTransform.localEulerAngles.x, _carShadowTransform.localEulerAngles.y + y, _carShadowTransform.localEulerAngles.z);
	}

	protected void handleOnCarEndDrag(Vector2 _drag)
	{
		isCarRotAnimRunning = true;
        CarRoomController.Instance.CustomModelCarUIInterface.StartRotate();
	}

	/// <summary>
	/// Switches to the "CUSTOMIZE" action, and its callback highlights shortcut button 2.
	/// </summary>
	protected void handleOnCarTapped()
	{
		changeAction("CUSTOMIZE",()=>
			{
				MainUIController.MenuPair.MenuShortcut.HighLightButton(2);
			});
		
	}

	#region MainPanel

	/// <summary>
	/// Button indexes: 0 opens mail, 1 daily bonus, 2 the external page, 3 the rewarded video, 4
	/// options.
	/// </summary>
	private void HandleOnClickMainPanelViewButton(int value)
	{
		if (value == 0)
		{
			ShowMails(GameDataManager.PlayerDataManager.MailData);
		}
		else if (value == 1)
		{
			MainUIController.MenuPair.ShowDailyBonus(GameDataManager.PlayerDataManager.DailyBonusData, () => { });
		}
		else if (value == 2)
		{
			Application.OpenURL("https://www.facebook.com/example.fanpage");
		}
		else if (value == 3)
		{
			AdManager.ShowAd("homepagevideo");
		}
		else if (value == 4)//setting
		{
			changeAction("OPTION", null);
		}
	}

	/// <summary>
	/// After the tutorial, it shows the home screen ad and the daily bonus. The daily bonus
	/// callback walks all unseen offers from type 0, index 0, and then the rate prompt. Reward
	/// mails are redeemed directly only while the "NEWS" function is locked.
	/// </summary>
	private void handleOnEnterAnimComplete()
	{
		if(GameDataManager.PlayerDataManager.TutorialDone)
		{
			AdManager.ShowAd("homescreen");
			MainUIController.MenuPair.ShowDailyBonus(0, () => {
				ShowAllOffers(0,0,()=> { ShowRatePopup(); });
			});

			if (!GameDataManager.SystemSettingManager.CheckFunctionUnlock("NEWS"))
			{
				GameDataManager.PlayerDataManager.CheckAndRedeemRewardMail();
			}
		}
		else if (TutorialController.Instance.TutorialData == null)
		{
			// once a run (it resumes at the saved step's section); then it takes the page it starts on, as after a page change
			TutorialController.Instance.StartTutorial();
			MainUIController.Instance.onPanelsAdded();
		}
	}

	/// <summary>
	/// Any response clears the guard; only Yes quits the application.
	/// </summary>
	private void handleOnClickBackButton()
	{
		if (!isQuitPopupShown)
		{
			isQuitPopupShown = true;

            PopupPanel popup = PopupController.AddConfirmPopup (string.Empty, "LEAVE_RACE".Get(), "YES".Get(), "NO".Get());

			popup.onResponded = (respond) =>
			{
				isQuitPopupShown = false;
				if (respond == PopupPanel.ResponseEnum.Yes)
				{
					Application.Quit();
				}
				else
				{
				}
			};
		}
	}


	/// <summary>
	/// Skipped when the fetch failed or before firstPageEntering has set mainPanel. It rebuilds the
	/// mail lists and shows the new-mail count on the badge of the first internal button, hiding
	/// the badge at zero.
	/// </summary>
	private void HandleGetMails(bool _success)
	{
		if (_success && mainPanel != null)
		{
			LoadMailData(GameDataManager.PlayerDataManager.MailData);

			if (newMailsCount > 0)
			{
				mainPanel.InternalButtonAry[0].Interfaces[0].Txts[0].text = newMailsCount.ToString();
				mainPanel.InternalButtonAry[0].Interfaces[0].gameObject.SetActive(true);
			}
			else 
			{
				mainPanel.InternalButtonAry[0].Interfaces[0].gameObject.SetActive(false);
			}
		}

		isLoadingMails = false;
	}
	#endregion

	#region News

	/// <summary>
	/// Does nothing during the tutorial. The chain is: loader page, News page, friend-list check
	/// (whose result is not used), mail fetch, and on success rebuild the lists, bind the news
	/// panel and remove the loader.
	/// </summary>
	public void ShowMails(List<object> mailData)
	{
		if(!GameDataManager.PlayerDataManager.TutorialDone)
		{
			return;
		}

		// Closes the news page and reruns HandleGetMails(true), which refreshes the badge from the
		// stored mail data without a new request.
		System.Action newsPageBack = () =>
		{
			removePage(MainUIController.PageEnum.News, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
			HandleGetMails(true);
		};

		addPage(MainUIController.PageEnum.Loader, null, () =>
			{
				addPage(MainUIController.PageEnum.News, null, () =>
					{	
						GameDataManager.SocialManager.CheckFirendList( (bool firendSuccess)=>
							{
								PlayerAPIHandler.GetMailMessages((_success) =>
								{
									if (_success)
									{
										LoadMailData(GameDataManager.PlayerDataManager.MailData);
										ShowMailPanel(newsPageBack);
										removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
									}
								});
							});			
					},ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
			},ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
	}

	/// <summary>
	/// Binds the mail click and button handlers on the news panel view, passes it the current
	/// systemMails and mailData, and binds the close callback to both the dim background and the
	/// back button.
	/// </summary>
	private void ShowMailPanel(System.Action callback)
	{
		newsPanel = MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.News) as MailsPanel;
		
		newsPanel.OnClickSystemMail += HandleOnClickSystemMail;
		newsPanel.OnClickInternalPanelButton += HandleOnClickMailPanelBtns;

		newsPanel.SetStartingData(systemMails, mailData);

		PopPanelDimBackgroundPanel popDim = MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PopPanelDimBackground) as PopPanelDimBackgroundPanel;
		popDim.OnClickDimBackground += callback;

		newsPanel.OnClickBackButton += callback;
	}

	/// <summary>
	/// OK just closes; the No response, labelled DELETE, deletes the mail.
	/// </summary>
	private void PopupRedeemedMail(int idx, List<string> msgIds)
	{
		PopupPanel popup = PopupController.AddConfirmPopup (string.Empty, "ITEM_REDEEMED".Get(), "OK".Get(), "DELETE".Get());

		popup.onResponded = (response) =>
		{
			if (response == PopupPanel.ResponseEnum.No)
			{
				DeleteMails(idx, msgIds);
			}
		};		
	}

	/// <summary>
	/// Collects only "message" mails already marked read; reward mails and unread messages are
	/// kept. The loader page is added before the confirm, and each branch afterwards (cancel,
	/// failed delete, or refresh after deleting) removes it. The confirm text gets the number of
	/// mails.
	/// </summary>
	private void DeleteAllMails()
	{
		if (systemMails.Count == 0)
		{
			PopupController.AddMessagePopup(string.Empty, "NO_MAILS_DELETE".Get(), string.Empty);
			return;
		}
		List<string> msgIds = new List<string>();
        for (int i = 0; i < systemMails.Count; i++)
		{
            Dictionary<string, object> data = mailData[systemMails[i]];
			string msgType = (string)data["msgType"];

			if (msgType == "message")
			{
                bool isRead = GameLocalSaveManager.IsMailRead(systemMails[i]);

				if (isRead)
				{
                    msgIds.Add(systemMails[i]);
				}	
			}
		}

		if (msgIds.Count > 0)
		{
			addPage(MainUIController.PageEnum.Loader, null, null,ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
			PopupPanel popup = PopupController.AddConfirmPopup (string.Empty, string.Format("CONFIRM_DELETE_ALL".Get(), msgIds.Count), 
				"OK".Get(), "CANCEL".Get());

			popup.onResponded = (response) =>
			{
				if (response == PopupPanel.ResponseEnum.Yes)
				{
					PlayerAPIHandler.DeleteMail(msgIds, (_success, data) =>
					{
						if (_success)
						{
							PlayerAPIHandler.GetMailMessages((_getSuccess) =>
							{
								if (_success)
								{
									LoadMailData(GameDataManager.PlayerDataManager.MailData);
									newsPanel.SetStartingData(systemMails,mailData);
									removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
								}
							});
						}
						else
						{
							removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
						}
					});
				}
				else
				{
					removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
				}
			};				
		}
		else
		{
			PopupController.AddMessagePopup(string.Empty, "NO_MAILS_DELETE".Get(), string.Empty);
		}
	}

	/// <summary>
	/// Button 0 redeems all reward mails not yet marked read; button 1 deletes all read messages.
	/// The reward popup is shown before the refreshed mail list replaces the panel data.
	/// </summary>
	private void HandleOnClickMailPanelBtns(int btnIdx)
	{
		if (systemMails.Count == 0)
		{
			PopupController.AddMessagePopup(string.Empty, "NO_MAILS_REDEEM".Get(), string.Empty);
			return;
		}

		if (btnIdx == 0)//redeem all
		{
			List<string> msgIds = new List<string>();

			foreach (var item in systemMails)
			{
				Dictionary<string, object> data = mailData[item];
				string msgType = (string)data["msgType"];

				if (msgType == "reward")
				{
					// For reward mails, the read mark stands for already redeemed, which is the
					// same test HandleOnClickSystemMail uses.
					bool isRead = GameLocalSaveManager.IsMailRead(item);

					if (!isRead)
					{
						msgIds.Add(item);
					}
				}
			}

			if (msgIds.Count > 0)
			{
				addPage(MainUIController.PageEnum.Loader, null, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
				PlayerAPIHandler.RedeemMail(msgIds, (_success, rewards) =>
				{
					if (_success)
					{
						if (rewards.Count > 0)
						{
							ShowGotItemPopup(rewards, "REDEEM_ALL_MSG".Get());
						}
						PlayerAPIHandler.GetMailMessages((_get) =>
						{
							if (_success)
							{
								LoadMailData(GameDataManager.PlayerDataManager.MailData);
								newsPanel.SetStartingData(systemMails, mailData);

								removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
							}
						});
					}
					else
					{
						removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
					}
				});
			}
			else
			{
				PopupController.AddMessagePopup(string.Empty, "NO_MAILS_REDEEM".Get(), string.Empty);
			}
		}
		else if (btnIdx == 1)//delete all
		{
			DeleteAllMails();
		}
	}

	/// <summary>
	/// idx is a position in systemMails. A redeemed reward shows the redeemed popup. An unredeemed
	/// reward is redeemed, its cell is cleared, its items are shown (or the redeemed popup if none
	/// came back) and it is removed from the panel. A "message" mail shows its text, and is marked
	/// read as soon as the popup opens, before any response.
	/// </summary>
	private void HandleOnClickSystemMail(int idx, ItemCell cell)
	{
		Dictionary<string, object> data = mailData[systemMails[idx]];
		string msgType = (string)data["msgType"];
		Dictionary<string, object> payload = (Dictionary<string, object>)data["payload"];
		List<string> msgIds = new List<string>();
		msgIds.Add(systemMails[idx]);

		if (msgType == "reward")
		{
			if (GameLocalSaveManager.IsMailRead(systemMails[idx]))//already redeemed
			{
				PopupRedeemedMail(idx, msgIds);
			}
			else
			{
				addPage(MainUIController.PageEnum.Loader, null, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
				PlayerAPIHandler.RedeemMail(msgIds, (_success, rewards) =>
				{
					removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
					if (_success)
					{
						((MailCell)cell).SetNew(false);

						if (rewards.Count>0)
						{
							MailCell mCell = (MailCell)cell;
							ShowGotItemPopup(rewards, mCell.Title);
						}
						else
						{
							PopupRedeemedMail(idx, msgIds);
						}
						newsPanel.RemoveMail(idx);
					}
				});				
			}
		}
		else if (msgType == "message")
		{
			string content= string.Empty;
			if(payload.ContainsKey("message"))
			{
				if (payload["message"].IsType<List<object>>())
				{
					List<object> msgs = (List<object>)payload["message"];
					// The localized IMAGE_KEY number modulo the list length picks the entry; for
					// example, key 4 with 3 messages picks index 1. A plain string is used as a
					// localization key instead.
					int imgIdx = System.Convert.ToInt32("IMAGE_KEY".Get())%msgs.Count;
					content = (string)msgs[imgIdx];
				}
				else if(payload["message"].IsType<string>())
				{
					content = ((string)payload["message"]).Get();
				}
			}

			PopupPanel popup = PopupController.AddConfirmPopup (string.Empty, content, "OK".Get(), "DELETE".Get());

			popup.onResponded = (response) =>
			{
				if (response == PopupPanel.ResponseEnum.No)
				{
					DeleteMails(idx, msgIds);
				}
			};			
			GameDataManager.PlayerDataManager.ReadMail(msgIds);
			((MailCell)cell).SetNew(false);
		}
	}

	/// <summary>
	/// Only on server success is the mail removed from the local player data and from the panel row
	/// at idx.
	/// </summary>
	private void DeleteMails(int idx, List<string> msgIds)
	{
		PlayerAPIHandler.DeleteMail(msgIds, (_success, _redeemdata) =>
		{
			if (_success)
			{
				GameDataManager.PlayerDataManager.DeleteMails(msgIds);
				newsPanel.RemoveMail(idx);
			}
		});
	}

	/// <summary>
	/// The item popup is given an empty completion callback.
	/// </summary>
	private void ShowGotItemPopup(List<object> gotItems, string reason)
	{
		PopupController.AddItemPopup(gotItems, reason, 
			(popup) => {  });
	}

	#endregion

	/// <summary>
	/// Rebuilds all shared mail collections from scratch, so earlier ids don't survive a refresh;
	/// null input leaves them empty. Mails with an empty payload, or with flags other than 0 or 4,
	/// are dropped. Offer mails go to the list for their parsed offerType. Other mails are counted
	/// when unread and added to systemMails. Each kept mail goes into mailData by msgId, where a
	/// duplicate msgId makes Dictionary.Add throw.
	/// </summary>
	private void LoadMailData(List<object> _mailData)
	{
		newMailsCount = 0;

		mailData = new Dictionary<string, Dictionary<string, object>>();
		systemMails = new List<string>();
		offerMails = new List<List<string>>();
		offerMails.Add(new List<string>());
		offerMails.Add(new List<string>());
		offerMails.Add(new List<string>());

		if (_mailData != null)
		{
			foreach (var item in _mailData)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)item;
				string msgType = (string)data["msgType"];
				Dictionary<string, object> payload = (Dictionary<string, object>)data["payload"];
				string msgId = (string)data["msgId"];
				// Going through ToString lets flags arrive as any boxed number or as a numeric
				// string.
				int flags = System.Convert.ToInt32(data["flags"].ToString());

				if (payload.Count == 0)
				{
					continue;
				}

				if (flags != 0 && flags != 4)
				{
					continue;
				}

				if (msgType == "offer")
				{
					OfferType offerType = Util.ParseTo<OfferType>((string)payload["offerType"]);

					offerMails[(int)offerType].Add(msgId);
				}
				else
				{
					if (!GameLocalSaveManager.IsMailRead(msgId))
					{
						newMailsCount++;
					}
					systemMails.Add(msgId);
				}
				mailData.Add(msgId, data);
			}
		}

		TwitchyDebug.UpdateDictionary("mailData", mailData);
		TwitchyDebug.UpdateList("systemMail", systemMails);
	}

	/// <summary>
	/// Walks offerList one index per call, and each path moves on by recursing with startIdx + 1.
	/// Mails with 10 seconds or less left, or with no product data, are skipped. Otherwise the
	/// image is downloaded and the walk goes on from the download callback. Once startIdx passes
	/// the end, callback runs. With three offers the loader shows progress 1, 2 and 3 of 3, then
	/// calls back at startIdx 3.
	/// </summary>
	private void LoadOfferImg(List<string> offerList, int startIdx = 0, System.Action callback = null)
	{
		if(offerImgList==null)
		{
			offerImgList = new Dictionary<string, Texture2D>();		
		}

		if (offerList == null || offerList.Count <= 0)
		{
			if(callback!=null)
			{
				callback();
			}
			return;
		}

		if (startIdx >= offerList.Count)
		{
			if (callback != null)
			{
				callback();
			}
			return;
		}

		loader.SetTextValue(0,string.Format("LOAD_OFFERS_IMG".Get(),startIdx+1,offerList.Count));

		string mailId = offerList[startIdx];


		Dictionary<string, object> data = mailData[mailId];
		System.DateTime expires = System.Convert.ToDateTime((string)data["expires"]);
		
		if ((expires - System.DateTime.UtcNow).TotalSeconds > 10)
		{
			Dictionary<string, object> payload = (Dictionary<string, object>)data["payload"];

			string productId = (string)payload["productId"];

			Dictionary<string, object> product = VirtualStoreManager.GetProductData(productId);

			if (product == null)
			{
				LoadOfferImg(offerList, startIdx+1, callback);
				return;
			}

			Dictionary<string, object> productData = (Dictionary<string, object>)product["data"];	
			List<object> imgDataList = (List<object>)productData["img"];

			// The localized IMAGE_KEY picks which product image to use; an index past the list
			// falls back to image 0.
			int imgKey = System.Convert.ToInt32("IMAGE_KEY".Get());
			if (imgKey >= imgDataList.Count)
			{
				imgKey = 0;
			}

			Dictionary<string, object> imgData = (Dictionary<string, object>)imgDataList[imgKey];
			string url = (string)imgData["url"];
			int imgVer = System.Convert.ToInt32(imgData["ver"]);


			DLCManager.LoadCachedImage(url, imgVer, (img) =>
				{
					// A failed download leaves no entry, so ShowOffer later skips this mail.
					if (img != null)
					{
						offerImgList.Add(mailId, img);
					}

					LoadOfferImg(offerList, startIdx + 1, callback);
				});
		}
		else
		{
			LoadOfferImg(offerList, startIdx + 1, callback);
		}
	}

	/// <summary>
	/// Walks offerMails[typeIdx][startIdx], moving to the next index and then, when allType is set,
	/// to the next type; for example, an empty type 0 goes straight to type 1. In automatic mode,
	/// offers already marked checked are skipped, and passing the last type saves the checked list
	/// and sets offerShown. From ShowOfferByType (allType and checkShown false) every offer of one
	/// type shows, and the end of that type calls callback without touching offerShown.
	/// </summary>
	private void ShowAllOffers(int startIdx=0, int typeIdx=0, System.Action callback = null, bool allType = true,bool checkShown=true)
	{
		if (offerMails == null || (offerShown && checkShown))
		{
			if(callback!=null)
			{
				callback();
			}
			return;
		}

		if (typeIdx >= offerMails.Count)
		{
			GameLocalSaveManager.SaveCheckedOffers();
			offerShown = true;

			if (callback != null)
			{
				callback();
			}
			return;
		}

		if (startIdx >= offerMails[typeIdx].Count)
		{
			if (allType)
			{
				ShowAllOffers(0, typeIdx+1, callback,allType,checkShown);
			}
			else if (callback != null)
			{
				callback();
			}
			return;
		}

		string mailId = offerMails[typeIdx][startIdx];

		if (GameLocalSaveManager.IsOfferChecked(mailId) && checkShown)
		{
			ShowAllOffers(startIdx+1, typeIdx, callback,allType,checkShown);
			return;
		}

		// Marked as checked before the popup opens, so it counts as seen whatever the response.
		GameLocalSaveManager.AddCheckedOffer(mailId);

		ShowOffer(startIdx, typeIdx, (idx) =>
			{
				ShowAllOffers(idx + 1, typeIdx, callback,allType, checkShown);
			});
	}

	/// <summary>
	/// A default DateTime has Year 1, which means not set here. With no rate time, the first call
	/// schedules a prompt two days ahead and later calls show it once that time has passed. With a
	/// rate time more than 30 days after the "RE_RATE" unlock time, and that unlock time already
	/// past, the prompt shows and the rate time is cleared, so the first branch applies again.
	/// </summary>
	private void ShowRatePopup()
	{
		bool show = false;
		System.DateTime rateTime = GameLocalSaveManager.LoadRateTime();

		if (rateTime.Year == 1)
		{
			System.DateTime nextRateTime = GameLocalSaveManager.LoadNextRateTime();

			if (nextRateTime.Year == 1)
			{
				GameLocalSaveManager.SaveNextRateTime(System.DateTime.UtcNow.AddDays(2));
			}
			else
			{
				if ((System.DateTime.UtcNow - nextRateTime).TotalSeconds > 0)
				{
					show = true;
				}
			}
		}
		else
		{
			System.DateTime funcUnlockTime =GameDataManager.SystemSettingManager.GetFunctionUnlockTime("RE_RATE");
			double time = (rateTime - funcUnlockTime).TotalDays;

			if (time > 30)
			{
				if ((funcUnlockTime - System.DateTime.UtcNow).TotalSeconds < 0)
				{
					show = true;
					GameLocalSaveManager.SaveRateTime(new System.DateTime());
				}
			}
		}

		if (show)
		{
			PopupController.AddConfirmPopup(string.Empty, "RATE_GAME_MSG".Get(),"RATE_NOW".Get(), "RATE_LATE".Get(),PopupController.PopupActionEnum.Queue, (response) =>
				{
					if(response== PopupPanel.ResponseEnum.Yes)
					{
						// The rate time is saved only when the pause after leaving for the store
						// exceeds 3. Otherwise it stays unset, and since the scheduled time has
						// already passed, the prompt can return on the next call.
						GameDataManager.OnGameResume = (pauseTime)=>
						{							
							if (pauseTime > 3)
							{
								GameLocalSaveManager.SaveRateTime(System.DateTime.UtcNow);
							}
						};
						Application.OpenURL(GlobalSettings.storeLink);
                    }else
                    {
                        GameLocalSaveManager.SaveNextRateTime(System.DateTime.UtcNow.AddDays(2));
					}
				});
		}
	}

	/// <summary>
	/// Called from an offer button. Out-of-range or empty types are ignored, and the cell is not
	/// used.
	/// </summary>
	private void ShowOfferByType(int typeIdx,ItemCell cell)
	{
		if (typeIdx >= offerMails.Count)
		{
			return;
		}
		if(offerMails[typeIdx].Count==0)
		{
			return;
		}

		ShowAllOffers(0,typeIdx,null,false,false);
	}

	/// <summary>
	/// Calls callback(idx) once the offer is done or skipped: when no texture was loaded, when 10
	/// seconds or less remain, when there is no product data, on a decline, or after a purchase
	/// finishes (which also deletes the popup). The price text drops ".00" from the product
	/// metadata price, so "12.00" shows as "12" and "12.50" stays.
	/// </summary>
	private void ShowOffer(int idx, int typeIdx, System.Action<int> callback)
	{
		string mailId = offerMails[typeIdx][idx];

		if (offerImgList == null || !offerImgList.ContainsKey(mailId))
		{
			if (callback != null)
			{
				callback(idx);
			}
			return;
		}

		Dictionary<string, object> data = mailData[mailId];
		System.DateTime expires = System.Convert.ToDateTime((string)data["expires"]);
  		if ((expires - System.DateTime.UtcNow).TotalSeconds > 10)
		{
			Dictionary<string, object> payload = (Dictionary<string, object>)data["payload"];

			string productId = (string)payload["productId"];

			if (!VirtualStoreManager.HasProductData(productId))
			{
				if (callback != null)
				{
					callback(idx);
				}
				return;
			}

			int purchaseLimit = -1; //Infinite purchase
			int maxPurchases = -1;  //Infinite offer opening.

			if (payload.ContainsKey ("limit")) 
			{
				purchaseLimit = System.Convert.ToInt32 (payload ["limit"]);
			}

			if(payload.ContainsKey("total"))  
			{
				maxPurchases  = System.Convert.ToInt32 (payload ["total"]);
			}

			string moneyCode = string.Empty;
			moneyCode = "HKD";
			Dictionary<string, object> productMetaData = VirtualStoreManager.GetProductMetaData(productId);
			if(productMetaData!=null)
			{
				moneyCode = productMetaData["Price"].ToString().Replace(".00",string.Empty); 
			}

			PromoPackagePopup popup = PopupController.AddPopup(PopupPanel.PopupTypeEnum.PromoPackage) as PromoPackagePopup;
			popup.SetData(offerImgList[mailId], moneyCode, expires,purchaseLimit,maxPurchases);

			popup.onResponded = (_response) =>
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						PurchaseOffer(mailId, productId, (success) =>
							{
								PopupController.DeletePopup(popup);

								if (callback != null)
								{
									callback(idx);
								}
							});
					}
					else if (callback != null)
					{
						callback(idx);
					}
				};			
		}
		else if (callback != null)
		{
			callback(idx);
		}
	}

	/// <summary>
	/// Sets up one cell per offer type. A cell shows only if its type has at least one mail with
	/// more than 1 second left, and then gets the icon and label named after the OfferType value
	/// plus a listener that opens that type's offers. LoadOfferImg and ShowOffer use 10 seconds
	/// instead.
	/// </summary>
	private void ShowOfferButtons()
	{
		mainPanel.SetOffers(offerMails.Count, ( int idx,ItemCell cell)=>
			{
				int count = 0;

				for (int i = 0; i < offerMails[idx].Count; i++)
				{
					Dictionary<string, object> data = mailData[offerMails[idx][i]];
					System.DateTime expires = System.Convert.ToDateTime((string)data["expires"]);
					Dictionary<string, object> payload = (Dictionary<string, object>)data["payload"];
					string productId = (string)payload["productId"];

					if ((expires - System.DateTime.UtcNow).TotalSeconds > 1)
					{
						count++;
					}
				}

				if (count > 0)
				{
					string typeName = Util.GetName((OfferType)idx);

					OfferCell specialCell = (OfferCell)cell;

					UIResourceManager.SetIcon(typeName, specialCell.IconImage);
					UIResourceManager.SetLocalizedIcon(typeName, specialCell.LableImg);
					
					specialCell.SetupButtonListener(idx, ShowOfferByType);
					return true;
				}
				else
				{
					return false;
				}
			});
	}

	/// <summary>
	/// Shows the loader, then starts the store purchase; the result handler removes the loader
	/// first and runs callback(success) last on every path.
	/// </summary>
	private void PurchaseOffer(string mailId, string productId, System.Action<bool> callback)
	{
		System.Action<bool, Dictionary<string, object>> purchaseOfferCallback = (success, data) =>
		{
			removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
			if (success)
			{
				Dictionary<string, object> mailData = this.mailData[mailId];
				Dictionary<string, object> payload = (Dictionary<string, object>)mailData["payload"];
				// Decrements the offer's local limit; for example, 2 becomes 1 and shows a
				// message, while 1 becomes 0 and refetches mail, rebuilding the lists and offer
				// buttons.
				int limitNum = System.Convert.ToInt32(payload["limit"])-1;

				payload["limit"] = limitNum;

				if(limitNum<=0)//offer out of use, delete it
				{
					List<string> msgIds = new List<string>();
					msgIds.Add(mailId);
					PlayerAPIHandler.GetMailMessages((_success) =>
						{
							LoadMailData(GameDataManager.PlayerDataManager.MailData);
							ShowOfferButtons();
							PopupController.AddMessagePopup(" ", "PURCHASE_SUCCESSFUL".Get(), string.Empty);
						});
				}
				else if(data.ContainsKey("desc"))
				{
					PopupController.AddMessagePopup(string.Empty,((string)data["desc"]).Get(), string.Empty);
				}
				else
				{
					PopupController.AddMessagePopup(string.Empty, "PURCHASE_SUCCESSFUL".Get(), string.Empty);
				}

				// Analytics are logged unless the result's "data" is "auth_err". The purchase
				// event is sent only when the product data has a productId whose metadata carries
				// CurrencyCode and PriceValue.
				if (!data.ContainsKey("data") || (string)data["data"] != "auth_err")
				{
					FlurryTopManager.LogClickIAPPackage(productId, GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.gems));
					Dictionary<string, object> productData = VirtualStoreManager.GetProductData(productId);
					if(productData!=null && productData.ContainsKey("productId"))
					{
						string appleProductId = (string)productData["productId"];
						Dictionary<string, object> productMetaData = VirtualStoreManager.GetProductMetaData(appleProductId);
						if(productMetaData!=null && productMetaData.ContainsKey("CurrencyCode") && productMetaData.ContainsKey("PriceValue") )
						{
							Dictionary<string, object> parameters = new Dictionary<string, object>();
							parameters.Add("af_content_id", productId);
							parameters.Add("af_content_type", "offer");
							parameters.Add("af_currency", (string)productMetaData["CurrencyCode"]);
							parameters.Add("af_revenue",(string)productMetaData["PriceValue"]);
							parameters.Add("af_quantity", "1");

							Aether.AnalyticsService analyticsService = Aether.SDK.getService("analytics") as Aether.AnalyticsService;
							// The event filter is set to 2 just for this single event and set back
							// to -1 afterwards.
							analyticsService.SetLogEventFilter(2);
							analyticsService.LogEvent("af_purchase", parameters);
							analyticsService.SetLogEventFilter(-1);

						}
					}				
				}
			}
			else if (data.ContainsKey("COMP_TRANS_FAIL"))
			{
				PopupController.AddMessagePopup(" ", "COMP_TRANS_FAIL".Get(), string.Empty);
			}
			else if (data.ContainsKey("desc"))
			{
				// A description containing "cancelled" or "Canceled" shows no popup; any other
				// description is shown as it stands.
				if(((string)data["desc"]).Contains("cancelled") || ((string)data["desc"]).Contains("Canceled"))
				{
					
				}
				else
				{
					PopupController.AddMessagePopup(" ", (string)data["desc"], string.Empty);
				}
			}
			else
			{
				PopupController.AddMessagePopup(" ", "PURCHASE_ERROR".Get(), string.Empty);
			}

			callback(success);
		};

		addPage(MainUIController.PageEnum.Loader, null, () =>
			{
				StoreAPIHandler.PurchaseProduct(productId, (success, data) =>
					{
						TwitchyDebug.UpdateDictionary("PurchaseProduct", data);
						purchaseOfferCallback(success, data);
					});
			},ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
	}
}
