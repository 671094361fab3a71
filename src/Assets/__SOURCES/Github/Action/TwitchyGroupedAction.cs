/*
 * Extends the page action so that the FSM states named in groupStatesNames act as one group
 * sharing pages and one-time setup. Static fields hold the group state across instances.
 * groupPages tracks pages added by any member, isGroupSet and isGroupSetComplete gate groupSet,
 * and groupEntryDict maps a state's name to the state active before the group was entered.
 * Entering from outside resets the flags, and firstPageEntering runs groupSet once. Moves between
 * members go through changeGroupAction and keep groupPages, while changeAction sends group pages
 * out with the state's own and clears them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Twitchy;

[ActionCategory("GameUI")]
public class TwitchyGroupedAction : TwitchyAction
{
    public string stateGroupName;
    /// <summary>
    /// checkLastStateActionIsGroup tests the previous state's name against this list to decide
    /// whether the entry came from inside the group.
    /// </summary>
    public string[] groupStatesNames;
    /// <summary>
    /// Events that move between group members; changeGroupAction(int) and pageBacked address them
    /// by position.
    /// </summary>
    [UIHint(UIHint.Variable)]
    public FsmEvent[] groupInternalEvents;

    /// <summary>
    /// Static, so the flags, group pages and entry map are shared by every instance of this class
    /// and its subclasses, not per state.
    /// </summary>
    protected static bool isGroupSet = false;
    protected static bool isGroupSetComplete = false;
    protected static HashSet<MainUIController.PageEnum> groupPages = new HashSet<MainUIController.PageEnum>();
    protected static Dictionary<string, FsmState> groupEntryDict = new Dictionary<string, FsmState>();

    /// <summary>
    /// Per instance; checkgateIsGroupSet adds callbacks here and groupSet invokes them.
    /// </summary>
    protected Action onGroupSetComplete = null;

    #region Internal Event Methods

    /// <summary>
    /// Builds the names in the same order as groupInternalEvents, so an index in one matches the
    /// other.
    /// </summary>
    public string[] getGroupInternalEventsNames()
    {
        string[] groupEventsNames = new string[groupInternalEvents.Length];

        for (int i = 0; i < groupInternalEvents.Length; i++)
        {
            groupEventsNames[i] = groupInternalEvents[i].Name;
        }

        return groupEventsNames;
    }

    /// <summary>
    /// Tests the name of the event that started the current submission against the internal event
    /// names, via IsStringElement.
    /// </summary>
    public bool checkExecutedEventIsGroupInternal()
    {
        return getGroupInternalEventsNames().IsStringElement(getExecutedEventName());
    }

    public bool checkExecutedEventIsGroupInternal(string _toBeExecuteEventName)
    {
        return getGroupInternalEventsNames().IsStringElement(_toBeExecuteEventName);
    }

    public bool checkLastStateActionIsGroup()
    {
        return groupStatesNames.IsStringElement(Fsm.PreviousActiveState.Name);
    }
    #endregion

    /// <summary>
    /// Indexes groupInternalEvents directly; an index outside the array throws
    /// IndexOutOfRangeException.
    /// </summary>
    protected virtual void changeGroupAction(int _groupEventIdx, ChangePanelSubmission.ChangeActionFlag _changeActionFlag = ChangePanelSubmission.ChangeActionFlag.Default)
    {
        changeGroupAction(groupInternalEvents[_groupEventIdx], _changeActionFlag);
    }

    protected virtual void changeGroupAction(FsmEvent _groupEvent, ChangePanelSubmission.ChangeActionFlag _changeActionFlag = ChangePanelSubmission.ChangeActionFlag.Default)
    {
        changeGroupAction(_groupEvent.Name, _changeActionFlag);
    }

    /// <summary>
    /// Sends only actionPages panels and leaves groupPages untouched, so group pages stay shown for
    /// the next member. No leave-complete callback is passed.
    /// </summary>
    protected virtual void changeGroupAction(string _groupEvent, ChangePanelSubmission.ChangeActionFlag _changeActionFlag = ChangePanelSubmission.ChangeActionFlag.Default)
    {
        List<MainUIController.PanelViewID> allPanels = new List<MainUIController.PanelViewID>();
        foreach (MainUIController.PageEnum _page in actionPages)
        {
            allPanels.AddRange(MainUIController.Instance.PageDetails[_page]);
        }

        var stateEvent = MainUIController.Instance.CreateChangePanelSubmission(_groupEvent, allPanels, _changeActionFlag, null);
    }

    /// <summary>
    /// Wraps _callback so it runs at most once, then both adds the wrapper to onGroupSetComplete
    /// and calls it at once when the group is already complete. If setup is already complete, the
    /// immediate call runs it, and a later groupSet invoking the delegate again finds the flag set
    /// and returns.
    /// </summary>
    protected void checkgateIsGroupSet(Action _callback)
    {
        bool isCallbackCalled = false;

        Action callback = () =>
        {
            if (isCallbackCalled)
            {
                return;
            }

            isCallbackCalled = true;

            if (_callback != null)
            {
                _callback();
            }
        };

        onGroupSetComplete += callback;

        if (isGroupSetComplete)
        {
            callback();
        }
    }

    #region Group Page Methods
    /// <summary>
    /// Same as addPage but records the page in the static groupPages, so it outlives the member
    /// state that added it.
    /// </summary>
    protected void addGroupPage(MainUIController.PageEnum _enterPage, Action _beforeEnterAnimCallback = null, Action _afterEnterAnimCallback = null, ChangePanelSubmission.ChangeActionFlag _changeActionFlag = ChangePanelSubmission.ChangeActionFlag.Default)
    {
        Action enteringCallback = () =>
        {
            groupPages.Add(_enterPage);
            _beforeEnterAnimCallback?.Invoke();
        };

        ChangePanelSubmission.NewEnterPanelSubmission(_enterPage, _changeActionFlag, enteringCallback, _afterEnterAnimCallback);
    }

    protected void removeGroupPage(MainUIController.PageEnum _leavePage, Action _afterEnterAnimCallback = null, ChangePanelSubmission.ChangeActionFlag _changeActionFlag = ChangePanelSubmission.ChangeActionFlag.Default)
    {
        Action leavingCallback = () =>
        {
            if (groupPages.Contains(_leavePage))
            {
                groupPages.Remove(_leavePage);
            }
            _afterEnterAnimCallback?.Invoke();
        };

        ChangePanelSubmission.NewLeavePanelSubmission(_leavePage, _changeActionFlag, leavingCallback);
    }

    /// <summary>
    /// Group counterpart of swapPage: the static set update and the before-enter callback run
    /// together in the leaving callback.
    /// </summary>
    protected void swapGroupPage(MainUIController.PageEnum _enterPage, MainUIController.PageEnum _leavePage, Action _beforeEnterAnimCallback = null, Action _afterEnterAnimCallback = null, ChangePanelSubmission.ChangeActionFlag _changeActionFlag = ChangePanelSubmission.ChangeActionFlag.Default)
    {
        Action leavingCallback = () =>
        {
            if (groupPages.Contains(_leavePage))
            {
                groupPages.Remove(_leavePage);
            }

            groupPages.Add(_enterPage);

            _beforeEnterAnimCallback?.Invoke();
        };

        var subs = new ChangePanelSubmission(_enterPage, _leavePage, _changeActionFlag, leavingCallback, _afterEnterAnimCallback);
    }
    #endregion

    /// <summary>
    /// Collects panels from both sets: one action page with 1 panel and two group pages with 2 each
    /// give 5 IDs. groupPages is cleared before the submission is created, while actionPages is
    /// left as it is.
    /// </summary>
    protected override void changeAction(string _eventName, System.Action _leaveCompleteCallback = null, ChangePanelSubmission.ChangeActionFlag _changeActionFlag = ChangePanelSubmission.ChangeActionFlag.Default)
    {
        List<MainUIController.PanelViewID> allPanels = new List<MainUIController.PanelViewID>();
        foreach (MainUIController.PageEnum _page in actionPages)
        {
            allPanels.AddRange(MainUIController.Instance.PageDetails[_page]);
        }

        foreach (MainUIController.PageEnum _page in groupPages)
        {
            allPanels.AddRange(MainUIController.Instance.PageDetails[_page]);
        }

        groupPages.Clear();

        var submission = MainUIController.Instance.CreateChangePanelSubmission(_eventName, allPanels, _changeActionFlag, _leaveCompleteCallback);
    }

    #region Page
    /// <summary>
    /// isGroupSet makes groupSet run once per entry into the group; OnEnter resets it when arriving
    /// from outside.
    /// </summary>
    protected virtual void groupFirstPageEntering()
    {
        if (!isGroupSet)
        {
            isGroupSet = true;

            groupSet();
        }
    }

    /// <summary>
    /// Group setup runs only when the previous state is not a group member; moves inside the group
    /// keep groupPages and skip setup.
    /// </summary>
    protected override void firstPageEntering()
    {
        if (!checkLastStateActionIsGroup())
        {
            groupPages.Clear();

            groupFirstPageEntering();
        }

        base.firstPageEntering();
    }

    protected virtual void groupLeaving()
    {
    }

    /// <summary>
    /// When back is an internal event, its position in the names array selects the group event. For
    /// example, if back has the same name as groupInternalEvents[2], this calls
    /// changeGroupAction(2).
    /// </summary>
    protected override void pageBacked()
    {
        if (checkExecutedEventIsGroupInternal(back.Name))
        {
            changeGroupAction(Array.IndexOf(getGroupInternalEventsNames(), back.Name), ChangePanelSubmission.ChangeActionFlag.Default);
        }
        else
        {
            base.pageBacked();
        }
    }
    #endregion

    #region Left behind methods
    /// <summary>
    /// groupLeaving runs only for events outside the group, so moves between members don't trigger
    /// it.
    /// </summary>
    protected override void atBeginLeave(string _executingEvent)
    {
        base.atBeginLeave(_executingEvent);

        if (!checkExecutedEventIsGroupInternal(_executingEvent))
        {
            groupLeaving();
        }
    }
    #endregion

    protected virtual void SetGroupStatesNames()
    {
    }

    /// <summary>
    /// Marks setup complete and then runs the queued callbacks. An override that skips this base
    /// call leaves isGroupSetComplete false and the checkgateIsGroupSet callbacks waiting.
    /// </summary>
    protected virtual void groupSet()
    {
        isGroupSetComplete = true;

        if (onGroupSetComplete != null)
        {
            onGroupSetComplete();
        }
    }

    public override void OnEnter()
    {
        // Runs first so groupStatesNames is filled before checkLastStateActionIsGroup reads it.
        SetGroupStatesNames();

        if (!checkLastStateActionIsGroup())
        {
            isGroupSet = false;
            isGroupSetComplete = false;

            // Keyed by the current state's name and overwritten on each entry from outside, so it
            // always holds the latest entry point.
            if (groupEntryDict.ContainsKey(Fsm.ActiveState.Name))
            {
                groupEntryDict[Fsm.ActiveState.Name] = Fsm.PreviousActiveState;
            }
            else
            {
                groupEntryDict.Add(Fsm.ActiveState.Name, Fsm.PreviousActiveState);
            }
        }

        // Called after the flags reset, so firstPageEntering, reached through base.OnEnter, sees a
        // fresh group.
        base.OnEnter();
    }

    public override void OnExit()
    {
        base.OnExit();
    }
}

// The game's grouped page actions derive from WDGroupedAction: TwitchyGroupedAction under the game's (WD) name.
[ActionCategory("GameUI")]
public class WDGroupedAction : TwitchyGroupedAction
{
}
