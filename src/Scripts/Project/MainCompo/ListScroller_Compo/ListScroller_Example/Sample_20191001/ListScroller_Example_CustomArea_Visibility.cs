/*
 * Computes a 0–1 visibility ratio for a world y position from a top and a bottom RatioSensor2D.
 * Inside the top area the ratio falls as the position goes deeper, inside the bottom area it
 * follows the bottom sensor's ratio, and beyond either sensor's range it saturates at 0 (top) or 1
 * (bottom). OverridingAreaUpdate runs this per button and clamps the value to 0..1.
 */
using UnityEngine;
using Twitchy.Math;


using UnityEngine.UI;
using ListScrollerCollections;

public class ListScroller_Example_CustomArea_Visibility : ListScroller_CustomAreaBehaviour
{
    #region ----------Fields----------
        
    [SerializeField]
    protected RatioSensor2D topArea;
    [SerializeField]
    protected RatioSensor2D bottomArea;
    [SerializeField]
    protected float maxAplha;
    [SerializeField]
    protected float minAplha;
    #endregion

    #region ----------Methods----------

    /// <summary>
    /// Example: top ratio 1.3 returns 0 without checking the bottom. Top 0.2 returns 0.8. Top −0.5
    /// with bottom 1.7 returns 1. Both negative returns 0.
    /// </summary>
    public float RetrieveVisibilityRatioByHeight(float _yPos)
    {
        float result = 1;
        // The initial 1 is always overwritten here, so the top sensor's answer decides the first
        // branch.
        result = topArea.RetrieveHeightWorldDistanceRatio(_yPos);

        if (result > 1)
        {
            result = 0;
            return result;
        }
        else if (result >= 0)
        {
            result = 1 - result;
            return result;
        }
        // Reached only when the top sensor reported a negative ratio.
        result = bottomArea.RetrieveHeightWorldDistanceRatio(_yPos);

        if (result > 1)
        {
            result = 1;
            return result;
        }
        else if (result >= 0)
        {
            return result;
        }
        result = 0;
        return result;
    }

    protected override void NonOverridingAreaUpdate()
    {
    }

        

    protected override void OverridingAreaUpdate()
    {
        foreach (var button in Buttons)
        {
            // Uses world y only, so the sensors must measure in the same world space as the
            // buttons.
            var visibilityRatio = RetrieveVisibilityRatioByHeight(button.transform.position.y);

            if (visibilityRatio < 0)
                visibilityRatio = 0;
            else if (visibilityRatio > 1)
                visibilityRatio = 1;
        }
    }
    #endregion 
}
