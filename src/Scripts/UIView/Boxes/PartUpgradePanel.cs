/*
 * Runs the part-upgrade screen, where the player picks up to five inventory parts to feed into one
 * target part and sees the effect before confirming. SetData loads the target, resets the
 * selection and fills the grid. Each cell tap goes through HandleOnPartPicked to atPartFocused,
 * which toggles the part in partsIDsSelected and keeps fodderExpSum, the cost, the experience bar
 * and the preview in step with it. The upgrade button, or ForceUpgrade, hands a copy of the
 * selection to OnPartsSelected. SortItems only reorders the existing cells, and a long press opens
 * a preview popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Twitchy.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace Twitchy
{
    public class PartUpgradePanel : UIPanelView
    {
        public System.Action<int> onClickSort;
        [SerializeField]
        protected Slider expValueBar;

        protected PartsType type;
        protected EditablePartTypeEnum editablePartType;
        protected List<string> partInvsIDs;
        protected string targetPartId;

        [SerializeField]
        protected Image levelUpImage;

        /// <summary>
        /// Upper limit on fodder parts per upgrade; atPartFocused refuses further picks once the
        /// set holds this many.
        /// </summary>
        protected int maxPartSelectNum = 5;
        /// <summary>
        /// Inventory IDs of the chosen fodder parts; being a set, a part can be in it at most once,
        /// and every tap either adds or removes the ID.
        /// </summary>
        protected HashSet<string> partsIDsSelected = new HashSet<string>();
        private PartsData targetPartData;
        private int upgradeCost;
        /// <summary>
        /// Running total of the fodderExp of every part in partsIDsSelected, raised and lowered one
        /// part at a time, so it must be zeroed whenever the set is cleared.
        /// </summary>
        private int fodderExpSum;
        /// <summary>
        /// Raw stored record of the target part, used by UpdatePartDataAfter as the template for
        /// the previewed, post-upgrade part.
        /// </summary>
        private Dictionary<string, object> origPartDict;

        public System.Action<List<string>> OnPartsSelected;

        [SerializeField]
        private PartsDetailsBox partsDetailsAfter;

        [SerializeField]
        private ItemCellSetter partCellSetter;

        [SerializeField]
        private ScrollRectItemListener scrollRectItemListener;

        [SerializeField]
        private GridLayoutGroup gridLayoutGroup;

        protected TwitchyGeneralInterface cellContinaer
        {
            get
            {
                return interfaces[0];
            }
        }

        protected string partIDFocused;

        protected override void OnEnable()
        {
            base.OnEnable();

            // Flurry Tracking
            FlurryTopManager.LogEnterPage("Edit", "Part Upgrade");
        }

        /// <summary>
        /// Checks run in order: the target is at max level, the cell is in use, then the part is
        /// locked. Each shows a queued popup and leaves the selection unchanged. Example:
        /// currentExp 40, maxExp 100, upgradeCost 500, with parts worth 30 and 50 selected:
        /// fodderExpSum is 80, valueAry[0] reads "2/5", valueAry[1] "1000", valueAry[2] "120/100",
        /// and the bar gets 1.2, which the slider clamps to its range.
        /// </summary>
        protected void atPartFocused(int idx, ItemCell item)
        {
            if (targetPartData.level >= targetPartData.maxLevel)
            {
                PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("PARTS_LEVEL_MAX"), string.Empty, PopupController.PopupActionEnum.Queue);
                return;
            }

            var invID = partInvsIDs[idx];
            PartSelectCell partCell = ((PartSelectCell)item);

            if (partCell.IsInUse())
            {
                PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("UNABLE_SELECT"), string.Empty, PopupController.PopupActionEnum.Queue);
                return;
            }

            if (GameLocalSaveManager.IsPartLocked(invID))
            {
                PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("PARTS_LOCKED"), string.Empty, PopupController.PopupActionEnum.Queue);
                return;
            }

            var partsData = GameDataManager.PlayerDataManager.GetPartsData(invID);

            // 素材パーツ選択
            if (partsIDsSelected.Contains(invID))
            {
                partCell.SetHighligh(false);
                partsIDsSelected.Remove(invID);
                
                valueAry[0].text = partsIDsSelected.Count + "/" + maxPartSelectNum;
                valueAry[1].text = (upgradeCost * partsIDsSelected.Count).ToString();
                fodderExpSum -= partsData.fodderExp;
                float expPercent = (float)(targetPartData.currentExp + fodderExpSum) / (float)targetPartData.maxExp;
                expValueBar.value = expPercent;
                valueAry[2].text = (targetPartData.currentExp + fodderExpSum) + "/" + targetPartData.maxExp;
            }
            else
            {
                // Adding is refused once the slot limit is reached; removing is always allowed.
                if (partsIDsSelected.Count >= maxPartSelectNum)
                {
                    PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("UPGRADE_SLOT_FULL"), string.Empty, PopupController.PopupActionEnum.Queue);
                    return;
                }

                partCell.SetHighligh(false, true);
                partsIDsSelected.Add(invID);
                
                valueAry[0].text = partsIDsSelected.Count + "/" + maxPartSelectNum;
                valueAry[1].text = (upgradeCost * partsIDsSelected.Count).ToString();
                fodderExpSum += partsData.fodderExp;
                float expPercent = (float)(targetPartData.currentExp + fodderExpSum) / (float)targetPartData.maxExp;
                expValueBar.value = expPercent;
                valueAry[2].text = (targetPartData.currentExp + fodderExpSum) + "/" + targetPartData.maxExp;
            }

            // The preview is rebuilt from the total after every change, so it never depends on the
            // order in which parts were picked.
            UpdatePartDataAfter(fodderExpSum);

            // The button can be pressed only while at least one fodder part is selected; the state
            // change is requested rather than applied at once.
            if(partsIDsSelected.Count > 0)
            {
                SetEnableUpgradeBtn(true, false);
            }
            else
            {
                SetEnableUpgradeBtn(false, false);
            }

            // Recorded for both adding and removing, so it holds the last part tapped, not the
            // last part added.
            partIDFocused = invID;
        }

       /// <summary>
       /// A new dictionary is built from origPartDict, so the stored record is not changed. Only
       /// "exp" is replaced with the old value plus addExp before CreatePartsData turns it into a
       /// PartsData whose level reflects the gain. If that level differs from the current one, the
       /// new data is shown with the current data to compare; otherwise the current data is shown
       /// with no comparison.
       /// </summary>
       private void UpdatePartDataAfter(int addExp)
        {
            Dictionary<string, System.Object> partX = new Dictionary<string, System.Object>(origPartDict);
            partX["exp"] = Convert.ToInt32(origPartDict["exp"]) + addExp;
            PartsData partsX = GameDataManager.PartsDataManager.CreatePartsData(partX);
            if (targetPartData.level != partsX.level)
            {
                
                partsDetailsAfter.SetData(TwitchyDynamicLocalizer.Get(targetPartData.partsId), partsX, targetPartData);
                valueAry[3].text = partsX.level + "/" + partsX.maxLevel;
            }
            else
            {
                partsDetailsAfter.SetData(TwitchyDynamicLocalizer.Get(targetPartData.partsId), targetPartData, null);
                valueAry[3].text = targetPartData.level + "/" + targetPartData.maxLevel;
            }
            valueAry[3].text = partsX.level + "/" + partsX.maxLevel;

        }

        /// <summary>
        /// 內部按鈕設置 
        /// </summary>
        protected override void SetInternalBtns()
        {
            // 強化
            internalButtonAry[0].onClick += (GameObject _go) =>
            {
                // The list passed on is a copy, so later taps cannot change what the receiver got.
                AudioManager.PlaySFX(AudioManager.SFXEnum.GeneralBtnClick);
                if (OnPartsSelected != null)
                {
                    OnPartsSelected(new List<string>(partsIDsSelected));
                }
            };
            // This adds the value onClickSort holds right now, so the sort handler must be
            // assigned before this method runs.
            internalButtonAry[1].onSubBtnClicked += onClickSort;

            base.SetInternalBtns();
        }

        protected override void Set()
        {
            // The animation state is set at once so the button starts disabled without a visible
            // transition.
            SetEnableUpgradeBtn(false, true);
            base.Set();
        }

        /// <summary>
        /// パーツ強化リストを設定
        /// </summary>
        /// <param name="_targetPartId">Target part identifier.</param>
        /// <param name="_partInvIds">Part inv identifiers.</param>
        public void SetData(string _targetPartId
            , List<string> _partInvIds
            , Func<int, PartSelectCell, PartsData> itemSetter
            , Action setEndCallback)
        {
            // The selection, scroll listener and experience total are reset here, so SetData can
            // be called again for a new target without leftovers.
            partsIDsSelected.Clear();
            scrollRectItemListener.Reset();
            partInvsIDs = new List<string>(_partInvIds);
            targetPartId = _targetPartId;
            targetPartData = GameDataManager.PlayerDataManager.GetPartsData(targetPartId);
            origPartDict = GameDataManager.PlayerDataManager.GetPlayerPart(targetPartId);

            valueAry[0].text = 0 + "/" + maxPartSelectNum;
            valueAry[1].text = "0";
            fodderExpSum = 0;

            // At max level the bar is hidden and valueAry[2] is left unchanged, which also keeps
            // maxExp out of the division below.
            if (targetPartData.level >= targetPartData.maxLevel)
            {
                expValueBar.gameObject.SetActive(false);
            }
            else
            {
                expValueBar.gameObject.SetActive(true);
                float expPercent = (float)targetPartData.currentExp / (float)targetPartData.maxExp;

                expValueBar.value = expPercent;
                valueAry[2].text = targetPartData.currentExp + "/" + targetPartData.maxExp;
            }
            valueAry[3].text = targetPartData.level + "/" + targetPartData.maxLevel;

            // Cost of one fodder part, based on the target's level when the screen opened; the
            // shown total is this times the number selected.
            upgradeCost = GameDataManager.PartsDataManager.GetUpgradeCost(targetPartData.level);

            //アイテムセルをセットアップ
            partCellSetter.SetItems(
                partInvsIDs.Count,
                (int idx, ItemCell item) =>
                {
                    var partCell = ((PartSelectCell)item);
                    var partInvPartsData = itemSetter(idx, partCell);
                    partCell.PartsData = partInvPartsData;
                    itemSetter(idx, partCell); // 2回以上設定するのは、変化の都度パーツ情報が必要だから
                    partCell.SetupButtonListener(idx, HandleOnPartPicked, HandleOnPartDoubleClick, HandleOnPartHeld);

                    return true;
                },
                () => // 設定終わったのコールバック
                {
                    setEndCallback();
                });

            // The preview starts with the target as both the new and the compared data, the same
            // as having nothing selected.
            partsDetailsAfter.SetData(TwitchyDynamicLocalizer.Get(targetPartData.partsId), targetPartData, targetPartData);

            SetEnableUpgradeBtn(false, false);
        }

        public void SetOrderReversed(bool isPartOrderReversed)
        {
            // The toggle's state index is 0 when the order is reversed and 1 otherwise.
            internalButtonAry[1][0].TwitchyChangerAry[0].CurrentStateIndex = isPartOrderReversed ? 0 : 1;

        }

        /// <summary>
        /// Builds an index list 0..n-1 with each cell's PartsData, sorts the indices with
        /// ComparePartData for the given sort type, and reverses them if asked. It then moves each
        /// cell to its new sibling position and adds it back to the scroll listener. Example: data
        /// ranking indices as 2,0,1 puts cell 2 first. List.Sort is not stable, so parts that
        /// compare equal may swap places.
        /// </summary>
        public void SortItems(string _sortType, bool _isPartsOrderReverse)
        {
            SetOrderReversed(_isPartsOrderReverse);
            List<int> siblingNewIndex = new List<int>();
            List<PartsData> playerPartDataList = new List<PartsData>();
            for (int childIndex = 0; childIndex < partCellSetter.ItemList.Count; childIndex++)
            {
                PartSelectCell _partSelectCell = (PartSelectCell)partCellSetter.ItemList[childIndex];
                siblingNewIndex.Add(childIndex);
                playerPartDataList.Add(_partSelectCell.PartsData);
            }

            scrollRectItemListener.Reset();

            int sortingOrderReverseWeight = _isPartsOrderReverse ? -1 : 1;

            // The grid layout is off while siblings are moved and turned back on at the end, so
            // positions are laid out once for the final order.
            gridLayoutGroup.enabled = false;

            siblingNewIndex.Sort((int x, int y) =>
            {
                return PartsDataManager.ComparePartData(playerPartDataList[x], playerPartDataList[y], _sortType);
            });

            if (_isPartsOrderReverse)
            {
                siblingNewIndex.Reverse();
            }

            for (int i = 0; i < siblingNewIndex.Count; i++)
            {
                // GetItem still takes the index a cell was created with, not its current sibling
                // position.
                var newChild = partCellSetter.GetItem(siblingNewIndex[i]);
                newChild.rectTransform.SetSiblingIndex(i);
                var item = newChild.GetComponent<ScrollRectItem>();
                item.HideContent();
                scrollRectItemListener.AddItem(item);
            }

            scrollRectItemListener.EnableItems();

            gridLayoutGroup.enabled = true;
        }

        /// <summary>
        /// Sends the current selection the same way the upgrade button does, without the click
        /// sound.
        /// </summary>
        public void ForceUpgrade()
        {
            if (OnPartsSelected != null)
                OnPartsSelected(new List<string>(partsIDsSelected));
        }

        /// <summary>
        /// 強化ボタンの有効化か無効化
        /// </summary>
        /// <param name="_isEnable">If set to <c>true</c> is enable.</param>
        public void SetEnableUpgradeBtn(bool _isEnable, bool _isAnimImmediate = false)
        {
            internalButtonAry[0].Btn.interactable = _isEnable;
            // Index 1 is the enabled look and 0 the disabled one. _isAnimImmediate sets
            // CurrentStateIndex directly, and otherwise the method sets RequestedStateIndex.
            int _stateIndex = _isEnable ? 1 : 0;

            if (_isAnimImmediate)
            {
                internalButtonAry[0].TwitchyAnimations[0].CurrentStateIndex = _stateIndex;
            }
            else
            {
                internalButtonAry[0].TwitchyAnimations[0].RequestedStateIndex = _stateIndex;
            }
        }

        /// <summary>
        /// The image rises from y -170 to the centre while fading in over 0.1 s, holds for 0.3 s,
        /// then rises to y 170 while fading out over 0.1 s and is deactivated, about half a second
        /// in all.
        /// </summary>
        public void ShowLevelUpAnimation()
        {
            Color cFrom = new Color(1, 1, 1, 0);
            Color cTo = Color.white;
            Vector2 posFrom = new Vector2(0, -170);
            Vector2 posTo = Vector2.zero;
            Vector2 posEnd = new Vector2(0, 170);

            levelUpImage.gameObject.SetActive(true);
            levelUpImage.color = cFrom;
            levelUpImage.rectTransform.anchoredPosition = posFrom;

            TweenBridge.value(levelUpImage.gameObject, (float val) =>
            {
                levelUpImage.color = Color.Lerp(cFrom, cTo, val);
                levelUpImage.rectTransform.anchoredPosition = Vector2.Lerp(posFrom, posTo, val);
            }, 0, 1, 0.1f)
            .setOnComplete(() =>
            {
                TweenBridge.delayedCall(0.3f, () =>
                {
                    TweenBridge.value(levelUpImage.gameObject, (float val) =>
                    {
                        levelUpImage.color = Color.Lerp(cTo, cFrom, val);
                        levelUpImage.rectTransform.anchoredPosition = Vector2.Lerp(posTo, posEnd, val);
                    }, 0, 1, 0.1f)
                    .setOnComplete(() =>
                    {
                        levelUpImage.gameObject.SetActive(false);
                    });
                });
            });
        }

        private void HandleOnPartPicked(int idx, ItemCell item)
        {
            AudioManager.PlaySFX(AudioManager.SFXEnum.PART_SELECT);
            atPartFocused(idx, item);
        }

        private void HandleOnPartDoubleClick(int arg1, ItemCell arg2)
        {
            //not applicable
        }

        /// <summary>
        /// Holding a part clears its "new" mark in the cell and in local save data, saving at once,
        /// then opens the part preview popup.
        /// </summary>
        private void HandleOnPartHeld(int idx, ItemCell item)
        {
            var invID = partInvsIDs[idx];
            PartsData partsData = GameDataManager.PlayerDataManager.GetPartsData(invID);
            if (GameLocalSaveManager.IsNewPart(partsData.id))
            {
                ((PartSelectCell)item).SetNew(false);
                GameLocalSaveManager.RemoveNewParts(partsData.id);
                GameLocalSaveManager.SaveLastNewParts();
            }

            AddPartPreviewPopup(partsData);
        }

        /// <summary>
        /// The position of the ID in partInvsIDs is the item index the cells were created with; an
        /// unknown ID returns null.
        /// </summary>
        public PartSelectCell GetPartCell(string str)
        {
            int cellIndex = partInvsIDs.IndexOf(str);
            if (cellIndex == -1)
            {
                return null;
            }

            return (PartSelectCell)partCellSetter.GetItem(cellIndex);
        }

        #region Private Methods
        private PartPreviewPopup AddPartPreviewPopup(PartsData partData)
        {
            // The popup is queued, and its title fills the localized fragment title format with
            // the localized name of the part's type.
            PartPreviewPopup newPopup = (PartPreviewPopup)PopupController.AddPopup(new Dictionary<string, System.Object>(){
                { "TYPE", "PartPreview" },
                { "PART_DATA", partData },
                { "TITLE", string.Format(TwitchyDynamicLocalizer.Get("BUILD_FRAGMENT_TITLE"), TwitchyDynamicLocalizer.Get(Util.GetName(partData.type))) },
                { "OK", TwitchyDynamicLocalizer.Get("OK") },
            }, PopupController.PopupActionEnum.Queue);

            return newPopup;
        }
        #endregion
    }
}
