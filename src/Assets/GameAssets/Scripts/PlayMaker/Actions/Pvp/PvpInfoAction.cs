/*
 * Shows the info panel for the opponent car, compared against the player's selected car; back
 * pages back. It plays the enter animation on the player car and on the label panel. It relies on
 * the static world and panel that an earlier group action set up.
 */
using HutongGames.PlayMaker;

[ActionCategory("GameUI")]
public class PvpInfoAction : PvpGroupAction {

    #region PlaymakerValue
    #endregion

    protected override void firstPageEntering() {

        CarInfoPanel view = (CarInfoPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.CarInfo);
        view.OnClickBackButton = pageBacked;

        RaceCarData raceCarData = GameDataManager.PvpDataManager.GetRaceCarData(opponentIDSelected.Value);
        RaceCarData playerVehicleData = GameDataManager.PlayerDataManager.GetRaceCarData(selectedCarID.Value);
        view.SetCarData(raceCarData, playerVehicleData, false);

        pvpWorld.Cars[0].Anims[0].RequestedStateIndex = enterAnimIdx;

        // The opponent car only animates when it is the selected one; otherwise changeOpponentCar
        // loads opponenetInfoSelectedIdx first.
        if (opponenetInfoSelectedIdx == opponenetSelectedIdx) {
            pvpWorld.Cars[1].Anims[0].RequestedStateIndex = enterAnimIdx;
        } else {
            changeOpponentCar(opponenetInfoSelectedIdx);
        }

        pvpGroupLabelPanel.PlayAnimation(enterAnimIdx, false);

        base.firstPageEntering();
    }
}
