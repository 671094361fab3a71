/*
 * Picks the FSM event that leaves a race. It looks up the state recorded as the entry of the race
 * group. If that state's name equals pvpEnterGroupState it fires returnToPvp, otherwise
 * returnToRace.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("GameUI")]
public class LeaveRaceAction : RaceGroupAction {

    #region PlaymakerValue
    [UIHint(UIHint.FsmEvent)]
    public FsmEvent returnToRace;

    [UIHint(UIHint.FsmEvent)]
    public FsmEvent returnToPvp;

    public string raceGroupEntryStateName = "StoryBeforeRace";

    public string raceEnterGroupState = "RaceSelectCar";
    public string pvpEnterGroupState = "PvpConfirm";
    #endregion

    protected override void firstPageEntering() {
        // Any other entry state name, such as raceEnterGroupState, falls through to returnToRace.
        if(TwitchyGroupedAction.groupEntryDict[raceGroupEntryStateName].Name == pvpEnterGroupState) {
            changeAction(returnToPvp);
        } else {
            changeAction(returnToRace);
        }

        base.firstPageEntering();
    }

}
