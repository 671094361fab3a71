using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using Twitchy.Localization;

/// <summary>
/// The confirm Popup that also provides multiple options / selections.
/// Open this popup with setting and item prefabs.
/// </summary>
public class SelectionPopup : ConfirmPopup
{
    /// <summary>
	/// Triggers when an option is selected with its index.
	/// </summary>
    public Action<int> onSelected;

    /// <summary>
    /// The container for the item setter.
    /// </summary>
    [SerializeField]
    private ItemCellSetter itemCellSetter;

    /// <summary>
    /// The message format pattern when an option is selected.
    /// </summary>
    private string selectedMsg;

    /// <summary>
    /// The container for internal buttons.
    /// </summary>
    [SerializeField]
    private Transform buttonGroup;

    /// <summary>
    /// The layout controller of the selections, for setting the cell size.
    /// </summary>
    [SerializeField]
    private GridLayoutGroup optionsLayoutGroup;

    /// <summary>
    /// The selected index. If no matches, -1.
    /// </summary>
    private int selected = -1;

    /// <summary>
	/// Initialize the internal data.
	/// </summary>
	/// <param name="_originalData">Original data.</param>
	public override void setPopupData( Dictionary<string, object> _originalData )
	{
        // TITLE is required; a missing key throws KeyNotFoundException. Every other key is
        // optional.
        this.valueAry[0].text = (string)_originalData[ "TITLE" ];

        if(_originalData.ContainsKey("NO"))
        {
            this.valueAry[3].text = (string)_originalData[ "NO" ];
        }
        else
        {
            this.internalButtonAry[1].gameObject.SetActive( false );
        }
        if(_originalData.ContainsKey("YES"))
        {
            this.valueAry[2].text = (string)_originalData[ "YES" ];
        }
        else
        {
            this.internalButtonAry[1].gameObject.SetActive( false );
        }
        
        if(_originalData.ContainsKey("NO_CANCEL"))
        {
            canCancel = false;
        }

        // The button group is shown only while the second internal button is active, so hiding
        // that button also hides the whole group.
        buttonGroup.gameObject.SetActive(internalButtonAry[1].gameObject.activeSelf);

        if(_originalData.ContainsKey("SELECTED"))
        {
            // The selection is applied while cells are built. An index outside the options leaves
            // every cell unselected.
            selected = Convert.ToInt32(_originalData["SELECTED"]);
        }

        // The message header will have a format with current selected option title.
        if(_originalData.ContainsKey("CURRENT_SELECT"))
        {
            // With CURRENT_SELECT the message appears only once an option is selected. The pattern
            // takes the option text as {0}; for example, "Current: {0}" with "Easy" gives
            // "Current: Easy".
            this.selectedMsg = (string)_originalData["CURRENT_SELECT"];
        }
        else if(_originalData.ContainsKey("MSG"))
        {
            //normal mode
            this.valueAry[1].text = (string)_originalData[ "MSG" ];
        }
        else
        {
            // no message
            this.valueAry[1].gameObject.SetActive(false);
        }

        if(_originalData.ContainsKey("SMALL_OPTIONS"))
        {
            Vector2 size = optionsLayoutGroup.cellSize;
            // Only the cell width changes, to 200; the height stays as the layout sets it.
            size.x = 200;
            optionsLayoutGroup.cellSize = size;
        }

        if(_originalData.ContainsKey("OPTIONS"))
        {
            List<string> options = (List<string>)_originalData["OPTIONS"];
            // Only the key's presence matters. When present, each option string is treated as a
            // localization key.
            bool localize_options = _originalData.ContainsKey("LOCALIZE_OPTIONS");
            itemCellSetter.SetItems(options.Count,(int idx, ItemCell cell) =>
            {
                OptionCell option = (OptionCell)cell;
                if(localize_options)
                {
                    option.Text = TwitchyDynamicLocalizer.Get(options[idx]);
                }
                else
                {
                    option.Text = options[idx];
                }
                if(selected == idx)
                {
                    option.Selected();
                    if(!Util.IsNullOrEmpty(this.selectedMsg))
                    {
                        this.valueAry[1].text = string.Format(this.selectedMsg, option.Text);
                    }
                }
                else
                {
                    option.Unselect();
                }

                option.SetupButtonListener(idx, onSelectCell);
                return true;
            },()=> {
            });
        }        
    }

    /// <summary>
    /// Select the specified cell and update the UI appearance.
    /// </summary>
    /// <param name="idx">Index of the cell to be selected.</param>
    public void SetSelected( int idx )
    {
        // selected stays -1 until the first selection, so on the first call there is no previous
        // cell to clear.
        if(selected != -1)
        {
            OptionCell prev = (OptionCell)itemCellSetter.GetItem(selected);
            prev.Unselect();
        }

        // idx must refer to an existing cell, and that cell must be an OptionCell for the cast to
        // succeed.
        OptionCell current = (OptionCell)itemCellSetter.GetItem(idx);
        current.Selected();
        // SetSelected never invokes onSelected; only a tap routed through onSelectCell does.
        selected = idx;

        if(!Util.IsNullOrEmpty(this.selectedMsg))
        {
            this.valueAry[1].text = string.Format(this.selectedMsg, current.Text);
        }
    }

    /// <summary>
    /// Bypass function to set the options by ItemCell.
    /// </summary>
    /// <param name="itemSetter">Item setter callback delegate.</param>
    public void SetOptions(int optionCount, ItemCellSetter.ItemSetterDelegate itemSetter)
    {
        // The caller's delegate must handle cell text, selection state and button listeners
        // itself. None of that is done here.
        itemCellSetter.SetItems(optionCount, itemSetter, null);
    }

    /// <summary>
	/// Set up the options by string array.
	/// </summary>
	/// <param name="options">Options array.</param>
	public void SetOptions( params string[] options )
	{
        itemCellSetter.SetItems(options.Length,(int idx, ItemCell cell) =>
        {
            OptionCell option = (OptionCell)cell;
            option.Text = options[idx];
            if(selected == idx)
            {
                option.Selected();
                if(!Util.IsNullOrEmpty(this.selectedMsg))
                {
                    this.valueAry[1].text = string.Format(this.selectedMsg, options[idx]);
                }
            }
            else
            {
                option.Unselect();
            }

            option.SetupButtonListener(idx, onSelectCell);
            return true;
        },()=> {
            //after add children
            this.valueAry[1].transform.SetAsLastSibling();
        });
	}

    /// <summary>
    /// The callback that selects a cell.
    /// </summary>
    /// <param name="idx">Index.</param>
    /// <param name="cell">Item cell.</param>
    private void onSelectCell( int idx, ItemCell cell )
    {
        if(selected != -1)
        {
            OptionCell prev = (OptionCell)itemCellSetter.GetItem(selected);
            prev.Unselect();
        }
        
        OptionCell current = (OptionCell)itemCellSetter.GetItem(idx);
        current.Selected();
        selected = idx;

        if(!Util.IsNullOrEmpty(this.selectedMsg))
        {
            this.valueAry[1].text = string.Format(this.selectedMsg, current.Text);
        }
        
        // onSelected fires only after the highlight and message already reflect the new choice.
        if(onSelected != null)
        {
            onSelected(idx);
        }
    }
}
