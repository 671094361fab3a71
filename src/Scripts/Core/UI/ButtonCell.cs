/*
 * Wraps a Unity Button in a list cell. SetupButtonListener stores an index and a callback and
 * hooks the button's click; a click, or a direct call to InvokeClickButton, passes that index and
 * this cell to the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ButtonCell : ItemCell, ICellButton
{
    private Action<int, ItemCell> OnClickButton;

    [SerializeField]
    protected Button button;
    [SerializeField]
    protected int buttonIdx = -1;

    #region PUBLIC
    public void SetupButtonListener(int idx, Action<int, ItemCell> callback)
    {
        buttonIdx = idx;
        OnClickButton = callback;

        button.onClick.AddListener(onClickButton);
    }

    public void InvokeClickButton()
    {
        OnClickButton?.Invoke(buttonIdx, this);
    }

    public Button CellButton => button;
    #endregion

    #region EVENT
    private void onClickButton()
    {
        this.InvokeClickButton();
    }
    #endregion
}
