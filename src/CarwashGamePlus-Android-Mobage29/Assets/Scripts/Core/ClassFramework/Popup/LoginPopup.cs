/*
 * Confirm popup that exposes the text of two input fields as PlayerId and SecretCode. Before
 * redrawing, it stores the yes and no labels in textDict under the third and fourth valueAry
 * entries.
 */
using UnityEngine;
using UnityEngine.UI;
using Twitchy.Localization;

public class LoginPopup : ConfirmPopup
{
    [SerializeField]
    InputField playerIdInputField;
    [SerializeField]
    InputField secretCodeInputField;

    public string PlayerId { get { return playerIdInputField.text; } }
    public string SecretCode { get { return secretCodeInputField.text; } }

    protected override void refreshDisplay()
    {
        textDict[valueAry[2]] = yes;
        textDict[valueAry[3]] = no;
        base.refreshDisplay();
    }
}
