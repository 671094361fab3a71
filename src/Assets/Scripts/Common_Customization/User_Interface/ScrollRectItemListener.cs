/*
 * Hides list items that have scrolled out of a ScrollRect by treating every row as a fixed height
 * and mapping the content's vertical offset to a window of indices. Items up to hideIdxTop lie
 * above the view, items after hideIdxBot lie below it, and only the band between them is shown. On
 * each scroll change a new top index is computed, and DisableItem shows or hides only the items
 * that moved across either edge.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class ScrollRectItemListener : MonoBehaviour
{
	[SerializeField]
	protected ScrollRect targetScrollRect;

	[SerializeField]
	protected RectTransform contentHolder;

	[SerializeField]
	protected RectTransform cacheRectTransform;

	[SerializeField]
	protected List<ScrollRectItem> scrollRectItemList = new List<ScrollRectItem>();

	protected int itemShowCount;

	[SerializeField]
	protected int hideIdxTop;

	[SerializeField]
	protected int hideIdxBot;

	[SerializeField]
	protected float itemHeight = 118f;

	[SerializeField]
	protected int constraintCount = 1;

	protected int extarHeiht;

	[SerializeField]
	protected int showElasticity = 2;

	public virtual ScrollRect TargetScrollRect
	{
		get
		{
			return targetScrollRect;
		}
	}

	protected virtual void AddExtarHeiht(int val)
	{
		extarHeiht += val;
	}

	protected virtual void OnEnable()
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

	protected virtual void OnDisable()
	{
		targetScrollRect.onValueChanged.RemoveListener(HandleOnScrollValueChanged);
	}

	public virtual void Reset()
	{
		scrollRectItemList.Clear();
		UpdateIndexs();
	}

	public virtual void AddItem(ScrollRectItem item)
	{
		scrollRectItemList.Add(item);
		UpdateIndexs();
	}

	public virtual void RemoveItem(ScrollRectItem item)
	{
		scrollRectItemList.Remove(item);
		UpdateIndexs();
		EnableItems();
	}

	protected virtual void DisableItem(int _idx)
	{
		if (scrollRectItemList.Count == 0)
		{
			return;
		}
		// num is the new last hidden index, clamped between -1 (nothing hidden) and the last item;
		// num2 lies itemShowCount items further down.
		int num = Mathf.Max(-1, Mathf.Min(scrollRectItemList.Count - 1, _idx - 1));
		int num2 = Mathf.Min(scrollRectItemList.Count - 1, num + itemShowCount);
		if (hideIdxTop < num)
		{
			for (int i = hideIdxTop + 1; i <= num; i++)
			{
				scrollRectItemList[i].HideContent();
			}
		}
		else if (hideIdxTop > num)
		{
			for (int j = num + 1; j <= hideIdxTop; j++)
			{
				scrollRectItemList[j].ShowContent();
			}
		}
		hideIdxTop = num;
		if (hideIdxBot < num2)
		{
			for (int k = hideIdxBot + 1; k <= num2; k++)
			{
				scrollRectItemList[k].ShowContent();
			}
		}
		else if (hideIdxBot > num2)
		{
			for (int l = num2 + 1; l <= hideIdxBot; l++)
			{
				scrollRectItemList[l].HideContent();
			}
		}
		hideIdxBot = num2;
	}

	public virtual void EnableItems()
	{
		for (int i = hideIdxTop; i <= hideIdxBot; i++)
		{
			if (i >= 0 && i < scrollRectItemList.Count)
			{
				scrollRectItemList[i].ShowContent();
			}
		}
	}

	protected virtual int calculateIndex()
	{
		// Example: an offset of 354 with itemHeight 118 gives 3 rows; subtracting one row leaves
		// 2, and with constraintCount 1 the result is index 2.
		int num = (int)(contentHolder.anchoredPosition.y / itemHeight);
		num--;
		return num * constraintCount;
	}

	protected virtual void UpdateIndexs()
	{
		// Example: a 590-high view with itemHeight 118 gives 5 rows plus showElasticity 2, so 7
		// rows, multiplied by constraintCount items per row.
		itemShowCount = (int)(cacheRectTransform.rect.height / itemHeight + (float)showElasticity) * constraintCount;
		int num = calculateIndex();
		// This only recomputes the window. Visibility changes only in DisableItem or EnableItems,
		// so AddItem leaves a new item in whatever state it already has.
		hideIdxTop = Mathf.Max(-1, Mathf.Min(scrollRectItemList.Count - 1, num));
		hideIdxBot = Mathf.Min(scrollRectItemList.Count - 1, num + itemShowCount);
	}

	protected virtual void HandleOnScrollValueChanged(Vector2 pos)
	{
		int num = calculateIndex();
		DisableItem(num);
	}
}
