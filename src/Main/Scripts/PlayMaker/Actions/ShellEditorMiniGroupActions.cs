/*
 * Lets the player change the car body's colour and sticker across a group of UI pages. The value
 * loaded on entry (starting) and the pending edit (new) live in static fields shared by every
 * instance and subclass. shellEditorMiniGroupFirstPageEntering fills these fields and the sticker
 * table from the body being edited, then wires the group panel's revert and save buttons to
 * atReset and atSave. atSave sends a colour-only change straight to the customization API, but a
 * sticker change first needs a confirmation and enough currency; on success the starting values
 * take the new ones, and on failure the model's sticker is restored. Leaving the group through an
 * event not listed as internal puts back the starting look and clears the sticker table.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Twitchy;
using Twitchy.Localization;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("GameUI")]
    public class ShellEditorMiniGroupAction : CarEditGroupAction
    {
        /// <summary>
        /// Sticker resources for the edited body's resId, keyed by sticker id. It is filled on
        /// group entry and set to null on leaving, so every lookup through stickersDict needs the
        /// group to have been entered.
        /// </summary>
        protected static Dictionary<string, StickerResData> stickersDict = null;
        /// <summary>
        /// If the previous FSM state's name is in this list, firstPageEntering treats the move as
        /// staying inside the group and keeps the current starting and pending values.
        /// </summary>
        [UIHint(UIHint.Description)]
        public string[] shellEditorMiniGroupStatesNames;
        /// <summary>
        /// Events whose names appear here count as moves inside the group, so atBeginLeave skips
        /// the restore and teardown for them.
        /// </summary>
        [UIHint(UIHint.Description)]
        public FsmEvent[] shellEditorMiniGroupInternalEvents;
        /// <summary>
        /// Starting values mirror what is saved: revert and restore go back to them, and they take
        /// the new values only after a successful save.
        /// </summary>
        protected static Color startingColor;
        protected static string startingSticker;

        protected static ShellEditorGroupPanel shellEditorGroupPanel;
        /// <summary>
        /// Pending edits; any difference from the starting values means there are unsaved changes,
        /// which atSave and pageBacked test for.
        /// </summary>
        protected static Color newColor;
        protected static string newSticker;

        /// <summary>
        /// Restores the colour at once and the sticker asynchronously. The loaded material copies
        /// the body's colour at callback time, which was already set to startingColor, so the
        /// colour survives the material swap.
        /// </summary>
        protected virtual void atReset()
        {
            newColor = startingColor;
            CarRoomController.Instance.CustomModelCar.SetBodyColor(startingColor);

            newSticker = startingSticker;
            ResourcesManager.LoadPartsResource(stickersDict[newSticker].target, stickersDict[newSticker].texture, res =>
            {
                // A new Material copied from the loaded one, so setting its colour leaves the
                // resource's material untouched.
                var m = new Material(res.mat);
                m.color = CarRoomController.Instance.CustomModelCar.GetPart(PartsID.Body).PartsMaterial.color;
                CarRoomController.Instance.CustomModelCar.GetPart(PartsID.Body).PartsMaterial = m;
            });
        }

        protected virtual void atSave()
        {
            atSave(null);
        }

        /// <summary>
        /// The callback runs once on every path except the no-change early return, including
        /// cancel, not-enough-currency and failed requests.
        /// </summary>
        protected virtual void atSave(System.Action callback)
        {
            // No change: nothing is sent, no loader is shown, and the callback is not called.
            if (newSticker == startingSticker && newColor == startingColor)
            {
                //do nothing
                return;
            }

            // The loader page goes up before any popup or request and is removed in the response
            // handlers.
            addPage(MainUIController.PageEnum.Loader);

            // Reaching here with an unchanged sticker means only the colour changed, which is
            // saved with no cost or confirmation.
            if (newSticker == startingSticker)
            {
                //set colors, sticker
                CustomizationAPIHandler.UpdateBodySticker(partModifying.id, newSticker, newColor, _isSuccess =>
                {
                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                    if (_isSuccess)
                    {
                        // Re-reads the part so partModifying holds the data stored after the
                        // update.
                        partModifying = GameDataManager.PlayerDataManager.GetPartsData(partModifying.id);
                        startingColor = newColor;
                        startingSticker = newSticker;
                        atSaved();
                    }
                    else
                    {
                        // On failure the model shows the starting sticker again, while newSticker
                        // and newColor keep their values.
                        resetSticker();
                    }

                    if (callback != null)
                    {
                        callback();
                    }
                });
            }
            else
            {
                // The sticker price sits under BodyEditCost["change_sticker"]: the amount under
                // "currency" and the currency kind under "currency_type", whose string is also
                // used as a localization key in the message.
                Dictionary<string, object> price = (Dictionary<string, object>)GameDataManager.PartsDataManager.BodyEditCost["change_sticker"];
                int cost = Convert.ToInt32(price["currency"]);
                StoreDataManager.Currency costType = Util.ParseTo<StoreDataManager.Currency>((string)price["currency_type"]);
                // The cost and the localized currency name are the format arguments of
                // STICKER_CONFIRM_MSG.
                var confirmPopup = PopupController.AddConfirmPopup("","" +string.Format(TwitchyDynamicLocalizer.Get("STICKER_CONFIRM_MSG"), cost, TwitchyDynamicLocalizer.Get((string)price["currency_type"])),
                                                                    TwitchyDynamicLocalizer.Get("YES"),
                                                                    TwitchyDynamicLocalizer.Get("NO"), PopupController.PopupActionEnum.Queue);
                confirmPopup.onResponded = (response) =>
                {
                    if (response == PopupPanel.ResponseEnum.Yes)
                    {
                        // Checks the player's balance in that currency; for example, a cost of 100
                        // with a balance of 80 opens the not-enough popup and sends no request.
                        if (cost > GameDataManager.PlayerDataManager.GetCurrency(costType))
                        {
                            GameDataManager.StoreDataManager.ShowCurrencyNotEnoughPopup(costType, (add) =>
                            {
                                if (add)
                                {
                                    // Choosing to add currency moves to the shop currency page,
                                    // leaving the sticker preview and the pending values as they
                                    // are.
                                    MainUIController.Instance.MoveTo("SHOP/CURRENCY");
                                    if (callback != null)
                                    {
                                        callback();
                                    }
                                }
                                else
                                {
                                    // Declining to top up reverts the preview to the starting
                                    // sticker.
                                    resetSticker();
                                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);

                                    if (callback != null)
                                    {
                                        callback();
                                    }
                                }
                            }, PopupController.PopupActionEnum.Queue);
                        }
                        else
                        {
                            //set colors, sticker
                            CustomizationAPIHandler.UpdateBodySticker(partModifying.id, newSticker, newColor, _isSuccess =>
                            {
                                removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                                if (_isSuccess)
                                {
                                    partModifying = GameDataManager.PlayerDataManager.GetPartsData(partModifying.id);
                                    startingColor = newColor;
                                    startingSticker = newSticker;
                                    atSaved();
                                }
                                else
                                {
                                    resetSticker();
                                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                                }

                                if (callback != null)
                                {
                                    callback();
                                }
                            });
                        }
                    }
                    else
                    {
                        // Answering No to the price prompt reverts the preview sticker without
                        // saving.
                        resetSticker();
                        removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                        if (callback != null)
                        {
                            callback();
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Reloads the starting sticker's material while keeping the body's current colour; the
        /// pending newSticker is not changed.
        /// </summary>
        protected void resetSticker()
        {
            ResourcesManager.LoadPartsResource(stickersDict[startingSticker].target, stickersDict[startingSticker].texture, res =>
            {
                var m = new Material(res.mat);
                m.color = CarRoomController.Instance.CustomModelCar.GetPart(PartsID.Body).PartsMaterial.color;
                CarRoomController.Instance.CustomModelCar.GetPart(PartsID.Body).PartsMaterial = m;
            });
        }

        /// <summary>
        /// Hook run after a successful save; subclasses override it to update their own panels.
        /// </summary>
        protected virtual void atSaved()
        {
            partModifying = GameDataManager.PlayerDataManager.GetPartsData(partModifying.id);
        }

        /// <summary>
        /// Expects partModifying to be a BodyData. Starting and new values are set equal, so the
        /// group opens with no pending change.
        /// </summary>
        protected void shellEditorMiniGroupFirstPageEntering()
        {
            BodyData activeBody = (BodyData)partModifying;
            stickersDict = ResourcesManager.GetStickerResList(activeBody.resId);

            startingColor = ((BodyData)partModifying).color;
            startingSticker = ((BodyData)partModifying).sticker;

            newColor = startingColor;
            newSticker = startingSticker;

            // The panel callbacks are assigned inside the page-added callback, where the group
            // panel view is fetched.
            addGroupPage(MainUIController.PageEnum.ShellEditorMiniGroup, () =>
            {
                shellEditorGroupPanel = (ShellEditorGroupPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.ShellEditorMiniGroup);
                shellEditorGroupPanel.onRevert = atReset;
                shellEditorGroupPanel.onSave = atSave;

            }, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        }

        /// <summary>
        /// The panel is removed only after its leave animation ends, but the model's colour and
        /// sticker are restored to the starting values at once, which discards any unsaved preview.
        /// </summary>
        protected virtual void shellEditorMiniGroupLeaving()
        {
            shellEditorGroupPanel.PlayViewLeaveAnimation(() =>
            {
                groupPages.Remove(MainUIController.PageEnum.ShellEditorMiniGroup);
                MainUIController.Instance.DestoryPage(MainUIController.PageEnum.ShellEditorMiniGroup);
                shellEditorGroupPanel = null;
            });

            CarRoomController.Instance.CustomModelCar.SetBodyColor(startingColor);

            ResourcesManager.LoadPartsResource(stickersDict[startingSticker].target, stickersDict[startingSticker].texture, res =>
            {
                var m = new Material(res.mat);
                m.color = CarRoomController.Instance.CustomModelCar.GetPart(PartsID.Body).PartsMaterial.color;
                CarRoomController.Instance.CustomModelCar.GetPart(PartsID.Body).PartsMaterial = m;
            });

            // Safe to clear here because the sticker's target and texture were read as arguments
            // before the asynchronous load began.
            stickersDict = null;
        }


        /// <summary>
        /// The callbacks are reassigned on each entry so the shared panel calls this instance's
        /// atReset and atSave, including subclass overrides.
        /// </summary>
        protected override void firstPageEntering()
        {
            if (shellEditorGroupPanel != null)
            {
                shellEditorGroupPanel.onRevert = atReset;
                shellEditorGroupPanel.onSave = atSave;
            }

            // Only an entry from a state outside the group reloads the starting values; returning
            // from a page inside the group keeps pending edits.
            if (!StringCollection.IsStringElement(shellEditorMiniGroupStatesNames, MainUIController.Instance.UIFsm.Fsm.PreviousActiveState.Name))
            {
                shellEditorMiniGroupFirstPageEntering();
            }

            base.firstPageEntering();
        }

        protected override void atBeginLeave(string _executingEvent)
        {
            string[] internalEvents = Array.ConvertAll(shellEditorMiniGroupInternalEvents, new Converter<FsmEvent, string>(getEventName));
            if (shellEditorGroupPanel != null)
            {
                shellEditorGroupPanel.onRevert = atReset;
                shellEditorGroupPanel.onSave = atSave;
            }
            // An event that is not internal means the group is being left, so the starting look is
            // restored and the panel torn down.
            if (!StringCollection.IsStringElement(internalEvents, _executingEvent))
            {
                shellEditorMiniGroupLeaving();
            }
            base.atBeginLeave(_executingEvent);
        }

        /// <summary>
        /// With unsaved changes the player is asked first: Yes saves and goes back from the save's
        /// callback, after the request or popup chain finishes; No goes back without saving.
        /// </summary>
        protected override void pageBacked()
        {
            if (newSticker == startingSticker && newColor == startingColor)
            {
                base.pageBacked();
            }
            else
            {
                var confirmPopup = PopupController.AddConfirmPopup("", "" + string.Format(TwitchyDynamicLocalizer.Get("EXIT_BODY_EDIT_MSG")),
                                                                    TwitchyDynamicLocalizer.Get("YES"),
                                                                    TwitchyDynamicLocalizer.Get("NO"), PopupController.PopupActionEnum.Queue);
                confirmPopup.onResponded = (response) =>
                {
                    if (response == PopupPanel.ResponseEnum.Yes)
                    {
                        atSave(() =>
                        {
                            base.pageBacked();
                        });
                    }
                    else 
                    {
                        base.pageBacked();
                    }
                };
            }
        }


    }
}
