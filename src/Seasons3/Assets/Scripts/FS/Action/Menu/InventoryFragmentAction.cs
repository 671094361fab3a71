/*
 * Runs the fragment inventory page as a PlayMaker action. It loads the player's fragment counts
 * into fragmentsDatas and hands them to the panel. Selecting a fragment opens a part popup that
 * shows owned and required counts, with OK disabled when short. Confirming calls CreatePart, which
 * checks the inventory for the part's type and then the count, and redeems the fragments under a
 * loader page. On success it updates the panel and shows the received part. fragmentsDatas is read
 * by the loading step, the popup and CreatePart.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Twitchy.Localization;

[ActionCategory("GameUI")]
public class InventoryFragmentAction : InventoryGroupAction
{
    Dictionary<string, int> fragmentsDatas;
    InventoryFragmentPanel fragmentPanel;
    /// <summary>
    /// Loading is indexed by step: step 0 reads the fragment data and moves straight on to step 1,
    /// which invokes the callback; any other index just invokes the callback.
    /// </summary>
    protected override void pageLoading(int _loadItemIdx, System.Action _callback, System.Action<float> _completionRatioCallback)
    {
        switch (_loadItemIdx)
        {
            case 0:
                fragmentsDatas = GameDataManager.PlayerDataManager.FragmentData;
                pageLoading(1, _callback, _completionRatioCallback);
                break;
            case 1:
                if (_callback != null)
                {
                    _callback();
                }
                break;
            default:
                if (_callback != null)
                {
                    _callback();
                }
                break;
        }
    }

    /// <summary>
    /// The panel's create callback is wired before loading; data and the enter animation are
    /// applied in the loading callback, and the base entering runs last.
    /// </summary>
    protected override void firstPageEntering()
    {
        fragmentPanel = MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.InventoryFragment) as InventoryFragmentPanel;
        fragmentPanel.PlayAnimation(0, true);
        fragmentPanel.OnCreatePart = onSelected;

        pageLoading(() =>
        {
            fragmentPanel.SetData(fragmentsDatas);
            fragmentPanel.PlayViewEnterAnimation();
        });

        base.firstPageEntering();
    }

    /// <summary>
    /// Builds the config for a PartData popup. The title formats the part type's name, and the
    /// message formats owned versus required counts, e.g. 3 owned of 10 needed.
    /// </summary>
    PartDataPopup AddPartDataPopup(string partId)
    {
        PartsData partData = GameDataManager.PartsDataManager.CreatePartsData(partId);//Equip data for display
        Dictionary<string, object> _config = new Dictionary<string, object>();
        _config.Add("TYPE", "PartData");
        _config.Add("PART_DATA", partData);
        PartsType partsType = PartsDataManager.GetPartsTypeByPartId(partId);

        _config.Add("TITLE", string.Format(TwitchyDynamicLocalizer.Get("BUILD_FRAGMENT_TITLE"), TwitchyDynamicLocalizer.Get(partsType.GetName())));
        _config.Add("MSG", string.Format(TwitchyDynamicLocalizer.Get("BUILD_FRAGMENT_MSG"), fragmentsDatas[partId], partData.frag));
        _config.Add("OK", TwitchyDynamicLocalizer.Get("CONFIRM"));

        // Adds DISABLE_OK only when more fragments are needed than owned: 10 > 3 disables OK,
        // while 10 of 10 keeps it enabled.
        if (partData.frag > fragmentsDatas[partId])
        {
            _config.Add("DISABLE_OK", true);
        }

        return PopupController.AddPopup(_config) as PartDataPopup;
    }

    protected void onSelected(string _fragmentID)
    {
        var partDataPopup = AddPartDataPopup(_fragmentID);

        // Only an Ok response goes on to CreatePart; any other response does nothing.
        partDataPopup.onResponded += responded =>
        {
            if (responded == PopupPanel.ResponseEnum.Ok)
            {
                CreatePart(_fragmentID);
            }
        };
    }

    /// <summary>
    /// Repeats the popup's checks before redeeming, in order: a full part slot for this type first,
    /// then the fragment count read from the parts dictionary's "frag" entry.
    /// </summary>
    protected void CreatePart(string _fragmentID)
    {
        int currentFrag = fragmentsDatas[_fragmentID];
        Dictionary<string, object> partData = GameDataManager.PartsDataManager.GetPartsDict(_fragmentID);
        int requireFrag = System.Convert.ToInt32(partData["frag"]);
        PartsType partsTyps = PartsDataManager.GetPartsTypeByPartId(_fragmentID);

        var currEquip = GameDataManager.PlayerDataManager.CheckPartInventory();
        // When the inventory check reports this part's type, an inventory-full popup is shown
        // whose Yes leads to the inventory page, and no redeem happens.
        if (currEquip.Contains(partsTyps))
        {
            PopupPanel popup = PopupController.AddInventoryFullPopup(currEquip);
            popup.onResponded = (_response) =>
            {
                if (_response == PopupPanel.ResponseEnum.Yes)
                {
                    MainUIController.Instance.MoveTo("SHOP/INVENTORY");
                }
            };
            return;
        }

        if (currentFrag < requireFrag)
        {
            PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("FRAGMENT_NOT_ENOUGH"));
        }
        else
        {
            // The loader is added before the request and removed in the callback on both outcomes;
            // on success the panel gets the quantity returned by the server.
            addPage(MainUIController.PageEnum.Loader, null, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
            CustomizationAPIHandler.RedeemFragments(_fragmentID, (bool _isSuccess, int _qty) =>
            {
                if (_isSuccess == true)
                {
                    fragmentPanel.UpdateFragments(_fragmentID, _qty);
                    ShowGotItemPopup(partData);
                }
                removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
            });
        }
    }

    /// <summary>
    /// Shows a one-cell item popup filled from the part's dictionary; the icon uses "modelId" when
    /// present, else "id".
    /// </summary>
    private void ShowGotItemPopup(Dictionary<string, object> partData)
    {
        ItemListPopup pop = PopupController.AddPopup(new Dictionary<string, object>{
                {"TYPE", "Items"},
                {"MSG", TwitchyDynamicLocalizer.Get("SHELL_ASSEMBLE")}
            }) as ItemListPopup;

        pop.SetItems(1, (int idx, PartItemCell item)=>{
            string _id = partData["id"].ToString();
            int _grade = System.Convert.ToInt32(partData["grade"]);
            string _modelId = _id;
            if (partData.ContainsKey("modelId"))
            {
                _modelId = (string)partData["modelId"];
            }
            PartsType _PType = PartsDataManager.GetPartsTypeByPartId(_id);

            item.Text = string.Empty;
            item.rank = UIResourceManager.GetGradeIcon((GradeStar)_grade);
            UIResourceManager.SetPartIcon(_modelId, item.IconImage,_PType, true);
            // Body parts also tint the icon with the stored color value and set the sticker as the
            // cover image.
            if (_PType == PartsType.body)
            {
                int color = System.Convert.ToInt32(partData["color"]);
                UnityEngine.Color shellColor = Twitchy.Util.IntToColor(color);
                string shellSticker = (string)partData["sticker"];
                //Set shell color
                item.IconImage.color = shellColor;
                //Set shell sticker
                UIResourceManager.SetPartIcon(shellSticker, item.IconCoverImg, _PType, true);
            }
            return true;
        });
    }
}
