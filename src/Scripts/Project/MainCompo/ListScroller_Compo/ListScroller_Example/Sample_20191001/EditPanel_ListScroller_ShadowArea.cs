/*
 * Darkens buttons toward shadowColor as they move into the top or bottom edge region of the list.
 * AdditionalSet first records originalColor from the first image of the container's template
 * button. Each overriding update then turns every button's y position into a 0–1 ratio through two
 * RatioSensor2D areas. That ratio blends originalColor with shadowColor via
 * ColorCollection.RatioColor, and only the r, g and b of the result are written to the button's
 * images. AdditionalSet must have run before the first update, otherwise originalColor is still
 * its default.
 */
using UnityEngine;
using Twitchy.Math;
using UnityEngine.UI;
using ListScrollerCollections;


public class EditPanel_ListScroller_ShadowArea : ListScroller_CustomAreaBehaviour
{
    #region ----------Fields----------
        
    /// <summary>
    /// Sensor checked first; its ratio is inverted, so moving deeper into this area lowers the
    /// result.
    /// </summary>
    [SerializeField]
    protected RatioSensor2D topArea;
    /// <summary>
    /// Consulted only when the top sensor gives a negative ratio, meaning the position is outside
    /// the top area.
    /// </summary>
    [SerializeField]
    protected RatioSensor2D bottomArea;
    #endregion

    #region ----------Properties----------
    /// <summary>
    /// Captured in AdditionalSet rather than serialized, so it always matches the template button's
    /// first image.
    /// </summary>
    protected Color originalColor;
    [SerializeField]
    protected Color shadowColor;

    #endregion

    #region ----------Methods----------

    /// <summary>
    /// Top area wins: above 1 returns 0, and 0..1 returns 1 − ratio (0.25 gives 0.75). Otherwise
    /// the bottom area is checked: above 1 returns 1, and 0..1 returns it unchanged (0.4 gives
    /// 0.4). A position negative for both sensors returns 0.
    /// </summary>
    public float RetrieveVisibilityRatioByHeight(float _yPos)
    {
        float result = 1;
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
            var visibilityRatio = RetrieveVisibilityRatioByHeight(button.transform.position.y);

            if (visibilityRatio < 0)
                visibilityRatio = 0;
            else if (visibilityRatio > 1)
                visibilityRatio = 1;
                
            // The ratio has already been clamped to 0..1 before it is handed to RatioColor.
            var resultColor = ColorCollection.RatioColor(originalColor, shadowColor, visibilityRatio);
                
            // Only r, g and b come from the blend; the alpha argument is not passed here.
            button.ImgsColor = button.ImgsColor.ChangeColor(resultColor.r, resultColor.g, resultColor.b);
        }
    }

    protected override void AdditionalSet()
    {
        // Reads Imgs[0], so the template button must have at least one image when the area is set.
        originalColor = Controller.ButtonContainer.TemplateButton.Imgs[0].color;
    }
    #endregion 
}
