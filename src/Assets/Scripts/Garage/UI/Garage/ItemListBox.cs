using System;
using UnityEngine;

/// <summary>
/// Box that holds a list of item cells and reveals them one after another
/// </summary>
internal class ItemListBox : MonoBehaviour
{
    /// <summary>
    /// Cells shown in this box
    /// </summary>
    private ItemCell[] itemList;

    /// <summary>
    /// Tween that is currently revealing a cell
    /// </summary>
    private Tweener currentTween;

    /// <summary>
    /// Whether the cells have been set up
    /// </summary>
    private bool ready;

    /// <summary>
    /// Stop the reveal and show every cell right away
    /// </summary>
    public void Skip()
    {
        // Before Setup runs, itemList is null, so ready guards the loop and Skip then does
        // nothing.
        if (ready)
        {
            if (currentTween != null)
            {
                // Only the tween of the cell being revealed is held; each following cell is
                // started from the previous tween's completion.
                currentTween.cancel();
            }

            // Every cell is set white, including ones the reveal has not reached yet.
            for (int i = 0; i < itemList.Length; ++i)
            {
                itemList[i].color = Color.white;
                ((PartItemCell)itemList[i]).IconCoverImg.color = Color.white;
            }
        }
    }

    /// <summary>
    /// Create the cells, hidden in black, and let the caller fill each of them
    /// </summary>
    /// <param name="numOfCell">Number of cells to create</param>
    /// <param name="itemPrefab">Prefab of the cell</param>
    /// <param name="cellSetter">Callback that fills the cell with the given index</param>
    public void Setup(int numOfCell, ItemCell itemPrefab, Action<int, ItemCell> cellSetter)
    {
        ready = true;
        // Cells from an earlier Setup are destroyed first; the null check covers the first call.
        for (int i = 0; itemList != null && i < itemList.Length; ++i)
        {
            Destroy(itemList[i].gameObject);
        }
        // A numOfCell of zero gives an empty list, and OpenItems then calls back at once.
        itemList = new ItemCell[numOfCell];

        for (int i = 0; i < numOfCell; ++i)
        {
            // The prefab must be a PartItemCell, because every cell is cast to it here and during
            // the reveal.
            itemList[i] = Instantiate<ItemCell>(itemPrefab);
            itemList[i].rectTransform.SetParent(transform);
            // SetParent keeps world scale by default, so the local scale is reset to one.
            itemList[i].rectTransform.localScale = Vector3.one;
            itemList[i].color = Color.black;
            ((PartItemCell)itemList[i]).IconCoverImg.color = Color.black;
            itemList[i].gameObject.SetActive(true);
            // The setter runs after the cell is parented and darkened, so it works on the cell in
            // place.
            cellSetter(i, itemList[i]);
        }
    }

    /// <summary>
    /// Reveal the cells one by one
    /// </summary>
    /// <param name="callback">Called when every cell is revealed</param>
    public void OpenItems(Action callback)
    {
        // With no cells, or before Setup, the callback still runs, so callers can chain on it.
        if (!ready || itemList.Length == 0)
        {
            callback();
        }
        else
        {
            OpenItem(0, itemList.Length - 1, callback);
        }
    }

    /// <summary>
    /// Reveal the cell with the given index, then the next one
    /// </summary>
    /// <param name="idx">Index of the cell to reveal</param>
    /// <param name="endIdx">Index of the last cell</param>
    /// <param name="callback">Called after the last cell is revealed</param>
    private void OpenItem(int idx, int endIdx, Action callback)
    {
        PartItemCell cell = (PartItemCell)itemList[idx];
        // Starts from black even if Skip already turned the cell white.
        cell.color = Color.black;
        cell.IconCoverImg.color = Color.black;

        // Each cell waits 0.2 s, then fades over 0.4 s, so five cells take 3 s in all.
        currentTween = TweenBridge.value(itemList[idx].gameObject, (Color c) =>
        {
            cell.color = c;
            cell.IconCoverImg.color = c;
        }, Color.black, Color.white, 0.4f).setDelay(0.2f).setOnComplete(() =>
        {
            // Set white outright so the final color is exact, whatever the last tween step was.
            cell.color = Color.white;
            cell.IconCoverImg.color = Color.white;

            if (idx < endIdx)
            {
                OpenItem(idx + 1, endIdx, callback);
            }
            else
            {
                callback();
            }
        });
    }
}
