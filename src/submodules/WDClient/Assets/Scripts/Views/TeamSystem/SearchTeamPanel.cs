/*
 * Team search panel. The search button sends the input text to onSearchTeam, and results appear as
 * TeamInfoCell items built through an ItemCellSetterAdv. teamInfoItems maps team keys to cells
 * already created: SetupTeamItem refreshes the cell of a known key and adds a new item for an
 * unknown one. It never removes cells for keys missing from the new data, so ClearTeamItem is what
 * empties both the setter and the map.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class SearchTeamPanel : MonoBehaviour
{
    public Action<string> onSearchTeam;

    [SerializeField]
    private InputField searchInput = null;
    [SerializeField]
    private Button searchBtn = null;
    [SerializeField]
    private Text panelTitle = null;

    [SerializeField]
    private ItemCellSetterAdv itemCellSetter = null;
    /// <summary>
    /// Created on first use by ClearTeamItem or SetupTeamItem. Entries are added only inside the
    /// AddItem callback, so a key appears here once the setter has invoked that callback.
    /// </summary>
    private Dictionary<string, TeamInfoCell> teamInfoItems = null;

    void OnEnable()
    {
        searchBtn.onClick.AddListener(HandleOnClickSearch);
    }

    void OnDisable()
    {
        searchBtn.onClick.RemoveListener(HandleOnClickSearch);
    }

    public string PanelTitle
    {
        set
        {
            panelTitle.text = value;
        }
        get
        {
            return panelTitle.text;
        }
    }

    private void HandleOnClickSearch()
    {
        if (onSearchTeam != null)
        {
            onSearchTeam(searchInput.text);
        }
    }

    public void ClearTeamItem()
    {
        itemCellSetter.ClearItem();
        if (teamInfoItems == null)
        {
            teamInfoItems = new Dictionary<string, TeamInfoCell>();
        }
        else
        {
            teamInfoItems.Clear();
        }
    }

    public void SetupTeamItem(string playerTeamId, Dictionary<string, TeamManager.TeamInfo> teamInfoDataList, Action<int, ItemCell> clickItemCallback, Action finishedCallback)
    {
        if (teamInfoItems == null)
        {
            teamInfoItems = new Dictionary<string, TeamInfoCell>();
        }

        // The keys are copied into a list so they can be indexed in the loop.
        List<string> keys = new List<string>(teamInfoDataList.Keys);
        for (int i = 0; i < keys.Count; i++)
        {
            var recordData = teamInfoDataList[keys[i]];
            if (teamInfoItems.ContainsKey(keys[i]))
            {
                var infoCell = teamInfoItems[keys[i]];
                infoCell.TeamName = recordData.Name;
                infoCell.Level = "1";
                // Capacity is at least 25: Limit 30 gives 30 and Limit 10 gives 25. With 40
                // members and a limit of 30 the label reads 30/30.
                int limitCount = Mathf.Max(recordData.Limit, 25);
                // Without a Members list the member count label keeps its previous text.
                if (recordData.Members != null)
                {
                    infoCell.MemberCount = string.Empty + Mathf.Min(recordData.Members.Count, limitCount) + "/" + limitCount;
                }
                // The level is always shown as 1, with the matching level sprite.
                infoCell.LevelImage.sprite = EmblemManager.GetLevelSprite(1);
                // The sprite callback checks infoCell before using it and makes the icon image
                // visible only once a sprite arrives.
                EmblemManager.LoadEmblemSprite(recordData.TeamID, MiniJsonTools.JsonToDictionary(recordData.Emblem), (Sprite sp) =>
                {
                    if (infoCell != null)
                    {
                        infoCell.IconImage.enabled = true;
                        infoCell.icon = sp;
                    }
                }, false);
            }
            else
            {
                // A new key gets its cell through the setter's callback, which fills the cell like
                // the branch above, also sets its team id and click handler, and records it under
                // the key.
                itemCellSetter.AddItem((int idx, ItemCell item) =>
                {
                    var infoCell = item as TeamInfoCell;
                    infoCell.TeamId = recordData.TeamID;
                    infoCell.TeamName = recordData.Name;
                    infoCell.Level = "1";
                    int limitCount = Mathf.Max(recordData.Limit, 25);
                    if (recordData.Members != null)
                    {
                        infoCell.MemberCount = string.Empty + Mathf.Min(recordData.Members.Count, limitCount) + "/" + limitCount;
                    }
                    infoCell.LevelImage.sprite = EmblemManager.GetLevelSprite(1);
                    EmblemManager.LoadEmblemSprite(recordData.TeamID, MiniJsonTools.JsonToDictionary(recordData.Emblem), (Sprite sp) =>
                    {
                        if (infoCell != null)
                        {
                            infoCell.IconImage.enabled = true;
                            infoCell.icon = sp;
                        }
                    }, false);
                    // The click handler gets the index that the setter passed for this item.
                    infoCell.SetupButtonListener(idx, clickItemCallback);

                    teamInfoItems.Add(keys[i], infoCell);

                    return true;
                });
            }
        }
        // Called once after every key is handled; it does not wait for the emblem sprite
        // callbacks.
        finishedCallback();
    }
}
