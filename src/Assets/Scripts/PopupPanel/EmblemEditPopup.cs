/*
 * Edits a team emblem made of frame, pattern and core sprites, each with a color, plus a short
 * logogram, and previews every change live on the emblem setup panel. A tab group selects what is
 * edited: tabs 0 to 2 fill the scrolling item list with that part's sprite names and seed the
 * color picker with its current color, and tab 3 focuses the text field. Item picks and color
 * picks go to whichever part tab is current. ConfirmEdit compares the result with the emblem read
 * in setPopupData and passes it on only if it changed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using Twitchy;
using Twitchy.Localization;
using UnityEngine.Events;

public class EmblemEditPopup : ConfirmPopup
{
	[SerializeField] private EnhancedToggleGroup toggleGroup;
	[SerializeField] private ItemCellSetter itemCellSetter;
	[SerializeField] private TwitchyColorPicker colorPicker;
	[SerializeField] private TeamEmblemSetupPanel teamEmblemSetupPanel;
	[SerializeField] private ScrollRectItemListener scrollRectItemListener;
	[SerializeField] private UIAnimationBox itemAnimationBox;
	[SerializeField] private UIAnimationBox colorPickerAnimationBox;
	[SerializeField] private InputField emblemTextInput;
	[SerializeField] private GameObject emblemTextDesc;
	[SerializeField] private Toggle colorToggle;

	/// <summary>
	/// The emblem as received, using the data's own key names; ResetEmblem and ConfirmEdit read it,
	/// so setPopupData must first have been given an EMBLEM entry.
	/// </summary>
	private Dictionary<string, object> originalData;
	private int currentTabIdx;
	/// <summary>
	/// The tab to return to when text editing ends, since the text tab has no list of its own.
	/// </summary>
	private int lastTabIdx;
	private List<string> currentItemList;
	private bool playingAnimation = false;
	/// <summary>
	/// True while the item list, not the color picker, is shown; SwitchPanel compares it with the
	/// toggle state.
	/// </summary>
	private bool selectingItem = true;
	private string logogram = string.Empty;
	public Action<Dictionary<string, object>> onConfirmEdit;

	#region Override Functions
	public override void setPopupData (Dictionary<string, object> _originalData) {
		if(_originalData.ContainsKey("EMBLEM"))
		{
			teamEmblemSetupPanel.Init();
			originalData = (Dictionary<string, object>)_originalData["EMBLEM"];
			teamEmblemSetupPanel.SetFrame(EmblemManager.GetSprite((string)originalData["frame"]));
			teamEmblemSetupPanel.SetPattern(EmblemManager.GetSprite((string)originalData["pattren"]));
			teamEmblemSetupPanel.SetCore(EmblemManager.GetSprite((string)originalData["core"]));
			teamEmblemSetupPanel.FrameColor = Util.IntToColor(Convert.ToInt32(originalData["frame_color"]));
			teamEmblemSetupPanel.PatternColor = Util.IntToColor(Convert.ToInt32(originalData["pattren_color"]));
			teamEmblemSetupPanel.CoreColor = Util.IntToColor(Convert.ToInt32(originalData["core_color"]));
			this.logogram = (string)originalData["logogram"];
			teamEmblemSetupPanel.SetChars(logogram);
		}
		emblemTextDesc.SetActive(false);
		teamEmblemSetupPanel.Init();
		toggleGroup.TurnOnToggle(currentTabIdx);
		// HandleOnClickTab is also called directly so the list and the picker are filled for the
		// current tab.
		HandleOnClickTab(currentTabIdx);
	}

	public void SetData(string[] itemList){
		if (currentItemList == null) {
			currentItemList = new List<string>();
		} else {
			currentItemList.Clear();
		}
		currentItemList.AddRange(itemList);
		// The listener is reset before the new cells register with it in the callback below.
		scrollRectItemListener.Reset();
		Material mat = null;
		// Pattern sprites (tab 1) are drawn with a UI/Unlit/Text material; the other tabs leave
		// the default material.
		if (currentTabIdx == 1) {
            mat = new Material(Shader.Find("UI/Unlit/Text"));
        }
		this.itemCellSetter.SetItems(itemList.Length, delegate(int idx, ItemCell item) {
			OptionCell option = (OptionCell)item;
			option.icon = EmblemManager.GetSprite(itemList[idx]);
			option.IconImage.material = mat;
			ScrollRectItem component = item.GetComponent<ScrollRectItem>();
			component.HideContent();
			scrollRectItemListener.AddItem(component);
			// Each cell reports its index, which HandleOnOptionPicked looks up in currentItemList.
			option.SetupButtonListener(idx, HandleOnOptionPicked);
			return true;
		}, delegate {
			scrollRectItemListener.EnableItems();
		});
	}

	protected override void OnEnable () {
		colorPicker.OnColorPicked += HandleOnColorPicked;
		toggleGroup.onToggleOn += HandleOnClickTab;
		this.emblemTextInput.onValidateInput += HandleOnValidateInput;
        this.emblemTextInput.onValueChange.AddListener(HandleOnValueChange);
        this.emblemTextInput.onEndEdit.AddListener(HandleOnEndEditEmblemText);
		this.colorToggle.onValueChanged.AddListener(SwitchPanel);
    }

    protected override void OnDisable () {
        colorPicker.OnColorPicked -= HandleOnColorPicked;
		toggleGroup.onToggleOn -= HandleOnClickTab;
		this.emblemTextInput.onValidateInput -= HandleOnValidateInput;
        this.emblemTextInput.onValueChange.RemoveListener(HandleOnValueChange);
        this.emblemTextInput.onEndEdit.RemoveListener(HandleOnEndEditEmblemText);
		this.colorToggle.onValueChanged.RemoveListener(SwitchPanel);
    }
	#endregion

	#region Panel Functions
	public void SwitchPanel (bool isOn) {
		// Ignored while a switch animation runs or when the toggle already matches the shown view:
		// on shows the item list, off shows the color picker.
		if (playingAnimation || selectingItem == isOn) {
			return;
		}
		playingAnimation = true;
		if (selectingItem) {
			itemAnimationBox.StartAnimation (null, false);
			// Only the color picker animation's callback clears playingAnimation and records the
			// new view.
			colorPickerAnimationBox.StartAnimation(() => {
				playingAnimation = false;
				selectingItem = false;
			}, false);	
		} else {
			itemAnimationBox.StartAnimation (null, true);
			colorPickerAnimationBox.StartAnimation(() => {
				playingAnimation = false;
				selectingItem = true;
			}, true);
		}
	}

	public void SetLogogram (string _logogram) {
		TwitchyDebug.Log ("SetLogogram:" + _logogram);
		// Keeps at most three characters, upper-cased: "abcd" becomes "ABC".
		if (_logogram.Length <= 3) {
			logogram = _logogram.ToUpper ();
		} else {
			logogram = _logogram.Substring (0, 3).ToUpper ();
		}
		teamEmblemSetupPanel.SetChars(logogram);
	}

	public void ResetEmblem()
	{
		teamEmblemSetupPanel.SetFrame(EmblemManager.GetSprite((string)originalData["frame"]));
		teamEmblemSetupPanel.SetPattern(EmblemManager.GetSprite((string)originalData["pattren"]));
		teamEmblemSetupPanel.SetCore(EmblemManager.GetSprite((string)originalData["core"]));
		teamEmblemSetupPanel.FrameColor = Util.IntToColor(Convert.ToInt32(originalData["frame_color"]));
		teamEmblemSetupPanel.PatternColor = Util.IntToColor(Convert.ToInt32(originalData["pattren_color"]));
		teamEmblemSetupPanel.CoreColor = Util.IntToColor(Convert.ToInt32(originalData["core_color"]));
		this.logogram = (string)originalData["logogram"];
		teamEmblemSetupPanel.SetChars(logogram);
	}

	public void ConfirmEdit()
	{
		if (onConfirmEdit != null)
		{
			Dictionary<string, object> emblemData = new Dictionary<string, object>();
			emblemData["version"] = originalData["version"];
			emblemData["frame"] = teamEmblemSetupPanel.Frame;
			emblemData["frame_color"] = Util.ColorToInt(teamEmblemSetupPanel.FrameColor);
			emblemData["pattren"] = teamEmblemSetupPanel.Pattern;
			emblemData["pattren_color"] = Util.ColorToInt(teamEmblemSetupPanel.PatternColor);
			emblemData["core"] = teamEmblemSetupPanel.Core;
			emblemData["core_color"] = Util.ColorToInt(teamEmblemSetupPanel.CoreColor);
			emblemData["logogram"] = logogram;
			emblemData["logogramPos"] = teamEmblemSetupPanel.GetCharsPos();
			// The callback runs only for a changed emblem, but the popup responds with Default
			// either way.
			bool changed = !EmblemManager.CompareEmblemSetting(emblemData, originalData);
			if (changed)
			{
				TwitchyDebug.Log(MiniJsonTools.ToJson(emblemData));
				onConfirmEdit(emblemData);
			}
		}
		OnPopupResponded(ResponseEnum.Default);
	}
	#endregion

	#region Event Listener
	private void HandleOnOptionPicked (int idx, ItemCell arg2) {
		// Tab 3 (text) has no item list, so picks there change nothing.
		if (currentTabIdx == 0) {
			teamEmblemSetupPanel.SetFrame(EmblemManager.GetSprite(currentItemList[idx]));
		} else if (currentTabIdx == 1) {
			teamEmblemSetupPanel.SetPattern(EmblemManager.GetSprite(currentItemList[idx]));
		} else if (currentTabIdx == 2) {
			teamEmblemSetupPanel.SetCore(EmblemManager.GetSprite(currentItemList[idx]));
		}
	}

	private void HandleOnClickTab(int tabIdx){
		lastTabIdx = currentTabIdx;
		currentTabIdx = tabIdx;
		if (currentTabIdx == 0) {
			SetData(EmblemManager.FrameNameList);
			colorPicker.SetStartingColor(teamEmblemSetupPanel.FrameColor);
		} else if (currentTabIdx == 1) {
			SetData(EmblemManager.PatternNameList);
			colorPicker.SetStartingColor(teamEmblemSetupPanel.PatternColor);
		} else if (currentTabIdx == 2) {
			SetData(EmblemManager.CoreNameList);
			colorPicker.SetStartingColor(teamEmblemSetupPanel.CoreColor);
		} else if (currentTabIdx == 3) {
			// Focuses the input and shows its hint; HandleOnEndEditEmblemText later turns the
			// previous tab back on.
			emblemTextInput.ActivateInputField();
			emblemTextInput.Select();
			emblemTextDesc.SetActive(true);
		}
	}

	void HandleOnEndEditEmblemText (string text)
	{
		SetLogogram(text);
		emblemTextDesc.SetActive(false);
		// Returns to the tab that was active before the text tab.
		toggleGroup.TurnOnToggle(lastTabIdx);
	}

	void HandleOnValueChange (string text)
	{
		// Each keystroke updates the preview, not just the end of editing.
		SetLogogram(text);
	}

	private char HandleOnValidateInput(string text, int charIndex, char addedChar){
		int c = (int)addedChar;
		string str = addedChar.ToString ();
		// Allows ASCII digits and capitals and upper-cases lowercase letters; anything else is
		// rejected by returning the null character, which the input field drops.
		if (c >= 48 && c <= 57) //number
		{
			return addedChar;
		}
		else if (c >= 65 && c <= 90) //Upper case
		{
			return addedChar;
		}
		else if (c >= 97 && c <= 122) //Lower case
		{
            str = str.ToUpper();
            return str[0];
        }
		else
		{
			return '\0';
		}
	}

	void HandleOnColorPicked (Color color) {
		// Colors apply to the part of the current tab; on the text tab they are ignored.
		if (currentTabIdx == 0) {
			teamEmblemSetupPanel.FrameColor = color;
		} else if (currentTabIdx == 1) {
			teamEmblemSetupPanel.PatternColor = color;
		} else if (currentTabIdx == 2) {
			teamEmblemSetupPanel.CoreColor = color;
		}
	}
	#endregion
}
