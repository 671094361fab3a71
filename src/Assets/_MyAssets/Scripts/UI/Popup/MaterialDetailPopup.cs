/*
 * Shows a popup for one material: its icon and grade, how many are owned, and a slider and text
 * field for choosing how many to sell. Tabs list the stages where the material drops and the parts
 * it comes from. SetData loads the material record and wires both inputs to setCurrentValue. That
 * method clamps the quantity and copies it into the slider, the field and the total price. The
 * sell button passes the chosen quantity to onSellMat. stageList is shared between the drop-list
 * builder and the stage click handler, which looks stages up by index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Twitchy;
using Twitchy.Localization;

public class MaterialDetailPopup : MessagePopup
{
    public Action<int> onSellMat;

    /// <summary>
    /// maxValue is the owned count and the upper bound for both inputs. currentValue is the
    /// quantity chosen to sell.
    /// </summary>
    protected int maxValue;
    protected int currentValue;
    protected int pricePerUnit;

    [SerializeField]
    protected Slider valueSlider;

    [SerializeField]
    protected InputField valueInput;

    [SerializeField]
    protected PartItemCell matItemCell;

    [SerializeField]
    protected UITabbedFolder tabbedFolder;

    [SerializeField]
    protected DividedItemCellSetter dropSourceCellSetter;
    [SerializeField]
    protected ScrollRectItemListener dropScrollListener;

    [SerializeField]
    protected ItemCellSetter decomSourceCellSetter;
    [SerializeField]
    protected ScrollRectItemListener decomScrollListener;

    [SerializeField]
    protected TwitchyAnimationController loaderAnimationController;

	/// <summary>
	/// Holds each drop-source stage name in the order its cell was built, including names whose
	/// cells are then skipped. The click handler receives an index into this list.
	/// </summary>
	private List<string> stageList;

    /// <summary>
    /// This overload is the slider listener. It truncates to an int, then writes the value back to
    /// the field and the slider so the two inputs stay in step.
    /// </summary>
    void setCurrentValue(float _value)
    {
        this.currentValue = (int)_value;
        this.valueInput.text = currentValue.ToString();
        this.valueSlider.value = this.currentValue;
        if(this.valueAry.Length > 0 && this.valueAry[1] != null)
        {
            // The total sell price is quantity times unit price, so 5 units at 30 each shows 150.
            this.valueAry[1].text = (this.currentValue * this.pricePerUnit).ToString();
        }

        // Selling is allowed only after the tutorial and only for a quantity above zero.
        buttonList[0].interactable = MainUIController.Instance.TutorialDone && this.currentValue > 0;
    }

    /// <summary>
    /// This overload is the text-field listener. Text that does not parse and negative numbers
    /// become 0, and values above maxValue are clamped. With 120 owned, "150" becomes 120 and "abc"
    /// becomes 0.
    /// </summary>
    void setCurrentValue(string _valueStr)
    {
        int val = 0;

        if(!Int32.TryParse(_valueStr, out val) || val < 0)
        {
            this.setCurrentValue(0);
        }
        else if(val > this.maxValue)
        {
            this.setCurrentValue(this.maxValue);
        }
        else
        {
            this.setCurrentValue(val);
        }
	}

	void HandleOnClickStage(int idx, ItemCell cell)
	{
		// The stage name must contain an 's'. The text before the first 's' is its category, so
		// "e2s5" gives category "e2".
		int i = stageList[idx].IndexOf('s');
		string stageBelongsCategory = stageList[idx].Substring(0,i);
		// A category starting with 'e' routes to the activity path, giving
		// "RACE/ACTIVITY/e2/e2s5". Any other category routes to the story path.
		if(stageBelongsCategory[0] == 'e')
		{
			MainUIController.Instance.MoveTo("RACE/ACTIVITY/" + stageBelongsCategory + "/" + stageList[idx]);
		}
		else
		{
			MainUIController.Instance.MoveTo("RACE/STORY/" + stageBelongsCategory+ "/" + stageList[idx]);
		}
		// Navigating to a stage also closes this popup with the default response.
		this.OnPopupResponded(PopupPanel.ResponseEnum.Default);
	}

    protected override void OnClickButton(int idx)
    {
        // Only button 0, the sell button, does anything here, and only after the tutorial. The
        // base handler is not called.
        if(MainUIController.Instance.TutorialDone && idx == 0 && this.onSellMat != null)
        {
            this.onSellMat(this.currentValue);
        }
    }

    protected override void SetInternalBtns ()
    {
        // Tab switching is subscribed before the base wiring runs.
        this.tabbedFolder.onSwitchTab += HandleOnSwitchTab;

        base.SetInternalBtns ();
    }

    void HandleOnSwitchTab (int idx)
    {
        // The drop scroll listener is pointed at the selected tab's content. Only that tab's image
        // stays enabled.
        this.dropScrollListener.TargetScrollRect.content = this.tabbedFolder.Contents[idx].GetComponent<RectTransform>();
        for(int i = 0; i < tabbedFolder.TabsImgs.Length; i++)
        {
            this.tabbedFolder.TabsImgs[i].enabled = i == idx;
        }
    }

    public void SetData(string matId, int matQty)
    {
        this.maxValue = matQty;
        // The quantity starts at 1 on every call.
        this.currentValue = 1;
        this.valueSlider.maxValue = this.maxValue;
        this.setCurrentValue(this.currentValue);
        var matData = GameDataManager.PartsDataManager.GetMaterialData(matId);

        this.pricePerUnit = Convert.ToInt32(matData["sellCost"]);

        UIResourceManager.SetMaterialIcon(matId, this.matItemCell.IconImage);
        this.matItemCell.rank = UIResourceManager.GetGradeIcon((GradeStar)Convert.ToInt32(matData["grade"]));

        // These listeners are added on each SetData call, and earlier ones are not removed.
        this.valueSlider.onValueChanged.AddListener(this.setCurrentValue);
        this.valueInput.onEndEdit.AddListener(this.setCurrentValue);

        this.valueAry[0].text = matQty.ToString();
        this.valueAry[1].text = (this.currentValue * this.pricePerUnit).ToString();
        // The label turns the "mat_" prefix into "NO." and appends the localized name, so
        // "mat_012" gives "NO.012 " followed by that name.
        this.valueAry[2].text = (matId.Replace("mat_","NO.") + " " + TwitchyDynamicLocalizer.Get(matId));

        var sourceData = (Dictionary<string, object>)matData["source"];
        SetSourceData(sourceData);

        buttonList[0].interactable = MainUIController.Instance.TutorialDone && matQty > 0;

        base.Set();
    }

    /// <summary>
    /// Refreshes the counts after the owned quantity changes. It resets the chosen quantity to 1
    /// but keeps the price, icon and source lists.
    /// </summary>
    public void UpdateQty(int matQty)
    {
        this.maxValue = matQty;
        this.currentValue = 1;
        this.valueSlider.maxValue = this.maxValue;
        this.setCurrentValue(this.currentValue);

        this.valueAry[0].text = matQty.ToString();
        this.valueAry[1].text = (this.currentValue * this.pricePerUnit).ToString();
        buttonList[0].interactable = MainUIController.Instance.TutorialDone && matQty > 0;
    }

    void SetSourceData(Dictionary<string, object> sourceData)
    {
		// Any missing "act", "event" or "parts" key leaves an empty list, which adds no cells for
		// that source.
		stageList = new List<string>();
        List<object> storySource = new List<object>();
        if(sourceData.ContainsKey("act"))
        {
            storySource = (List<object>)sourceData["act"];
        }
        List<object> eventSource = new List<object>();
        if (sourceData.ContainsKey("event"))
        {
            eventSource = (List<object>)sourceData["event"];
        }

        List<object> partsSource = new List<object>();
        if (sourceData.ContainsKey("parts"))
        {
            partsSource = (List<object>)sourceData["parts"];
        }

        // Event cells are added only from the story batch's completion callback, so story rows
        // come first. The drop items are enabled once both batches are done.
        AddDropSource("STORY", storySource, delegate {
            AddDropSource("EVENT", eventSource, delegate {
                dropScrollListener.EnableItems();
            });
        });

        AddDecomSource(partsSource);
    }

    void AddDropSource(string type, List<object> sourceList, Action callback)
    {
        
		// Each batch starts with a divider labelled with the localized type name.
		this.dropSourceCellSetter.AddDivider((int idx, ItemCell item)=> {
			ItemTextCell textItem = (ItemTextCell)item;
			textItem.Text = TwitchyDynamicLocalizer.Get(type);
			return true;
		});
        // Stages that are still locked are drawn at 40% opacity.
        Color disableColor = new Color(1f, 1f, 1f, 0.4f);
        this.dropSourceCellSetter.AddItems(sourceList.Count, (idx, item) => {
			OptionCell itemCell = (OptionCell)item;
			string stgName = (string)sourceList[idx];
			
            //公測先把副本隱藏
            stageList.Add(stgName);
            // The name is added to stageList before the hidden-category check. Skipped entries
            // still take an index, and each shown cell gets the index of its own entry.
            int i = stgName.IndexOf('s');
		
            string stageBelongsCategory = stgName.Substring(0,i);

            // In the EVENT batch the "e0" category is skipped by returning false. In every other
            // batch "a0" is skipped. Story rows show "category - stage".
            if(type == "EVENT")
            {
                if(stageBelongsCategory == "e0")
                {
                    return false;
                }
                else
                {
                    itemCell.Text = TwitchyDynamicLocalizer.Get(stgName);
                }
            }
            else
            {
                if(stageBelongsCategory == "a0")
                {
                    return false;
                }
                else
                {
                    itemCell.Text = TwitchyDynamicLocalizer.Get(stageBelongsCategory) + " - " + TwitchyDynamicLocalizer.Get(stgName);
                }
            }

			if (GameDataManager.PlayerDataManager.IsStageUnlock (stgName)) {
				itemCell.CellButton.interactable = true;
			} else {
				itemCell.CellButton.interactable = false;
				itemCell.BgImage.color = disableColor;
			}
			// stageList.Count - 1 is the index of the name just added, which HandleOnClickStage
			// reads back.
			itemCell.SetupButtonListener (stageList.Count-1, HandleOnClickStage);
            var scrollItem = item.GetComponent<ScrollRectItem>();
            // Cell content stays hidden until the scroll listener enables its items.
            scrollItem.HideContent();
            this.dropScrollListener.AddItem(scrollItem);
            return true;
		}, delegate { callback(); });
	}

    void AddDecomSource(List<object> partsSource)
    {
        this.decomSourceCellSetter.SetItems(partsSource.Count, (idx, item) => {
            var partsId = (string)partsSource[idx];

            var partCell = (PartItemCell)item;

            // Part ids with no parts record are skipped by returning false.
            if (!GameDataManager.PartsDataManager.HasPartsDict(partsId))
            {
                return false;
            }


            var partDict = GameDataManager.PartsDataManager.GetPartsDict(partsId);
            // The icon uses the record's "modelId" when it has one, and otherwise the part id
            // itself.
            string modelId = partsId;

            if (partDict.ContainsKey("modelId"))
                modelId = (string)partDict["modelId"];

            PartsType partType = PartsDataManager.GetPartsTypeByPartId(partsId);
            UIResourceManager.SetPartIcon(modelId, partCell.IconImage, partType);

            partCell.Type = PartItemCell.ItemType.part;
            int partGrade = System.Convert.ToInt32(partDict["grade"]);
            partCell.rank = UIResourceManager.GetGradeIcon((GradeStar)partGrade);

            // Body parts are also tinted with their stored color and get their sticker drawn on
            // the cover image.
            if (partType == PartsType.body)
            {
                string stickerId = partDict["sticker"].ToString();
                
                //染色
                int pColor = System.Convert.ToInt32(partDict["color"]);
                partCell.IconImage.color = Util.IntToColor(pColor);
                //sticker 讀 IconCoverImg
                UIResourceManager.SetPartIcon(stickerId, partCell.IconCoverImg, partType);
            }

			var scrollItem = item.GetComponent<ScrollRectItem>();
			scrollItem.HideContent();
			this.decomScrollListener.AddItem(scrollItem);
			return true;
		}, delegate { 
            this.decomScrollListener.EnableItems();
            // After the part list is built, the second tab's content is hidden.
            this.tabbedFolder.Contents[1].SetActive(false);
        });
	}

    public void ShowLoader()
    {
        loaderAnimationController.gameObject.SetActive(true);
    }

    public void HideLoader()
    {
        loaderAnimationController.gameObject.SetActive(false);
    }
}
