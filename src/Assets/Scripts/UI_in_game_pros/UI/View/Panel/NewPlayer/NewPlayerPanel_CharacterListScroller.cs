/*
 * A component whose Start reads the serialized isListScrollerSet flag and returns when it is
 * false.
 */
using ListScrollerCollections;
using UnityEngine;
using UnityEngine.UI;
using Twitchy.Localization;

public class NewPlayerPanel_CharacterListScroller : MonoBehaviour
{
    [SerializeField]
    protected bool isListScrollerSet;

    void Start()
    {
        if (isListScrollerSet == false)
            return;

    }
}
