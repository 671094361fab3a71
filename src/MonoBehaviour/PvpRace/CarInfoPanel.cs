/*
 * Shows a car's stats compared against a second car, together with its parts. Clicking a part icon
 * opens a part preview popup, and a race button appears only when racing is allowed. SetCarData
 * must run before any part click, because it fills the parts dictionary that the click handler
 * looks up.
 */
using System.Collections; using System;
using System.Collections.Generic;
using UnityEngine;

public class CarInfoPanel : UIPanelView {

	[SerializeField]
	protected	SelectCarPanel_CarDataDisplay	carDataDisplay;
	[SerializeField]
	protected	CarPartsBox carPartsDisplay;

	public		System.Action	OnClickRaceButton;

	//var
	Dictionary<EditablePartTypeEnum, PartsData> targetPartsDict;
	public	void	SetCarData(RaceCarData displayData, RaceCarData compateData, bool canRace = false){
		carDataDisplay	.	SetCompareValues		(compateData);
		carDataDisplay	.	AcceptDisplayValues		(displayData);
		targetPartsDict	= displayData.partsDict;
		carPartsDisplay	.	SetPartsData			(targetPartsDict);
		carPartsDisplay .	onClickPart	+=			HandleOnClickPartIcon;
		// Button 0 is the race button; it is shown and given a listener only when canRace is true.
		ButtonList[0]	.	gameObject.SetActive	(canRace);

		if(canRace)
			ButtonList[0]	.	onClick.AddListener	(HandleOnClickRace);
	}

	protected override void OnEnable (){
		base.OnEnable();
		FlurryTopManager.LogEnterPage("Race Select", "Opponent Info");
	}

	void HandleOnClickRace()		{
		if (OnClickRaceButton != null) {
			OnClickRaceButton ();
		}
	}
	void HandleOnClickPartIcon(EditablePartTypeEnum partType){
		// A part type missing from the car's dictionary opens no popup.
		if (targetPartsDict.ContainsKey(partType)) {
			AddPartPreviewPopup (targetPartsDict[partType]);
		}
	}

	PartPreviewPopup AddPartPreviewPopup(PartsData partData){
		Dictionary<string, object> popupDict = new Dictionary<string, object>();
		popupDict.Add("TYPE", "PartPreview");
		popupDict.Add("PART_DATA", partData);
		// DISABLE_MOD is added only while the PREVIEW_MOD function is still locked.
		if(!GameDataManager.SystemSettingManager.CheckFunctionUnlock("PREVIEW_MOD")){
			popupDict.Add("DISABLE_MOD", false);
		}
		popupDict.Add("TITLE", string.Empty);
		popupDict.Add("OK", Twitchy.Localization.TwitchyDynamicLocalizer.Get("OK"));
		
		var tmpPopup	= PopupController.AddPopup(popupDict, PopupController.PopupActionEnum.Replace);
		return (PartPreviewPopup)tmpPopup;
	}
}
