/*
 * Resolves the stage data when the race group is first entered. raceGroup is cast to RaceMode and
 * stored, with the matching stage dictionary, in statics shared by every RaceGroupAction. Story
 * and activity stages come from the stage manager. The Pvp, test Pvp, TA and test TA modes use the
 * Pvp stage lookup.
 */
using System;
using System.Collections.Generic;

using HutongGames.PlayMaker;

[ActionCategory("GameUI")]
public class RaceGroupAction : WDGroupedAction {

    #region PlaymakerValue
    [UIHint(UIHint.Variable)]
    public FsmString stageIDSelected;
    [UIHint(UIHint.Variable)]
    public FsmInt raceGroup;
    #endregion

    protected static Dictionary<string, object> raceData;
    protected static RaceMode mode;

    protected override void groupFirstPageEntering() {
        mode = (RaceMode)raceGroup.Value;
        switch (mode) {
            case RaceMode.STORY:
                raceData = GameDataManager.StageDataManager.GetStoryStage(stageIDSelected.Value);
                break;
            case RaceMode.ACTIVITY:
                raceData = GameDataManager.StageDataManager.GetActivityStage(stageIDSelected.Value);
                break;
            case RaceMode.PVP:
            case RaceMode.TEST_PVP:
                raceData = GameDataManager.PvpDataManager.GetPvpStage(stageIDSelected.Value);
                break;
            case RaceMode.TA:
            case RaceMode.TEST_TA:
                raceData = GameDataManager.PvpDataManager.GetPvpStage(stageIDSelected.Value);
                break;
            // Any other raceGroup value throws, so it must hold a known RaceMode before the group
            // is entered.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
