/*
 * Drives the part-modding screen for the part held in partModifying. On entry a loader shows while
 * material icons load, and then the mod panel is set up; its slot buttons open a confirmation
 * popup. Confirming swaps that popup for a loader and calls CustomizationAPIHandler.ModPart. On
 * success the part and slot are re-read from player data and the group moves to its action at
 * index 0; on failure only the loader is removed. The confirmation popup's material cells open a
 * detail popup where materials can be sold, and the fields carry state between these callbacks.
 */
using System;
using UnityEngine.Events;
using HutongGames.PlayMaker;
using Twitchy.Localization;

[ActionCategory("GameUI")]
public class PartModAction : CarEditGroupAction {

    PartElementPanel partElement;
    ModPartConfirmPopPanel modPartConfirmPopPanel;
    MaterialDetailPopup materialDetail;
    string materialId;
    int targetSlot;

    protected override void atBeginLeave(string _executingEvent)
    {
        // Material icons are loaded in firstPageEntering, so they are released here before the
        // base leave logic runs.
        ResourcesManager.UnloadMaterialIcon();
        base.atBeginLeave(_executingEvent);
    }

    /// <summary>
    /// Opens the part element panel over the mod panel. The dim background and the panel's back
    /// button both close it through the same removePage action, and the panel is filled from the
    /// part being modded.
    /// </summary>
    protected void PopPartElementPanel()
    {
        Action PanelBackToModPanel =
            () =>
            {
                removePage(
                    MainUIController.PageEnum.PartElement
                    , null
                    , ChangePanelSubmission.ChangeActionFlag.IgnoreTitle
                );
            };

        addPage(
            MainUIController.PageEnum.PartElement
            , null
            , null
            , ChangePanelSubmission.ChangeActionFlag.IgnoreTitle
        );
        partElement = (PartElementPanel) MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PartElement);
        partElement.OnSwitchTab = PartElementPanelSwitchTab;
        partElement.SetData(partModifying.type, GameDataManager.PartsDataManager.AllModDataDict);
        ((PopPanelDimBackgroundPanel) MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PopPanelDimBackground)).OnClickDimBackground += PanelBackToModPanel;
        partElement.OnClickBackButton += PanelBackToModPanel;
    }

    /// <summary>
    /// Sets the panel description to a localized key made from the part type name plus a suffix for
    /// each tab: 0 gives _SPD_MOD_DESC, 1 gives _STA_MOD_DESC and 2 gives _FUN_MOD_DESC. Any other
    /// index leaves the description unchanged.
    /// </summary>
    void PartElementPanelSwitchTab(int tabIdx)
    {
        if (tabIdx == 0)
        {
            partElement.Desc = TwitchyDynamicLocalizer.Get(Util.GetName(partModifying.type) + "_SPD_MOD_DESC");
        }
        else if (tabIdx == 1)
        {
            partElement.Desc = TwitchyDynamicLocalizer.Get(Util.GetName(partModifying.type) + "_STA_MOD_DESC");
        }
        else if (tabIdx == 2)
        {
            partElement.Desc = TwitchyDynamicLocalizer.Get(Util.GetName(partModifying.type) + "_FUN_MOD_DESC");
        }
    }

    //mod part
    protected void atModPart(int slotIdx)
    {
        // The loader replaces the confirmation popup before the request is sent, and the API call
        // is made from the callback passed to swapPage.
        swapPage(
            MainUIController.PageEnum.Loader,
            MainUIController.PageEnum.ModPartConfirmPopPanel,
            () =>
            {
                CustomizationAPIHandler.ModPart(
                    partModifying.id
                    , slotIdx
                    ,
                    (_isSuccess) =>
                    {
                        // On success partModifying is re-read from player data so the slot read
                        // here reflects the request's result. Then the group moves to its action
                        // at index 0, and the success is logged with the slot's type, sub type,
                        // value and count.
                        if (_isSuccess == true)
                        {
                            partModifying = GameDataManager.PlayerDataManager.GetPartsData(partModifying.id);
                            modSlotData = partModifying.modSlots[slotIdx];
                            changeGroupAction(0, ChangePanelSubmission.ChangeActionFlag.Default);

                            FlurryTopManager.LogSuccessMod(
                                partModifying.type
                                , partModifying.partsId
                                , partModifying.modSlots[slotIdx].type
                                , partModifying.modSlots[slotIdx].subType
                                , partModifying.modSlots[slotIdx].value
                                , partModifying.modSlots[slotIdx].count);
                        }
                        else
                        {
                            // On failure only the loader is removed, and partModifying is left as
                            // it was.
                            removePage(
                                MainUIController.PageEnum.Loader
                                , null
                                , ChangePanelSubmission.ChangeActionFlag.IgnoreTitle
                            );
                        }
                    }
                );
            }, 
            null, 
            ChangePanelSubmission.ChangeActionFlag.IgnoreTitle
        );
    }

    protected override void firstPageEntering()
    {
        addPage(
            MainUIController.PageEnum.Loader,
            () =>
            {
                // The panel setup below runs in this callback after the loader is removed,
                // whatever the success value is.
                ResourcesManager.LoadMaterialIcon(
                    (success) => 
                        {
                            removePage(
                                MainUIController.PageEnum.Loader,
                                null,
                                ChangePanelSubmission.ChangeActionFlag.IgnoreTitle
                            );

                            PartModPanel partModPanel = (PartModPanel) MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PartMod);
                            partModPanel.SetStartingState(partModifying);
                            partModPanel.OnClickBackButton = pageBacked;
                            // The panel's first button opens the part element panel.
                            partModPanel.ButtonList[0].onClick.AddListener(
                                () => PopPartElementPanel()
                            );

                            Action modPartConfirmPopPanelBack =
                                () => 
                                {
                                    removePage(
                                        MainUIController.PageEnum.ModPartConfirmPopPanel
                                        , null
                                        , ChangePanelSubmission.ChangeActionFlag.IgnoreTitle
                                    );
                                };
                            // A slot button stores its index in targetSlot, which HandleOnSellMat
                            // later uses to refresh the confirmation popup. It then logs the click
                            // and opens the confirmation popup for that slot.
                            partModPanel.OnModPartBtnClicked +=
                                (_btnIdx) =>
                                {
                                    targetSlot = _btnIdx;

                                    FlurryTopManager.LogClickMod(
                                        partModifying.type
                                        , partModifying.partsId
                                        , partModifying.modSlots[targetSlot].type
                                        , partModifying.modSlots[targetSlot].subType
                                        , partModifying.modSlots[targetSlot].value
                                    );

                                    addPage(
                                        MainUIController.PageEnum.ModPartConfirmPopPanel,
                                        () =>
                                        {
                                            modPartConfirmPopPanel = (ModPartConfirmPopPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.ModPartConfirmPopPanel);
                                            modPartConfirmPopPanel.SetupPanelData(partModifying, partModifying.modSlots[targetSlot]);
                                            modPartConfirmPopPanel.OnClickMatCell += HandleOnClickMaterialCell;
                                            modPartConfirmPopPanel.OnClickBackButton += modPartConfirmPopPanelBack;
                                            // Confirming mods the clicked slot; declining closes
                                            // the popup through the same action as its back
                                            // button.
                                            modPartConfirmPopPanel.onSelected = 
                                                (_isConfirmed) => 
                                                {
                                                    if (_isConfirmed == true)
                                                    {
                                                        atModPart(_btnIdx);
                                                    }
                                                    else 
                                                    {
                                                        modPartConfirmPopPanelBack();
                                                    }
                                                };
                                        }
                                        , null
                                        , ChangePanelSubmission.ChangeActionFlag.IgnoreTitle
                                    );
                                };
                        }
                    );
            },
            null,
            ChangePanelSubmission.ChangeActionFlag.IgnoreTitle
        );

        base.firstPageEntering();
    }

    /// <summary>
    /// Remembers the material for HandleOnSellMat and opens its detail popup with the player's
    /// current quantity.
    /// </summary>
    void HandleOnClickMaterialCell(string matId)
    {
        materialId = matId;
        materialDetail = (MaterialDetailPopup)PopupController.AddPopup(PopupPanel.PopupTypeEnum.MaterialDetail);
        materialDetail.SetData(matId, GameDataManager.PlayerDataManager.GetMaterialQty(matId));
        materialDetail.onSellMat += HandleOnSellMat;
    }

    /// <summary>
    /// Does nothing when the player holds none of the material. Otherwise the popup's loader shows
    /// while the sale request runs. On success the confirmation popup is rebuilt for targetSlot so
    /// its material counts match, and the detail popup closes when the stock reaches 0 or else
    /// shows the new quantity. On failure only the loader is hidden.
    /// </summary>
    void HandleOnSellMat(int matQty)
    {
        if (GameDataManager.PlayerDataManager.GetMaterialQty(materialId) == 0)
        {
            return;
        }
        materialDetail.ShowLoader();
        CustomizationAPIHandler.SellMaterial(materialId, matQty, (bool _isSuccess) =>
            {
                materialDetail.HideLoader();
                if(_isSuccess)
                {
                    modPartConfirmPopPanel.SetupPanelData(partModifying, partModifying.modSlots[targetSlot]);
                    int matQty_ = GameDataManager.PlayerDataManager.GetMaterialQty(materialId);
                    if (matQty_ == 0)
                    {
                        materialDetail.BackButtonClose();
                    }
                    else
                    {
                        materialDetail.UpdateQty(matQty_);
                    }
                }
            }
        );
    }
}
