/*
 * Scrolls a Text leftwards by speed units per second inside a viewport, putting it back at the
 * viewport's width once it has moved past its own width; nothing moves until SetNewText supplies
 * the text.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A line of text that scrolls from right to left through its viewport, again and again.
/// </summary>
public class Marquee : MonoBehaviour
{
    [SerializeField]
    private Text text = null;
    [SerializeField]
    private RectTransform viewport = null;
    [SerializeField]
    private float speed = 100f;

    private RectTransform textTransform;

    public void SetNewText(string msg)
    {
        text.text = msg;
        textTransform = text.rectTransform;
        Restart();
    }

    private void Restart()
    {
        // Sets the text's x to the viewport's width, keeping its y.
        textTransform.anchoredPosition = new Vector2(viewport.rect.width, textTransform.anchoredPosition.y);
    }

    void Update()
    {
        if (textTransform == null)
        {
            return;
        }

        Vector2 pos = textTransform.anchoredPosition;
        pos.x -= speed * Time.deltaTime;
        textTransform.anchoredPosition = pos;

        // Once x is below minus the text's own width, the line wraps back to the start.
        if (pos.x < -textTransform.rect.width)
        {
            Restart();
        }
    }
}
