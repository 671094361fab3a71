/*
 * Shows the player's material inventory and lets a material be sold from a detail popup. The first
 * page fetches the panel and starts its animation, then loads in steps. Step 0 loads the material
 * icons and advances only if that succeeds. Step 1 copies the material table from player data, and
 * any later step runs the callback that hands the data to the panel. Tapping a material opens the
 * detail popup; its sell event calls the sell API and, on success, refreshes the panel and updates
 * or closes the popup. OnExit unloads the icons.
 */
using System.Collections.Generic;
using System;

/// <summary>
/// Inventory show material action behavior.
/// </summary>
[HutongGames.PlayMaker.ActionCategory("GameUI")]
public class InventoryMaterialAction : InventoryGroupAction {

    /// <summary>
    /// Maps material id to quantity; refreshed from player data in loading step 1 and after each
    /// successful sale.
    /// </summary>
    private Dictionary<string, int> materialData;
    /// <summary>
    /// Id shown in the latest detail popup. HandleOnSellMat sells this id, so opening another popup
    /// changes which material later sells target.
    /// </summary>
    private string materialId;

    #region Panels and Popups
    private InventoryMaterialPanel materialPanel;
    private MaterialDetailPopup materialDetail;
    #endregion

    #region Loads all assets for this panel during page loading
    protected override void pageLoading(int _loadItemIdx, Action _callback, Action<float> _completionRatioCallback) {
        switch (_loadItemIdx) {
            case 0:
                // If the icon load fails the chain stops here, the callback never runs, and the
                // panel gets no data.
                ResourcesManager.LoadMaterialIcon(success => {
                    if (success)
                        pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
                });
                break;
            case 1:
                materialData = GameDataManager.PlayerDataManager.MaterialData;
                pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
                break;
            default:
                if (_callback != null)
                    _callback();
                break;
        }
    }
    #endregion

    /// <summary>First page of Invetory Material panels</summary>
    protected override void firstPageEntering() {
        materialPanel = (InventoryMaterialPanel)MainUIController.Instance
            .GetPanelView(MainUIController.PanelViewID.InventoryMaterial);
        materialPanel.PlayAnimation(0, true);

        pageLoading(() => {
            materialPanel.SetData(materialData, AddMaterialDetailPopPanel);

            materialPanel.PlayViewEnterAnimation();
        });

        // Reset the default changed page to add page
        base.firstPageEntering();
    }

    public override void OnExit() {
        // Clean loaded material icons
        ResourcesManager.UnloadMaterialIcon();
        base.OnExit();
    }

    #region Material Detail Popup panel
    /// <summary>Adds the material detail pop panel.</summary>
    /// <param name="matId">Material identifier.</param>
    public void AddMaterialDetailPopPanel(string matId, Action _callback = null) {
        // Stored for HandleOnSellMat, which receives only a quantity.
        materialId = matId;
        materialDetail = (MaterialDetailPopup)PopupController.AddPopup(PopupPanel.PopupTypeEnum.MaterialDetail);
        materialDetail.SetData(matId, GameDataManager.PlayerDataManager.GetMaterialQty(matId));
        materialDetail.onSellMat += HandleOnSellMat;
        materialDetail.onResponded += respond => { };
    }
    #endregion

    private void HandleOnSellMat(int matQty) {
        materialDetail.ShowLoader();
        CustomizationAPIHandler.SellMaterial(materialId, matQty, (_isSuccess) => {
            materialDetail.HideLoader();
            if(_isSuccess){
                materialData = GameDataManager.PlayerDataManager.MaterialData;
                materialPanel.SetData(materialData, AddMaterialDetailPopPanel);

                // Re-reads the quantity after the sale. For example, holding 5 and selling 5
                // leaves 0, which closes the popup; selling 2 leaves 3, shown in the open popup.
                int updatedQty = GameDataManager.PlayerDataManager.GetMaterialQty(materialId);
                if (updatedQty == 0)
                    materialDetail.BackButtonClose();
                else
                    materialDetail.UpdateQty(updatedQty);
            }
        });
    }

}
