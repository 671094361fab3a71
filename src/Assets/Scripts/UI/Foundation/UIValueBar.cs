/*
 * Draws a value as an image laid over a background image along one of four directions. SetValue
 * stores the value and, depending on visualType, either sizes the value image to that fraction of
 * the background length or moves it there. BarSize and PointSize read the background length and
 * the value image's fraction of it. Only horizontal versus vertical matters: both horizontal
 * directions use the x axis, and both vertical ones use y.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIValueBar : MonoBehaviour
{
    [SerializeField]
    protected Image backgroundImage;

    [SerializeField]
    protected Image valueImage;

    public enum Diretion
    {
        LeftToRight,
        RightToLeft,
        BottomToTop,
        TopToBottom
    }

    public enum VisualType
    {
        Size,
        Position
    }

    [SerializeField]
    protected Diretion diretion = Diretion.LeftToRight;

    [SerializeField]
    protected VisualType visualType = VisualType.Size;

    /// <summary>
    /// Treated as a fraction of the background length and applied without clamping, so values
    /// outside 0–1 size or place the image beyond the bar.
    /// </summary>
    [SerializeField] private float _value = 0f;

    public float Value
    {
        get { return _value; }
    }

    public float BarSize
    {
        get
        {
            if (diretion == Diretion.LeftToRight || diretion == Diretion.RightToLeft)
                return backgroundImage.rectTransform.sizeDelta.x;
            else
                return backgroundImage.rectTransform.sizeDelta.y;
        }
    }

    /// <summary>
    /// The setter changes only the length on the bar's axis and copies the background's other
    /// dimension; for example, a 200×20 background and 0.3 give 60×20.
    /// </summary>
    public float PointSize
    {
        get
        {
            if (diretion == Diretion.LeftToRight || diretion == Diretion.RightToLeft)
                return valueImage.rectTransform.sizeDelta.x / backgroundImage.rectTransform.sizeDelta.x;
            else
                return valueImage.rectTransform.sizeDelta.y / backgroundImage.rectTransform.sizeDelta.y;
        }
        set
        {
            if (diretion == Diretion.LeftToRight || diretion == Diretion.RightToLeft)
                valueImage.rectTransform.sizeDelta = new Vector2(backgroundImage.rectTransform.sizeDelta.x * value, backgroundImage.rectTransform.sizeDelta.y);
            else
                valueImage.rectTransform.sizeDelta = new Vector2(backgroundImage.rectTransform.sizeDelta.x, backgroundImage.rectTransform.sizeDelta.y * value);
        }
    }

    /// <summary>
    /// Size mode sets sizeDelta to (length, 0), zeroing the cross-axis delta. Position mode
    /// subtracts the pivot's share of the background length: for example, width 200, value 0.75 and
    /// pivot 0.5 give 150 − 100 = 50.
    /// </summary>
    public void SetValue(float val)
    {
        _value = val;

        if (diretion == Diretion.LeftToRight || diretion == Diretion.RightToLeft)
        {
            float sizeX = backgroundImage.rectTransform.sizeDelta.x * _value;

            if (visualType == VisualType.Size)
            {
                valueImage.rectTransform.sizeDelta = Vector2.right * sizeX;
            }
            else
            {
                valueImage.rectTransform.localPosition = (Vector2.right * sizeX) - (Vector2.right * valueImage.rectTransform.pivot.x * backgroundImage.rectTransform.sizeDelta.x);
            }
        }
        else
        {
            float sizeY = backgroundImage.rectTransform.sizeDelta.y * _value;

            if (visualType == VisualType.Size)
            {
                valueImage.rectTransform.sizeDelta = Vector2.up * sizeY;
            }
            else
            {
                valueImage.rectTransform.localPosition = (Vector2.up * sizeY) - (Vector2.up * valueImage.rectTransform.pivot.y * backgroundImage.rectTransform.sizeDelta.y);
            }
        }
    }
}
