using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The edit page's panel: shows how full the part inventory of the chosen type is.
/// </summary>
public class EditPanel : UIPanelView {
    [SerializeField]
    protected Text inventorySizeText;

    public void SetInventorySize(int _currentSize, int _maxSize) {
        inventorySizeText.text = _currentSize + "/" + _maxSize;
    }
}
