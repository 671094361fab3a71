/*
 * Turns a Unity Button click into an integer callback: while the component is enabled, clicks on
 * targetButton call onClickButton with the stored index. Callers set Index and subscribe to
 * onClickButton, and the other properties expose the serialized background, label and button.
 */
using UnityEngine;
using System;
using UnityEngine.Events;
using UnityEngine.UI;

public class IndexButton : MonoBehaviour
{
    public Action<int> onClickButton;
	[SerializeField]
	private Image buttonBG;
    [SerializeField]
    private Text buttonName;
    [SerializeField]
    private Button targetButton;

    private int index;
    public int Index
    {
        set
        {
            index = value;
        }
        get
        {
            return index;
        }
    }

	public Image ButtonBG
	{
		get
		{
			return buttonBG;
		}
	}

    public Text ButtonName
    {
        get
        {
            return buttonName;
        }
    }

    public Button TargetButton
    {
        get
        {
            return targetButton;
        }
    }

    /// <summary>
    /// The listener is added on enable and removed on disable, so enabling again after a disable
    /// does not register a second listener.
    /// </summary>
    private void OnEnable()
    {
        if (targetButton != null)
            targetButton.onClick.AddListener(OnClickButton);   
    }

    private void OnDisable()
    {
        if (targetButton != null)
            targetButton.onClick.RemoveListener(OnClickButton);   
    }

    private void OnClickButton()
    {
        
        // With no subscriber the click is ignored.
        if (onClickButton != null)
            onClickButton(index);
    }
}
