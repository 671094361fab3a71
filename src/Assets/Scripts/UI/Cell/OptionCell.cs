/*
 * A text cell with one button and a background that swaps between the selected and unselected
 * sprites. Clicks report the stored index and the cell to a single callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class OptionCell : ItemTextCell, ICellButton
{
    private Action<int, ItemCell> OnClickButton;

    [SerializeField] protected Button button;
    [SerializeField] protected Image bgImage;
    [SerializeField] protected Sprite selectBG;
    [SerializeField] protected Sprite unselectBG;

    [SerializeField] protected int buttonIdx = -1;

    public void SetupButtonListener(int idx, Action<int, ItemCell> callback)
    {
        buttonIdx = idx;
        OnClickButton = callback;

        // button Listener add
        button.onClick.AddListener(onClickButton);
    }

    /// <summary>
    /// Public so code can raise the same callback as a click. It does nothing until
    /// SetupButtonListener has supplied a callback.
    /// </summary>
    public void InvokeClickButton()
    {
        if (OnClickButton != null)
        {
            OnClickButton(buttonIdx, this);
        }
    }

    public Button CellButton { get { return button; } }

    private void onClickButton()
    {
        InvokeClickButton();
    }

    public Image BgImage
    { 
        get { return bgImage; } 
    }

    public void Selected()
    {
        bgImage.sprite = selectBG;
    }

    public void Unselect()
    {
        bgImage.sprite = unselectBG;
    }
}
