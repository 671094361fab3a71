/*
 * Fills a player record panel from a loosely typed dictionary. SetupInfo reads rank, total and
 * rankingPts, asks the PvP data manager for a badge, a point string and a progress fraction, then
 * writes the badge sprite, rank label, name, win count and race count into serialized UI widgets.
 * The points text, slider and name widgets are null-checked and skipped when unassigned, while the
 * others are used without checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Twitchy.Localization;

public class RacerInfoBox : MonoBehaviour 
{
    [SerializeField]
    private Image  badgeIconImg;
    [SerializeField]
    private Text  badgeNameText;
    [SerializeField]
    private Text  nameText;
    [SerializeField]
    private Text  raceCountText;
    [SerializeField]
    private Text  winText;
    [SerializeField]
    private Text  rankingPtsText;
    [SerializeField]
    private Slider rankingPtsSlider;

    public void SetupInfo(Dictionary<string, object> record)
    {
        // A missing rank or total defaults to 99999, and that value is passed on unchanged to the
        // badge and point lookups.
        int rank = 99999;
        if (record.ContainsKey("rank"))
        {
            rank = Convert.ToInt32(record["rank"]);
        }

        int total = 99999;
        if (record.ContainsKey("total"))
        {
            total = Convert.ToInt32(record["total"]);
        }

        // rankingPts, wins and losses have no defaults, so a record without one of these keys
        // makes the dictionary indexer throw KeyNotFoundException.
        int rankingPts = Convert.ToInt32(record["rankingPts"]);

        PvpDataManager.PVP_Badge badge = GameDataManager.PvpDataManager.GetPvpBadge(rank, total, rankingPts);

        badgeIconImg.sprite = UIResourceManager.GetPvpBadgesSprite(badge);

        // With zero or negative points the rank shows as "-", so rank 12 with 0 points displays
        // "-" instead of 12.
        string rankStr = rankingPts > 0 ? rank.ToString() : "-";
        badgeNameText.text = string.Format(TwitchyDynamicLocalizer.Get("RANK_NO"), rankStr);

        if (rankingPtsText != null)
        {
            rankingPtsText.text = GameDataManager.PvpDataManager.GetPointString(rankingPts, rank, total);
        }

        if (rankingPtsSlider != null)
        {
            // A negative percent from the data manager is clamped to 0 before it reaches the
            // slider.
            rankingPtsSlider.value = Mathf.Max(0.0f, GameDataManager.PvpDataManager.GetPointPercent(rankingPts, rank, total));
        }

        if (nameText != null)
        {
            // The name comes first from info.name, then from a top-level name, then from playerId;
            // if info exists without a name, the text is left unchanged and the other keys are not
            // tried.
            if (record.ContainsKey("info"))
            {
                Dictionary<string, object> playerInfo = (Dictionary<string, object>)record["info"];

                if (playerInfo.ContainsKey("name"))
                {
                    nameText.text = (string)playerInfo["name"];
                }
            }
            else if (record.ContainsKey("name"))
            {
                nameText.text = (string)record["name"];
            }
            else if (record.ContainsKey("playerId"))
            {
                nameText.text = (string)record["playerId"];
            }
        }

        int wins = Convert.ToInt32(record["wins"]);
        winText.text = wins.ToString();

        int losses = Convert.ToInt32(record["losses"]);
        // The race count is wins plus losses, so 7 wins and 3 losses shows 10.
        raceCountText.text = (wins + losses).ToString();
    }
}
