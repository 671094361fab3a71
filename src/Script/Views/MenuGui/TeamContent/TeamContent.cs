/*
 * Shows the team chat panel, the search panel or neither, chosen by a mode string, and passes menu
 * title text to the main UI controller's singleton instance.
 */
using UnityEngine;

public class TeamContent : DLPContent
{
    [SerializeField]
    SearchTeamPanel searchPanel;

    [SerializeField]
    TeamChatPanel teamChatPanel;

    public SearchTeamPanel SearchPanel
    {
        get { return searchPanel; }
    }

    public TeamChatPanel TeamChatPanel
    {
        get { return teamChatPanel; }
    }

    public void SetupUI(string uiName)
    {
        switch (uiName)
        {
            case "CHAT":
                searchPanel.gameObject.SetActive(false);
                teamChatPanel.gameObject.SetActive(true);
                break;
            case "SEARCH":
                searchPanel.gameObject.SetActive(true);
                teamChatPanel.gameObject.SetActive(false);
                break;
            // CREATE hides both panels, so neither is visible.
            case "CREATE":
                searchPanel.gameObject.SetActive(false);
                teamChatPanel.gameObject.SetActive(false);
                break;
            // Any other name, including null, leaves both panels in their current state.
            default:
                break;
        }
    }

    public void SetSwitchButtonText(string text, bool localized = false)
    {
        // Text and the localized flag are passed through unchanged.
        MainUIController.Instance.SetMenuOptionTitle(text, localized);
    }
}
