/*
 * Hosts downloadable content in the DLPBase panel. On first entry it shows the loader, runs
 * pageLoading, then instantiates the DLPContentController prefab found at "Prefabs/UI/DLPContent/"
 * plus contentName. It hooks the controller's change-action callback, adds its content to the
 * view, and starts background, music and initialization. Leaving by any event other than "DONE"
 * starts the controller's exit sequence.
 */
using HutongGames.PlayMaker;
using System;
using UnityEngine;

[ActionCategory("GameUI"),Serializable]
public class DownloadablePanelAction : TwitchyAction
{
    public string contentName;
    private AssetBundle panelAsset;
    private DLPContentController contentController;

    /// <summary>
    /// Item 0 just recurses to item 1, which falls into default and calls the callback, so loading
    /// finishes synchronously with no progress reports.
    /// </summary>
    protected override void pageLoading(int _loadItemIdx, Action _callback, Action<float> _completionRatioCallback = null)
    {
        switch (_loadItemIdx)
        {
            case 0:
                this.pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
                break;
            default:
                if (_callback == null)
                    break;
                _callback();
                break;
        }
    }

    protected override void startFirstPage() => base.startFirstPage();

    protected override void firstPageEntering()
    {
        MainUIController.Instance.SetLoaderVisible(true);
        this.pageLoading((Action) (() =>
        {
            DLPBaseView panelView = (DLPBaseView) MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.DLPBase);
            panelView.OnClickBackButton += new Action(this.pageBacked);
            string path = "Prefabs/UI/DLPContent/" + this.contentName;
            DLPContentController original = Resources.Load(path, typeof (DLPContentController)) as DLPContentController;
            this.contentController = UnityEngine.Object.Instantiate<DLPContentController>(original);
            this.contentController.changeActionCallback += new Action<string>(this.HandleOnChangeAction);
            panelView.AddContent(this.contentController.TargetContent);
            this.contentController.SetupBgAndBgm();
            this.contentController.StartInit();
        }), (Action<float>) null);
    }

    public override void OnClickMenuOption() => this.contentController.OnClickMenuOption();

    public override void OnEnter() => base.OnEnter();

    protected override void pageBacked() => base.pageBacked();

    protected override void atBeginLeave(string _executingEvent)
    {
        // Returns when the event is "DONE"; every other event triggers StartExit.
        if (!(_executingEvent != "DONE"))
            return;
        this.StartExit();
    }

    protected override void Set()
    {
    }

    public override void OnExit()
    {
        TwitchyDebug.Log("=== DownloadablePanelAction OnExit===", (Color32) Color.yellow, false);
        MainUIController.Instance.SetLoaderVisible(false);
        base.OnExit();
    }

    /// <summary>
    /// The optional callback is added to the controller's exit callbacks before the exit begins.
    /// </summary>
    public void StartExit(Action callback = null)
    {
        if (callback != null)
            this.contentController.exitCallback += callback;
        this.contentController.StartExit();
    }

    private void HandleOnChangeAction(string action)
    {
        // "TEST_RACE" changes action with HideMenuPair; every other name uses IgnoreTitle.
        if (action == "TEST_RACE")
        {
            this.changeAction(action, (Action) null, ChangePanelSubmission.ChangeActionFlag.HideMenuPair);
        }
        else
        {
            this.changeAction(action, (Action) null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        }
    }
}
