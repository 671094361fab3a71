/*
 * Extends UIValueBar with extra markers, each an image with its own stored value along the same
 * bar. SetSubValue places or sizes a marker using the same direction and visual-type rules as the
 * main value. SetSubPointSize and GetSubPointSize work with a marker's length as a fraction of the
 * background. CheckValueOverlap compares a marker's span with the main value image's span.
 */
using UnityEngine;
using UnityEngine.UI;


public class UIMultiValueBar : UIValueBar
{
    [SerializeField]
    protected Image[] subValueImages;

    [SerializeField]
    protected float[] subValues;

    /// <summary>
    /// Result of CheckValueOverlap: IN when the marker covers the whole value image, Over when the
    /// two only partly meet, and Out when they are apart.
    /// </summary>
    public enum OverlapState
    {
        IN = 0,
        Over,
        Out
    }

    /// <summary>
    /// Returns the stored value, not one read back from the image.
    /// </summary>
    public float GetSubValue(int idx)
    {
        if (idx > subValues.Length) Debug.LogError("GetSubValue Error : subValues.Length < index");

        return subValues[idx];
    }

    /// <summary>
    /// Ratio of the marker's length to the background's length on the bar's axis; for example, 40
    /// over 200 gives 0.2.
    /// </summary>
    public float GetSubPointSize(int idx)
    {
        if (idx > subValueImages.Length) Debug.LogError("GetSubPointSize Error : subValueTrans.Length < index");


        if (diretion == Diretion.LeftToRight || diretion == Diretion.RightToLeft)
            return subValueImages[idx].rectTransform.sizeDelta.x / backgroundImage.rectTransform.sizeDelta.x;
        else
            return subValueImages[idx].rectTransform.sizeDelta.y / backgroundImage.rectTransform.sizeDelta.y;
    }

    /// <summary>
    /// Sets only the length on the bar's axis, as that fraction of the background, and copies the
    /// background's other dimension.
    /// </summary>
    public void SetSubPointSize(int idx, float size)
    {
        if (idx > subValueImages.Length) Debug.LogError("SetSubPointSize Error : subValueTrans.Length < index");

        if (diretion == Diretion.LeftToRight || diretion == Diretion.RightToLeft)
            subValueImages[idx].rectTransform.sizeDelta = new Vector2(backgroundImage.rectTransform.sizeDelta.x * size, backgroundImage.rectTransform.sizeDelta.y);
        else
            subValueImages[idx].rectTransform.sizeDelta = new Vector2(backgroundImage.rectTransform.sizeDelta.x, backgroundImage.rectTransform.sizeDelta.y * size);
    }

    public void SetSubPointVisible(int idx, bool visible)
    {
        if (idx > subValueImages.Length) Debug.LogError("SetSubValue Error : subValueTrans.Length < index");

        subValueImages[idx].gameObject.SetActive(visible);
    }

    /// <summary>
    /// Both subValues and subValueImages must have an entry at idx. In Size mode the marker's
    /// sizeDelta becomes (background length × val, 0), so its cross-axis delta is zero. In Position
    /// mode the pivot's share of the background length is subtracted: for example, width 200, val
    /// 0.25 and pivot x 0.5 give 50 − 100 = −50.
    /// </summary>
    public void SetSubValue(int idx, float val)
    {
        if (idx > subValueImages.Length) Debug.LogError("SetSubValue Error : subValueTrans.Length < index");
        if (idx > subValues.Length) Debug.LogError("SetSubValue Error : subValues.Length < index");

        subValues[idx] = val;

        if (diretion == Diretion.LeftToRight || diretion == Diretion.RightToLeft)
        {
            float sizeX = backgroundImage.rectTransform.sizeDelta.x * val;

            if (visualType == VisualType.Size)
            {
                subValueImages[idx].rectTransform.sizeDelta = Vector2.right * sizeX;
            }
            else
            {
                subValueImages[idx].rectTransform.localPosition = (Vector2.right * sizeX) - (Vector2.right * subValueImages[idx].rectTransform.pivot.x * backgroundImage.rectTransform.sizeDelta.x);
            }
        }
        else
        {
            float sizeY = backgroundImage.rectTransform.sizeDelta.y * val;

            if (visualType == VisualType.Size)
            {
                subValueImages[idx].rectTransform.sizeDelta = Vector2.up * sizeY;
            }
            else
            {
                subValueImages[idx].rectTransform.localPosition = (Vector2.up * sizeY) - (Vector2.up * subValueImages[idx].rectTransform.pivot.y * backgroundImage.rectTransform.sizeDelta.y);
            }
        }
    }

    /// <summary>
    /// Compares the x offsets, with each side of the marker widened by tolerance. Example with
    /// tolerance 0 and a marker spanning 10–50: a value image at 20–40 gives IN, one at 40–70 gives
    /// Over, and one at 60–80 gives Out.
    /// </summary>
    public OverlapState CheckValueOverlap(int idx, float tolerance)
    {
        if (diretion == Diretion.LeftToRight || diretion == Diretion.RightToLeft)
        {
            if (subValueImages[idx].rectTransform.offsetMin.x - tolerance <= valueImage.rectTransform.offsetMin.x
                    && subValueImages[idx].rectTransform.offsetMax.x + tolerance >= valueImage.rectTransform.offsetMax.x)
            {
                return OverlapState.IN;
            }
            else if (subValueImages[idx].rectTransform.offsetMax.x + tolerance >= valueImage.rectTransform.offsetMin.x
                        && subValueImages[idx].rectTransform.offsetMin.x - tolerance <= valueImage.rectTransform.offsetMax.x)
            {
                return OverlapState.Over;
            }
            else
            {
                return OverlapState.Out;
            }
        }

        // Vertical bars are not checked and always report Out.
        return OverlapState.Out;
    }
}
