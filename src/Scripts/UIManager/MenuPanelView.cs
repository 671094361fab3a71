/*
 * Exposes the menu's serialized player info bar and shortcut bar through read-only properties.
 */
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;
using Twitchy;

public class MenuPanelView : MonoBehaviour
{
	[SerializeField]
    private PlayerInfoBar m_PlayerInfoBar;
    public PlayerInfoBar PlayerInfoBar { get { return m_PlayerInfoBar; } }

	[SerializeField]
    private MenuShortcut m_MenuShortcut;
    public MenuShortcut MenuShortcut { get { return m_MenuShortcut; } }
}
