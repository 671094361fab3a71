/*
 * Switches UI panels in two phases: a leave phase plays exit animations on outgoing panels (plus
 * title, option or menu-pair animations), then an execute phase hides or destroys those panels,
 * adds the incoming panels or sends a UI state-machine event, and plays the enter animations.
 * Public constructors and the static New...Submission helpers end by calling processNewSubmission,
 * which stores the submission in the static current slot, asks OnSubmissionBlocked for
 * confirmation while any named blocker exists, and then starts the leave. Each animated phase
 * counts completion callbacks in captured locals, and the last callback to arrive runs
 * ExecuteCurrent or the enter callback. ExecuteCurrent moves the current submission into the
 * executed slot and clears the current slot, so the next submission can start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Twitchy.Localization;

public class ChangePanelSubmission
{
    #region Declaration
    /// <summary>
    /// Each bit is tested alone with (flags &amp; X) == X, so flags combine freely; for example
    /// HideLeave | SkipEnterAnim is 2 | 16 = 18.
    /// </summary>
    [System.Flags]
    public enum ChangeActionFlag
    {
        Default = 0,
        /// <summary>
        /// In execute, leaving panels are hidden through HidePanelView instead of destroyed.
        /// </summary>
        HideLeave = 1 << 1,
        /// <summary>
        /// Takes precedence over HideLeave: execute neither hides nor destroys the leaving panels.
        /// </summary>
        IgnoreLeave = 1 << 2,
        /// <summary>
        /// playLeave calls ExecuteCurrent at once, with no leave animations and no title, option or
        /// menu-pair animations.
        /// </summary>
        SkipLeaveAnim = 1 << 3,
        /// <summary>
        /// execute adds the panels but calls enterAnimEndCallback at once instead of playing enter
        /// animations.
        /// </summary>
        SkipEnterAnim = 1 << 4,
        /// <summary>
        /// Keeps title and option animations out of both phase counts; during leave it only matters
        /// when HideMenuPair is not set.
        /// </summary>
        IgnoreTitle = 1 << 5,
        /// <summary>
        /// During leave the menu pair is hidden and counted, and title and option animations are
        /// then skipped for that phase.
        /// </summary>
        HideMenuPair = 1 << 6,
    }

    [System.Flags]
    public enum SubmissionTypeFlag
    {
        Default = 0,
        /// <summary>
        /// execute sends eventToStartName to UIFsm instead of adding panels; constructors that set
        /// this leave panelsToEnterIDs null.
        /// </summary>
        EnterEvent = 1 << 0,
        /// <summary>
        /// execute skips hiding and destroying; playLeave hands control to leaveAction when there
        /// is no leave list.
        /// </summary>
        LeaveByActionOnly = 1 << 1,
    }

    /// <summary>
    /// Submission waiting for its leave phase to finish; null means a new submission can start
    /// processing at once.
    /// </summary>
    protected static ChangePanelSubmission currentChangePanelSubmission = null;
    /// <summary>
    /// Last submission handed to execute, read by ExecutedEventToStartName.
    /// </summary>
    protected static ChangePanelSubmission executedChangePanelSubmission = null;
    /// <summary>
    /// While this set is non-empty, each new submission waits for confirmation through
    /// OnSubmissionBlocked.
    /// </summary>
    protected static HashSet<string> submssionBlockers = new HashSet<string>();// A List of submission blockers during user interaction

    protected SubmissionTypeFlag submissionTypeFlags;
    protected ChangeActionFlag changeActionFlags;
    /// <summary>
    /// Lists taken from PageDetails are stored as references to the controller's lists.
    /// </summary>
    protected List<MainUIController.PanelViewID> panelsToEnterIDs;
    protected string eventToStartName;
    protected List<MainUIController.PanelViewID> panelsToLeaveIDs;
    /// <summary>
    /// Receives a continuation that must be invoked for ExecuteCurrent to run.
    /// </summary>
    protected Delegate.ActionDelegate leaveAction;

    /// <summary>
    /// Run in execute after the leave step, the new panels and the reordering, before enter
    /// animations start; the enter helpers pass their before-enter callback here.
    /// </summary>
    protected System.Action leaveAnimEndCallback;
    /// <summary>
    /// Run once every counted enter animation has ended, or at once when no enter animation is
    /// counted.
    /// </summary>
    protected System.Action enterAnimEndCallback;

    /// <summary>
    /// Receives eventToStartName right after an event submission's leave has been started.
    /// </summary>
    public static System.Action<string> OnEventSubmissionLeaving;
    /// <summary>
    /// The handler receives the confirm callback: true proceeds with the leave, false drops the
    /// pending submission.
    /// </summary>
    public static System.Action<System.Action<bool>> OnSubmissionBlocked;
    public static System.Action OnPageAdded;
    public static System.Action OnStaticAndCoverPagesMovedForward;
    #endregion

    #region Contructor

    /// <summary>
    /// Used by the static helpers, which fill in the fields themselves and then call Constructor to
    /// submit.
    /// </summary>
    protected ChangePanelSubmission() { }

    /// <summary>
    /// Page-to-page change: both panel lists are looked up in PageDetails, so both pages must have
    /// entries there.
    /// </summary>
    public ChangePanelSubmission(MainUIController.PageEnum _pageToEnterName, MainUIController.PageEnum _pageToLeaveName,
        ChangeActionFlag _changeActionFlags = ChangeActionFlag.Default, System.Action _leaveAnimEndCallback = null, System.Action _enterAnimEndCallback = null)
    {
        submissionTypeFlags = SubmissionTypeFlag.Default;
        changeActionFlags = _changeActionFlags;
        panelsToEnterIDs = MainUIController.Instance.PageDetails[_pageToEnterName];
        panelsToLeaveIDs = MainUIController.Instance.PageDetails[_pageToLeaveName];
        Constructor(_leaveAnimEndCallback, _enterAnimEndCallback);// UIController Call Back at the end of leave animation
    }

    /// <summary>
    /// Event submission: the leave page comes from PageDetails, and the enter side is the
    /// state-machine event instead of panels.
    /// </summary>
    public ChangePanelSubmission(string _eventToStartName, MainUIController.PageEnum _pageToLeaveName,
        ChangeActionFlag _changeActionFlags = ChangeActionFlag.Default, System.Action _leaveAnimEndCallback = null, System.Action _enterAnimEndCallback = null)
    {
        submissionTypeFlags = SubmissionTypeFlag.EnterEvent;
        changeActionFlags = _changeActionFlags;
        eventToStartName = _eventToStartName;
        panelsToLeaveIDs = MainUIController.Instance.PageDetails[_pageToLeaveName];
        Constructor(_leaveAnimEndCallback, _enterAnimEndCallback);// UIController Call Back at the end of leave animation
    }

    /// <summary>
    /// Event submission with an explicit leave list; a null list makes playLeave skip leave
    /// animations.
    /// </summary>
    public ChangePanelSubmission(string _eventToStartName, List<MainUIController.PanelViewID> _panelsToLeaveIDs,
        ChangeActionFlag _changeActionFlags = ChangeActionFlag.Default, System.Action _leaveAnimEndCallback = null, System.Action _enterAnimEndCallback = null)
    {
        submissionTypeFlags = SubmissionTypeFlag.EnterEvent;
        changeActionFlags = _changeActionFlags;
        eventToStartName = _eventToStartName;
        panelsToLeaveIDs = _panelsToLeaveIDs;
        Constructor(_leaveAnimEndCallback, _enterAnimEndCallback);// UIController Call Back at the end of leave animation
    }

    /// <summary>
    /// Single panel to single panel, each wrapped in a new one-element list.
    /// </summary>
    public ChangePanelSubmission(MainUIController.PanelViewID _panelToEnterID, MainUIController.PanelViewID _panelToLeaveID,
        ChangeActionFlag _changeActionFlags = ChangeActionFlag.Default, System.Action _leaveAnimEndCallback = null, System.Action _enterAnimEndCallback = null)
    {
        submissionTypeFlags = SubmissionTypeFlag.Default;
        changeActionFlags = _changeActionFlags;
        panelsToEnterIDs = new List<MainUIController.PanelViewID>();
        panelsToEnterIDs.Add(_panelToEnterID);
        panelsToLeaveIDs = new List<MainUIController.PanelViewID>();
        panelsToLeaveIDs.Add(_panelToLeaveID);
        Constructor(_leaveAnimEndCallback, _enterAnimEndCallback);// UIController Call Back at the end of leave animation
    }
    #endregion

    #region Event
    /// <summary>
    /// The slot is cleared before execute runs, so a submission created by callbacks inside execute
    /// starts processing instead of replacing a pending one.
    /// </summary>
    public static void ExecuteCurrent()
    {
        executedChangePanelSubmission = currentChangePanelSubmission;
        currentChangePanelSubmission = null;//Ignore tapping until the Enter animation ends
        if (executedChangePanelSubmission != null)
            executedChangePanelSubmission.execute();
    }
    /// <summary>
    /// Requires a current submission; with none, this dereferences null.
    /// </summary>
    protected static void playCurrentLeave()
    {
        currentChangePanelSubmission.playLeave();
    }

    /// <summary>
    /// Order matters: old panels are removed, new panels are added, static and cover panels are
    /// brought on top, then enter animations are counted.
    /// </summary>
    protected void execute()
    {
        // Leave-by-action submissions have already removed their panels through leaveAction.
        if (((int)submissionTypeFlags & (int)SubmissionTypeFlag.LeaveByActionOnly) == (int)SubmissionTypeFlag.LeaveByActionOnly) { }//do nothing
        else
        {
            if ((changeActionFlags & ChangeActionFlag.IgnoreLeave) == ChangeActionFlag.IgnoreLeave) { }//do nothing
            else if ((changeActionFlags & ChangeActionFlag.HideLeave) == ChangeActionFlag.HideLeave)
            {
                for (int i = 0; i < panelsToLeaveIDs.Count; i++)
                    MainUIController.Instance.HidePanelView(panelsToLeaveIDs[i]);
            }
            else
            {
                for (int i = 0; i < panelsToLeaveIDs.Count; i++)
                    MainUIController.Instance.DestroyPanelView(panelsToLeaveIDs[i]);
            }
        }

        // Event submissions enter by state-machine transition, so no panel is added here.
        if ((submissionTypeFlags & SubmissionTypeFlag.EnterEvent) == SubmissionTypeFlag.EnterEvent)
        {
            MainUIController.Instance.UIFsm.SendEvent(eventToStartName);//Called on User_Loop and Main_Loop States on AnimEnter Fsm
        }
        else
        {
            // Adds each entering panel before the static and cover panels are moved to the front
            // below.
            for (int i = 0; i < panelsToEnterIDs.Count; i++)
                MainUIController.Instance.AddPanelView(panelsToEnterIDs[i]);

            if (OnPageAdded != null) 
            {
                OnPageAdded();
            }
               
            if (MainUIController.Instance.onPanelsAdded != null)
            {
                MainUIController.Instance.onPanelsAdded();
            }
        }

        // Brings static and then cover panels above the newly added ones, so cover panels end up
        // on top.
        MainUIController.Instance.MoveStaticPanelsToFront();
        MainUIController.Instance.MoveCoverPanelsToFront();
        if (OnStaticAndCoverPagesMovedForward != null) OnStaticAndCoverPagesMovedForward();

        // Runs after the new panels are in the canvas but before any enter animation starts.
        if (leaveAnimEndCallback != null) leaveAnimEndCallback();

        TwitchyDynamicLocalizer.Clear();

        // Event submissions have a null enter list, and leave-only submissions have an empty one;
        // both go to the final else.
        if ((panelsToEnterIDs != null) && (panelsToEnterIDs.Count > 0))
        {
            if ((changeActionFlags & ChangeActionFlag.SkipEnterAnim) == ChangeActionFlag.SkipEnterAnim)
            {
                if (enterAnimEndCallback != null) enterAnimEndCallback();
            }
            else
            {
                /// EnterCompletedNum is Counting of ended Panel's AnimationEvent
                /// EnterAnimTotal is Number of Panels to Enter
                int enterAnimCompletedNum = 0;
                // The lambda captures enterAnimTotal by reference, so the increments below are
                // seen; for example 3 panels with title and option in use give 5, and the callback
                // fires on the fifth completion.
                int enterAnimTotal = panelsToEnterIDs.Count;
                System.Action enterAnimEndCallbackCheck = () =>
                {
                    enterAnimCompletedNum++;
                    if (enterAnimCompletedNum == enterAnimTotal)
                        if (enterAnimEndCallback != null) enterAnimEndCallback();
                };

                // Title and option enter animations count toward the same total as the panels.
                if ((changeActionFlags & ChangeActionFlag.IgnoreTitle) != ChangeActionFlag.IgnoreTitle)
                {
                    if (MainUIController.Instance.IsTitleUsedCurrently)
                    {
                        enterAnimTotal++;
                        MainUIController.Instance.AcceptRunTitleAnimation(true, () => { enterAnimEndCallbackCheck(); });
                    }
                    if (MainUIController.Instance.IsOptionUsedCurrently)
                    {
                        enterAnimTotal++;
                        MainUIController.Instance.AcceptRunOptionAnimation(true, () => { enterAnimEndCallbackCheck(); });
                    }
                }

                
                // Every entering panel reports once, either through its animation callback or
                // directly, so the counter can reach the total.
                for (int i = 0; i < panelsToEnterIDs.Count; i++)
                {
                    // Uses the UIPanelView returned by AddPanelView to decide whether an enter
                    // animation is played.
                    UIPanelView panelView = MainUIController.Instance.AddPanelView(panelsToEnterIDs[i]);
                    if (panelView.IsWillPlayEnterPanelAnimation)// Add & Play Enter Animation
                    {
                        panelView.PlayViewEnterAnimation(enterAnimEndCallbackCheck);
                        
                    }
                    else enterAnimEndCallbackCheck();// If a panel does NOT have animation, just proceed to enterCompleted and end it
                }
            }
        }
        else // Only Play System's Enter Animation
        {
            // No enter panels means nothing to wait for, so completion is reported at once.
            if (enterAnimEndCallback != null) enterAnimEndCallback();
        }
    }
    #endregion

    #region Action
    /// <summary>
    /// The leave phase ends in ExecuteCurrent, reached directly, after the last counted animation,
    /// or through leaveAction.
    /// </summary>
    protected void playLeave()
    {
        if (panelsToLeaveIDs != null)//Decide to Pass Leave or not
        {
            // Skipping leave animations also skips the menu-pair, title and option leave
            // animations.
            if ((changeActionFlags & ChangeActionFlag.SkipLeaveAnim) == ChangeActionFlag.SkipLeaveAnim)
            {
                ExecuteCurrent();
            }
            else
            {
                /// LeaveCompletedNum is Counting of ended Panel's AnimationEvent
                /// LeaveAnimTotal is Number of Panels to Leave
                int leaveAnimCompletedNum = 0;
                // Counts the leaving panels plus the extra animations added below; for example 2
                // panels with title and option in use give 4, and ExecuteCurrent runs after the
                // fourth callback.
                int leaveAnimTotal = panelsToLeaveIDs.Count;
                System.Action leaveAnimEndCallbackCheck = () =>
                {
                    leaveAnimCompletedNum++;
                    if (leaveAnimCompletedNum == leaveAnimTotal) ExecuteCurrent();
                };

                // HideMenuPair and the title or option animations are exclusive for the leave
                // phase.
                if ((changeActionFlags & ChangeActionFlag.HideMenuPair) == ChangeActionFlag.HideMenuPair)
                {
                    leaveAnimTotal++;
                    MainUIController.MenuPair.HideMenuPair(leaveAnimEndCallbackCheck);
                }
                else if ((changeActionFlags & ChangeActionFlag.IgnoreTitle) != ChangeActionFlag.IgnoreTitle)
                {
                    if (MainUIController.Instance.IsTitleUsedCurrently)
                    {
                        leaveAnimTotal++;
                        MainUIController.Instance.AcceptRunTitleAnimation(false, () => { leaveAnimEndCallbackCheck(); });
                    }
                    if (MainUIController.Instance.IsOptionUsedCurrently)
                    {
                        leaveAnimTotal++;
                        MainUIController.Instance.AcceptRunOptionAnimation(false, () => { leaveAnimEndCallbackCheck(); });
                    }
                }
                

                // Only an empty leave list with no extra animations reaches zero, so execution
                // proceeds with nothing to wait for.
                if (leaveAnimTotal == 0) ExecuteCurrent();// If no leave animation, execute
                else
                {
                    for (int i = 0; i < panelsToLeaveIDs.Count; i++)
                    {
                        // Panels that are not in the canvas or are inactive still report, so a
                        // missing panel does not stall the count.
                        if (MainUIController.Instance.ViewInCanvas.ContainsKey(panelsToLeaveIDs[i]) && MainUIController.Instance.ViewInCanvas[panelsToLeaveIDs[i]].gameObject.activeSelf)
                            MainUIController.Instance.ViewInCanvas[panelsToLeaveIDs[i]].PlayViewLeaveAnimation(leaveAnimEndCallbackCheck);
                        else leaveAnimEndCallbackCheck();
                    }
                }
            }
        }
        else if (((int)submissionTypeFlags & (int)SubmissionTypeFlag.LeaveByActionOnly) == (int)SubmissionTypeFlag.LeaveByActionOnly)
        {
            // leaveAction decides when to continue; ExecuteCurrent runs only when it calls the
            // continuation.
            if (leaveAction != null) leaveAction(() => { ExecuteCurrent(); });//Delegated leave submission ondelegate.execute after new submission determined
            else ExecuteCurrent();//No keeping panel issue. Do nothing first and wait for the current to execute
        }
        else
        {
            // With no leave list and no action, execution follows the leave phase at once.
            ExecuteCurrent();
        }
    }

    /// <summary>
    /// Only the first submission starts a leave; a submission arriving while another is pending
    /// replaces it in the current slot, so the leave already running ends by executing the newest
    /// one.
    /// </summary>
    protected void processNewSubmission()
    {
        //Stop clicking until current panel set is determined
        if (ChangePanelSubmission.currentChangePanelSubmission == null)
        {
            ChangePanelSubmission.currentChangePanelSubmission = this;

            // Shared by the blocker path and the direct path, so confirmation and the leave start
            // follow the same steps.
            System.Action<bool> confirmCallback = (bool _isConfirmed) =>
            {
                if (_isConfirmed) { }
                else
                {
                    // A refused confirmation drops the pending submission, so the next one can
                    // start.
                    currentChangePanelSubmission = null;
                    return;
                }

                // Plays the leave of whatever is current at this moment.
                playCurrentLeave();//Preprocess Leave Animation and play

                if (((submissionTypeFlags & SubmissionTypeFlag.EnterEvent) == SubmissionTypeFlag.EnterEvent) && (OnEventSubmissionLeaving != null)) OnEventSubmissionLeaving(eventToStartName);
            };

            //Check blocker before
            if (ChangePanelSubmission.submssionBlockers.Count > 0)
            {
                // The handler decides whether to call confirmCallback, and with which answer.
                if (OnSubmissionBlocked != null) OnSubmissionBlocked(confirmCallback);
            }
            else confirmCallback(true);
        }
        //Queues after current is determined
        else ChangePanelSubmission.currentChangePanelSubmission = this;
    }
    #endregion

    #region MonoBehaviour
    /// <summary>
    /// Leave-only overload; no enter callback is stored.
    /// </summary>
    protected void Constructor(System.Action _leaveAnimEndCallback) { Constructor(_leaveAnimEndCallback, null); }
    /// <summary>
    /// Stores the callbacks and then submits, so callbacks must be set before processNewSubmission
    /// can run the phases.
    /// </summary>
    protected void Constructor(System.Action _leaveAnimEndCallback, System.Action _enterAnimEndCallback)
    {
        leaveAnimEndCallback = _leaveAnimEndCallback;
        enterAnimEndCallback = _enterAnimEndCallback;
        processNewSubmission();
    }

    /// <summary>
    /// Submits this instance again with the callbacks it already holds.
    /// </summary>
    protected void Start()
    {
        Constructor(leaveAnimEndCallback, enterAnimEndCallback);
    }
    #endregion

    #region Structural Util
    /// <summary>
    /// Requires an executed submission; with none, this dereferences null.
    /// </summary>
    public static string ExecutedEventToStartName
    {
        get
        {
            return executedChangePanelSubmission.eventToStartName;
        }
    }

    /// <summary>
    /// Requires a current submission; null for panel submissions, whose event name is never set.
    /// </summary>
    public static string CurrentEventToExecuteName
    {
        get
        {
            return currentChangePanelSubmission.eventToStartName;
        }
    }

    /// <summary>
    /// Requires a current submission; true when it enters by state-machine event.
    /// </summary>
    public static bool isCurrentSubmissionEvent
    {
        get
        {
            return (currentChangePanelSubmission.submissionTypeFlags & SubmissionTypeFlag.EnterEvent) == SubmissionTypeFlag.EnterEvent;
        }
    }

    /// <summary>
    /// Enters panels without leaving any panel and without leave animation.
    /// This is used for just moving panels with animation to the stack but not to the next panel.
    /// </summary>
    public static void NewEnterPanelSubmission(List<MainUIController.PanelViewID> _panelsToEnterIDs, ChangeActionFlag _changeActionFlags = ChangeActionFlag.Default, System.Action _beforeEnterAnimCallback = null, System.Action _enterAnimEndCallback = null)
    {
        ChangePanelSubmission changePanelSubmission = new ChangePanelSubmission();
        changePanelSubmission.submissionTypeFlags = SubmissionTypeFlag.Default;
        // Forcing SkipLeaveAnim and IgnoreLeave with an empty leave list makes the leave phase
        // execute at once and leaves existing panels in place.
        changePanelSubmission.changeActionFlags = _changeActionFlags | ChangeActionFlag.SkipLeaveAnim | ChangeActionFlag.IgnoreLeave;
        changePanelSubmission.panelsToEnterIDs = _panelsToEnterIDs;
        changePanelSubmission.panelsToLeaveIDs = new List<MainUIController.PanelViewID>();
        // The before-enter callback takes the leave callback's slot, so it runs after the panels
        // are added and before their enter animations.
        changePanelSubmission.Constructor(_beforeEnterAnimCallback, _enterAnimEndCallback);
    }

    /// <summary>
    /// Enters panels without leaving any panel and without leave animation.
    /// This is used for just moving panels with animation to the stack but not to the next panel.
    /// </summary>
    public static void NewEnterPanelSubmission(MainUIController.PageEnum _pageToEnterName, ChangeActionFlag _changeActionFlags = ChangeActionFlag.Default, System.Action _beforeEnterAnimCallback = null, System.Action _enterAnimEndCallback = null)
    {
        ChangePanelSubmission changePanelSubmission = new ChangePanelSubmission();
        changePanelSubmission.submissionTypeFlags = SubmissionTypeFlag.Default;
        changePanelSubmission.changeActionFlags = _changeActionFlags | ChangeActionFlag.SkipLeaveAnim | ChangeActionFlag.IgnoreLeave;
        changePanelSubmission.panelsToEnterIDs = new List<MainUIController.PanelViewID>();
        // The list stored is the one held in PageDetails for that page.
        changePanelSubmission.panelsToEnterIDs = MainUIController.Instance.PageDetails[_pageToEnterName];
        changePanelSubmission.panelsToLeaveIDs = new List<MainUIController.PanelViewID>();
        changePanelSubmission.Constructor(_beforeEnterAnimCallback, _enterAnimEndCallback);
    }

    /// <summary>
    /// Leaves panels while keeping the previous panel& does NOT create any new panel or submission. This is used as moving panel to front which require no enter animation.
    /// </summary>
    public static void NewLeavePanelSubmission(List<MainUIController.PanelViewID> _panelsToLeaveIDs, ChangeActionFlag _changeActionFlags = ChangeActionFlag.Default, System.Action _leaveAnimEndCallback = null)
    {
        // With an empty enter list, execute reports enter completion at once, and the given
        // callback runs after the leave step.
        ChangePanelSubmission panelSubmission = new ChangePanelSubmission();
        panelSubmission.submissionTypeFlags = SubmissionTypeFlag.Default;
        panelSubmission.changeActionFlags = _changeActionFlags;
        panelSubmission.panelsToEnterIDs = new List<MainUIController.PanelViewID>();
        panelSubmission.panelsToLeaveIDs = _panelsToLeaveIDs;
        // Leave-only overload, so no enter callback is stored.
        panelSubmission.Constructor(_leaveAnimEndCallback);
    }

    /// <summary>
    /// Leaves panels while keeping the previous panel& does NOT create any new panel or submission. This is used as moving panel to front which require no enter animation.
    /// </summary>
    public static void NewLeavePanelSubmission(MainUIController.PageEnum _pageToLeaveName, ChangeActionFlag _changeActionFlags = ChangeActionFlag.Default, System.Action _leaveAnimEndCallback = null)
    {
        ChangePanelSubmission panelSubmission = new ChangePanelSubmission();
        panelSubmission.submissionTypeFlags = SubmissionTypeFlag.Default;
        panelSubmission.changeActionFlags = _changeActionFlags;
        panelSubmission.panelsToEnterIDs = new List<MainUIController.PanelViewID>();
        panelSubmission.panelsToLeaveIDs = new List<MainUIController.PanelViewID>();
        // The list stored is the one held in PageDetails for that page.
        panelSubmission.panelsToLeaveIDs = MainUIController.Instance.PageDetails[_pageToLeaveName];
        panelSubmission.Constructor(_leaveAnimEndCallback);
    }
    /// <summary>
    /// Names are kept once each; while any name remains, new submissions go through
    /// OnSubmissionBlocked.
    /// </summary>
    public static void AddSubmissionBlocker(string blockerName)
    {
        if (!ChangePanelSubmission.submssionBlockers.Contains(blockerName)) ChangePanelSubmission.submssionBlockers.Add(blockerName);
    }

    /// <summary>
    /// Dropping the pending submission takes precedence over playing its leave when both flags are
    /// set.
    /// </summary>
    public static void RemoveSubmissionBlocker(string blockerName, bool isPlayCurrentLeave = false, bool isRemoveCurrentSubmssion = false)
    {
        if (ChangePanelSubmission.submssionBlockers.Contains(blockerName)) ChangePanelSubmission.submssionBlockers.Remove(blockerName);

        // Clearing the slot lets the next submission start processing on its own.
        if (isRemoveCurrentSubmssion) currentChangePanelSubmission = null;
        else if (isPlayCurrentLeave) playCurrentLeave();
    }
    #endregion
}
