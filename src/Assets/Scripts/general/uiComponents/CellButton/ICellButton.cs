/*
 * Contract for a list cell: expose a Button, register an index-and-cell click callback, and invoke
 * a click.
 */
using UnityEngine;
using UnityEngine.UI;

public interface ICellButton
{
    Button CellButton { get; }
    void SetupButtonListener(int idx, System.Action<int, ItemCell> callback);
    void InvokeClickButton();
}
