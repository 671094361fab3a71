/*
 * Represents one scroll list entry whose content object a listener shows or hides; the content
 * falls back to the item's own GameObject when unassigned, and CacheTransform caches its
 * RectTransform on first use.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollRectItem : MonoBehaviour
{ 
	[SerializeField]
	private GameObject contentHolder;

	[SerializeField]
	protected RectTransform cacheTransform;

	public virtual RectTransform CacheTransform
	{
		get
		{
			if (cacheTransform == null)
			{
				cacheTransform = (RectTransform)transform;
			}
			return cacheTransform;
		}
	}

	private void OnEnable()
	{
		if (contentHolder == null)
		{
			contentHolder = gameObject;
		}
	}

	public void ShowContent()
	{
		contentHolder.SetActive(true);
	}

	public void HideContent()
	{
		contentHolder.SetActive(false);
	}
}
