using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Twitchy.Localization;

/// <summary>
/// The Popup UI for rewards of PVP mode or TA mode.
/// </summary>
public class PvpRewardPopup : MessagePopup
{
    /// <summary>
    /// The player reward cell that show the player's reward based on rank and rank total. 
    /// </summary>
    [SerializeField]
    protected RankRewardCell playerReward;

    /// <summary>
    /// The list of possible reward for one PVP.
    /// </summary>
    [SerializeField]
    protected ItemCellSetter rankRewardSetter;

    /// <summary>
    /// Override the method when popup is created.
    /// </summary>
    /// <param name="_originalData">Data is designed in <see cref="Twitchy.UIController.MainUIController"/>class.</param>
    public override void setPopupData(Dictionary<string, object> _originalData)
    {
        // TITLE is optional; without it the title text keeps whatever it already held.
        if(_originalData.ContainsKey("TITLE"))
        {
            SetTextValue(0, (string)_originalData["TITLE"]);
        }

        // Without MODE both the player cell and the reward list are left untouched. For a known
        // mode RANK_REWARDS is required, or the cast throws. PLAYER_RECORD may be absent, which
        // shows the no-reward state.
        if(_originalData.ContainsKey("MODE"))
        {
            string mode = (string)_originalData["MODE"];
            Dictionary<string, object> playerRecord = null;
            if(_originalData.ContainsKey("PLAYER_RECORD"))
            {
                playerRecord = (Dictionary<string, object>)_originalData["PLAYER_RECORD"];
            }

            // Mode strings are matched exactly and are case-sensitive. An unknown mode fills
            // neither the player cell nor the reward list.
            if(mode == "PVP")
            {
                List<object> rankList = (List<object>)_originalData["RANK_REWARDS"];
                SetPvpRankData(playerRecord, rankList);
            }
            else if(mode == "TA")
            {
                List<object> rankList = (List<object>)_originalData["RANK_REWARDS"];
                SetTimeAttackRankData(playerRecord, rankList);
            }
            else if(mode == "TEAM")
            {
                List<object> rankList = (List<object>)_originalData["RANK_REWARDS"];
                SetTeamRankData(playerRecord, rankList);
            }
        }
    }

    /// <summary>
    /// Set the rank reward information for one PVP and initialize the cell.
    /// </summary>
    /// <param name="playerRecord">The data of player's PVP record, which is designed in <see cref="Twitchy.UIController.MainUIController"/>class.</param>
    /// <param name="ranks">The data of rank and rank total, which is designed in <see cref="Twitchy.UIController.MainUIController"/>class.</param>
    public void SetPvpRankData(Dictionary<string, object> playerRecord, List<object> ranks)
    {
        // A null record and a record with zero ranking points end in the same no-reward state,
        // with the icon hidden.
        if(playerRecord != null)
        {
            // The record must hold rank, total and rankingPts. Convert.ToInt32 accepts any boxed
            // numeric type, such as the long or double a JSON parser yields.
            int rank = System.Convert.ToInt32(playerRecord["rank"]);
            int rankTotal = System.Convert.ToInt32(playerRecord["total"]);
            int rankingPts = System.Convert.ToInt32(playerRecord["rankingPts"]);

            if(rankingPts == 0)
            {
                playerReward.IconImage.enabled = false;
                playerReward.RewardTitle = TwitchyDynamicLocalizer.Get("NONE_PVP_REWARD");
            }
            else
            {
                // The badge's enum value doubles as the index into ranks, so the reward list must
                // be ordered like PVP_Badge from zero. For example, badge value 2 reads ranks[2].
                // A value at or past ranks.Count throws.
                PvpDataManager.PVP_Badge playerBadge = GameDataManager.PvpDataManager.GetPvpBadge(rank, rankTotal, rankingPts);
                SetPlayerReward((int)playerBadge, (Dictionary<string, object>)ranks[(int)playerBadge], "PVP");
            }
        }
        else
        {
            playerReward.IconImage.enabled = false;
            playerReward.RewardTitle = TwitchyDynamicLocalizer.Get("NONE_PVP_REWARD");
        }

        rankRewardSetter.ItemContainer.gameObject.SetActive(false);
        rankRewardSetter.SetItems(ranks.Count,(int idx, ItemCell item) =>
        {
            Dictionary<string, object> rankDict = (Dictionary<string, object>)ranks[idx];
            RankRewardCell rankCell = (RankRewardCell)item;
            // Every rank entry needs both a rankReward list and a name string.
            List<object> rewardItems = (List<object>)rankDict["rankReward"];
            string name = (string)rankDict["name"];
            // List cells take their badge from the entry name, not its position, so they stay
            // correct in any order. Only the player's own cell depends on the list order.
            PvpDataManager.PVP_Badge pvpBadge = Util.ParseTo<PvpDataManager.PVP_Badge>(name, true);
            rankCell.icon = UIResourceManager.GetPvpBadgesSprite(pvpBadge);
            rankCell.RewardTitle = string.Empty;
            rankCell.Requirement = GameDataManager.PvpDataManager.GetPVPBadgeName(pvpBadge);
            SetRewardItem(rankCell, rewardItems);

            return true;
        });
    }

    /// <summary>
    /// Set the rank reward information for one PVP and initialize the cell.
    /// </summary>
    /// <param name="playerRecord">The data of player's PVP record, which is designed in <see cref="Twitchy.UIController.MainUIController"/>class.</param>
    /// <param name="ranks">The data of rank and rank total, which is designed in <see cref="Twitchy.UIController.MainUIController"/>class.</param>
    public void SetTeamRankData(Dictionary<string, object> playerRecord, List<object> ranks)
    {
        // This follows the same flow as SetPvpRankData, but the badge comes from GetPvpBadge and
        // is reinterpreted as Team_Badge in SetPlayerReward. The list entries are parsed as
        // Team_Badge by name.
        if(playerRecord != null)
        {
            int rank = System.Convert.ToInt32(playerRecord["rank"]);
            int rankTotal = System.Convert.ToInt32(playerRecord["total"]);
            int rankingPts = System.Convert.ToInt32(playerRecord["rankingPts"]);

            if(rankingPts == 0)
            {
                playerReward.IconImage.enabled = false;
                playerReward.RewardTitle = TwitchyDynamicLocalizer.Get("NONE_PVP_REWARD");
            }
            else
            {
                PvpDataManager.PVP_Badge playerBadge = GameDataManager.PvpDataManager.GetPvpBadge(rank, rankTotal, rankingPts);
                // The PVP_Badge integer indexes ranks directly, so team reward entries must be
                // ordered to match those integers.
                SetPlayerReward((int)playerBadge, (Dictionary<string, object>)ranks[(int)playerBadge], "TEAM");
            }
        }
        else
        {
            playerReward.IconImage.enabled = false;
            playerReward.RewardTitle = TwitchyDynamicLocalizer.Get("NONE_PVP_REWARD");
        }

        rankRewardSetter.ItemContainer.gameObject.SetActive(false);
        rankRewardSetter.SetItems(ranks.Count,(int idx, ItemCell item) =>
        {
            Dictionary<string, object> rankDict = (Dictionary<string, object>)ranks[idx];
            RankRewardCell rankCell = (RankRewardCell)item;
            List<object> rewardItems = (List<object>)rankDict["rankReward"];
            string name = (string)rankDict["name"];
            PvpDataManager.Team_Badge pvpBadge = Util.ParseTo<PvpDataManager.Team_Badge>(name, true);
            rankCell.icon = UIResourceManager.GetTeamPvpBadgesSprite(pvpBadge);
            rankCell.RewardTitle = string.Empty;
            rankCell.Requirement = GameDataManager.PvpDataManager.GetTeamBadgeName(pvpBadge);
            SetRewardItem(rankCell, rewardItems);

            return true;
        });
    }

    /// <summary>
    /// Set the rank reward information for one time attack and initialize the cell.
    /// It also will set the player's badge in the player's rank cell. 
    /// </summary>
    /// <param name="playerRecord">The data of player's time attack record, which is designed in <see cref="Twitchy.UIController.MainUIController"/>class.</param>
    /// <param name="ranks">The data of rank and rank total, which is designed in <see cref="Twitchy.UIController.MainUIController"/>class.</param>
    public void SetTimeAttackRankData(Dictionary<string, object> playerRecord, List<object> ranks)
    {
        if(playerRecord != null)
        {
            int rank = System.Convert.ToInt32(playerRecord["rank"]);
            int rankTotal = System.Convert.ToInt32(playerRecord["total"]);
            int rankingPts = System.Convert.ToInt32(playerRecord["rankingPts"]);

            // Zero points, or more than 1800000, give no reward; exactly 1800000 still gets a
            // badge.
            if(rankingPts == 0 || rankingPts > 1800000)
            {
                playerReward.IconImage.enabled = false;
                playerReward.RewardTitle = TwitchyDynamicLocalizer.Get("NONE_TA_REWARD");
            }
            else
            {
                PvpDataManager.TA_Badge playerBadge = GameDataManager.PvpDataManager.GetTaBadge(rank, rankTotal, rankingPts);
                // The TA_Badge integer indexes ranks, so the list must follow TA_Badge order from
                // zero.
                SetPlayerReward((int)playerBadge, (Dictionary<string, object>)ranks[(int)playerBadge], "TA");
            }
        }
        else
        {
            playerReward.IconImage.enabled = false;
            playerReward.RewardTitle = TwitchyDynamicLocalizer.Get("NONE_TA_REWARD");
        }

        rankRewardSetter.ItemContainer.gameObject.SetActive(false);
        rankRewardSetter.SetItems(ranks.Count,(int idx, ItemCell item) =>
        {
            Dictionary<string, object> rankDict = (Dictionary<string, object>)ranks[idx];
            RankRewardCell rankCell = (RankRewardCell)item;
            List<object> rewardItems = (List<object>)rankDict["rankReward"];
            string name = (string)rankDict["name"];
            PvpDataManager.TA_Badge taBadge = Util.ParseTo<PvpDataManager.TA_Badge>(name, true);
            rankCell.icon = UIResourceManager.GetTaBadgesSprite(taBadge);
            rankCell.RewardTitle = string.Empty;
            rankCell.Requirement = GameDataManager.PvpDataManager.GetTABadgeName(taBadge);
            SetRewardItem(rankCell, rewardItems);

            return true;
        });
    }

    /// <summary>
    /// Set the rank badge, title and reward item for player's rank cell.
    /// </summary>
    /// <param name="playerBadge">The badge of player rank.</param>
    /// <param name="rankDict">The data of rank, which is designed in <see cref="Twitchy.UIController.MainUIController"/>class.</param>
    /// <param name="mode">The mode of this popup's usage in different mode, such as PVP or Time attack.</param>
    private void SetPlayerReward(int playerBadge, Dictionary<string, object> rankDict, string mode)
    {
        // rankDict must hold rankReward and name, or the lookup throws.
        List<object> rewardItems = (List<object>)rankDict["rankReward"];
        string name = (string)rankDict["name"];

        // An unrecognised mode leaves icon, title and requirement as they were, yet the reward
        // items are still filled below.
        if(mode == "TA")
        {
            // playerBadge is an enum value passed as an int and cast back here, so the caller's
            // enum must be the one that matches mode.
            PvpDataManager.TA_Badge taBadge = (PvpDataManager.TA_Badge)playerBadge;
            playerReward.icon = UIResourceManager.GetTaBadgesSprite(taBadge);
            playerReward.RewardTitle = string.Empty;
            playerReward.Requirement = GameDataManager.PvpDataManager.GetTABadgeName(taBadge);
        }
        else if(mode == "PVP")
        {
            PvpDataManager.PVP_Badge pvpBadge = (PvpDataManager.PVP_Badge)playerBadge;
            playerReward.icon = UIResourceManager.GetPvpBadgesSprite(pvpBadge);
            playerReward.RewardTitle = string.Empty;
            playerReward.Requirement = GameDataManager.PvpDataManager.GetPVPBadgeName(pvpBadge);
        }
        else if (mode == "TEAM")
        {
            PvpDataManager.Team_Badge pvpBadge = (PvpDataManager.Team_Badge)playerBadge;
            playerReward.icon = UIResourceManager.GetTeamPvpBadgesSprite(pvpBadge);
            playerReward.RewardTitle = string.Empty;
            playerReward.Requirement = GameDataManager.PvpDataManager.GetTeamBadgeName(pvpBadge);
        }
        
        SetRewardItem(playerReward, rewardItems);
    }

    /// <summary>
    /// Set the reward item for rank cell.
    /// </summary>
    /// <param name="rankCell">The rank reward cell.</param>
    /// <param name="rewardItems">The rank cell's reward items.</param>
    private void SetRewardItem(RankRewardCell rankCell, List<object> rewardItems)
    {
        // Each reward dictionary needs type and qty. The type match is case-sensitive and mixes
        // lower-case keys (gems) with capitalised ones (Stamina).
        rankCell.SetItems(rewardItems.Count, (int itemIdx, ItemCell rewardItem) =>
        {
            Dictionary<string, object> itemDict = (Dictionary<string, object>)rewardItems[itemIdx];
            PartItemCell part = (PartItemCell)rewardItem;

            string _type = (string)itemDict["type"];
            if(_type == "gems")
            {
                part.icon = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.gems);
                part.Text = itemDict["qty"].ToString();
            }
            else if(_type == "coins")
            {
                part.icon = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.coins);
                part.Text = itemDict["qty"].ToString();
            }
            else if(_type == "giftpoints")
            {
                part.icon = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.giftpoints);
                part.Text = itemDict["qty"].ToString();
            }
            else if(_type == "Stamina")
            {
                part.icon = UIResourceManager.GetStaminaIcon(StaminaType.Stamina);
                part.Text = itemDict["qty"].ToString();
            }
            else if(_type == "EventKey")
            {
                part.icon = UIResourceManager.GetStaminaIcon(StaminaType.EventKey);
                part.Text = itemDict["qty"].ToString();
            }
            else if(_type == "PVCTicket")
            {
                part.icon = UIResourceManager.GetStaminaIcon(StaminaType.PVCTicket);
                part.Text = itemDict["qty"].ToString();
            }
			else if(_type == "draw")
			{
				// For draw and drawticket, id is required and serves as the icon resource key.
				part.icon = ResourcesManager.GetIcon((string)itemDict["id"]);
				part.Text = itemDict["qty"].ToString();
			}
			else if(_type == "drawticket")
			{
				part.icon = ResourcesManager.GetIcon((string)itemDict["id"]);
				part.Text = itemDict["qty"].ToString();
			}

			// The image is enabled for every entry. With an unmatched type, the icon and text keep
			// whatever the cell already had.
			part.IconImage.enabled = true;

            return true;
        });
    }
}
