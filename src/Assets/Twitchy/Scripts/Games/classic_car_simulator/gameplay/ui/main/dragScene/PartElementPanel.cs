/*
 * Sorts a dictionary of mod definitions into speed, stability and fun lists for one part type,
 * then fills three item-cell setters with one cell per mod. Each cell shows the mod's localized id
 * and one formatted line per attribute. SetData rebuilds the three lists on every call and hands
 * them to SetModList, whose per-index callbacks read straight from those lists. Desc and
 * OnSwitchTab pass through to the description text and the tabbed folder.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Twitchy;
using Twitchy.UI;
using Twitchy.Localization;
using UnityEngine.UI;

/// <summary>
/// PartElementPanel is the common panel for two element's info : PartData & ModData, with tabbed-folder interface widget.
/// </summary>
public class PartElementPanel : PopPanel
{
    [SerializeField] private UITabbedFolderSeperate tabbedFolder;

    /// <summary>
    /// The mod item setters
    /// </summary>
    [SerializeField] protected ItemCellSetter spdModSetter;
    [SerializeField] protected ItemCellSetter staModSetter;
    [SerializeField] protected ItemCellSetter funModSetter;
    [SerializeField] protected Text descText;

    /// <summary>
    /// Each SetData call replaces these lists rather than clearing them. They hold references to
    /// the caller's own mod dictionaries.
    /// </summary>
    private List<Dictionary<string, System.Object>> spdModList;
    private List<Dictionary<string, System.Object>> staModList;
    private List<Dictionary<string, System.Object>> funModList;

    public string Desc
    {
        get { return descText.text; }
        set
        {
            // A null or empty value disables the text and keeps the old string, so the getter
            // still returns the previous text.
            descText.enabled = !string.IsNullOrEmpty(value);
            if (descText.enabled)
                descText.text = value;
        }
    }

    public Action<int> OnSwitchTab
    {
        // Reads and writes the tabbed folder's delegate directly, so assigning here replaces any
        // handler already set on the folder.
        get { return tabbedFolder.onSwitchTab; }
        set { tabbedFolder.onSwitchTab = value; }
    }

    #region *----------- PUBLICS -----------*

    public void SetData(PartsType type, Dictionary<string, System.Object> allModDataDict)
    {
        spdModList = new List<Dictionary<string, System.Object>>();
        staModList = new List<Dictionary<string, System.Object>>();
        funModList = new List<Dictionary<string, System.Object>>();

        // The outer keys are ignored. Each value must be a Dictionary<string, object> with string
        // "partType" and "modSlotType" entries, or the casts and lookups throw.
        foreach (var kv in allModDataDict)
        {
            var modDict = (Dictionary<string, System.Object>)kv.Value;

            var partType = Util.ParseTo<PartsType>((string)modDict["partType"]);
            // Mods for other part types are skipped.
            if (partType == type)
            {
                var modSlotType = (string)modDict["modSlotType"];
                // Any slot type other than "spd", "sta" or "fun" is dropped without error.
                switch (modSlotType)
                {
                    case "spd":
                        spdModList.Add(modDict);
                        break;
                    case "sta":
                        staModList.Add(modDict);
                        break;
                    case "fun":
                        funModList.Add(modDict);
                        break;
                }
            }
        }

        // This runs even when every list is empty, so each setter can receive a count of zero.
        SetModList(spdModList, staModList, funModList);
    }

    #endregion
    #region *----------- PRIVATES -----------*

    private void SetCell(Dictionary<string, System.Object> modDict, ModCell rankCell)
    {
        rankCell.Text = TwitchyDynamicLocalizer.Get(modDict["id"].ToString());

        var modAtts = (List<System.Object>)modDict["modAttribute"];

        // A separator goes between lines only. Three attributes give two "\n" and no trailing
        // newline. An empty attribute list leaves SubText empty.
        string subText = string.Empty;
        for (int i = 0; i < modAtts.Count; i++)
        {
            var att = (Dictionary<string, System.Object>)modAtts[i];
            var attTxt = TwitchyDynamicLocalizer.Get(att["attribute"].ToString());
            // Convert.ToSingle accepts any boxed numeric type, so JSON integers and doubles both
            // work.
            float baseVal = System.Convert.ToSingle(att["minVal"]);
            float procVal = System.Convert.ToSingle(att["procVal"]);
            // The format is picked by valueType and the sign of procVal. For example, "percent"
            // with procVal 0.5 uses MOD_LIST_POSI_PERCENT with (attTxt, baseVal, 0.5). A procVal
            // of 0 or below uses a NEGA format.
            var isPer = ((string)att["valueType"]) == "percent";
            if (isPer)
            {
                if (procVal > 0)
                    subText += string.Format(GameStaticSettings.UIStatics.MOD_LIST_POSI_PERCENT, attTxt, baseVal, procVal);
                else
                    subText += string.Format(GameStaticSettings.UIStatics.MOD_LIST_NEGA_PERCENT, attTxt, baseVal, procVal);
            }
            else
            {
                if (procVal > 0)
                    subText += string.Format(GameStaticSettings.UIStatics.MOD_LIST_POSI, attTxt, baseVal, procVal);
                else
                    subText += string.Format(GameStaticSettings.UIStatics.MOD_LIST_NEGA, attTxt, baseVal, procVal);
            }

            if (i != modAtts.Count - 1)
                subText += "\n";
        }

        rankCell.SubText = subText;
    }

    /// <summary>
    /// Sets the mod list item datas.
    /// </summary>
    /// <param name="spdModList">Speed mod list.</param>
    /// <param name="staModList">Stability mod list.</param>
    /// <param name="funModList">Fun mod list.</param>
    private void SetModList(List<Dictionary<string, System.Object>> spdModList, List<Dictionary<string, System.Object>> staModList, List<Dictionary<string, System.Object>> funModList)
    {
        // Each callback casts its item to ModCell, so the setters' cells must be ModCell. It
        // returns true for every index.
        spdModSetter.SetItems(spdModList.Count, (idx, item) =>
        {
            var rankCell = (ModCell)item;
            var modDict = spdModList[idx];
            SetCell(modDict, rankCell);
            return true;
        });
        staModSetter.SetItems(staModList.Count, (idx, item) =>
        {
            var rankCell = (ModCell)item;
            var modDict = staModList[idx];
            SetCell(modDict, rankCell);
            return true;
        });
        funModSetter.SetItems(funModList.Count, (idx, item) =>
        {
            var rankCell = (ModCell)item;
            var modDict = funModList[idx];
            SetCell(modDict, rankCell);
            return true;
        });
    }

    #endregion
}
