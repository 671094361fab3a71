/*
 * Runs the gashapon draw menu as a PlayMaker action. On entry it shows the loader and asks for
 * gashapon info, then draw events, and fills the draw panel only when both calls succeed;
 * otherwise it goes to MAIN_PAGE. Picking a package opens a confirm popup that reads the currency
 * and cost, letting a discount cost override the list cost. On confirm the player's balance is
 * checked, and then a loader page is added whose callback runs drawPart. The discountInfo field is
 * shared across these steps: a draw response sets it, the next draw reads its coupon and cost, and
 * closing the popup clears it.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Twitchy.Localization;
using UnityEngine;
using UnityEngine.Events;

[ActionCategory("GameUI")]
public class DrawMenuAction : ShopGroupAction
{
    [UIHint(UIHint.FsmEvent)]
    public FsmEvent inventoryEvent;

    /// <summary>
    /// Filled from GetActiveDrawDatas only after both server loads in firstPageEntering succeed,
    /// then handed to the panel by moveToDrawMenu.
    /// </summary>
    protected Dictionary<string, object> drawPackagesDatas;
    protected DrawPanelView drawMenuPanel;
    /// <summary>
    /// Set each time the confirm popup page is added and nulled by backPopPanel; drawPart's success
    /// callback plays the animation on whatever this holds.
    /// </summary>
    protected DrawConfirmPopPanel drawConfirmPopPanel;
    string drawPackageId;
    int cost;
    StoreDataManager.Currency currency;

    /// <summary>
    /// Discount data from the last successful draw response, read for the coupon code and the
    /// overriding cost; cleared when the confirm popup closes, so a discount carries only across
    /// repeated draws in one open popup.
    /// </summary>
    Dictionary<string, object> discountInfo;

    #region Override

    /// <summary>
    /// The loader is shown in firstPageEntering but hidden only on its callback paths, so it is
    /// also hidden here when the state exits.
    /// </summary>
    public override void OnExit()
    {
        MainUIController.Instance.SetLoaderVisible(false);
        base.OnExit();
    }

    /// <summary>
    /// Called from the loader page's add callback once the confirm handler has passed the balance
    /// check; the coupon stays empty when there is no discountInfo or it has no "coupon" key.
    /// </summary>
    protected void drawPart(string _packageID)
    {
        string discountCode = string.Empty;
        if (discountInfo != null && discountInfo.ContainsKey("coupon"))
        {
            discountCode = (string)discountInfo["coupon"];
        }
        StoreAPIHandler.DrawGashapon(_packageID, discountCode, (success, returnData) =>
        {
            if (success)
            {
                drawPackageId = _packageID;
                // A response without "discountInfo" leaves the previous discount in place rather
                // than clearing it.
                if (returnData.ContainsKey("discountInfo"))
                {
                    discountInfo = (Dictionary<string, object>)returnData["discountInfo"];
                }
                // The draw animation starts only after the loader page has been removed; on
                // failure the loader is removed and the confirm popup stays open.
                removePage(MainUIController.PageEnum.Loader, () =>
                {
                    drawConfirmPopPanel.SetStartingState(returnData);
                    drawConfirmPopPanel.PlayDrawAnim();
                }, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                FlurryTopManager.LogSuccessDraw(_packageID, GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.gems));
            }
            else
            {
                removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
            }
        });
    }

    /// <summary>
    /// The selection callback is wired before SetData so the panel has its handler as soon as the
    /// data is shown.
    /// </summary>
    protected void moveToDrawMenu()
    {
        drawMenuPanel.OnDrawPackageSelect = handleOnDrawPackageSelect;
        drawMenuPanel.SetData(drawPackagesDatas);
        drawMenuPanel.PlayViewEnterAnimation();
    }

    protected override void firstPageEntering()
    {
        base.firstPageEntering();

        drawMenuPanel = MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.Draw) as DrawPanelView;
        drawMenuPanel.OnClickBackButton = pageBacked;

        MainUIController.Instance.SetLoaderVisible(true);
        // Draw events are requested only after gashapon info succeeds; the gift-points display
        // below runs at once and does not wait for either callback.
        StoreAPIHandler.GetGashaponInfo(info_success =>
        {
            if (info_success == true)
            {
                EventAPIHandler.LoadDrawEvents(success =>
                {
                    // Hidden on both outcomes of LoadDrawEvents, before deciding whether to show
                    // the menu or leave.
                    MainUIController.Instance.SetLoaderVisible(false);
                    if (success == true)
                    {
                        drawPackagesDatas = GameDataManager.StoreDataManager.GetActiveDrawDatas();
                        moveToDrawMenu();
                    }
                    else
                    {
                        changeAction("MAIN_PAGE");
                    }
                });
            }
            else
            {
                removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                changeAction("MAIN_PAGE");

            }
        });

        MainUIController.MenuPair.PlayerInfo.ShowGiftPoints(GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.giftpoints));
    }

    protected override void atBeginLeave(string _executingEvent)
    {
        PartDisplay.HideParts();
        base.atBeginLeave(_executingEvent);
    }

    public override void OnClickMenuOption()
    {
        changeAction(inventoryEvent);
        FlurryTopManager.LogClickInventoryButton("Draw");
    }
    #endregion /// Override
    #region Handler
    /// <summary>
    /// Opens the confirm popup for the chosen package; its handlers are attached with += on each
    /// add, to the panel fetched fresh from GetPanelView.
    /// </summary>
    protected void handleOnDrawPackageSelect(string _packageID)
    {
        FlurryTopManager.LogClickDraw(_packageID, GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.gems));
        // Shared close routine for both the finished-draw event and a cancel; clearing
        // discountInfo makes the next package start at its list cost.
        System.Action backPopPanel = () =>
        {
            drawConfirmPopPanel = null;
            discountInfo = null;
            removePage(MainUIController.PageEnum.DrawConfirmPopPanel, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
            PartDisplay.HideParts();
        };
        addPage(
            MainUIController.PageEnum.DrawConfirmPopPanel, () =>
        {
            drawConfirmPopPanel = MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.DrawConfirmPopPanel) as DrawConfirmPopPanel;
            Dictionary<string, object> drawData = GameDataManager.StoreDataManager.GetDrawData(_packageID);
            drawConfirmPopPanel.SetPackageData(drawData);

            currency = Util.ParseTo<StoreDataManager.Currency>((string)drawData["currency"]);
            // The list cost comes from the package's "cost" entry, and a discount "cost" replaces
            // it, e.g. list 300 with discount 250 gives 250.
            cost = System.Convert.ToInt32(drawData["cost"]);
            if (discountInfo != null && discountInfo.ContainsKey("cost"))
            {
                cost = System.Convert.ToInt32(discountInfo["cost"]);
            }
            drawConfirmPopPanel.OnDrawFinished += backPopPanel;
            drawConfirmPopPanel.OnEnterAnimComplete += () =>
            {
                drawConfirmPopPanel.ShowConfirmBtn();
            };
            drawConfirmPopPanel.onSelected += (bool _isConfirmed) =>
            {
                if (_isConfirmed == true)
                {
                    // Read again at confirm time because a draw response may have replaced
                    // discountInfo after the popup opened.
                    if (discountInfo != null && discountInfo.ContainsKey("cost"))
                    {
                        cost = System.Convert.ToInt32(discountInfo["cost"]);
                    }
                    // Strictly greater, so a cost equal to the balance proceeds: cost 300 with 300
                    // held goes on to draw.
                    if (cost > GameDataManager.PlayerDataManager.GetCurrency(currency))
                    {
                        GameDataManager.StoreDataManager.ShowCurrencyNotEnoughPopup(currency, (gotoAdd) =>
                        {
                            if (gotoAdd == true)
                            {
                                MainUIController.Instance.MoveTo("SHOP/CURRENCY");
                            }
                        }, PopupController.PopupActionEnum.Queue);
                    }
                    else
                    {
                        // drawPart runs in this page's callback and removes the loader page itself
                        // on both success and failure.
                        addPage(
                            MainUIController.PageEnum.Loader, () =>
                            {
                                drawPart(_packageID);
                            }, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                    }
                }
                else
                {
                    backPopPanel();
                }
            };
        }, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
    }

    protected void atPartDrawed(string _partID)
    {

    }
    #endregion /// Handler
}
