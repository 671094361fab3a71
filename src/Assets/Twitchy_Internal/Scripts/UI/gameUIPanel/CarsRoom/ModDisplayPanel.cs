/*
 * Shows one mod slot: its localized type name, a color chosen by type, its sub-type, and up to as
 * many attribute rows as the panel has.
 */
using UnityEngine;
using UnityEngine.UI;
using Twitchy;
using Twitchy.Localization;

public class ModDisplayPanel : MonoBehaviour {
	[SerializeField] Image bg;
	[SerializeField] Text modTypeName;
	[SerializeField] Text modSubTypeName;
	[SerializeField] GameObject[] attributes;
	[SerializeField] Text[] attributeNames;
	[SerializeField] Text[] attributeValue;

	/// <summary>
	/// With typeNameColor true, only the type name's text is colored. With false, only the
	/// background is colored.
	/// </summary>
	public void SetupModData(ModSlotData modSlot, bool typeNameColor = true) {
		modTypeName.text = TwitchyDynamicLocalizer.Get (System.Enum.GetName (typeof(ModSlotType), modSlot.type));
		if (typeNameColor) {
			if (modSlot.type == ModSlotType.spd) {
				modTypeName.color = GameStaticSettings.UIStatics.DISPLAY_SPEED_COLOR;
			} else if (modSlot.type == ModSlotType.sta) {
				modTypeName.color = GameStaticSettings.UIStatics.DISPLAY_STABILITY_COLOR;
			} else {
				modTypeName.color = GameStaticSettings.UIStatics.DISPLAY_FUNCTION_COLOR;
			}
		} else {
			if (modSlot.type == ModSlotType.spd) {
				bg.color = GameStaticSettings.UIStatics.DISPLAY_SPEED_COLOR;
			} else if (modSlot.type == ModSlotType.sta) {
				bg.color = GameStaticSettings.UIStatics.DISPLAY_STABILITY_COLOR;
			} else {
				bg.color = GameStaticSettings.UIStatics.DISPLAY_FUNCTION_COLOR;
			}
		}

		// A "NONE" sub-type is shown as the literal word and returns early, leaving the attribute
		// rows as they were.
		if (modSlot.subType == "NONE") {
			modSubTypeName.text = "NONE";
			return;
		} else {
			modSubTypeName.text = TwitchyDynamicLocalizer.Get (modSlot.subType);
		}

		if (modSlot.attributes == null) {
			return;
		}

		// Rows beyond the slot's attribute count are hidden.
		for (int i = 0; i < attributes.Length; i++) {
			if (i < modSlot.attributes.Length) {
				attributes[i].SetActive(true);
				attributeNames [i].text = TwitchyDynamicLocalizer.Get (System.Enum.GetName (typeof(ModAttributeType), modSlot.attributes [i].type));

				if (modSlot.attributes [i].valueType == ValueType.percent) {
					// Zero and negative values both use the negative format with the absolute
					// value. For example, -5 is shown with the negative format and 5.
					if (modSlot.attributes [i].value > 0) {
						attributeValue [i].text = string.Format (GameStaticSettings.UIStatics.MOD_VALUE_FORMAT_POSITIVE_PERCENT, modSlot.attributes [i].value);
					} else {
						attributeValue [i].text = string.Format (GameStaticSettings.UIStatics.MOD_VALUE_FORMAT_NEGATIVE_PERCENT, Mathf.Abs(modSlot.attributes [i].value));
					}
				} else {
					if (modSlot.attributes [i].value > 0) {
						attributeValue [i].text = string.Format (GameStaticSettings.UIStatics.MOD_VALUE_FORMAT_POSITIVE, modSlot.attributes [i].value);
					} else {
						attributeValue [i].text = string.Format (GameStaticSettings.UIStatics.MOD_VALUE_FORMAT_NEGATIVE, Mathf.Abs(modSlot.attributes [i].value));
					}
				}
			} else {
				attributes [i].SetActive(false);
			}
		}
	}

}
