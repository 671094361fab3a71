/*
 * Shows one cell per editable car part, where a cell's index in partItems equals the
 * EditablePartTypeEnum value it stands for. Clicks on a cell are turned back into that enum value
 * and raised through onClickPart.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CarPartsBox : MonoBehaviour {

    public Action<EditablePartTypeEnum> onClickPart;

    [SerializeField]
    private RectTransform partDisplayArea;

    [SerializeField]
    private PartSelectCell[] partItems;

    public void SetPartsData(Dictionary<EditablePartTypeEnum, PartsData> partsDict) {
        for (int i = 0; i < partItems.Length; i++) {
            EditablePartTypeEnum type = (EditablePartTypeEnum)i;
            // Part types missing from the dictionary leave their cell as it was.
            if (partsDict.ContainsKey(type)) {
                SetPartCell(i, partsDict[type], partItems[i]);
            }
        }
    }

    public void SetSelected(EditablePartTypeEnum partType) {
        for (int i = 0; i < partItems.Length; i++) {
            // Only the cell matching partType is marked in use; all others are cleared.
            if (i == (int)partType) {
                partItems[i].SetInUse(true);
            } else {
                partItems[i].SetInUse(false);
            }
        }
    }

    public void SetUnselected() {
        for (int i = 0; i < partItems.Length; i++) {
            partItems[i].SetInUse(false);
        }
    }

    #region ===private functions===
    private void SetPartCell(int idx, PartsData partData, PartItemCell partCell) {
        UIResourceManager.SetPartIcon(partData.resId, partCell.IconImage, partData.type, true);
        // Body parts also get their colour as a tint on the icon, and their sticker is drawn on
        // the cover image.
        if (partData is BodyData) {
            partCell.IconImage.color = (partData as BodyData).color;
            UIResourceManager.SetPartIcon((partData as BodyData).sticker, partCell.IconCoverImg, partData.type, true);
        }
        partCell.rank = UIResourceManager.GetGradeIcon((GradeStar)partData.grade);
        // The cell index is passed to the listener so that HandleOnClickCell can cast it back to
        // the part type.
        partCell.SetupButtonListener(idx, HandleOnClickCell, null, null);
    }
    #endregion

    #region ===event handlings===
    private void HandleOnClickCell(int idx, ItemCell cell) {
        if (onClickPart != null) {
            onClickPart((EditablePartTypeEnum)idx);
        }

    }
    #endregion

}
