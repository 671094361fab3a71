/*
 * Fades the alpha of a single halo image as the scroller reports highlight and visibility changes
 * for this button. Highlight sets the alpha on a straight line from invisibleImageAlpha to
 * originalImageAlpha, but only while the button's Btn is interactable. Visibility only ever clears
 * the halo to zero alpha once the button is mostly out of view.
 */
using UnityEngine;
using UnityEngine.UI;
using ListScrollerCollections;

public class EditPanel_ListScrollerButton : ListScroller_CustomButtonBehaviour
{
    [SerializeField]
    protected float originalImageAlpha;
    [SerializeField]
    protected float invisibleImageAlpha;
    [SerializeField]
    protected Image halo;

    protected override void HandleHighlightRatioChange()
    {
        // Linear mix of the two serialized alphas: with invisible 0.1, original 0.9 and highlight
        // ratio 0.5, newAlpha = 0.1 + 0.5 × 0.8 = 0.5.
        float newAlpha = invisibleImageAlpha + CurrentButtonHighlightRatio *
            (originalImageAlpha - invisibleImageAlpha);

        //アクティブかどうか
        if (!button.Btn.interactable)
        {
            // A non-interactable button keeps whatever halo alpha it already had, so highlight
            // never lights it.
            return;
        }

        halo.color = halo.color.ChangeColor(-1, -1, -1, newAlpha);
    }

    protected override void HandleVisibilityRatioChange()
    {
        // At a ratio of 0.9 or below the halo alpha is forced to zero; above it nothing is
        // restored here, so the halo only comes back on the next highlight change.
        if (CurrentVisibilityRatio <= 0.9f)
        {
            halo.color = halo.color.ChangeColor(-1, -1, -1, 0);
        }
    }

}
