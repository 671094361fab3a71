/*
 * Shared base for the race-selection group actions. It provides a raceability check shown behind a
 * loader page and the time left in an event.
 */
using System;
using System.Collections.Generic;

using HutongGames.PlayMaker;

[ActionCategory("GameUI")]
public class SelectRaceGroupAction : WDGroupedAction {

    #region PlaymakerValue
    [UIHint(UIHint.Variable)]
    public FsmString stageIDSelected;

    [UIHint(UIHint.Variable)]
    public FsmString selectedCarID;

    [UIHint(UIHint.Variable)]
    public FsmInt raceGroup;
    #endregion

    /// <summary>
    /// Adds the loader, then checks the part ids of the selected car. A raceable car removes the
    /// loader and then calls callback(true). Otherwise callback(false) runs at once and the loader
    /// is swapped for a popup panel. Its back button, its selection and the dim background each
    /// remove it.
    /// </summary>
    protected void checkIfRaceable(Action<bool> callback) {

        addPage(MainUIController.PageEnum.Loader, () => {
            Dictionary<string, string> carPartIdDict = GameDataManager.PlayerDataManager.GetCarPartIdDict(selectedCarID.Value);
            if (CarRoomController.CheckIsCarRaceable(carPartIdDict)) {

                removePage(MainUIController.PageEnum.Loader, () => {
                    callback(true);

                }, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);

            } else {

                // This runs before the swap to the popup panel finishes.
                callback(false);

                swapPage(MainUIController.PageEnum.CarNotRaceablePopPanel, MainUIController.PageEnum.Loader, () => {
                    Action popPanelBack = () => {
                        removePage(MainUIController.PageEnum.CarNotRaceablePopPanel, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                    };

                    ConfirmPopPanel popPanel = (ConfirmPopPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.CarNotRaceablePopPanel);
                    PopPanelDimBackgroundPanel popPanelDimBackgroundPanel = (PopPanelDimBackgroundPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PopPanelDimBackground);

                    popPanel.OnClickBackButton += popPanelBack;
                    popPanel.onSelected += (_isSelected) => { popPanelBack(); };

                    popPanelDimBackgroundPanel.OnClickDimBackground += popPanelBack;
                }, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);

            }
        }, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
    }

    /// <summary>
    /// Returns endDate minus UtcNow, which is negative after the end. Example: endDate 12:00 at
    /// 11:57 gives 3 minutes.
    /// </summary>
    protected TimeSpan CheckEventTimeLeft(string eventId) {
        Dictionary<string, object> dataObj = GameDataManager.PvpDataManager.GetEventData(eventId);

        DateTime eventEndTime = Convert.ToDateTime(dataObj["endDate"]);

        TimeSpan timeSpan = eventEndTime - DateTime.UtcNow;
        TwitchyDebug.Log("CheckEventTimeLeft : " + timeSpan.TotalMinutes);
        return timeSpan;
    }
}
