using UnityEngine;
using System;

/// <summary>
/// Component that links another's RectTransform with this object's LayoutElement
/// </summary>
public class LayoutDimensionLinker : MonoBehaviour
{
	public Action OnLayoutChanged;

	[SerializeField] private DimensionsChangedEvent dimensionsChangedEvent;	//Event to refer
	[SerializeField] private UnityEngine.UI.LayoutElement targetLayout;				//Layout element we're going to change
	[SerializeField] private RectTransform targetTransform;							//Transform taht we're going to change
	[SerializeField] private RectTransform refTransform;							//Transform that the other objects are linked to
	[SerializeField] private Vector2 paddingSize;									//Extra size
	[SerializeField] private bool setLayout = true;									//Whether we're going to set the LayoutElement too
	[SerializeField] private bool linkWidth;										//Whether we're going to set Layout Element's width
	[SerializeField] private bool linkHeight = true;								//Whether we're going to set Layout Element's height
	[SerializeField] private bool linkPos;						//Whether we're going to copy the anchored position

	/// <summary>
	/// Gets our RectTransform component
	/// </summary>
	public virtual RectTransform RectTransform
	{
		get
		{
			// Falls back to this object's transform, which must then be a RectTransform for the
			// cast.
			if (targetTransform == null)
			{
				targetTransform = (RectTransform)transform;
			}
			return targetTransform;
		}
	}

	/// <summary>
	/// Callback setup to the event
	/// </summary>
	protected virtual void OnEnable()
	{
		// Subscribing on enable and unsubscribing on disable keeps one handler per enable;
		// dimensionsChangedEvent must be assigned.
		dimensionsChangedEvent.RectTransformDimensionsChanged += OnRectTransformDimensionsChanged;
	}

	/// <summary>
	/// Remove callback from the event
	/// </summary>
	protected virtual void OnDisable()
	{
		dimensionsChangedEvent.RectTransformDimensionsChanged -= OnRectTransformDimensionsChanged;
	}

	/// <summary>
	/// Adjust our layout element when the size is changed
	/// </summary>
	protected virtual void OnRectTransformDimensionsChanged()
    {
        if (setLayout)
        {
			if (linkHeight)
			{
				// Example: a source height of 100 and padding of 20 give a min and preferred
				// height of 120.
				targetLayout.minHeight = dimensionsChangedEvent.RectTransform.sizeDelta.y + paddingSize.y;
                targetLayout.preferredHeight = targetLayout.minHeight;
            }
			if(linkWidth)
            {
				targetLayout.minWidth = dimensionsChangedEvent.RectTransform.sizeDelta.x + paddingSize.x;
                targetLayout.preferredWidth = targetLayout.minWidth;
            }
        }

        // Axes that are not linked keep their current size.
        Vector2 sizeDelta = RectTransform.sizeDelta;

		if (linkHeight)
		{
			sizeDelta.y = dimensionsChangedEvent.RectTransform.sizeDelta.y + paddingSize.y;
		}
		if (linkWidth)
        {
			sizeDelta.x = dimensionsChangedEvent.RectTransform.sizeDelta.x + paddingSize.x;
        }
		// This object's own size gets the same value as the layout, padding included.
		RectTransform.sizeDelta = sizeDelta;

		if (linkPos)
        {
			RectTransform.anchoredPosition = dimensionsChangedEvent.RectTransform.anchoredPosition;
		}
		// Listeners run last, after size and position are applied.
		if (OnLayoutChanged != null)
		{
			OnLayoutChanged();
		}
	}
}
