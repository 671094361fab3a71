/*
 * Runs a grid of part cells for focusing, equipping, modifying and sorting parts. It passes user
 * actions out through its public callbacks and does not act on them itself. Callers fill it with
 * SetData, then report state back through FocusedPart and EquippedPart. lastSelect and usedIdx
 * hold the focused and equipped cell indexes, with -1 meaning none, and together they decide each
 * cell's highlight.
 */
using System;
using System.Collections.Generic;
using Twitchy;
using Twitchy.Localization;
using Twitchy.UI;
using UnityEngine;
using UnityEngine.UI;

public class PartsSelectPanel : UIPanelView
{
	public Action onClickHints;

	public Action onPartModify;

	public Action<bool> onPartEquip;

	public Action onPartUnequip;

	public Action<int> onTypeArrowClicked;

	public Action<int> onPartFocus;

	public Action<int> onPartHeld;

	public Action<int> onClickSort;

	[SerializeField]
	private ItemCellSetter partCellSetter;

	[SerializeField]
	private RectTransform typeDisplayArea;

	[SerializeField]
	private PartsDetailsBox partsDetailsBox;

	[SerializeField]
	private ScrollRectItemListener scrollRectItemListener;

	[SerializeField]
	private RectTransform inUseRectTrans;

	[SerializeField]
	private GridLayoutGroup gridLayoutGroup;

	private int lastSelect = -1;

	private int usedIdx = -1;

	private bool hintShown;

	private bool equipMode = true;

	/// <summary>
	/// A copy of the ids given to SetData, so later changes to the caller's list do not affect
	/// GetPartCell lookups.
	/// </summary>
	private List<string> partInvsIDs;

	private bool isInUes;

	public RectTransform TypeDisplayArea => typeDisplayArea;

	/// <summary>
	/// itemSetter fills each cell and returns its PartsData, which is stored on the cell for
	/// SortItems to read. setEndCallback runs when partCellSetter finishes. Both indexes are reset,
	/// so no cell counts as focused or equipped until FocusedPart or EquippedPart is called.
	/// </summary>
	public void SetData(List<string> _partInvIds, Func<int, PartSelectCell, PartsData> itemSetter, Action setEndCallback)
	{
		scrollRectItemListener.Reset();
		partInvsIDs = new List<string>(_partInvIds);
		lastSelect = -1;
		usedIdx = -1;
		partCellSetter.SetItems(partInvsIDs.Count, delegate(int idx, ItemCell item)
		{
			PartSelectCell partSelectCell = (PartSelectCell)item;
			PartsData partsData = itemSetter(idx, partSelectCell);
			partSelectCell.PartsData = partsData;
			partSelectCell.SetupButtonListener(idx, HandleOnPartPicked, HandleOnPartDoubleClick, HandleOnPartHeld);
			return true;
		}, delegate
		{
			setEndCallback();
		});
	}

	public void SetOrderReversed(bool isPartOrderReversed)
	{
		base.internalButtonAry[3][0].TwitchyChangerAry[0].CurrentStateIndex = (isPartOrderReversed ? 0 : 1);
	}

	/// <summary>
	/// Sorts indices rather than cells, then moves each cell to its new sibling slot while the grid
	/// layout is off, and re-registers it with the scroll listener. Example: if ComparePartData
	/// orders cells 0, 1 and 2 as 2, 0, 1, cell 2 becomes the first child. With reverse on, the
	/// order is 1, 0, 2.
	/// </summary>
	public void SortItems(string _sortType, bool _isPartsOrderReverse)
	{
		SetOrderReversed(_isPartsOrderReverse);
		List<int> list = new List<int>();
		List<PartsData> playerPartDataList = new List<PartsData>();
		for (int i = 0; i < partCellSetter.ItemList.Count; i++)
		{
			PartSelectCell partSelectCell = (PartSelectCell)partCellSetter.ItemList[i];
			list.Add(i);
			playerPartDataList.Add(partSelectCell.PartsData);
		}
		scrollRectItemListener.Reset();
		gridLayoutGroup.enabled = false;
		list.Sort((int x, int y) => PartsDataManager.ComparePartData(playerPartDataList[x], playerPartDataList[y], _sortType));
		if (_isPartsOrderReverse)
		{
			list.Reverse();
		}
		for (int j = 0; j < list.Count; j++)
		{
			ItemCell item = partCellSetter.GetItem(list[j]);
			item.rectTransform.SetSiblingIndex(j);
			ScrollRectItem component = item.GetComponent<ScrollRectItem>();
			component.HideContent();
			scrollRectItemListener.AddItem(component);
		}
		scrollRectItemListener.EnableItems();
		gridLayoutGroup.enabled = true;
	}

	/// <summary>
	/// The equip button follows the caller's equipable flag; the modify button needs some part in
	/// focus. On a focus change the old cell loses its focus but keeps its equipped mark if it
	/// holds the equipped part. The in-use strip then shows whether the focused part is the
	/// equipped one.
	/// </summary>
	public void FocusedPart(int idx, bool equipable)
	{
		base.internalButtonAry[0].Btn.interactable = equipable;
		base.internalButtonAry[1].Btn.interactable = idx != -1;
		if (idx != lastSelect)
		{
			if (lastSelect != -1)
			{
				((PartSelectCell)partCellSetter.GetItem(lastSelect))?.SetHighligh(lastSelect == usedIdx);
			}
			if (idx != -1)
			{
				((PartSelectCell)partCellSetter.GetItem(idx))?.SetHighligh(idx == usedIdx, isFocus: true);
			}
			lastSelect = idx;
			SetInUse(lastSelect == usedIdx);
		}
	}

	public void EquippedPart(int idx)
	{
		// The newly equipped cell is also drawn focused, and its own in-use mark is cleared. The
		// panel strip is then shown, even when idx is -1.
		if (idx != usedIdx)
		{
			if (usedIdx != -1)
			{
				((PartSelectCell)partCellSetter.GetItem(usedIdx))?.SetHighligh(isCurrent: false);
			}
			if (idx != -1)
			{
				PartSelectCell partSelectCell = (PartSelectCell)partCellSetter.GetItem(idx);
				partSelectCell?.SetHighligh(isCurrent: true, isFocus: true);
				partSelectCell?.SetInUse(isInUse: false);
			}
			usedIdx = idx;
			SetInUse(_inUse: true);
		}
	}

	public void SetPartDetail(string partName, PartsData newPartsData, PartsData equippedPartData)
	{
		// A null newPartsData hides the box. Otherwise the title is the localized partsId, and
		// equippedPartData is passed in as given, even when null.
		if (newPartsData != null)
		{
			partsDetailsBox.gameObject.SetActive(value: true);
			if (equippedPartData != null)
			{
				partsDetailsBox.SetData(TwitchyDynamicLocalizer.Get(newPartsData.partsId), newPartsData, equippedPartData);
			}
			else
			{
				partsDetailsBox.SetData(TwitchyDynamicLocalizer.Get(newPartsData.partsId), newPartsData, null);
			}
		}
		else
		{
			partsDetailsBox.gameObject.SetActive(value: false);
		}
	}

	public void SetHintsBoxVisible(string msg = null)
	{
		SetHintsBoxVisible(!hintShown, msg);
	}

	/// <summary>
	/// Only a change of state starts the animation: state 1 shows the box and state 2 hides it.
	/// While it plays, button 0 is disabled and button 1 is hidden. Afterwards button 0 is usable
	/// only when the box is shown, and button 1 is visible only when it is hidden.
	/// </summary>
	public void SetHintsBoxVisible(bool isVisible, string msg = null)
	{
		if (hintShown != isVisible)
		{
			hintShown = isVisible;
			int requestedStateIndex = ((!isVisible) ? 2 : 1);
			ButtonList[0].interactable = false;
			ButtonList[1].gameObject.SetActive(value: false);
			Interfaces[0].anims[0].AcceptSetRequestedStateIndex(requestedStateIndex, delegate
			{
				ButtonList[0].interactable = isVisible;
				ButtonList[1].gameObject.SetActive(!isVisible);
			});
		}
		if (!string.IsNullOrEmpty(msg))
		{
			Interfaces[0].txts[0].text = msg;
		}
	}

	public void SetEquipMode(bool equip)
	{
		equipMode = equip;
		Interfaces[1].txts[0].text = (equip ? TwitchyDynamicLocalizer.Get("EQUIP") : TwitchyDynamicLocalizer.Get("UNEQUIP"));
	}

	public PartSelectCell GetPartCell(string id)
	{
		int index = partInvsIDs.IndexOf(id);
		return (PartSelectCell)partCellSetter.GetItem(index);
	}

	public void EnableArrow(bool isEnable)
	{
		foreach (TwitchyButton item in base.internalButtonAry[2].Btns)
		{
			item.Btn.interactable = isEnable;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		FlurryTopManager.LogEnterPage("Edit", "Part Select");
	}

	protected override void SetInternalBtns()
	{
		base.internalButtonAry[0].onClick = HandelOnClickEquip;
		base.internalButtonAry[1].onClick = HandelOnClickModify;
		// += takes the delegate values at this moment, so onTypeArrowClicked and onClickSort must
		// be assigned before this runs. A later reassignment is not seen.
		base.internalButtonAry[2].onSubBtnClicked += onTypeArrowClicked;
		base.internalButtonAry[3].onSubBtnClicked += onClickSort;
	}

	protected override void OnClickButton(int idx)
	{
		onClickHints();
		base.OnClickButton(idx);
	}

	private void HandelOnClickEquip(GameObject go)
	{
		onPartEquip(equipMode);
	}

	private void HandelOnClickModify(GameObject go)
	{
		AudioManager.PlaySFX(AudioManager.SFXEnum.GeneralBtnClick);
		onPartModify();
	}

	private void HandleOnPartPicked(int idx, ItemCell cell)
	{
		if (onPartFocus != null)
		{
			onPartFocus(idx);
		}
	}

	private void HandleOnPartDoubleClick(int idx, ItemCell cell)
	{
		if (onPartFocus != null)
		{
			onPartFocus(idx);
			// Equips only when the cell does not report IsUnable. Without onPartFocus, nothing
			// happens at all.
			if (!((PartSelectCell)cell).IsUnable())
			{
				onPartEquip(equipMode);
			}
		}
	}

	private void HandleOnPartHeld(int idx, ItemCell cell)
	{
		if (onPartFocus != null)
		{
			onPartFocus(idx);
			onPartModify();
		}
	}

	/// <summary>
	/// Cancels any running tween, then animates the width from 0 to 168 or from 168 to 0 over 0.3
	/// seconds. The start width is fixed, so a tween that interrupts another jumps to that start
	/// width.
	/// </summary>
	public void SetInUse(bool _inUse)
	{
		if (isInUes == _inUse)
		{
			return;
		}
		isInUes = _inUse;
		TweenBridge.cancel(inUseRectTrans.gameObject);
		if (_inUse)
		{
			TweenBridge.value(inUseRectTrans.gameObject, delegate(float f)
			{
				inUseRectTrans.sizeDelta = new Vector3(168f * f, inUseRectTrans.sizeDelta.y);
			}, 0f, 1f, 0.3f);
		}
		else
		{
			TweenBridge.value(inUseRectTrans.gameObject, delegate(float f)
			{
				inUseRectTrans.sizeDelta = new Vector3(168f - 168f * f, inUseRectTrans.sizeDelta.y);
			}, 0f, 1f, 0.3f);
		}
	}
}
