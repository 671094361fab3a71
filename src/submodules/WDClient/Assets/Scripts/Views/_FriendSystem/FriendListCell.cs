/*
 * Abstract base for friend list rows. It holds a row number and the row's RectTransform, and
 * setting CellNo also writes the number label.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class FriendListCell : MonoBehaviour
{
    protected int cellNo;

    [SerializeField]
    protected Text cellNoText;
    [SerializeField]
    protected RectTransform rect;

    public int CellNo
    {
        get
        {
            return cellNo;
        }

        set
        {
            cellNo = value;
            // Below 100 the number is padded to two digits: 7 shows 07, 42 shows 42 and 123 shows
            // 123.
            if (cellNo >= 100)
            {
                cellNoText.text = cellNo.ToString();
            }
            else
            {
                cellNoText.text = cellNo.ToString("D2");
            }

        }
    }

    public RectTransform Rect
    {
        get
        {
            return rect;
        }
    }
}
