/*
 * Turns a button's world position into a visibility ratio from 0 to 1, checking topArea first and
 * then bottomArea. On each overriding area update it shows buttons with positive visibility, and
 * hides those at 0 only while hiding is on.
 */
using UnityEngine;
using ListScrollerCollections;

public class WDListScroller_CustomVisibilityArea : ListScroller_CustomAreaBehaviour
{
    [SerializeField] protected RatioSensor2D topArea;
    [SerializeField] protected RatioSensor2D bottomArea;
    protected bool isBtnGOHiding = false;

    /// <summary>
    ///  by y postion of WorldSpace to determine how visible the position is in the mask/screen area, corresponding to the scrollView direction
    /// </summary>
    /// <param name="_yPos"></param>
    /// <returns></returns>
	public float RetrieveVisibilityRatioByHeight(float _yPos)
	{
		
        float CurrStateRatio = 1.0f;
        
        // The top area decides first. A ratio above 1 gives 0, and a ratio from 0 to 1 gives its
        // inverse, so 0.25 gives 0.75. Only a negative ratio falls through to the bottom area.
        CurrStateRatio = topArea.RetrieveHeightWorldDistanceRatio(_yPos);
		
		if(CurrStateRatio > 1.0f)
		{
			CurrStateRatio = 0.0f;
            return CurrStateRatio;
        }
        else if(CurrStateRatio >= 0.0f)
		{
			CurrStateRatio = 1.0f - CurrStateRatio;
            return CurrStateRatio;
        }
		
		// The bottom ratio is used as it is but capped at 1, so 0.4 gives 0.4 and 1.5 gives 1. A
		// negative ratio in both areas yields 0.
		CurrStateRatio = bottomArea.RetrieveHeightWorldDistanceRatio(_yPos);
		
		if(CurrStateRatio > 1.0f)
		{
			CurrStateRatio = 1.0f;
            return CurrStateRatio;
        }
        else if(CurrStateRatio >= 0.0f)
		{
            return CurrStateRatio;
        }

        CurrStateRatio = 0.0f;
        return CurrStateRatio;
    }

	/// <summary>
	/// Same mapping as the height version, applied to x and still using topArea then bottomArea.
	/// </summary>
	public float RetrieveVisibilityRatioByWidth(float _xPos)
	{
		
        float CurrStateRatio = 1.0f;
        
        CurrStateRatio = topArea.RetrieveWidthWorldDistanceRatio(_xPos);
		
		if(CurrStateRatio > 1.0f)
		{
			CurrStateRatio = 0.0f;
            return CurrStateRatio;
        }
        else if(CurrStateRatio >= 0.0f)
		{
			CurrStateRatio = 1.0f - CurrStateRatio;
            return CurrStateRatio;
        }
		
		CurrStateRatio = bottomArea.RetrieveWidthWorldDistanceRatio(_xPos);
		
		if(CurrStateRatio > 1.0f)
		{
			CurrStateRatio = 1.0f;
            return CurrStateRatio;
        }
        else if(CurrStateRatio >= 0.0f)
		{
            return CurrStateRatio;
        }

        CurrStateRatio = 0.0f;
        return CurrStateRatio;
    }
    protected override void NonOverridingAreaUpdate()
    {
        
    }
    
    protected override void OverridingAreaUpdate()
    {
        foreach (ListScroller_Button btn in Buttons)
        {
            float visibility;
            if (listScroller.IsVerticalScroll)
            {
                visibility = RetrieveVisibilityRatioByHeight(btn.transform.position.y);
            }
            else
            {
                visibility = RetrieveVisibilityRatioByWidth(btn.transform.position.x);
            }

            // Zero visibility deactivates a button only while hiding is on, but positive
            // visibility always reactivates it. So turning hiding off leaves hidden buttons off
            // until they come back into view.
            if (visibility <= 0f)
            {
                if (isBtnGOHiding)
                {
                    btn.gameObject.SetActive(false);
                }
            }
            else if (visibility > 0.0f)
            {
                btn.gameObject.SetActive(true);
            }
        }
    }

    public void StartBtnGOHiding()
    {
        isBtnGOHiding = true;
    }

    public void StopBtnGOHiding()
    {
        isBtnGOHiding = false;
    }
}
