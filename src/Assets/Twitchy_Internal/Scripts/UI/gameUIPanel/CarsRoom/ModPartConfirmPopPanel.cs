/*
 * Confirm popup for modding a part. It shows the mod slot, lists the materials the mod needs with
 * owned and required amounts, and enables confirm only when every material and the coin cost are
 * covered.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class ModPartConfirmPopPanel : ConfirmPopPanel {
	[SerializeField] ModDisplayPanel modData;
	[SerializeField] ItemCellSetter itemCellSetter;

	/// <summary>
	/// Material entries returned by FindModMaterialList, indexed like the cells; each is a
	/// dictionary with "mat" and "qty".
	/// </summary>
	List<object> matData;

	public Action<string> OnClickMatCell;

	public void SetupPanelData(PartsData partData, ModSlotData modSlotData) {
		// Passes false so the mod display colors its background rather than the type name.
		modData.SetupModData (modSlotData, false);
		matData = GameDataManager.PartsDataManager.FindModMaterialList (partData, modSlotData.type);
		TwitchyDebug.UpdateList ("FindModMaterialList", matData);

		// Cleared by the per-cell callback whenever a material falls short, then read by the
		// second delegate.
		bool canMod = true;
		// Button 1 is confirm. It starts disabled until the cost check below enables it.
		internalButtonAry [1].Btn.interactable = false;
		itemCellSetter.SetItems (matData.Count, (itemIdx, matItem) => {
			PartItemCell matCell = (PartItemCell)matItem;
			matCell.Type = PartItemCell.ItemType.mat;

			Dictionary<string, object> eachMatData = (Dictionary<string, object>)matData [itemIdx];
			string matID = (string)eachMatData ["mat"];
			Dictionary<string, object> matDict = GameDataManager.PartsDataManager.GetMaterialData (matID);
			int matRank = System.Convert.ToInt32 (matDict ["grade"]);
			matCell.rank = UIResourceManager.GetGradeIcon ((GradeStar)matRank);

			UIResourceManager.SetMaterialIcon (matID, matItem.IconImage); 

			int itemQty = GameDataManager.PlayerDataManager.GetMaterialQty (matID);
			int qtyReq = System.Convert.ToInt32 (eachMatData ["qty"]);
			// Example: owning 2 of 5 gives "<color=#ff0000>2</color>/5" in rich text.
			matCell.Text = string.Format (itemQty < qtyReq ? "<color=#ff0000>{0}</color>" : "{0}", itemQty) + "/" + qtyReq.ToString ();

			matCell.SetupButtonListener (itemIdx, HandleOnClickMatCell);
			// check the materials player has
			if (itemQty < qtyReq) {
				canMod = false;
			}
			return true;
		}, () => {
			// check the cost of the mod
			int modCost = GameDataManager.PartsDataManager.GetModCost(modSlotData.count, partData.grade);
			// Not enough coins disables confirm and turns the cost red whatever the materials.
			// With enough coins, confirm follows canMod.
			if (GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.coins) < modCost) {
				valueAry[1].text = string.Format("<color=#ff0000>{0}</color>", modCost);
				internalButtonAry[1].Btn.interactable = false;
			} else {
				internalButtonAry[1].Btn.interactable = canMod;
				valueAry[1].text = modCost.ToString();
			}
		});
	}


	/// <summary>
	/// Maps a cell index back to its material ID for OnClickMatCell.
	/// </summary>
	private void HandleOnClickMatCell(int idx, ItemCell cell) {
		Dictionary<string, object> eachMatData = (Dictionary<string, object>)matData [idx];
		string matID = (string)eachMatData ["mat"];
		if (OnClickMatCell != null) {
			OnClickMatCell (matID);
		}
	}
}
