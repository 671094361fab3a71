/*
 * Fills a panel's title and description and activates it; a null title keeps the old one. Hide
 * deactivates the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITextBox : MonoBehaviour
{
    public Text txt_title;
    public Text txt_desc;

    public void ShowText(string title, string desc)
    {
        if (title != null)
            txt_title.text = title;

        if (txt_desc != null)
            txt_desc.text = desc;

        this.gameObject.SetActive(true);
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }
}
