/*
 * Shows a stage result with stars, counters for time, score, coins and exp, an experience bar and
 * a reward list. Init sets up the exp bar with the starting level. SetFinalResult stores the final
 * values, reads coin, exp and stamina data from the result dictionary, and loads reward icons one
 * by one before building the list and calling its callback. StartResultAnimation plays the stars
 * and counters in a fixed chain, then the exp bar and rewards, and shows a level-up popup when the
 * level rose; SkipAnimation sets every part to its end value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Twitchy.Localization;

public class StageResultContent : MonoBehaviour
{
    [SerializeField]
    private ResultStarBox starBox;
    [SerializeField]
    private FlipCounter time;
    [SerializeField]
    private FlipCounter score;
    [SerializeField]
    private FlipCounter coins;
    [SerializeField]
    private FlipCounter exp;
    [SerializeField]
    private ResultExpBox expBox;
    [SerializeField]
    private ItemListBox itemListBox;
    [SerializeField]
    private RankedItemCell itemPrefab;
    [SerializeField]
    private GameObject noRewardMsg;

    /// <summary>
    /// These are final values set by SetFinalResult and used as counter targets by both the
    /// animation and the skip.
    /// </summary>
    private int starNum;
    private int timeVal;
    private int scoreVal;
    private int coinVal;
    private int expVal;

    /// <summary>
    /// levelVal holds the level from Init until SetFinalResult replaces it. levelup records whether
    /// the level rose; for example, 4 then 5 gives true.
    /// </summary>
    private int levelVal;
    private bool levelup;
    
    /// <summary>
    /// This is the maximum stamina read from the result and shown in the level-up message.
    /// </summary>
    private int staminaMaxVal;


    /// <summary>
    /// expGetter is handed to the exp bar. Init must run before SetFinalResult so that levelVal
    /// holds the starting level for the level-up check.
    /// </summary>
    public void Init(int level, float exp, Func<int, int> expGetter)
    {
        this.levelVal = level;
        this.expBox.Setup(level, exp, expGetter);
    }

    public void SetFinalResult(int stars, int pTime, int pScore, int level, float exp, Dictionary<string, object> result, System.Action setFinCallback)
    {
        this.gameObject.SetActive(true);
        this.timeVal = pTime;
        this.scoreVal = pScore;

        this.expBox.SetupFinalData(level, exp);
        this.starNum = stars;
        this.levelup = this.levelVal < level;
        this.levelVal = level;

        // The "update" entry must be a Dictionary<string, int>. A missing coins or exp key leaves
        // the earlier value in place, which is 0 on a fresh component.
        if (result.ContainsKey("update"))
        {
            var update = (Dictionary<string, int>)result["update"];
            if (update.ContainsKey("coins"))
                this.coinVal = update["coins"];
            if (update.ContainsKey("exp"))
                this.expVal = update["exp"];
        }

        if (result.ContainsKey("stamina"))
        {
            var update = (Dictionary<string, int>)result["stamina"];
            if (update.ContainsKey("Stamina"))
            {
                this.staminaMaxVal = update["StaminaMax"];
            }
        }


        // The finish callback runs after icon loading ends when there are rewards, or at once when
        // the key is missing or the list is empty.
        if (result.ContainsKey("rewards"))
        {
            List<object> rewards = (List<object>)result["rewards"];
            if (rewards.Count > 0)
            {
                List<Dictionary<string, object>> items = new List<Dictionary<string, object>>();
                List<string> itemKeys = new List<string>();
                List<string> iconLoadList = new List<string>();
                for (int i = 0; i < rewards.Count; i++)
                {
                    Dictionary<string, object> reward = (Dictionary<string, object>)rewards[i];
                    string type = (string)reward["type"];
                    
                    // Coins, exp and zero-quantity rewards are skipped, and any type not matched
                    // below is dropped too.
                    if (type == "coins" || type == "exp" || Convert.ToInt32(reward["qty"]) == 0)
                        continue;

                    // Three lists stay parallel: a key that chooses how the cell is drawn, the
                    // dictionary it reads and the icon category to preload. Materials and
                    // fragments keep the reward itself, while parts keep its "data" and preload by
                    // its "partType". Fragments preload body icons.
                    if (type == "mat" || type == "rndmat")
                    {
                        itemKeys.Add("mat");
                        items.Add(reward);
                        iconLoadList.Add("mat");
                    }
                    else if (type == "rndpart" || type == "part")
                    {
                        // A part reward without "data" is skipped before any list gets an entry,
                        // so the lists stay aligned.
                        if (!reward.ContainsKey("data"))
                            continue;

                        Dictionary<string, object> data = (Dictionary<string, object>)reward["data"];
                        itemKeys.Add("part");
                        items.Add(data);
                        iconLoadList.Add((string)data["partType"]);
                    }
                    else if (type == "frag" || type == "rndfrag")
                    {
                        itemKeys.Add("frag");
                        items.Add(reward);
                        iconLoadList.Add("body");
                    }
                }

                // The no-reward message shows when every reward was filtered out, for example a
                // list holding only coins and exp.
                noRewardMsg.SetActive(items.Count <= 0);

                this.LoadIconAssets(iconLoadList, () =>
                {
                    this.itemListBox.Setup(items.Count, this.itemPrefab, (int i, ItemCell item) =>
                    {
                        PartItemCell partItemCell = (PartItemCell)item;
                        if (itemKeys[i] == "gems")
                        {
							partItemCell.icon = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.gems);
                        }
                        else if (itemKeys[i] == "mat")
                        {
                            partItemCell.Type = PartItemCell.ItemType.mat;
                            Dictionary<string, object> mat = items[i];
                            UIResourceManager.SetMaterialIcon((string)mat["id"], partItemCell.IconImage, true);
                        }
                        else if (itemKeys[i] == "frag" || itemKeys[i] == "part")
                        {
                            Dictionary<string, object> reward = items[i];

                            // Fragment and part entries name the part under "id" or "partId", with
                            // "id" checked first. The full part record, with its model, grade and
                            // body fields, then comes from the parts data.
                            string partId = string.Empty;
                            if (reward.ContainsKey("id"))
                                partId = (string)reward["id"];
                            else if (reward.ContainsKey("partId"))
                                partId = (string)reward["partId"];

                            Dictionary<string, object> part = GameDataManager.PartsDataManager.GetPartsDict(partId);

                            string resId = partId;
                            if (part.ContainsKey("modelId"))
                                resId = (string)part["modelId"];

                            PartsType type = PartsDataManager.GetPartsTypeByPartId(partId);
                            UIResourceManager.SetPartIcon(resId, partItemCell.IconImage, type, true);

                            partItemCell.Type = Util.ParseTo<PartItemCell.ItemType>(itemKeys[i]);
                            int grade = Convert.ToInt32(part["grade"]);
                            partItemCell.rank = UIResourceManager.GetGradeIcon((GradeStar)grade);

                            if (type == PartsType.body)
                            {
                                string stickerId = part["sticker"].ToString();
                                int partColor = Convert.ToInt32(part["color"]);
                                // Body parts get the part color as a tint on the main icon and the
                                // sticker on the cover image.
                                item.IconImage.color = Util.IntToColor(partColor);
                                UIResourceManager.SetPartIcon(stickerId, partItemCell.IconCoverImg, type, true);
                            }
                        }
                    });
                    setFinCallback();
                });
            }
            else
            {
                setFinCallback();
            }
        }
        else
        {
            setFinCallback();
        }
    }

    private void LoadIconAssets(List<string> iconLoadList, System.Action callback)
    {
        this.LoadIconList(0, iconLoadList, callback);
    }

    /// <summary>
    /// Loads icon sets one category at a time, each load starting inside the previous one's
    /// callback, and calls callback once past the end; an empty list calls it at once. The success
    /// flag is not checked, so a failed load still moves on.
    /// </summary>
    private void LoadIconList(int i, List<string> iconLoadList, System.Action callback)
    {
        if (i >= iconLoadList.Count)
        {
            callback();
            return;
        }
        
        string category = iconLoadList[i];

        if (category == "mat")
        {
            ResourcesManager.LoadMaterialIcon(success =>
            {
                this.LoadIconList(i + 1, iconLoadList, callback);
            });
        }
        else
        {
            // Any category other than "mat" is read as a parts type name, such as "body" for
            // fragments.
            PartsType type = Util.ParseTo<PartsType>(category, true);
            ResourcesManager.LoadPartsIcon(type, success =>
            {
                this.LoadIconList(i + 1, iconLoadList, callback);
            });
        }
    }

    public void StartResultAnimation(System.Action callback)
    {
        AudioManager.ChangeBGM(AudioManager.BGMEnum.RacingScore);
        // SetStar gets one action that plays the star sound and another that starts the chain:
        // time, score, coins, exp, then the exp bar and the reward list.
        this.starBox.SetStar(this.starNum, () => {
            AudioManager.PlaySFX(AudioManager.SFXEnum.RACE_STARS);
        }, () =>
        {
            this.time.StartFilp(0, this.timeVal, () =>
            {
                this.score.StartFilp(0, this.scoreVal, () =>
                {
                    this.coins.StartFilp(0, this.coinVal, () =>
                    {
                        this.exp.StartFilp(0, this.expVal, () =>
                        {
                            this.expBox.StartCountExp(() =>{
                                this.itemListBox.OpenItems(() =>
                                {
                                    // The checks stop the popup if the component was destroyed
                                    // during the long chain. After a level-up the caller's
                                    // callback waits for the popup's response; otherwise it runs
                                    // at once.
                                    if (this != null && this.gameObject != null && this.levelup)
                                    {
                                        AudioManager.PlaySFX(AudioManager.SFXEnum.PLAYER_LEVELUP);
                                        PopupPanel popup = PopupController.AddMessagePopup(
                                            TwitchyDynamicLocalizer.Get("LEVEL_UP_TITLE"),
                                            string.Format(TwitchyDynamicLocalizer.Get("LEVEL_UP_MSG"), this.levelVal, this.staminaMaxVal),
                                            string.Empty,
                                            PopupController.PopupActionEnum.Overlap
                                        );
                                        popup.onResponded = (_respond) =>
                                        {
                                            callback();
                                        };
                                    }
                                    else
                                    {
                                        callback();
                                    }
                                });
                            });
                        });
                    });
                });
            });
        });
    }

    public void SkipAnimation()
    {
        // Jumps every part to its end value; unlike the animation, it shows no level-up popup and
        // calls no callback.
        this.starBox.Skip(this.starNum);
        this.time.Skip(this.timeVal);
        this.score.Skip(this.scoreVal);
        this.coins.Skip(this.coinVal);
        this.exp.Skip(this.expVal);
        this.expBox.Skip();
        this.itemListBox.Skip();
    }

}
