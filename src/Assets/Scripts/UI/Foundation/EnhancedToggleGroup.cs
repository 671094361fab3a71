using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A group of toggles of which one is on at a time. Turning one on turns the others off and raises
/// onToggleOn with its index; the toggle that is on can't be turned off by itself.
/// </summary>
public class EnhancedToggleGroup : MonoBehaviour
{
    [SerializeField]
    protected Toggle[] toggles;

    public event Action<int> onToggleOn;

    protected bool isSet = false;
    protected bool isRestoring = false;

    public Toggle[] Toggles { get { return toggles; } }

    public int CurrentToggleIdx
    {
        get
        {
            for (int i = 0; i < toggles.Length; i++)
            {
                if (toggles[i] != null && toggles[i].isOn)
                    return i;
            }
            return -1;
        }
    }

    protected void Awake()
    {
        Set();
    }

    protected void Set()
    {
        if (isSet)
            return;
        isSet = true;

        for (int i = 0; i < toggles.Length; i++)
        {
            int idx = i;
            if (toggles[i] != null)
                toggles[i].onValueChanged.AddListener(_isOn => HandleOnToggleChanged(idx, _isOn));
        }
    }

    protected void HandleOnToggleChanged(int idx, bool _isOn)
    {
        if (!_isOn)
        {
            // the group keeps one toggle on
            if (CurrentToggleIdx == -1)
            {
                isRestoring = true;
                toggles[idx].isOn = true;
                isRestoring = false;
            }
            return;
        }
        if (isRestoring)
            return;

        for (int i = 0; i < toggles.Length; i++)
        {
            if (i != idx && toggles[i] != null && toggles[i].isOn)
                toggles[i].isOn = false;
        }

        if (onToggleOn != null)
            onToggleOn(idx);
    }

    public void TurnOnToggle(int idx)
    {
        Set();
        toggles[idx].isOn = true;
    }
}
