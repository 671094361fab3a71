/*
 * Keeps one live controller for the main menu UI and owns every panel view on the front canvas.
 * Panel prefabs load from Resources by their PanelViewID name and are tracked in viewInCanvas by
 * id and in viewSequence in the order they were added, with static and cover panels also listed
 * apart. Navigation builds a ChangePanelSubmission from an event name plus the non-static panels
 * that should leave, and records that name in lastEventName. Title, option and back-button calls
 * forward to the MenuPair shortcut and do nothing until SetMenuShortcut has set isMainMenuReady.
 * Awake installs the singleton, builds the page table and fits the canvases to the screen's aspect
 * ratio.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Delegate;
using Facebook.Unity;
using HutongGames.PlayMaker;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Twitchy;
using Twitchy.Iterators;
using Twitchy.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainUIController : MonoBehaviour {
	#region instance
	/// <summary>
	/// Backing field for Instance; Awake overwrites it, so the newest controller always replaces an
	/// older one.
	/// </summary>
	private	static MainUIController				_inst;
	#endregion

	#region Pages stuff
	/// <summary>
	/// Filled in the Inspector and copied into pageDetails by Set(); HideInInspector keeps it
	/// serialized but out of the default Inspector.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	protected List<Page>						pages			= new List<Page>();
	/// <summary>
	/// One page entry: a PageEnum key and the panel ids that belong to that page.
	/// </summary>
	[System.Serializable] public class Page {
		public PageEnum							pageName;
		public List<PanelViewID>				panelsIDs;
		public Page(PageEnum _pageName) {
			pageName = _pageName;
		}
	}
	public List<Page>							Pages { get { return pages; }}
	/// <summary>
	/// Built once in Set() from pages; DestoryPage reads it, so a page missing here throws
	/// KeyNotFoundException there.
	/// </summary>
	protected Dictionary<PageEnum, List<PanelViewID>> pageDetails;
	public Dictionary<PageEnum, List<PanelViewID>>	PageDetails { get { return pageDetails; } }
	#endregion

	#region Group Viewing State
	/// <summary>
	/// Serialized per-group state; this class only exposes it through GroupStateDict.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	protected GroupStateDictionary				groupStateDict	= new GroupStateDictionary();
	[System.Serializable]
	public class GroupStateDictionary : TwitchyPseudoSerializableDictionary<string, StringListWrapper> {

	}
	public GroupStateDictionary					GroupStateDict { get { return groupStateDict; }}
	#endregion

	/// <summary>
	/// Prefix for Resources.Load; the PanelViewID name is appended, e.g. PanelViewID.Shop loads
	/// "Prefabs/UI/PanelView/Shop".
	/// </summary>
	[SerializeField]
	protected string							panelsPrefabsPath = "Prefabs/UI/PanelView/";

	#region UI stuff gm
	[SerializeField]
	private PlayMakerFSM						uiFsm;
	public PlayMakerFSM							UIFsm { get { return uiFsm; } }

	[SerializeField]
	private Canvas								frontUICanvas;
	public Canvas								FrontUICanvas { get { return frontUICanvas; }}
	[SerializeField]
	private Canvas								backUICanvas;
	public Canvas								BackUICanvas { get { return backUICanvas; }}
	[SerializeField]
	private RectTransform						frontViewRoot;
	public RectTransform						FrontViewRoot { get { return frontViewRoot; }}
	[SerializeField]
	private RectTransform						backViewRoot;
	public RectTransform						BackViewRoot { get { return backViewRoot; }}

	[SerializeField]
	private Twitchy.TwitchySwinger				mainCameraSwinger;
	public TwitchySwinger						MainCameraSwinger { get { return mainCameraSwinger;}}

	[SerializeField]
	private Camera								main3DCamera;
	public Camera								Main3DCamera { get { return main3DCamera; }}
	[SerializeField]
	private Camera								highlight3DCamera;
	public Camera								Highlight3DCamera { get { return highlight3DCamera; }}

	[SerializeField]
	private Light								menuLight;
	public Light								MenuLight { get { return menuLight; }}

	[SerializeField]
	private UIBackgroundController				backgroundController;
	public UIBackgroundController				BackgroundController { get { return backgroundController; }}
	#endregion

	#region UI Panels Stuff
	/// <summary>
	/// World units per screen pixel of the front canvas camera, computed in Set().
	/// </summary>
	protected float								pixelRatio;
	public float								PixelRatio { get { return pixelRatio;} }
	/// <summary>
	/// Set true only by SetMenuShortcut; every menu-shortcut wrapper below returns early while it
	/// is false, because MenuPair.MenuShortcut is not set up yet.
	/// </summary>
	private bool								isMainMenuReady	= false;
	private bool								needPlayMenuPairAnim = false;
	public bool									NeedPlayMenuPairAnim { get { return needPlayMenuPairAnim; } set { needPlayMenuPairAnim = value;} }
	/// <summary>
	/// Every live panel keyed by id; AddPanelView and DestroyPanelView add and remove entries here
	/// in step with viewSequence.
	/// </summary>
	[SerializeField]
	private Dictionary<PanelViewID, UIPanelView> viewInCanvas	= new Dictionary<PanelViewID, UIPanelView>();
	public Dictionary<PanelViewID, UIPanelView> ViewInCanvas { get { return viewInCanvas; }}
	/// <summary>
	/// Live panel ids in creation order; the back button and navigation walk it to choose which
	/// panels leave.
	/// </summary>
	[SerializeField]
	private List<PanelViewID>					viewSequence	= new List<PanelViewID>();

	/// <summary>
	/// Ids of panels whose IsStaticView was true when created; kept so they can be pulled back to
	/// the front after other panels are added.
	/// </summary>
	[SerializeField]
	protected List<PanelViewID>					staticPanelsIDs = new List<PanelViewID>();
	[SerializeField]
	protected List<PanelViewID>					coverPanelsIDs = new List<PanelViewID>();

	protected RaceMode							currentDisplayedRaceGroup;
	/// <summary>
	/// Setting the race group also swaps the ticket shown on the player info bar: TOUR and TA show
	/// stamina, ACTIVITY the event key, PVP the PVC ticket; any other mode leaves it unchanged. The
	/// PlayerInfo panel must already be live, since the cast result is used without a null check.
	/// </summary>
	public RaceMode								CurrentDisplayedRaceGroup { 
		get { return this.currentDisplayedRaceGroup; }
		set {
			this.currentDisplayedRaceGroup = value;
			PlayerInfoBar playerInfoBar = (PlayerInfoBar)MainUIController.Instance.GetPanelView(PanelViewID.PlayerInfo);
			if(this.currentDisplayedRaceGroup == RaceMode.TOUR) {
				playerInfoBar.ChangeTicketType(TicketTimer.TicketTypeEnum.Stamina);
			} else if(this.currentDisplayedRaceGroup == RaceMode.ACTIVITY) {
				playerInfoBar.ChangeTicketType(TicketTimer.TicketTypeEnum.EventKey);
			} else if(this.currentDisplayedRaceGroup == RaceMode.PVP) {
				playerInfoBar.ChangeTicketType(TicketTimer.TicketTypeEnum.PVCTicket);
			} else if(this.currentDisplayedRaceGroup == RaceMode.TA) {
				playerInfoBar.ChangeTicketType(TicketTimer.TicketTypeEnum.Stamina);
			}
		}
	}
	#endregion

	#region Static stuff
	public static MainUIController				Instance { get { return _inst; }}
	#endregion

	/// <summary>
	/// Event name of the last submission made by CreateChangePanelSubmission; ReturnToMainPage
	/// reads it to skip re-entering MAIN_PAGE.
	/// </summary>
	private string								lastEventName	= string.Empty;

	[SerializeField]
	private MenuPair							menuPair;
	/// <summary>
	/// Reads through _inst, so it resolves to the current singleton's menu pair, not necessarily
	/// this object's.
	/// </summary>
	public static MenuPair						MenuPair { get { return _inst.menuPair; } }

	private bool								tutorialDone;
	public bool									TutorialDone {
		get { return tutorialDone; }
		set { tutorialDone = value; }
	}

	#region View controlling Interfaces
	/// <summary>
	/// Invoked by AddPanelView with the id each time a panel is shown or created.
	/// </summary>
	public Action								onPanelsAdded;
	public Action<PanelViewID>					onPanelViewAdded;
	#endregion



	#region Catch Global Event interface that is same for all panel views
	/// <summary>
	/// Back-button handling order: blocked until the tutorial is done, then the top popup is closed
	/// (unless it is a Loading or Empty popup, which swallow the press), and only with no popup
	/// does it act on panels. There the newest panel may consume the press; otherwise every
	/// non-static panel is sent out with a change to MAIN_PAGE.
	/// </summary>
	public void HandleOnClickBackButton() {
		// don't do anything if not done tutorial
		if(!TutorialDone)
			return;

		// have popups then go to popup's behavior
		if(PopupController.IsShowingPopup) {
			PopupPanel.PopupTypeEnum popupType = PopupController.GetCurrentTopPupup().PopupType;
			if(popupType == PopupPanel.PopupTypeEnum.Loading || popupType == PopupPanel.PopupTypeEnum.Empty)
				return;
			PopupController.RemoveTopPopup();
			return;
		}
		// no popups then go to ui's behavior

		AudioManager.PlaySFX(AudioManager.SFXEnum.GeneralBtnClick);

		// Minus one when viewSequence is empty, which skips all panel handling below.
		int lastViewSequenceIdx = viewSequence.Count - 1;

		// there has at least one view in sequence
		if(lastViewSequenceIdx > -1) {
			List<PanelViewID> panelsWanttoLeave = new List<PanelViewID>();

			//  check whether last view wants to handle back btn click by itself
			int lastIdx = lastViewSequenceIdx;

			// stop action if the view handles the back btn click
			if(viewInCanvas[viewSequence[lastIdx]].HandleOnGlobalBackButtonClick())
				return;

			// leave all views when reach static one
			for(int i = 0; i < viewInCanvas.Count - 1; i++) {
				if(viewInCanvas[viewSequence[i]].HandleOnGlobalBackButtonClick())
					return;

				if(viewInCanvas[viewSequence[i]].IsStaticView)
					continue;
				panelsWanttoLeave.Add(viewSequence[i]);
			}

			// A static last panel stays; a non-static one joins the leave list.
			if(viewInCanvas[viewSequence[lastIdx]].IsStaticView) {
			} else {
				panelsWanttoLeave.Add(viewSequence[lastIdx]);
			}

			MainUIController.Instance.CreateChangePanelSubmission("MAIN_PAGE",
																		panelsWanttoLeave,
																		ChangePanelSubmission.ChangeActionFlag.Default);
		}
	}
	#endregion

	#region Utilities for Children
	/// <summary>
	/// Must run before any title, option or back-button wrapper takes effect: it binds the shortcut
	/// to the menu pair, routes its back button to HandleOnClickBackButton, clears title and
	/// option, then marks the menu ready.
	/// </summary>
	public void SetMenuShortcut(MenuShortcut _menuShortcut) {
		MenuPair.SetMenuShortcut(_menuShortcut);
		MenuPair.MenuShortcut.AddBackButtonListener(HandleOnClickBackButton);
		MenuPair.MenuShortcut.SetOptionButton(string.Empty, false, false);
		MenuPair.MenuShortcut.SetTitle(string.Empty, false, false);
		isMainMenuReady = true;
	}
	#endregion

	#region Control
	/// <summary>
	/// Called from Awake after the singleton is set. pixelRatio example: orthographicSize 5 and a
	/// 1920-pixel-high camera give 10 / 1920, about 0.0052 world units per pixel.
	/// </summary>
	protected void Set() {
		this.pixelRatio = this.FrontUICanvas.worldCamera.orthographicSize * 2f / this.FrontUICanvas.worldCamera.pixelHeight;

		/* set pages */
		pageDetails = new Dictionary<PageEnum, List<PanelViewID>>();
		// Dictionary.Add throws on a repeated pageName, so each page may appear only once in
		// pages.
		for(int i = 0; i < Pages.Count; i++) {
			pageDetails.Add(Pages[i].pageName, Pages[i].panelsIDs);
		}
	}

	private void Awake() {
		// DestroyImmediate removes the earlier controller's GameObject at once, so only the new
		// one survives.
		if(_inst != null) {
			DestroyImmediate(_inst.gameObject);
		}

		_inst = this;
		Set();

		// Height over width, so a portrait phone gives values above 1.
		var relativeRatio = (float)Screen.height / (float)Screen.width;
		// Very tall screens, e.g. 2340x1080 ≈ 2.17, get both view roots inset 70 units at the
		// bottom and 90 at the top.
		if(relativeRatio > 2.16f) {
			frontViewRoot.offsetMin = new Vector2(frontViewRoot.offsetMin.x, 70f);
			frontViewRoot.offsetMax = new Vector2(frontViewRoot.offsetMax.x, -90f);
			backViewRoot.offsetMin = new Vector2(backViewRoot.offsetMin.x, 70f);
			backViewRoot.offsetMax = new Vector2(backViewRoot.offsetMax.x, -90f);
		} else {
			// Otherwise the insets are cleared; e.g. 1920x1080 ≈ 1.78 scales by width (0), while
			// 1024x768 ≈ 1.33 scales by height (1).
			if(relativeRatio > 1.7f)
			{
				frontUICanvas.GetComponent<CanvasScaler>().matchWidthOrHeight = 0;
				backUICanvas.GetComponent<CanvasScaler>().matchWidthOrHeight = 0;
			} else {
				frontUICanvas.GetComponent<CanvasScaler>().matchWidthOrHeight = 1;
				backUICanvas.GetComponent<CanvasScaler>().matchWidthOrHeight = 1;
			}
			frontViewRoot.offsetMin = new Vector2(frontViewRoot.offsetMin.x, 0);
			frontViewRoot.offsetMax = new Vector2(frontViewRoot.offsetMax.x, 0);
			backViewRoot.offsetMin = new Vector2(backViewRoot.offsetMin.x, 0);
			backViewRoot.offsetMax = new Vector2(backViewRoot.offsetMax.x, 0);
		}


		TweenBridge.init();

		// UI Tool adjust threshold for draging behavior
		if(EventSystem.current != null) {
			// Screen.dpi is 0 when the platform cannot report it; Math.Max then keeps the
			// threshold at 5 pixels. Example: 440 dpi gives 8.8, rounded to a 9-pixel drag
			// threshold.
			float dotPerCenti = Screen.dpi/50.0f; //50milmeter
			EventSystem.current.pixelDragThreshold = (int)Math.Max(5.0d, Math.Round(dotPerCenti));
		}
	}

	/// <summary>
	/// Destroys the shortcut's GameObject together with this controller.
	/// </summary>
	private void OnDestroy() {
		// Prevent menuPair destroyed accidental
		if(MenuPair.MenuShortcut != null) {
			Destroy(MenuPair.MenuShortcut.gameObject);
		}
	}
	#endregion

	#region View related stuff
	/// <summary>
	/// Casts a raw int to the enum, so the number is the member's position in PanelViewID.
	/// </summary>
	public UIPanelView AddPanelView(int id) {
        return this.AddPanelView((PanelViewID)id);
    }

	public UIPanelView AddPanelView(PanelViewID id) {
		return this.AddPanelView(id, false, null);
	}

	/// <summary>
	/// Supplying a callback always plays the enter animation, because the callback runs only when
	/// that animation ends.
	/// </summary>
	public UIPanelView AddPanelView(PanelViewID id, Action<UIPanelView> callback) {
		return this.AddPanelView(id, true, callback);
	}

    public UIPanelView AddPanelView(PanelViewID id, bool _isPlayEnterPanelAnimation) {
        return this.AddPanelView(id, _isPlayEnterPanelAnimation, null);
    }

	/// <summary>
	/// Core of all overloads. An existing panel is reused, and only when it was inactive are its
	/// background and music reapplied on reactivation. A new panel is loaded from Resources,
	/// parented last under frontViewRoot so it draws on top, and recorded in viewInCanvas,
	/// viewSequence and, if flagged, the static or cover list. Returns null when no prefab exists
	/// at the path.
	/// </summary>
	protected UIPanelView AddPanelView(PanelViewID id, bool _isPlayEnterPanelAnimation, Action<UIPanelView> callback) {

		// Check if exist
		if(this.viewInCanvas.ContainsKey(id))
		{
			// Show
			if(this.viewInCanvas[id].gameObject.activeSelf == false) {
				this.viewInCanvas[id].gameObject.SetActive(true);
				if(this.viewInCanvas[id].NeedChangeBackground && this.viewInCanvas[id].BackgroundSprite != null) {
					if(this.viewInCanvas[id].IsDynamicChangeBG == true) {
						this.BackgroundController.SetMainBG(this.viewInCanvas[id].BackgroundSprite, () => {});
					} else {
						this.BackgroundController.SetMainBG(this.viewInCanvas[id].BackgroundSprite);
					}
				}
				// On reactivation the music is always started with loop set to true, unlike a new
				// panel, which uses NeedLoopBackgroundMusic.
				if(this.viewInCanvas[id].NeedChangeBackgroundMusic && AudioManager.CurrentBGMEnum != this.viewInCanvas[id].BGM) {
					AudioManager.ChangeBGM(this.viewInCanvas[id].BGM, true);
				}
			}
			// Enter anim
			if(_isPlayEnterPanelAnimation) {
				if(callback != null) {
					this.viewInCanvas[id].PlayViewEnterAnimation(() => {
						callback.Invoke(this.viewInCanvas[id]);
					});
				} else {
					this.viewInCanvas[id].PlayViewEnterAnimation();
				}
			}

            if (onPanelViewAdded != null) {
                onPanelViewAdded(id);
            }

			return this.viewInCanvas[id];
		} else {	//Create
			string temp = panelsPrefabsPath + id;
			var panelView = Resources.Load(this.panelsPrefabsPath + id, typeof(UIPanelView)) as UIPanelView;
			if(panelView != null) {
				UIPanelView instP = UnityEngine.Object.Instantiate(panelView);
				instP.CacheTransform.SetParent(frontViewRoot.transform);
				instP.CacheTransform.localScale = Vector3.one;
				// Zero size delta makes the rect match its parent's anchored area instead of
				// keeping the prefab's own size.
				instP.CacheTransform.sizeDelta = Vector3.zero;
				instP.CacheTransform.localPosition = Vector3.zero;
				instP.CacheTransform.SetAsLastSibling();

				this.viewInCanvas.Add(id, instP);
				this.viewSequence.Add(id);

				// The lambda-taking SetMainBG overload is used for dynamic backgrounds; the other
				// form for fixed ones.
				if(instP.NeedChangeBackground && instP.BackgroundSprite != null) {
					if(instP.IsDynamicChangeBG == true) {
						this.BackgroundController.SetMainBG(this.viewInCanvas[id].BackgroundSprite, () => {});
					} else {
						this.BackgroundController.SetMainBG(this.viewInCanvas[id].BackgroundSprite);
					}
				}
				if(instP.NeedChangeBackgroundMusic && AudioManager.CurrentBGMEnum != instP.BGM) {
					AudioManager.ChangeBGM(instP.BGM, instP.NeedLoopBackgroundMusic);
				}
				if(_isPlayEnterPanelAnimation) {
					if(callback != null) {
						viewInCanvas[id].PlayViewEnterAnimation(() => {
							callback.Invoke(viewInCanvas[id]);
						});
					} else {
						viewInCanvas[id].PlayViewEnterAnimation();
					}
				}

				if(instP.IsStaticView) {
					this.staticPanelsIDs.Add(id);
				}

				if(instP.IsCoverView) {
					this.coverPanelsIDs.Add(id);
				}

                if (onPanelViewAdded != null) {
                    onPanelViewAdded(id);
                }

				return instP;
			}

			return null;
		}
	}

	/// <summary>
	/// Sibling order decides draw order under the same parent, so the last sibling renders above
	/// the others.
	/// </summary>
	public void MovePanelToFront(PanelViewID _id) {
		if(this.viewInCanvas.ContainsKey(_id)) {
			this.viewInCanvas[_id].transform.SetAsLastSibling();
		}
	}

	/// <summary>
	/// Each static panel is pushed to last sibling in list order. Calling MoveCoverPanelsToFront
	/// after this leaves cover panels above static ones.
	/// </summary>
	public void MoveStaticPanelsToFront() {
		for(int i = 0; i < this.staticPanelsIDs.Count; i++) {
			if(this.viewInCanvas.ContainsKey(this.staticPanelsIDs[i])) {
				this.viewInCanvas[this.staticPanelsIDs[i]].transform.SetAsLastSibling();
			}
		}
	}

	public void MoveCoverPanelsToFront() {
		for(int i = 0; i < this.coverPanelsIDs.Count; i++) {
			if(this.viewInCanvas.ContainsKey(this.coverPanelsIDs[i])) {
				this.viewInCanvas[this.coverPanelsIDs[i]].transform.SetAsLastSibling();
			}
		}
	}

	/// <summary>
	/// True when any live panel is still running its enter or leave animation.
	/// </summary>
	public bool AnyViewPlayingAnimation() {
		foreach(var data in viewInCanvas) {
			if(data.Value.IsPlayingEnterPanelAnimation || data.Value.IsPlayingLeavePanelAnimation) {
				return true;
			}
		}
		return false;
	}
	#endregion

	#region Outer interface
	/// <summary>
	/// False until SetMenuShortcut has run, instead of touching the shortcut.
	/// </summary>
	public bool IsTitleUsedCurrently {
		get {
			if(!isMainMenuReady) {
				return false;
			}
			return MenuPair.MenuShortcut.IsTitleUsedCurrently;
		}
	}

	public bool IsOptionUsedCurrently {
		get {
			if(!isMainMenuReady) {
				return false;
			}
			return MenuPair.MenuShortcut.IsOptionUsedCurrently;
		}
	}

	#region Loader Related
	/*  Loader related*/
	public void SetLoaderVisible(bool visible) {
		MenuPair.PlayerInfo.SetLoaderVisible(visible);
	}

	public void SetLoaderText(string text) {
		MenuPair.PlayerInfo.SetLoaderText(text);
	}

	public void SetAvatar(int idx, bool visiable) {
		this.BackgroundController.SetAvatar(idx, visiable);
	}
	#endregion

	/// <summary>
	/// Thin wrapper with only title and visibility, using SetMenuTitle's defaults for animation and
	/// localization.
	/// </summary>
	public void PMSetMenuTitle(string title, bool visible) {
		SetMenuTitle(title, visible);
	}

    public void SetMenuOption(string title, bool visible, bool runAnim = true, bool autoLocalize = true, UnityAction _callback = null) {
		if(!isMainMenuReady) {
			return;
        }
		// autoLocalize true treats title as a key for TwitchyDynamicLocalizer.Get; false shows it
		// as given.
		var _title = autoLocalize ? TwitchyDynamicLocalizer.Get(title) : title;
        MenuPair.MenuShortcut.SetOptionButton(_title, visible, runAnim, _callback);
	}

	public void SetMenuOptionTitle(string title, bool localized){
		if(!isMainMenuReady) {
			return;
		}
		// The flag here is the reverse of autoLocalize: true means title is already localized and
		// is shown as is.
		var _title = localized ? title : TwitchyDynamicLocalizer.Get(title);
		MenuPair.MenuShortcut.SetOptionButtonText(_title);
	}

	public void RemoveAllOptionListeners(){
		if(!isMainMenuReady) {
			return;
		}
		MenuPair.MenuShortcut.RemoveAllOptionListeners();
	}

	public void SetMenuTitle(string title, bool visible = true, bool runAnim = true, bool autoLocalize = true) {
		if(!isMainMenuReady) {
			return;
		}
		var _title = autoLocalize ? TwitchyDynamicLocalizer.Get(title) : title;
		MenuPair.MenuShortcut.SetTitle(_title, visible, runAnim);
	}

	/// <summary>
	/// Not guarded by isMainMenuReady; it reads the shortcut directly.
	/// </summary>
	public string TitleBoxString { get { return MenuPair.MenuShortcut.TitleBoxString; }}

	public void SetShortcutVisible(bool isVisible) {
		if(!isMainMenuReady) {
			return;
		}
		MenuPair.MenuShortcut.SetShortcutVisible(isVisible);
	}

	public void SetBackButtonVisible(bool visible) {
		if(!isMainMenuReady) {
			return;
		}
		MenuPair.MenuShortcut.SetBackButtonVisible(visible);
	}

	public void ShowMenuPairMiniAction() {
		MenuPair.ShowMenuPair();
	}

	public void HideMenuPairMiniAction() {
		MenuPair.HideMenuPair();
	}

	/// <summary>
	/// An empty msg restarts at once through the RESTART event. Otherwise a queued message popup
	/// shows the localized text, and any response to it triggers the restart.
	/// </summary>
	public void TitleRelogin(string msg = "") {
		if(Util.IsNullOrEmpty(msg)) {
			MoveToAction("RESTART");
		} else {
			var scPopup = PopupController.AddMessagePopup(string.Empty, 
				TwitchyDynamicLocalizer.Get(msg), 
				string.Empty,
				PopupController.PopupActionEnum.Queue, null);
			scPopup.onResponded += (PopupPanel.ResponseEnum responded) => {
				MoveToAction("RESTART");
			};
		}
	}


	/* Handle main UI flow including creating panel views and destory them */
	public void DestroyPanelView(PanelViewID id) {
		if(this.viewInCanvas.ContainsKey(id)) {
			if(this.viewInCanvas[id].IsStaticView) {
				this.staticPanelsIDs.Remove(id);
			}
			if(this.viewInCanvas[id].IsCoverView) {
				this.coverPanelsIDs.Remove(id);
			}
			this.viewInCanvas[id].DestroyView();
			this.viewInCanvas.Remove(id);
		}

		int removeId = this.viewSequence.IndexOf(id);
		if(removeId < 0) {
			return;
		}
		this.viewSequence.RemoveAt(removeId);
	}

	/// <summary>
	/// Destroys every panel listed for the page; the page must exist in PageDetails or the indexer
	/// throws.
	/// </summary>
	public void DestoryPage(PageEnum _page) {
		List<PanelViewID> panelIDs = this.PageDetails[_page];
		for(int k = 0; k < panelIDs.Count; k++) {
			this.DestroyPanelView(panelIDs[k]);
		}
	}

    public void ShowPanelView(PanelViewID id) {
        if (this.viewInCanvas.ContainsKey(id)) {
            this.viewInCanvas[id].gameObject.SetActive(true);
        }
    }

    public void HidePanelView(PanelViewID id) {
        if (this.viewInCanvas.ContainsKey(id)) {
            this.viewInCanvas[id].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns null for an id that is not live, so callers that cast the result must know the panel
    /// exists.
    /// </summary>
    public UIPanelView GetPanelView(PanelViewID id) {
        if (this.viewInCanvas.ContainsKey(id)) {
            return this.viewInCanvas[id];
        }
        return null;
    }

	/// <summary>
	/// Uses the indexer, so every id passed must be live or KeyNotFoundException is thrown.
	/// </summary>
	public List<UIPanelView> GetPanelList(List<MainUIController.PanelViewID> _panelsIDs) {
		List<UIPanelView> panelsList = new List<UIPanelView>();
		for(int i = 0; i < _panelsIDs.Count; i++) {
			panelsList.Add(this.viewInCanvas[_panelsIDs[i]]);
		}
		return panelsList;
	}

	public void AcceptRunOptionAnimation(bool _isEnter, VoidDelegate _callback) {
		if(isMainMenuReady) {
			MenuPair.MenuShortcut.AcceptRunOptionAnimation(_isEnter, _callback);
		}
	}

	public void AcceptRunTitleAnimation(bool _isEnter, VoidDelegate _callback) {
		if(isMainMenuReady) {
			MenuPair.MenuShortcut.AcceptRunTitleAnimation(_isEnter, _callback);
		}
	}



	#region Ordinary ShortCut to Navigate
	/// <summary>
	/// Skips the change when the last submitted event was already MAIN_PAGE.
	/// </summary>
	public void ReturnToMainPage() {
		if(lastEventName != "MAIN_PAGE") {
			MoveToAction("MAIN_PAGE");
		}
	}

	public void MoveToAction(string _eventName) {
		MoveToActionWithCallback(_eventName, null);
	}

	/// <summary>
	/// Every non-static panel in viewSequence leaves, and the callback is passed as the
	/// enter-animation-end callback. Each id in viewSequence must be live, since GetPanelView's
	/// result is dereferenced.
	/// </summary>
	public void MoveToActionWithCallback(string _eventName, Action callback) {
		List<PanelViewID> panelIdsWantToLeave = new List<PanelViewID>();
		for(var i = 0; i < viewSequence.Count; i++) {
			if(GetPanelView(viewSequence[i]).IsStaticView) {
				continue;
			} else {
				panelIdsWantToLeave.Add(viewSequence[i]);
			}
		}

		CreateChangePanelSubmission(_eventName,
									panelIdsWantToLeave,
									ChangePanelSubmission.ChangeActionFlag.Default,
									null, callback);
	}

	/// <summary>
	/// Every panel change in this class goes through here so lastEventName stays current.
	/// </summary>
	public ChangePanelSubmission CreateChangePanelSubmission(string _eventToStartName,
																List<PanelViewID> _panelsToLeaveIDs,
																ChangePanelSubmission.ChangeActionFlag _changeActionFlags = ChangePanelSubmission.ChangeActionFlag.Default,
																Action _leaveAnimEndCallback = null,
																Action _enterAnimEndCallback = null) {

		lastEventName = _eventToStartName;
		return new ChangePanelSubmission(	_eventToStartName, 
											_panelsToLeaveIDs, 
											_changeActionFlags, 
											_leaveAnimEndCallback, 
											_enterAnimEndCallback);
	}

	/// <summary>
	/// Enter and leave of the Loader page use IgnoreTitle so the menu title is not changed by the
	/// loader.
	/// </summary>
	public void AddLoaderPage(Action beforeEnter, Action afterEnter) {
		ChangePanelSubmission.NewEnterPanelSubmission(PageEnum.Loader, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle, beforeEnter, afterEnter);
	}

	public void RemoveLoaderPage(Action leaveEnd) {
		ChangePanelSubmission.NewLeavePanelSubmission(PageEnum.Loader, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle, leaveEnd);
	}

	/// <summary>
	/// Deep link of '/'-separated parts, shown behind the loader page and then navigated once the
	/// loader has entered. One part moves to that event; two parts also open a sub-item for RACE
	/// (map target), DRAW (package) or SHOP (shop). Example: "RACE/ACTIVITY/ev1/st2" sets eventMode
	/// true, and if stage st2 is active it stores ev1 and st2 in the FSM and goes to SELECT_STAGE.
	/// Otherwise it opens the map at ACTIVITY.
	/// </summary>
	public void MoveTo(string val) {
		TwitchyDebug.Log("MoveTo:" + val);
		var subs = val.Split(new char[]{ '/' });
		if(subs == null || subs.Length == 0) {
			return;
		}
		var path = new List<string>(subs);

		// Removes the loader page; each branch calls it once the target view is ready.
		Action loadEnd = () =>
		{
			ChangePanelSubmission.NewLeavePanelSubmission(PageEnum.Loader, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle, null);
		};

		ChangePanelSubmission.NewEnterPanelSubmission(PageEnum.Loader, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle, null, () =>
			{
				if(path.Count == 1) {
					MenuPair.MenuShortcut.HighLightButton(path[0].ParseTo<MenuShortcut.MenuBtnIdx>());
					MoveToActionWithCallback(path[0], () => { loadEnd(); });
				}
				else if(path.Count == 2) {
					MenuPair.MenuShortcut.HighLightButton(path[0].ParseTo<MenuShortcut.MenuBtnIdx>());
					MoveToActionWithCallback(path[0], () => {
						if(path[0] == "RACE") {
							var mapView = (MapPanelView)GetPanelView(MainUIController.PanelViewID.MapMenu);
							loadEnd();
							mapView.MoveTo(path[1]);
						}
						else if(path[0] == "DRAW") {
							var drawView = (DrawPanelView)GetPanelView(PanelViewID.Draw);
							// Draw and Shop wait for the view's enter animation before removing
							// the loader and selecting the item, so the selection applies to a
							// fully shown view.
							drawView.OnEnterAnimComplete += () =>
							{
								loadEnd();
								drawView.SelectPackage(path[1]);
							};
						}
						else if(path[0] == "SHOP") {
							var shopView = (ShopPanelView)GetPanelView(MainUIController.PanelViewID.Shop);
							shopView.OnEnterAnimComplete += () =>
							{
								loadEnd();
								shopView.SelectShop(path[1]);
							};
						}
					});

				}
				else {
					MenuPair.MenuShortcut.HighLightButton(path[0].ParseTo<MenuShortcut.MenuBtnIdx>());
					if(path[0] == "RACE") {

						// The FSM reads these variables when SELECT_STAGE runs, so they are set
						// before the move is submitted.
						FsmBool eventMode = this.uiFsm.FsmVariables.FindFsmBool("eventMode");
						eventMode.Value = path[1] == "ACTIVITY";

						// Needs exactly four parts; three parts, or an inactive stage, fall back
						// to the map.
						var isStageAvailable = path.Count == 4 && GameDataManager.StageDataManager.IsStageActived(path[3]);
						if(isStageAvailable) {

							FsmString actEventIDSelected = this.uiFsm.FsmVariables.FindFsmString("actEventIDSelected");
							actEventIDSelected.Value = path[2];
							FsmString stageIDSelected = this.uiFsm.FsmVariables.FindFsmString("stageIDSelected");
							stageIDSelected.Value = path[3];

							MoveToActionWithCallback("SELECT_STAGE", loadEnd);

						} else {
							MoveToActionWithCallback(path[0], () =>
								{
									var mapView = (MapPanelView)GetPanelView(MainUIController.PanelViewID.MapMenu);
									mapView.MoveTo(path[1]);
									loadEnd();
								});
						}


					}
				}
			});

	}

	/// <summary>
	/// Splits viewSequence by IsStaticView: true returns only static ids, false (default) only
	/// non-static ones, each in creation order.
	/// </summary>
	public List<PanelViewID> GetLivePanels(bool _isStatic = false) {
		List<PanelViewID> panels = new List<PanelViewID>();
		for(var i = 0; i < viewSequence.Count; i++) {
			if(GetPanelView(viewSequence[i]).IsStaticView) {
				if(_isStatic == true) {
					panels.Add(viewSequence[i]);
				}
			} else {
				if(_isStatic == false) {
					panels.Add(viewSequence[i]);
				}
			}
		}
		return panels;
	}
	#endregion

	public void LogCurrentView() {
		foreach(Transform child in frontViewRoot) {
			TwitchyDebug.Log("frontViewRoot child:" + child.name);
		}
	}


	/// <summary>
	/// The rect of the given transform in screen pixels, measured against the front canvas, is
	/// captured on a coroutine.
	/// </summary>
	public void SaveScreenToPng(RectTransform trans) {
		StartCoroutine(SaveScreen(trans.GetScreenRect(Instance.FrontUICanvas)));
	}

	private IEnumerator SaveScreen(Rect rect) {

		Debug.LogError("SaveScreen:" + rect);
		// ReadPixels must wait for the end of the frame so the finished frame is read.
		yield return new WaitForEndOfFrame();

		Texture2D encoded = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
		encoded.ReadPixels(rect, 0, 0);
		encoded.Apply();

		Texture2D qrCode = QRTools.CreateQRCode(GameLocalSaveManager.GetPlayerCredential().ToJson());
		// Writes the 256x256 QR image with its corner at (50, 50), so the captured rect must be at
		// least 306x306 pixels. SetPixels also needs the QR texture to hold exactly 256*256
		// pixels.
		encoded.SetPixels(50, 50, 256, 256, qrCode.GetPixels());

		encoded.Apply();

		byte[] byteArray = encoded.EncodeToPNG();

		// Fixed file name, so each capture overwrites the previous one.
		string path = Application.persistentDataPath + "/" + "QRCODE.png";
		System.IO.File.WriteAllBytes(path, byteArray);

		Destroy(encoded);
	}
	#endregion

	/// <summary>
	/// Values are used as keys in pages and pageDetails; None is an alias of Empty.
	/// </summary>
	public enum PageEnum {
		Empty,
		None = Empty,
		Loading,
		Main,
		CarSelect,
		Edit,
		Material,
		ActSelect,
		StageSelect,
		StageSelectCar,
		Rank,
		CarSelect3DWorld,
		Dialog,
		MenuPair,
		FreindList,
		DailyBonus,
		PartElement,
		PartDetail,
		ShellEditor,
		Pvp,
		CarInfo,
		PvpRewardPopPanel,
		PvpConfirm,
		PvpActionGroup,
		TypeSelect,
		PartSelect,
		PartUpgrade,
		PartMod,
		PartSell,
		PartDecompose,
		ShellStickerEditor,
		NewPlayerChooseName,
		NewPlayerChooseAvatar,
		NewPlayerChooseCar,
		NewPlayerConfirm,
		Title,
		NumberPopPanel,
		PartUsedPopPanel,
		DeleteCarPopPanel,
		Option,
		DrawMenu,
		PartModdingAnim,
		ModPartConfirmPopPanel,
		Loader,
		AvatarSelect,
		News,
		InventoryGroup,
		InventoryPart,
		InventoryMaterial,
		InventoryFragment,
		PartDecomposeConfirmPopPanel,
		PartSellConfirmPopPanel,
		PartDecomposeResultPopPanel,
		PartTypeFilterPopPanel,
		PartOtherFilterPopPanel,
		FragmentCreateConfirmPopPanel,
		SocialGroup,
		SocialFriend,
		SocialAddFriend,
		SocialSearchFriendPopPanel,
		SocialSearchFriendResultPopPanel,
		PvpTrackInfo,
		ShellEditorMiniGroup,
		RaceCarSelect3DWorld,
		RaceCarDetail,
		CarNotRaceablePopPanel,
		SaveCarFailPopPanel,
		DrawConfirmPopPanel,
		PartSortAndTypeFilterPopPanel,
		MultiplePartsUsedPopPanel,
		PartUpgradeConfirmPopPanel,
		Shop,
		RacePausePopPanel,
		InGame,
		EnterTestingKey,
		ShopItems,
		PvpReward,
		TimeAttack,
		MaterialDetail,
		DownloadablePanel,
		Society,
	}

	/// <summary>
	/// Member names form the Resources path in AddPanelView, and positions are what the int
	/// overload casts, so renaming or reordering changes which prefab or id is used.
	/// </summary>
	public enum PanelViewID {
		ShortcutMenu,
		PlayerInfo,
		Title,
		Loading,
		Main,
		CustomMenu,
		CarDetail,
		Edit,
		MaterialList,
		ActMenu,
		MapMenu,
		Ranks,
		DummyAnimation,
		Shop,
		Option,
		Society,
		FreindList,
		News,
		StageMenu,
		StageSelectCar,
		Draw,
		Drawing,
		TypeSelect,
		PartSelect,
		PartDetail,
		PartUpgrade,
		PartMod,
		PartSell,
		PartDecompose,
		FirstNameSelect,
		FirstAvatarSelect,
		FirstCarSelect,
		PlayerConfirmation,
		RaceStatus,
		CarSelect3DWorld,
		PopupDimBackground,
		Dialog,
		DailyBonus,
		PartElement,
		PopPanelDimBackground,
		ShellEditor,
		Pvp,
		CarInfo,
		PvpRewardPopPanel,
		PvpConfirm,
		PvpGroupLabel,
		ShellStickerEditor,
		NumberPopPanel,
		PartUsedPopPanel,
		DeleteCarPopPanel,
		Race,
		PartModdingAnim,
		ModPartConfirmPopPanel,
		Loader,
		AvatarSelect,
		InventoryGroup,
		InventoryPart,
		InventoryMaterial,
		InventoryFragment,
		PartDecomposeConfirmPopPanel,
		PartSellConfirmPopPanel,
		PartDecomposeResultPopPanel,
		PartTypeFilterPopPanel,
		PartOtherFilterPopPanel,
		FragmentCreateConfirmPopPanel,
		SocialGroup,
		SocialFriend,
		SocialAddFriend,
		SocialSearchFriendPopPanel,
		SocialSearchFriendResultPopPanel,
		PvpTrackInfo,
		ShellEditorMiniGroup,
		RaceCarSelect3DWorld,
		RaceCarDetail,
		CarNotRaceablePopPanel,
		SaveCarFailPopPanel,
		DrawConfirmPopPanel,
		PartSortAndTypeFilterPopPanel,
		MultiplePartsUsedPopPanel,
		PartUpgradeConfirmPopPanel,
		RacePausePopPanel,
		Tutorial,
		EnterTestingKey,
		ShopItems,
		PvpReward,
		TimeAttack,
		MaterialDetailPopPanel,
		DLPBase,
	}
}
