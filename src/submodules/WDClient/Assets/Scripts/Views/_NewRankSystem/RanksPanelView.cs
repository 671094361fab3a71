/*
 * Ranks panel with three views: a tabbed folder of tables, a stage info box and a car selection
 * box, one shown at a time. Start deselects car parts, fills each of the three tabs with ten cells
 * from its prefab and shows the tables. Clicking any cell opens stage info, confirming the stage
 * opens car selection, and confirming the car returns to the tables. Switching tabs plays a click
 * sound and points the scroll rect at that tab's content. The entry animation first resets one
 * layered animation chosen by carAnimPosAtController.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Twitchy;
using TwitchyConst;

public class RanksPanelView : UIPanelView
{
    /// <summary>
    /// Used as two indices, not a position: x and y are truncated to ints to pick an entry of
    /// LayeredAnimations, so 1.7 becomes 1.
    /// </summary>
    [SerializeField]
    protected Vector2 carAnimPosAtController;
    
    [SerializeField]
    private UITabbedFolder tabbedFolder;
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private UITableCell raceCellPrefeb;
    [SerializeField]
    private UITableCell challengerCellPrefeb;
    [SerializeField]
    private UITableCell resultCellPrefeb;
    [SerializeField]
    private StageInfoBox stageInfoBox;
    [SerializeField]
    private CarSelectBox carSelectBox;

    /// <summary>
    /// Handlers subscribe on enable and unsubscribe on disable, so each enable adds them only once.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        tabbedFolder.onSwitchTab += HandleOnSwitchTab;
        stageInfoBox.onConfirm += HandleonConfirmStage;
        carSelectBox.onConfirm += HandleonConfirmCar;
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        tabbedFolder.onSwitchTab -= HandleOnSwitchTab;
        stageInfoBox.onConfirm -= HandleonConfirmStage;
        carSelectBox.onConfirm -= HandleonConfirmCar;
    }
    private void HandleonConfirmStage(bool auto)
    {
        // The auto flag is ignored, and confirming always moves on to car selection.
        ShowSelectCar();
    }
    private void HandleOnSwitchTab(int idx)
    {
        AudioManager.PlaySFX(AudioManager.SFXEnum.GeneralBtnClick);
        // Each tab has its own content object, so the scroll rect is pointed at the tab now shown.
        scrollRect.content = tabbedFolder.GetContent(idx).transform as RectTransform;
    }
    private void HandleonConfirmCar()
    {
        ShowSelectPlayer();
    }
    private void Start()
    {
        // Start runs once per component, so the tables are built once, and enabling the panel
        // again keeps the existing cells.
        CarRoomController.Instance.CustomModelCar.DeselectParts();
        SetupRaceTable();
        SetupChallengerTable();
        SetupResultTable();
        ShowSelectPlayer();
    }
    public void ShowSelectPlayer()
    {
        tabbedFolder.gameObject.SetActive(true);
        stageInfoBox.gameObject.SetActive(false);
        carSelectBox.gameObject.SetActive(false);
    }
    public void ShowStageInfo()
    {
        tabbedFolder.gameObject.SetActive(false);
        stageInfoBox.gameObject.SetActive(true);
        carSelectBox.gameObject.SetActive(false);
    }
    public void ShowSelectCar()
    {
        tabbedFolder.gameObject.SetActive(false);
        stageInfoBox.gameObject.SetActive(false);
        carSelectBox.gameObject.SetActive(true);
    }
    public void SetupRaceTable()
    {
        var content = tabbedFolder.GetContent(0).transform;
        // Each table gets exactly ten cells, indexed 0 to 9. The click handlers ignore the index,
        // so every cell leads to the same stage info view.
        for (int i = 0; i < 10; i++)
        {
            var cell = Instantiate(raceCellPrefeb);
            // SetParent keeps the world transform by default, so localScale is reset to one to
            // undo any scaling taken on under the content.
            cell.transform.SetParent(content);
            cell.transform.localScale = Vector3.one;
            cell.index = i;
            cell.AddClickButtonListener(OnClickRaceCell);
        }
    }
    private void OnClickRaceCell(int idx)
    {
        ShowStageInfo();
    }
    public void SetupChallengerTable()
    {
        var content = tabbedFolder.GetContent(1).transform;
        for (int i = 0; i < 10; i++)
        {
            var cell = Instantiate(challengerCellPrefeb);
            cell.transform.SetParent(content);
            cell.transform.localScale = Vector3.one;
            cell.index = i;
            cell.AddClickButtonListener(OnClickChallengerCell);
        }
    }
    private void OnClickChallengerCell(int idx)
    {
        ShowStageInfo();
    }
    public void SetupResultTable()
    {
        var content = tabbedFolder.GetContent(2).transform;
        for (int i = 0; i < 10; i++)
        {
            var cell = Instantiate(resultCellPrefeb);
            cell.transform.SetParent(content);
            cell.transform.localScale = Vector3.one;
            cell.index = i;
            cell.AddClickButtonListener(OnClickResultCell);
        }
    }
    private void OnClickResultCell(int idx)
    {
        ShowStageInfo();
    }

    public override void PlayViewEnterAnimation(Action callback)
    {
        // Resetting this animation before the base call makes it start from its initial state each
        // time the panel enters.
        panelChangeAnimationController.LayeredAnimations[(int)carAnimPosAtController.x, (int)carAnimPosAtController.y].AcceptReset();
        base.PlayViewEnterAnimation(callback);
    }
}
