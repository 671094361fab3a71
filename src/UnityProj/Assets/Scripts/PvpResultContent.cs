/*
 * Shows a PvP match result. Init records the starting points, rank and badge. SetFinalResult
 * stores the new values, computes the point change and whether the badge improved, and fills the
 * reward list. StartResultAnimation plays the win or lose animation and flips the time, score and
 * point counters in turn before updating the bar and badge and opening the rewards; SkipAnimation
 * jumps to that end state at once. Init must come first, since the point change and badge change
 * are measured against its values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Twitchy.Localization;
using Twitchy;
using Twitchy.UI;


public class PvpResultContent : MonoBehaviour
{
    [SerializeField]
    private Image badgeImg;
    [SerializeField]
    private Text badgeName;
    [SerializeField]
    private FlipCounter time;
    [SerializeField]
    private FlipCounter score;
    [SerializeField]
    private FlipCounter point;
    [SerializeField]
    private Slider pointSlider;
    [SerializeField]
    private Text pointText;
    [SerializeField]
    private TwitchyGeneralInterface generalInterface;

    [SerializeField]
    private ItemListBox itemListBox;
    [SerializeField]
    private RankedItemCell itemPrefab;

    private bool _isWin;

    /// <summary>
    /// These are the final counter targets; pointVal is the change in points, not the new total.
    /// </summary>
    private int timeVal;
    private int scoreVal;
    private int pointVal;

    /// <summary>
    /// These hold the badge, points, rank and player count from Init until SetFinalResult replaces
    /// them with final values. The bar, text and badge are redrawn from them.
    /// </summary>
    private int currentBadgeIdx;
    private int currentPoint;
    private int currentRank;
    private int totalPlayer;
    private bool badgeUp;


    public void Init(int point, int rank, int total)
    {
        // The badge depends on rank, player total and points together.
        this.currentBadgeIdx = (int)GameDataManager.PvpDataManager.GetPvpBadge(rank, total, point);
        this.currentPoint = point;
        this.currentRank = rank;
        this.totalPlayer = total;

        this.badgeImg.sprite = UIResourceManager.GetPvpBadgesSprite((PvpDataManager.PVP_Badge)this.currentBadgeIdx);
        this.badgeName.text = string.Format(
            TwitchyDynamicLocalizer.Get("RANK_NO"),
            this.currentRank
        );

        this.pointSlider.value = GameDataManager.PvpDataManager.GetPointPercent(point, rank, total);
        this.pointText.text = GameDataManager.PvpDataManager.GetPointString(point, rank, total);
    }

    public void SetFinalResult(bool isWin, int pTime, int pScore, int point, int rank, int total, Dictionary<string, object> result)
    {

        TwitchyDebug.UpdateDictionary("pvpResult", result);
        this._isWin = isWin;

        this.timeVal = pTime;
        this.scoreVal = pScore;
        // Example: 1200 points at Init and 1250 now give a counter target of 50; a drop in points
        // gives a negative target.
        this.pointVal = point - this.currentPoint;

        int nextBadgeIdx = (int)GameDataManager.PvpDataManager.GetPvpBadge(rank, total, point);
        // A smaller badge index counts as a promotion, and only then do the animation and skip
        // swap the badge image and rank text.
        this.badgeUp = nextBadgeIdx < this.currentBadgeIdx;

        this.currentPoint = point;
        this.currentRank = rank;
        this.totalPlayer = total;
        this.currentBadgeIdx = nextBadgeIdx;

        this.gameObject.SetActive(true);

        // With no "rewards" key, or an empty list, the item list is not set up here.
        if (result.ContainsKey("rewards"))
        {
            List<object> rewards = (List<object>)result["rewards"];
            if (rewards.Count > 0)
            {
                List<string> itemKeys = new List<string>();
                List<int> itemQty = new List<int>();
                for (int i = 0; i < rewards.Count; i++)
                {
                    Dictionary<string, object> reward = (Dictionary<string, object>)rewards[i];
                    string type = (string)reward["type"];
                    int qty = Convert.ToInt32(reward["qty"]);

                    // Coins, exp, gift points and zero-quantity rewards are left out, as is any
                    // type not matched below, so in practice only Stamina rewards get an entry.
                    if (type == "coins" || type == "exp" || type == "giftpoints" || qty == 0)
                        continue;

                    if (type == "giftpoints")
                    {
                        itemKeys.Add("giftpoints");
                        itemQty.Add(qty);
                    }
                    else if (type == "Stamina")
                    {
                        itemKeys.Add("Stamina");
                        itemQty.Add(qty);
                    }
                }

                // itemKeys and itemQty are parallel lists, and the callback fills cell i from
                // entry i of both, giving text such as x3. Each cell is cast to PartItemCell.
                this.itemListBox.Setup(itemKeys.Count, this.itemPrefab, (int i, ItemCell cell) =>
                {
                    PartItemCell partItemCell = (PartItemCell)cell;
                    if (itemKeys[i] == "giftpoints")
                    {
						partItemCell.icon = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.giftpoints);
                    }
                    else if (itemKeys[i] == "Stamina")
                    {
                        partItemCell.icon = UIResourceManager.GetStaminaIcon(StaminaType.Stamina);
                    }

                    partItemCell.Text = "x" + itemQty[i].ToString();
                });
            }
        }
    }

    public void StartResultAnimation(System.Action callback)
    {
        AudioManager.ChangeBGM(AudioManager.BGMEnum.RacingScore);
        // Animation 0 plays on a win and 1 otherwise; its move to state 1 starts the chain.
        int animIndex = 1;
        if (this._isWin)
            animIndex = 0;

        this.generalInterface.Anims[animIndex].AcceptSetRequestedStateIndex(1, delegate {
            // Each step starts only when the previous one finishes: time, then score, then point
            // change, then the bar and badge update, then opening the rewards. Only after that
            // does the caller's callback run.
            this.time.StartFilp(0, this.timeVal, () =>
            {
                this.score.StartFilp(0, this.scoreVal, () =>
                {
                    this.point.StartFilp(0, this.pointVal, () =>
                    {
                        this.pointSlider.value = GameDataManager.PvpDataManager.GetPointPercent(this.currentPoint, this.currentRank, this.totalPlayer);
                        this.pointText.text = GameDataManager.PvpDataManager.GetPointString(this.currentPoint, this.currentRank, this.totalPlayer);

                        if (this.badgeUp)
                        {
                            this.badgeImg.sprite = UIResourceManager.GetPvpBadgesSprite((PvpDataManager.PVP_Badge)this.currentBadgeIdx);
                            this.badgeName.text = string.Format(
                                TwitchyDynamicLocalizer.Get("RANK_NO"),
                                this.currentRank
                            );
                        }

                        this.itemListBox.OpenItems(() => {
                            callback();
                        });
                    });
                });
            });
        });
    }

    public void SkipAnimation()
    {
        // Sets each counter and the reward list to its final value at once and redraws the bar and
        // badge as the end of the animation does. It does not call the animation's callback.
        this.time.Skip(this.timeVal);
        this.score.Skip(this.scoreVal);
        this.point.Skip(this.pointVal);

        this.itemListBox.Skip();

        this.pointSlider.value = GameDataManager.PvpDataManager.GetPointPercent(this.currentPoint, this.currentRank, this.totalPlayer);
        this.pointText.text = GameDataManager.PvpDataManager.GetPointString(this.currentPoint, this.currentRank, this.totalPlayer);

        if (this.badgeUp)
        {
            this.badgeImg.sprite = UIResourceManager.GetPvpBadgesSprite((PvpDataManager.PVP_Badge)this.currentBadgeIdx);
            this.badgeName.text = string.Format(
                TwitchyDynamicLocalizer.Get("RANK_NO"),
                this.currentRank
            );
        }
    }
}
