/*
 * Displays one event-history row: four text fields, a set of buttons that report which cell and
 * which button was pressed, and a 2D trigger collider that switches the row's content on and off.
 * Whenever the linked layout reports a change, the collider is resized to the cell's rect, so
 * trigger enter and exit follow the cell's visible area. The cell listens for layout changes only
 * while the component is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EventHistoryCell : ItemCell
{
    [SerializeField] protected Text nameText;
    [SerializeField] protected Text timeText;
    [SerializeField] protected Text positionText;
    [SerializeField] protected Text msgText;
    [SerializeField] protected Button[] cellButtons;

    [SerializeField] private BoxCollider2D collider;
    [SerializeField] private GameObject content;
    [SerializeField] private LayoutDimensionLinker layoutDimensionLinker;
    
    [SerializeField] protected int cellIdx = -1;

    public virtual string PlayerName
    {
        get { return nameText.text; }
        set
        {
            // A null or empty value hides the Text and leaves its old string in place, so the
            // getter still returns the previous text.
            nameText.enabled = !string.IsNullOrEmpty(value);
            if (nameText.enabled)
                nameText.text = value;
        }
    }

    public virtual string Time
    {
        get { return timeText.text; }
        set
        {
            timeText.enabled = !string.IsNullOrEmpty(value);
            if (timeText.enabled)
                timeText.text = value;
        }
    }

    public virtual string Position
    {
        get { return positionText.text; }
        set
        {
            positionText.enabled = !string.IsNullOrEmpty(value);
            if (positionText.enabled)
                positionText.text = value;
        }
    }

    public virtual string Message
    {
        get { return msgText.text; }
        set
        {
            msgText.enabled = !string.IsNullOrEmpty(value);
            if (msgText.enabled)
                msgText.text = value;
        }
    }
    
    public int Index
    {
        get { return cellIdx; }
        set { cellIdx = value; }
    }

    public Button[] CellButtons
    {
        get { return cellButtons; }
    }

    public void SetButtonListener(int idx, Action<EventHistoryCell, int> callback)
    {
        cellIdx = idx;
        for (int i = 0; i < CellButtons.Length; i++)
        {
            // Copying i gives each lambda its own index; with three buttons the callback receives
            // 0, 1 and 2 rather than the loop's final value.
            int btnIdx = i;
            cellButtons[i].onClick.AddListener(() => callback(this, btnIdx));
        }
    }


    void OnTriggerEnter2D(Collider2D other)
    {
        content.SetActive(true);
    }

    void OnTriggerExit2D(Collider2D other)
    {
        content.SetActive(false);
    }

    private void HandleOnLayoutChanged()
    {
        // rect is in local space relative to the pivot, so its center is used as the offset: with
        // a top-left pivot and a size of 100x40, rect.center is (50,-20) and the collider lines up
        // with the drawn area.
        collider.size = rectTransform.rect.size;
        collider.offset = rectTransform.rect.center;
    }
    
    void OnEnable()
    {
        if (layoutDimensionLinker != null)
        {
            layoutDimensionLinker.OnLayoutChanged += HandleOnLayoutChanged;
        }
    }

    void OnDisable()
    {
        if (layoutDimensionLinker != null)
        {
            layoutDimensionLinker.OnLayoutChanged -= HandleOnLayoutChanged;
        }
    }
    
 
}
