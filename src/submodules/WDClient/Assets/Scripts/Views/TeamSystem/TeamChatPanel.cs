/*
 * Team chat panel showing the team icon, name, online count and a scrolling team message, with
 * event history entries listed through an EventHistoryItemCellSetter. The chat button activates
 * and focuses the input field. When editing ends, the text goes to inputMsgCallback, and the field
 * is cleared and deactivated. The info button calls infoCallback, and all listeners are attached
 * in OnEnable and removed in OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class TeamChatPanel : MonoBehaviour
{
    public Action infoCallback = null;
    public Action<string> inputMsgCallback = null;

    [SerializeField]
    private Image teamIconImg = null;
    [SerializeField]
    private Image teamLevelImg = null;

    [SerializeField]
    private Text titleText = null;
    [SerializeField]
    private Text onlineText = null;

    [SerializeField]
    private Button infoBtn = null;
    [SerializeField]
    private Button chatBtn = null;
    [SerializeField]
    private InputField chatInput = null;

    [SerializeField]
    private EventHistoryItemCellSetter itemCellSetter = null;

    [SerializeField]
    private Marquee teamMsgMarquee = null;

    void OnEnable()
    {
        infoBtn.onClick.AddListener(HandleInfoButtonEvent);
        chatBtn.onClick.AddListener(HandleChatButtonEvent);
        chatInput.onEndEdit.AddListener(HandleChatEditEndButtonEvent);
    }

    void OnDisable()
    {
        infoBtn.onClick.RemoveListener(HandleInfoButtonEvent);
        chatBtn.onClick.RemoveListener(HandleChatButtonEvent);
        chatInput.onEndEdit.RemoveListener(HandleChatEditEndButtonEvent);
    }

    public void SetTeamInfo(Sprite icon, string teamName)
    {
        teamIconImg.sprite = icon;
        // A null icon hides the image instead of showing an empty sprite.
        teamIconImg.enabled = (icon != null);
        titleText.text = teamName;
    }

    public void SetTeamMessage(string msg)
    {
        teamMsgMarquee.SetNewText(msg);
    }

    public void SetOnline(int onlineCount, int totalCount)
    {
        // onlineText may be unset, and then the call does nothing. Example: 3 online of 20 shows
        // 3/20.
        if (onlineText != null)
        {
            onlineText.text = string.Empty + onlineCount + "/" + totalCount;
        }
    }

    public void SetEventHistory(int count, Func<int, EventHistoryItemCellSetter.ItemCellIdx> cellIndexGetter, ItemCellSetter.ItemSetterDelegate itemSetter)
    {
        // Init runs before any entry is added. Then each i from 0 to count-1 is added with the
        // cell kind that cellIndexGetter(i) returns, and items are enabled once, after all are
        // added.
        itemCellSetter.Init();
        for (int i = 0; i < count; i++)
        {
            itemCellSetter.AddItem(cellIndexGetter(i), itemSetter);
        }
        itemCellSetter.EnableItems();
    }

    public void AddEventHistory(EventHistoryItemCellSetter.ItemCellIdx idx, ItemCellSetter.ItemSetterDelegate itemSetter)
    {
        itemCellSetter.AddItem(idx, itemSetter);
        // A single added entry reloads the list immediately, unlike the batch in SetEventHistory.
        itemCellSetter.ReloadItems();
    }

    public void EnableHistoryItems()
    {
        itemCellSetter.EnableItems();
    }

    public void ClearHistoryItems()
    {
        itemCellSetter.ClearItem();
    }

    private void HandleInfoButtonEvent()
    {
        if (infoCallback != null)
        {
            infoCallback();
        }
    }

    private void HandleChatButtonEvent()
    {
        chatInput.gameObject.SetActive(true);
        chatInput.ActivateInputField();
        chatInput.Select();
    }

    /// <summary>
    /// onEndEdit fires whenever editing ends, not only on submit, so the callback can receive an
    /// empty string.
    /// </summary>
    private void HandleChatEditEndButtonEvent(string msg)
    {
        if (inputMsgCallback != null)
        {
            inputMsgCallback(msg);
        }
        chatInput.text = string.Empty;
        chatInput.gameObject.SetActive(false);
    }
}
