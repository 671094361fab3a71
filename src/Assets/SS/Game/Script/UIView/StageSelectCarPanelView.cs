/*
 * Adds floating car-name labels to the car selection panel and puts the focused car's label into
 * the panel's layered animation. SetCarNameLabels instantiates one label per carsDatas entry,
 * places it beside the cell container, registers it as a mover, and offsets it by its index.
 * AcceptSetCarNameLabels must run before SetAnimations or the leave animation, because both index
 * carNameLabelAry by the focused button.
 */
using System;
using System.Collections.Generic;
using Twitchy.Animation;
using UnityEngine;
using UnityEngine.UI;

public class StageSelectCarPanelView : SelectCarPanelView
{
    [SerializeField]
    protected Text pfb_carNameLabel;

    protected Text[] carNameLabelAry;

    protected void SetCarNameLabels()
    {
        // The array is sized by the player's car count but filled from carsDatas, so both counts
        // must agree.
        carNameLabelAry = new Text[PlayerData.MyPlayer.Cars.Count];

        int calCount = 0;

        foreach (KeyValuePair<string, Dictionary<string, string>> _data in carsDatas)
        {
            carNameLabelAry[calCount] = Instantiate(pfb_carNameLabel);
            carNameLabelAry[calCount].text = _data.Value["name"];
            carNameLabelAry[calCount].transform.SetParent(carDataCellContainer.transform.parent, false);
            // First sibling draws the label behind the container's other children.
            carNameLabelAry[calCount].transform.SetAsFirstSibling();
            carDataCellContainer.Movers.Add(carNameLabelAry[calCount].gameObject);

            // Example: the label at index 2 shifts by twice the average world spacing between
            // items.
            carNameLabelAry[calCount].transform.position += calCount * carDataCellContainer.AvarageWorldDistanceBetweenItems;

            calCount++;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // The car list is hidden whenever the panel is disabled.
        ShowCarListVisible(false);
    }

    public void AcceptSetCarNameLabels()
    {
        SetCarNameLabels();
    }

    public override void SetAnimations()
    {
        SetAnimsDefaultStates();

        // Slot 2 of the car layer plays the focused car's label.
        panelChangeAnimationController.LayeredAnimations[carAnimLayerLvl, 2] = carNameLabelAry[carDataCellContainer.CurrentFocusButtonIndex].gameObject.GetComponent<TwitchyCustomLineAnimation>();

        base.SetAnimations();
    }

    public override void PlayViewEnterAnimation(Action callback)
    {
        base.PlayViewEnterAnimation(callback);
    }

    public override void PlayViewLeaveAnimation(Action callback)
    {
        panelChangeAnimationController.LayeredAnimations[carAnimLayerLvl, 2] = carNameLabelAry[carDataCellContainer.CurrentFocusButtonIndex].gameObject.GetComponent<TwitchyCustomLineAnimation>();
        // Resets the label animation before the base leave animation runs.
        panelChangeAnimationController.LayeredAnimations[carAnimLayerLvl, 2].AcceptReset();

        base.PlayViewLeaveAnimation(callback);
    }
}
