/*
 * Sets up the part sell screen by routing its panel's back button to pageBacked and then running
 * the base entry logic.
 */
using HutongGames.PlayMaker;
using Twitchy.Localization;

[ActionCategory("GameUI")]
public class PartSellAction : CarEditGroupAction {

    protected override void firstPageEntering()
    {
        PartSellPanel partSellPanel = (PartSellPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PartSell);
        partSellPanel.OnClickBackButton = pageBacked;

        base.firstPageEntering();
    }
}
