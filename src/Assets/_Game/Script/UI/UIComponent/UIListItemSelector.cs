/*
 * Cycles through a list of strings with previous and next buttons, showing the chosen item in a
 * Text and raising OnSelectItem with the new index. The index is -1 when nothing is selected, and
 * every call to Select sets the index and text and fires the callback, even for out-of-range
 * input. Button listeners are added on enable and removed on disable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[AddComponentMenu("UI/List Item Selector", 105)]
[RequireComponent (typeof (RectTransform))]
public class UIListItemSelector : MonoBehaviour {

	public Action<int> OnSelectItem;

	[SerializeField]
	int selected = -1;
	[SerializeField]
	List<string> items;

	[SerializeField]
	Text selectedText;
	[SerializeField]
	Button prevButton;
	[SerializeField]
	Button nextButton;

	/// <summary>
	/// Re-checks the serialized index against the current list; an out-of-range value clears the
	/// selection here without firing OnSelectItem.
	/// </summary>
	void OnEnable(){
		if(selected > -1 && selected < Items.Count)
		{
			selectedText.text = Items[selected];
		}else{
			selected = -1;
			selectedText.text = string.Empty;
		}
		prevButton.onClick.AddListener(SelectPrev);
		nextButton.onClick.AddListener(SelectNext);
	}
	void OnDisable(){
		prevButton.onClick.RemoveListener(SelectPrev);
		nextButton.onClick.RemoveListener(SelectNext);
	}

	public int Selected{
		get{
			return selected;
		}
	}

	public List<string> Items{
		get{
			if(items == null){
				items = new List<string>();
			}
			return items;
		}
	}

	public string GetItem(int itemIdx){
		if (itemIdx > -1 && itemIdx < Items.Count)
		{
			return Items[itemIdx];
		}
		else
		{
			return string.Empty;
		}
	}

	public void Select(int toSelect){
		if(toSelect > -1 && toSelect < Items.Count){
			selected = toSelect;
			selectedText.text = Items[selected];
			if (OnSelectItem != null){
				OnSelectItem(selected);
			}
		}else{
			selected = -1;
			selectedText.text = string.Empty;
			if (OnSelectItem != null){
				OnSelectItem(selected);
			}
		}
	}
	/// <summary>
	/// A string not in the list gives IndexOf -1, which clears the selection.
	/// </summary>
	public void Select(string toSelect){
		Select(items.IndexOf(toSelect));
	}

	/// <summary>
	/// Replaces the list but keeps the current index and text; call Select afterwards to refresh
	/// them.
	/// </summary>
	public void SetItems(params string[] _items){
		items = new List<string>(_items);
	}

	public void SelectPrev(){
		if(Items.Count == 0){
			this.Select(-1);
		}else{
			// Wraps around: from 0 or from -1 this gives the last index, for example 2 with three
			// items.
			int toSelect = this.Selected - 1;
			if(toSelect < 0){
				toSelect = Items.Count - 1;
			}
			this.Select(toSelect);
		}
	}

	public void SelectNext(){
		if(Items.Count == 0){
			this.Select(-1);
		}else{
			// From -1 this gives 0, and from the last index it wraps back to 0.
			int toSelect = this.Selected + 1;
			if(toSelect >= Items.Count){
				toSelect = 0;
			}
			this.Select(toSelect);
		}
	}
	
}
