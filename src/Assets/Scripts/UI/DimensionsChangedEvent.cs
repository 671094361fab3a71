using UnityEngine;
using System;

/// <summary>
/// Component that raises an event when its RectTransform's dimensions change
/// </summary>
public class DimensionsChangedEvent : MonoBehaviour
{
	public event Action RectTransformDimensionsChanged;

	private RectTransform rectTransform;

	/// <summary>
	/// Gets our RectTransform component
	/// </summary>
	public RectTransform RectTransform
	{
		get
		{
			if (rectTransform == null)
			{
				rectTransform = (RectTransform)transform;
			}
			return rectTransform;
		}
	}

	/// <summary>
	/// Called by the engine when the RectTransform's dimensions change
	/// </summary>
	protected virtual void OnRectTransformDimensionsChange()
	{
		if (RectTransformDimensionsChanged != null)
		{
			RectTransformDimensionsChanged();
		}
	}
}
