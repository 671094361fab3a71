/*
 * Base PlayMaker state action for UI pages. OnEnter runs Set, subscribes atBeginLeave to
 * ChangePanelSubmission's leaving event, configures the navigation bar and then enters
 * startingPage, after which firstPageEntering runs. addPage, removePage and swapPage update
 * actionPages inside their submission callbacks. changeAction hands the panels of every tracked
 * page to MainUIController together with the next event name. OnExit removes materials, destroys
 * startingPage, clears option listeners and unsubscribes atBeginLeave, pairing the OnEnter
 * subscription.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Twitchy;

[ActionCategory("GameUI")]
public class TwitchyAction : FsmStateAction
{
    /// <summary>
    /// Event that the default pageBacked passes to changeAction.
    /// </summary>
    [UIHint(UIHint.FsmEvent)]
    public FsmEvent back;

    [UIHint(UIHint.Variable)]
    public bool isHasTitle = true;
    [UIHint(UIHint.Variable)]
    public bool isHasBackBtn = true;
    [UIHint(UIHint.Variable)]
    public bool isHasOptionBtn = false;
    [UIHint(UIHint.Variable)]
    public string title;
    [UIHint(UIHint.Variable)]
    public string optionTitle;
    /// <summary>
    /// None means no page is entered and firstPageEntering runs at once; OnExit destroys this page.
    /// </summary>
    [UIHint(UIHint.Variable)]
    public MainUIController.PageEnum startingPage;

    /// <summary>
    /// Pages this state currently owns. A page is counted only once its submission calls back, not
    /// when addPage is called.
    /// </summary>
    protected HashSet<MainUIController.PageEnum> actionPages = new HashSet<MainUIController.PageEnum>();
    protected bool isSet = false;

    /// <summary>
    /// Read by the grouped subclass to test whether the running event is one of its internal
    /// events.
    /// </summary>
    protected string getExecutedEventName()
    {
        string eventName = ChangePanelSubmission.ExecutedEventToStartName;
        return eventName;
    }

    protected string getEventName(FsmEvent _event)
    {
        string eventName = _event.Name;
        return eventName;
    }

    #region Page Methods

    #region Loading Methods
    /// <summary>
    /// Delegates with index 0. The base virtual ignores the index and the ratio callback and calls
    /// _callback immediately; subclasses override it to load for real.
    /// </summary>
    protected void pageLoading(Action _callback, Action<float> _completionRatioCallback = null)
    {
        pageLoading(0, _callback, _completionRatioCallback);
    }

    protected virtual void pageLoading(int _loadItemIdx, Action _callback, Action<float> _completionRatioCallback = null)
    {
        _callback?.Invoke();
    }
    #endregion

    /// <summary>
    /// The page joins actionPages inside the entering callback, before the caller's
    /// before-animation callback runs, so that callback already sees it tracked.
    /// </summary>
    protected void addPage(MainUIController.PageEnum _enterPage, Action _beforeEnterAnimCallback = null, Action _afterEnterAnimCallback = null, ChangePanelSubmission.ChangeActionFlag _changeActionFlag = ChangePanelSubmission.ChangeActionFlag.Default)
    {
        Action enteringCallback = () =>
        {
            actionPages.Add(_enterPage);
            _beforeEnterAnimCallback?.Invoke();
        };

        ChangePanelSubmission.NewEnterPanelSubmission(_enterPage, _changeActionFlag, enteringCallback, _afterEnterAnimCallback);
    }

    /// <summary>
    /// The caller's callback runs inside the leaving callback, after the page is dropped from
    /// actionPages. A page that was never tracked only skips the removal.
    /// </summary>
    protected void removePage(MainUIController.PageEnum _leavePage, Action _afterEnterAnimCallback = null, ChangePanelSubmission.ChangeActionFlag _changeActionFlag = ChangePanelSubmission.ChangeActionFlag.Default)
    {
        Action leavingCallback = () =>
        {
            if (actionPages.Contains(_leavePage))
            {
                actionPages.Remove(_leavePage);
            }
            _afterEnterAnimCallback?.Invoke();
        };

        ChangePanelSubmission.NewLeavePanelSubmission(_leavePage, _changeActionFlag, leavingCallback);
    }

    /// <summary>
    /// One submission covers both pages. In its leaving callback, the set update (remove the
    /// leaving page, add the entering one) and the caller's before-enter callback run together.
    /// </summary>
    protected void swapPage(MainUIController.PageEnum _enterPage, MainUIController.PageEnum _leavePage, Action _beforeEnterAnimCallback = null, Action _afterEnterAnimCallback = null, ChangePanelSubmission.ChangeActionFlag _changeActionFlag = ChangePanelSubmission.ChangeActionFlag.Default)
    {
        Action leavingCallback = () =>
        {
            if (actionPages.Contains(_leavePage))
            {
                actionPages.Remove(_leavePage);
            }

            actionPages.Add(_enterPage);

            _beforeEnterAnimCallback?.Invoke();
        };

        var subs = new ChangePanelSubmission(_enterPage, _leavePage, _changeActionFlag, leavingCallback, _afterEnterAnimCallback);
    }
    
    protected virtual void startFirstPage()
    {
        if (startingPage == MainUIController.PageEnum.None)
        {
            firstPageEntering();
        }
        else
        {
            // firstPageEntering is given as the before-enter callback, so it runs after
            // startingPage is in actionPages.
            addPage(startingPage, firstPageEntering);
        }
    }

    protected virtual void firstPageEntering()
    {
    }

    /// <summary>
    /// Default back behaviour leaves the state through the back event; the grouped subclass
    /// intercepts internal back events.
    /// </summary>
    protected virtual void pageBacked()
    {
        changeAction(back);
    }
    #endregion

    #region Panel Methods
    /// <summary>
    /// Uses _event.Name, so _event must be non-null.
    /// </summary>
    protected void changeAction(FsmEvent _event, System.Action _leaveCompleteCallback = null, ChangePanelSubmission.ChangeActionFlag _changeActionFlag = ChangePanelSubmission.ChangeActionFlag.Default)
    {            
        changeAction(_event.Name, _leaveCompleteCallback, _changeActionFlag);
    }

    /// <summary>
    /// Concatenates the PageDetails panel lists of every tracked page. For example, one page with 2
    /// panels and one with 3 give 5 IDs; duplicates are kept. actionPages is not cleared here.
    /// </summary>
    protected virtual void changeAction(string _eventName, System.Action _leaveCompleteCallback = null, ChangePanelSubmission.ChangeActionFlag _changeActionFlag = ChangePanelSubmission.ChangeActionFlag.Default)
    {
        List<MainUIController.PanelViewID> allPanels = new List<MainUIController.PanelViewID>();
        foreach (MainUIController.PageEnum _page in actionPages)
        {
            allPanels.AddRange(MainUIController.Instance.PageDetails[_page]);
        }

        var submission = MainUIController.Instance.CreateChangePanelSubmission(_eventName, allPanels, _changeActionFlag, _leaveCompleteCallback);
    }
    #endregion

    #region Left behind methods
    /// <summary>
    /// Subscribed in OnEnter and called with the name of the event whose submission is leaving; the
    /// base only logs.
    /// </summary>
    protected virtual void atBeginLeave(string _executingEvent)
    {
        TwitchyDebug.Log("=== TwitchyAction:" + this.GetType().Name + " atBeginLeave ===", Color.yellow);
    }
    #endregion

    #region Navigator View
    /// <summary>
    /// StartBackButton for oerdering UI. 
    /// </summary>
    protected virtual void StartBackButton()
    {
        MainUIController.Instance.SetBackButtonVisible(isHasBackBtn);
        MainUIController.Instance.SetMenuTitle(title, isHasTitle);
        // The option button calls OnClickMenuOption, which is empty here for subclasses to fill.
        MainUIController.Instance.SetMenuOption(optionTitle, isHasOptionBtn, true, true, OnClickMenuOption);
    }        
    #endregion

    protected virtual void Set()
    {
    }

    public virtual void OnClickMenuOption()
    {
    }

    public override void OnEnter()
    {
        TwitchyDebug.Log("=== TwitchyAction:" + this.GetType().Name + " OnEnter===", Color.yellow);
        // Runs before StartBackButton, so a subclass can change title or the button flags before
        // they are applied.
        Set();

        ChangePanelSubmission.OnEventSubmissionLeaving += atBeginLeave;

        StartBackButton();

        startFirstPage();
    }

    public override void OnExit()
    {
        TwitchyDebug.Log("=== TwitchyAction:" + this.GetType().Name + " OnExit ===", Color.yellow);

        ResourcesManager.RemoveMaterials();

        MainUIController.Instance.DestoryPage(startingPage);
        MainUIController.Instance.RemoveAllOptionListeners();

        ChangePanelSubmission.OnEventSubmissionLeaving -= atBeginLeave;
    }
}
