/*
 * Shows one mail entry: a title, a new-mail marker, a nested ItemCellSetter for its own list of
 * item cells, and a countdown. Its single button reports the stored index and the cell itself to
 * one callback, and InvokeClickButton lets code raise the same callback without a click.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MailCell : ItemCell
{
    private Action<int, ItemCell> OnClickButton;

    [SerializeField] protected Button button;
    [SerializeField] private GameObject newSign;
    [SerializeField] protected Text titleText;
    [SerializeField] protected ItemCellSetter itemCellSetter;
    [SerializeField] protected UITimer expireTimer;

    [SerializeField] protected int buttonIdx = -1;

    // properties

    public Button Button { get { return button; } }

    public void SetupButtonListener(int idx, Action<int, ItemCell> callback)
    {
        buttonIdx = idx;
        OnClickButton = callback;

        // button Listener add
        button.onClick.AddListener(onClickButton);
    }

    public void InvokeClickButton()
    {
        if (OnClickButton != null)
        {
            OnClickButton(buttonIdx, this);
        }
    }

    private void onClickButton()
    {
        InvokeClickButton();
    }

    public virtual string Title
    {
        get { return titleText.text; }
        set
        {
            titleText.enabled = !string.IsNullOrEmpty(value);
            if (titleText.enabled)
                titleText.text = value;
        }
    }

    public void SetItems(int itemCount, ItemCellSetter.ItemSetterDelegate itemSetter)
    {
        // The nested setter clears and rebuilds its cells on each call, and does nothing if it has
        // no item container.
        itemCellSetter.SetItems(itemCount, itemSetter);
    }

    public void SetNew(bool isNew)
    {
        newSign.SetActive(isNew);
    }

    public void SetExpireTime(DateTime time, Action expiredCallback)
    {
        // Assignment replaces any earlier expiry callback, so only the latest one runs.
        expireTimer.OnExpiredTimer = expiredCallback;
        expireTimer.SetCountDownTimer(time);
    }
}
