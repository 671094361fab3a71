/*
 * Sets one alpha on every image in a serialized list, linearly from invisibleImageAplha to
 * originalImageAplha by the button's current highlight ratio. Unlike the halo variant it does not
 * check interactability, and visibility changes are left unhandled.
 */
using System.Collections.Generic;
using UnityEngine;
using Twitchy.Math;


using UnityEngine.UI;
using ListScrollerCollections;



public class ListScroller_Example_CustomImage_1 : ListScroller_CustomButtonBehaviour
{
    [SerializeField]
    protected float originalImageAplha;
    [SerializeField]
    protected float invisibleImageAplha;
    [SerializeField]
    protected List<Image> images = new List<Image>();

    protected override void AdditionalSet()
    {
    }

    protected override void HandleHighlightRatioChange()
    {
        // Ratio 0 gives invisibleImageAplha and ratio 1 gives originalImageAplha; 0.25 with values
        // 0 and 1 gives 0.25.
        float newAlpha = invisibleImageAplha + CurrentButtonHighlightRatio *
            (originalImageAplha - invisibleImageAplha);

        // An empty list makes this a no-op; every image gets the same alpha.
        foreach (var item in images)
        {
            item.color = item.color.ChangeColor(-1, -1, -1, newAlpha);
        }
    }

    protected override void HandleVisibilityRatioChange()
    {
    }

}
