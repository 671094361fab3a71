/*
 * A search popup whose first internal button raises OnSearch with the input field's current text.
 */
using System;
using Twitchy;
using Twitchy.Localization;
using UnityEngine.UI;
using UnityEngine;

public class SocialSearchFriendPopPanel : UIPanelView
{
    [SerializeField] protected InputField input;

    public Action<string> OnSearch;

    protected override void SetInternalBtns()
    {
        // The text is read at click time, so whatever is typed then, including an empty string, is
        // passed on.
        internalButtonAry[0].onClick = (_go) =>
        {
            if (OnSearch != null)
            {
                OnSearch(input.text);
            }
        };
        
        base.SetInternalBtns();
    }

    protected override void Set()
    {
        base.Set();
    }

    public void SetData()
    {
    }
}
