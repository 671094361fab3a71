/*
 * Fills a part card and a details box from the PartsData passed under PART_DATA, then runs the
 * base setup. The level reads MAX at or above maxLevel and "Lv." plus the level otherwise. Body
 * parts get their tint and a sticker overlay, and wheels get a size label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Twitchy.Localization;

public class PartDataPopup : AdvancePopup
{
    [SerializeField]
    protected PartSelectCell itemCell;
    [SerializeField]
    protected PartsDetailsBox detailsBox;

    public override void setPopupData(Dictionary<string, object> _originalData)
    {
        if (_originalData.ContainsKey("PART_DATA")) {
            PartsData pd = (PartsData)_originalData["PART_DATA"];

            if (pd.level >= pd.maxLevel) {
                itemCell.level = TwitchyDynamicLocalizer.Get("MAX");
            } else {
                itemCell.level = "Lv." + pd.level;
            }

            UIResourceManager.SetPartIcon(pd.resId, itemCell.IconImage, pd.type, true);

            itemCell.Type = PartItemCell.ItemType.part;
            itemCell.rank = UIResourceManager.GetGradeIcon((GradeStar)pd.grade);

            if (pd.type == PartsType.body) {
                string stickerId = ((BodyData)pd).sticker;
                itemCell.IconImage.color = ((BodyData)pd).color;
                UIResourceManager.SetPartIcon(stickerId, itemCell.IconCoverImg, pd.type, true);
            } else if (pd is WheelData) {
                itemCell.size = ((WheelData)pd).size.GetName();
            }
            // When modSlots is null, no mod slot is touched at all; otherwise exactly three slots
            // are set.
            if (pd.modSlots != null) {
                for (int i = 0; i < 3; i++) {
                    if (i < pd.modSlots.Length) {
                        int modType = (int)pd.modSlots[i].type;
                        // A typed slot with count 0 is shifted by 3, so type 2 with count 0
                        // becomes 5. Type 0 stays 0, and slots past the array's length get 7.
                        if (modType != 0 && pd.modSlots[i].count == 0)
                            modType += 3;
                        itemCell.SetMod(i, modType);
                    } else {
                        itemCell.SetMod(i, 7);
                    }
                }
            }

            detailsBox.SetData(TwitchyDynamicLocalizer.Get(pd.id), pd);
        }

        base.setPopupData(_originalData);
    }
}
