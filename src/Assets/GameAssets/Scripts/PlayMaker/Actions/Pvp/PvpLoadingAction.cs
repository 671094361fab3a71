/*
 * Shows the loader while the Pvp event, the player record and the ticket record load in turn. It
 * hides the loader again in OnExit. When all three succeed it fires "DONE"; a failed record update
 * or ticket fetch pages back instead.
 */
using UnityEngine;

using HutongGames.PlayMaker;

[ActionCategory("GameUI")]
public class PvpLoadingAction : TwitchyAction {

    #region PlaymakerValue

    [UIHint(UIHint.Variable)] public FsmString pvpEventId;

	#endregion

    public override void OnEnter() {

        MainUIController.Instance.SetLoaderVisible(true);
        base.OnEnter();
    }

    public override void OnExit() {
        MainUIController.Instance.SetLoaderVisible(false);
        base.OnExit();
    }

	protected override void firstPageEntering() {

        EventAPIHandler.LoadPvpEvents((bool success) => {
            pvpEventId.Value = GameDataManager.PvpDataManager.GetPvpEventId();

            GameDataManager.PvpDataManager.UpdatePlayerRecord(pvpEventId.Value, (_isSuccess) => {
                if (_isSuccess) {
                    GameDataManager.PvpDataManager.GetTicketRecord(pvpEventId.Value, (_success, _data) => {
                        if (_success) {
                            // Hidden here as well as in OnExit, so it is already gone before the
                            // "DONE" transition runs.
                            MainUIController.Instance.SetLoaderVisible(false);
                            changeAction("DONE");
                        } else {
                            pageBacked();
                        }
                    }, false);
                } else pageBacked();
            });
        });

        base.firstPageEntering();
	}
}
