/*
 * Configures a message popup as either a two-button Yes/No confirm or a single OK dialog,
 * depending on whether the data carries a CONFIRM key. It sets the localized button labels, then
 * hands the same data to the base class to finish setup.
 */
using UnityEngine;
using System.Collections.Generic;
using Twitchy.Localization;

/// <summary>
/// Advance popup.
/// </summary>
public partial class AdvancePopup : MessagePopup
{
	public override void setPopupData (Dictionary<string, object> _originalData)
	{
		// Only the presence of CONFIRM matters; its value is never read.
		if(_originalData.ContainsKey("CONFIRM")){ //for confirm popup
			this.InternalBtnResponsePairs [(int)e_InternalButton.No] = ResponseEnum.No;
			this.InternalBtnResponsePairs [(int)e_InternalButton.Yes] = ResponseEnum.Yes ;
			// The Yes button is switched on here and off in the OK branch, so a reused popup shows
			// the right buttons either way.
			InternalButtonAry[(int)e_InternalButton.Yes].gameObject.SetActive(true);

			if(_originalData.ContainsKey("NO")){
				this.SetTextValue((int)e_Value.ButtonNoText, TwitchyDynamicLocalizer.Get(_originalData["NO"].ToString()) );
			}else{
				this.SetTextValue ((int)e_Value.ButtonNoText, TwitchyDynamicLocalizer.Get("NO"));
			}
			if(_originalData.ContainsKey("YES") ){
				this.SetTextValue ((int)e_Value.ButtonYesText, TwitchyDynamicLocalizer.Get(_originalData["YES"].ToString()) );
			}else{
				this.SetTextValue ((int)e_Value.ButtonYesText, TwitchyDynamicLocalizer.Get("YES"));
			}
		}else{
			this.InternalBtnResponsePairs [(int)e_InternalButton.Ok] = ResponseEnum.Ok;
			InternalButtonAry[(int)e_InternalButton.Yes].gameObject.SetActive(false);
			if (_originalData.ContainsKey ("OK")) {
				this.SetTextValue ((int)e_Value.ButtonOkText, TwitchyDynamicLocalizer.Get (_originalData ["OK"].ToString ()));
			} else {
				this.SetTextValue ((int)e_Value.ButtonOkText, TwitchyDynamicLocalizer.Get ("OK"));
			}

			if (_originalData.ContainsKey ("DISABLE_OK")) {
				this.InternalButtonAry [(int)e_InternalButton.Ok].Btn.interactable = false;
			}
		}
		base.setPopupData (_originalData);
	}
}
