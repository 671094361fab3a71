/*
 * Drives button activity and fading from each button's vertical position on every overriding area
 * update. It asks the base class for a visibility ratio per button and deactivates buttons at or
 * below zero. Every other button is activated with its ratio clamped to at most 1. Only buttons
 * whose data is not interactable are then sent a value, mapped linearly between minAplha and
 * maxAplhaForNoninteractableBtnTxt.
 */
using UnityEngine;
using Twitchy.Math;
using UnityEngine.UI;
using ListScrollerCollections;




public class EditPanel_ListScroller_ButtonVisibilityArea : WDListScroller_CustomVisibilityArea
{
    [SerializeField]
    protected float maxAplha;
    [SerializeField]
    protected float maxAplhaForNoninteractableBtnImg;
    [SerializeField]
    protected float maxAplhaForNoninteractableBtnTxt;
    [SerializeField]
    protected float minAplha;
    #region ----------Methods----------

    protected override void NonOverridingAreaUpdate()
    {
    }
        

    protected override void OverridingAreaUpdate()
    {
        foreach (var button in Buttons)
        {
            // The ratio comes from the inherited RetrieveVisibilityRatioByHeight, fed the button's
            // world y position.
            var visibilityRatio = RetrieveVisibilityRatioByHeight(button.transform.position.y);

            // Negative ratios are treated like zero, so the later mapping never sees a value below
            // 0.
            if (visibilityRatio <= 0)
            {
                visibilityRatio = 0;

                button.gameObject.SetActive(false);
            }
            else if (visibilityRatio > 0)
            {
                // SetActive(true) runs every update for visible buttons, so a button hidden
                // earlier comes back as soon as its ratio turns positive.
                button.gameObject.SetActive(true);

                if (visibilityRatio > 1)
                    visibilityRatio = 1;
            }

            // Interactable buttons get no AcceptSetVisibilityRatio call from this area.
            if (button.ButtonData.isInteractable)
            {
            }
            else
            {
                // With min 0.2, text max 0.6 and ratio 0.5 the button receives (0.6 − 0.2) × 0.5 +
                // 0.2 = 0.4. Ratio 0 gives exactly minAplha and ratio 1 gives the text max.
                button.AcceptSetVisibilityRatio((maxAplhaForNoninteractableBtnTxt - minAplha) * visibilityRatio + minAplha);
            }

        }
    }
    #endregion
}
