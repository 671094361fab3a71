/*
 * Fills a result panel with one slot per entry of an id-to-quantity material dictionary. Each slot
 * shows the material's grade icon, its icon and the quantity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;


using Twitchy.Localization;

public class PartDecomposeResultPopPanel : PopPanel
{
    [SerializeField]
    private ModMaterialSlot prefab_mat_slot;
    [SerializeField]
    private Transform materialContainer;

    protected Dictionary<string, int> materialsDatas;


    #region PUBLIC API
    public void SetData(Dictionary<string, int> _materialsDatas)
    {
        materialsDatas = _materialsDatas;

        foreach (KeyValuePair<string, int> _matData in _materialsDatas)
        {
            // Each slot is created unparented and then attached with SetParent(..., false), which
            // keeps the prefab's local layout values instead of its world position.
            ModMaterialSlot mat_slot = (ModMaterialSlot)Instantiate(prefab_mat_slot);
            //Fetch data
            string matId = _matData.Key;
            int matNumber = _matData.Value;

            Dictionary<string, object> matInfo = GameDataManager.PartsDataManager.GetMaterialData(matId);
            // The "grade" entry must convert to int and is cast straight to GradeStar.
            int rarity = Convert.ToInt32(matInfo["grade"]);

            //Set data
            mat_slot.RankStarImage.sprite = UIResourceManager.GetGradeIcon((GradeStar)rarity);
            mat_slot.IconImage.sprite = ResourcesManager.GetIcon(matId);
            mat_slot.QtyText.text = matNumber.ToString();

            //Add to panel
            mat_slot.transform.SetParent(materialContainer, false);
            mat_slot.gameObject.SetActive(true);
        }

    }
    #endregion
}
