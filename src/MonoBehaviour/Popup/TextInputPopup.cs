/*
 * Confirm popup with an editable text field. The yes/no labels go into the shared text table
 * before the base redraw, and the back button responds with 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextInputPopup : ConfirmPopup {

	[SerializeField]
	private InputField textInputField;

	public  string InputText{		
		get { return textInputField.text;	}
		set {textInputField.text = value;	}
	}
		
	protected override void refreshDisplay(){
		
		textDict [valueAry [2]	] = yes;
		textDict [valueAry [3]		] = no;	
		base.refreshDisplay ();
	}

	public override void BackButtonClose()	{		
		if (!menuBackButtonHandle || isPlayingEnterPanelAnimation || isPlayingLeavePanelAnimation)
			return;		
		OnPopupResponded (1);		
	}
}
