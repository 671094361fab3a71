/*
 * A reusable list cell with an image, a button and a label that reports its index to a single
 * callback when clicked. The button is wired on enable and unwired on disable, so clicks arrive
 * only while the cell is active.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UITableCell : MonoBehaviour
{
    private Action<int> onClickCellButton;

    public int index;

    [SerializeField] private Image cellImage;
    [SerializeField] private Button cellButton;
    [SerializeField] private Text buttonText;

    [SerializeField] private RectTransform cachedTransform;

    /// <summary>
    /// Falls back to the cell's own transform, cast to RectTransform, when none is serialized, and
    /// keeps it.
    /// </summary>
    public RectTransform CachedTransform
	{
		get
		{
			if (this.cachedTransform == null)
			{
				this.cachedTransform = this.transform as RectTransform;
			}

			return this.cachedTransform;
		}
    }

    public string ButtonText
    {
        get { return this.buttonText.text; }
        set { this.buttonText.text = value; }
    }

    public Text ButtonTxt
    {
        get { return this.buttonText; }
    }


    public Sprite CellImage
	{
		get { return this.cellImage.sprite; }
		set { this.cellImage.sprite = value; }
	}

    public Button CellButton
    {
        get { return cellButton; }
    }

	protected virtual void OnEnable()
	{
        if(cellButton != null)
            cellButton.onClick.AddListener(OnClickCellButton);
	}

    protected virtual void OnDisable()
    {
        if (cellButton != null)
            cellButton.onClick.RemoveListener(OnClickCellButton);
    }

    /// <summary>
    /// Reads index at click time, so changing index later changes what is reported.
    /// </summary>
    private void OnClickCellButton()
    {
        if(onClickCellButton != null)
        {
            onClickCellButton(index);
        }
    }

    /// <summary>
    /// Replaces any earlier callback rather than adding to it.
    /// </summary>
    public void AddClickButtonListener(Action<int> callback)
    {
        onClickCellButton = callback;
    }

    public void RemoveAllClickButtonListener()
    {
        onClickCellButton = null;
    }
}
