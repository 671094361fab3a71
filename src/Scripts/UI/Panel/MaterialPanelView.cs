/*
 * Builds a grid of material cells from a material-id to quantity map and tracks how many of each
 * cell the player has picked. SetData must supply the data and a popup toggle callback before Set.
 * Set rebuilds both lookup dictionaries and creates the cells. Clicking a cell either clears its
 * highlight or opens the number popup to choose a count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MaterialPanelView: UIPanelView
{
	protected Dictionary<string, int> materialData;
	/// <summary>
	/// Maps each cell back to its material id. One material can own several cells.
	/// </summary>
	protected Dictionary<MaterialCell, string> materialCellsDict;
	protected System.Action<bool> handleAddOrRemoveNumberPopupPanelPage;
	/// <summary>
	/// Stores the count chosen for each highlighted cell.
	/// </summary>
	protected Dictionary<MaterialCell, int> materialCellsSelected;

	/// <summary>
	/// Largest stack a single cell shows. Bigger quantities are split across several cells.
	/// </summary>
	[SerializeField]
	protected int materialCellMaxQuantity = 99;

	[SerializeField]
	protected MaterialCell materialCellPrefab;

	[SerializeField]
	protected GameObject materialCellsContainer;

	protected int highlightedCellNum;

	/// <summary>
	/// Each pass takes up to materialCellMaxQuantity from the remaining quantity. 250 with a
	/// maximum of 99 gives cells of 99, 99 and 52. A quantity of zero or less creates no cell.
	/// </summary>
	protected void createMatieralCell(string matId, int qty)
	{
		int remainQty = qty;
		int setMaxQty;
		// set cell by quantity 
		while (remainQty > 0)
		{
			setMaxQty = materialCellMaxQuantity;
			if (remainQty < materialCellMaxQuantity) {
				setMaxQty = remainQty;
			}
			//set new material cell
			MaterialCell newMaterialCell = GameObject.Instantiate (this.materialCellPrefab);
			newMaterialCell.ThumbnailImgs [0].sprite = ResourcesManager.GetIcon (matId);
			newMaterialCell.Quantity = setMaxQty;
			newMaterialCell.transform.SetParent(materialCellsContainer.transform, false);
			materialCellsDict.Add (newMaterialCell, matId);

			MaterialCell tempMaterialCell = newMaterialCell;
			// The click delegate captures this particular cell, so each click reports its own
			// cell.
			newMaterialCell.WdBtns [0].onClick += delegate(GameObject _go) {
				atMaterialCellClicked(tempMaterialCell);
			};

			remainQty -= materialCellMaxQuantity;
		}
	}

	protected void atMaterialCellClicked(MaterialCell _cell)
	{
		int selectedValue = 0;
		// Clicking a highlighted cell returns it to default. Otherwise the number popup opens with
		// the cell's quantity as both limit and start value.
		if (_cell.CurrentState == SelectableCell.State.Highlight) {
			_cell.CurrentState = SelectableCell.State.Default;
		} else {
			handleAddOrRemoveNumberPopupPanelPage (true);
			NumberPopPanel numberPopPanel = (NumberPopPanel)MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.NumberPopPanel);
			numberPopPanel.SetData (_cell.Quantity, _cell.Quantity);
			// The popup callback records a positive choice directly in materialCellsSelected and
			// always tells the owner to close the popup page.
			numberPopPanel.onSelected += delegate(bool _isSelected, int _value) {
				if (_isSelected) {
					if (_value > 0) {
						_cell.CurrentState = SelectableCell.State.Highlight;
						_cell.HighlightNo = _value.ToString ();
						selectedValue = _value;
						materialCellsSelected [_cell] = selectedValue;
					}
				}
				handleAddOrRemoveNumberPopupPanelPage (false);
			};
		}

		// This block uses selectedValue as it stands when the method reaches it, and removes or
		// stores the entry to match.
		if (selectedValue == 0) {
			if (materialCellsSelected.ContainsKey (_cell)) {
				materialCellsSelected.Remove (_cell);
			}
		} else {
			if (materialCellsSelected.ContainsKey (_cell)) {
				materialCellsSelected [_cell] = selectedValue;
			} else {
				materialCellsSelected.Add (_cell, selectedValue);
			}		
		}
	}

	protected void setMaterialCells()
	{
		materialCellsDict = new Dictionary<MaterialCell, string>();
		materialCellsSelected = new Dictionary<MaterialCell, int>();
		foreach(KeyValuePair<string, int> item in materialData)
		{
			createMatieralCell(item.Key, item.Value);
		}
	}

	protected override void Set()
	{
		setMaterialCells();		

		base.Set();
	}

	public void SetData(Dictionary<string, int> _materialData, System.Action<bool> _handleAddOrRemoveNumberPopupPanelPage)
	{
		materialData = _materialData;
		handleAddOrRemoveNumberPopupPanelPage = _handleAddOrRemoveNumberPopupPanelPage;
	}
}
