/*
 * Replaces the fixed row-height arithmetic with geometry. Each scroll change reloads the items:
 * every item's rect is converted into the listener's local space and tested against the listener's
 * own rect, and only overlapping items are shown. hideIdxTop and hideIdxBot then hold the first
 * and last visible index. Adding an item only extends hideIdxBot, and DisableItem does nothing
 * beyond its empty check.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class ScrollRectItemListenerAdv : ScrollRectItemListener
{
	protected override void OnEnable()
	{
		if (targetScrollRect == null)
		{
			targetScrollRect = gameObject.GetComponent<ScrollRect>();
		}
		if (contentHolder == null)
		{
			contentHolder = targetScrollRect.content;
		}
		if (cacheRectTransform == null)
		{
			cacheRectTransform = (RectTransform)transform;
		}
		targetScrollRect.onValueChanged.AddListener(HandleOnScrollValueChanged);
	}

	protected override void OnDisable()
	{
		targetScrollRect.onValueChanged.RemoveListener(HandleOnScrollValueChanged);
	}

	public override void Reset()
	{
		scrollRectItemList.Clear();
		hideIdxTop = 0;
		hideIdxBot = 0;
	}

	public override void AddItem(ScrollRectItem item)
	{
		scrollRectItemList.Add(item);
		hideIdxBot = scrollRectItemList.Count;
	}

	public void ReloadItems()
	{
		UpdateIndexs();
		EnableItems();
	}

	public override void RemoveItem(ScrollRectItem item)
	{
		scrollRectItemList.Remove(item);
		ReloadItems();
	}

	protected override void DisableItem(int _idx)
	{
		if (scrollRectItemList.Count == 0)
		{
			return;
		}
	}

	public override void EnableItems()
	{
		// Because the top starts at the item count and the bottom at 0, a pass where no item
		// overlaps leaves the top past the last index and the bottom at 0.
		int count = scrollRectItemList.Count;
		int num3 = 0;
		Rect rect = cacheRectTransform.rect;
		for (int i = 0; i < scrollRectItemList.Count; i++)
		{
			if (rect.Overlaps(GetItemRectInView(scrollRectItemList[i].CacheTransform)))
			{
				count = Mathf.Min(count, i);
				num3 = Mathf.Max(num3, i);
				scrollRectItemList[i].ShowContent();
			}
			else
			{
				scrollRectItemList[i].HideContent();
			}
		}
		hideIdxTop = count;
		hideIdxBot = num3;
	}

	private Rect GetItemRectInView(RectTransform item)
	{
		Vector3[] corners = new Vector3[4];
		// World corners 0 and 2 are bottom-left and top-right. After conversion, Min and Abs keep
		// the width and height non-negative even when a scale flips an axis.
		item.GetWorldCorners(corners);
		Vector3 a = cacheRectTransform.InverseTransformPoint(corners[0]);
		Vector3 b = cacheRectTransform.InverseTransformPoint(corners[2]);
		return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
	}

	protected override void UpdateIndexs()
	{
		hideIdxTop = Mathf.Max(0, hideIdxTop - showElasticity);
		hideIdxBot = Mathf.Min(scrollRectItemList.Count, hideIdxBot + showElasticity);
	}

	protected override void HandleOnScrollValueChanged(Vector2 pos)
	{
		ReloadItems();
	}
}
