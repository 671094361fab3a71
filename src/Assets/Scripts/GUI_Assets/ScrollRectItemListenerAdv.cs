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
		int count = scrollRectItemList.Count;
		int num3 = 0;
		Rect rect = new Rect();
		rect.center = Vector2.zero;
		rect.size = cacheRectTransform.sizeDelta;
		for (int i = 0; i < scrollRectItemList.Count; i++)
		{
			if (rect.Overlaps(scrollRectItemList[i].CacheTransform.rect))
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
