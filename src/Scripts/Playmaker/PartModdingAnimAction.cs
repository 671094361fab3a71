/*
 * Plays the part-modding animation for the static partModifying. When the panel's enter animation
 * completes, the mod animation plays; its end shows the success layer for modSlotData, and
 * confirming that moves the group to its action at index 0.
 */
using UnityEngine;
using HutongGames.PlayMaker;

[ActionCategory("GameUI")]
public class PartModdingAnimAction : CarEditGroupAction 
{
    PartModdingAnimPanel moddingAnimPanel;

    protected void atPlayModPartAnim()
    {
        moddingAnimPanel.PlayPartModAnim(atModPartAnimPlayed);
    }

    protected void atModPartAnimPlayed()
    {
        moddingAnimPanel.ShowSuccessLayer(modSlotData);
    }

    protected void handleOnPartModSuccessConfirmed()
    {
        changeGroupAction(0, ChangePanelSubmission.ChangeActionFlag.Default);
    }

    protected override void firstPageEntering()
    {
        moddingAnimPanel = (PartModdingAnimPanel) MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PartModdingAnim);
        moddingAnimPanel.OnEnterAnimComplete += atPlayModPartAnim;
        moddingAnimPanel.OnPartModSuccessConfirmed += handleOnPartModSuccessConfirmed;
        moddingAnimPanel.SetData(CarEditGroupAction.partModifying);

        base.firstPageEntering();
    }
}
