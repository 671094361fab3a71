/*
 * A cell for one team. It stores a team id, marks the player's own team by its background sprite,
 * and shows name, level, rank, member count and PvP point texts. It also exposes the level and
 * badge images for callers to fill. Each text setter disables its Text on null or empty input and
 * keeps the previous text. Nothing here reacts to clicks, and teamId is only stored and returned
 * for callers to use.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cell that holds information of a team and a clickable button that is able to take you to the team detail page
/// </summary>
public class TeamInfoCell : ButtonCell
{
    /// <summary>
    /// Serialized, so a value set in the inspector stays until TeamId is assigned.
    /// </summary>
    [SerializeField] protected string teamId;
    [SerializeField] protected Image bgImage;
    [SerializeField] protected Sprite playerTeamBG, otherTeamBG;
    [SerializeField] protected Image levelImg;
    [SerializeField] protected Text nameText;
    [SerializeField] protected Text levelText;
    [SerializeField] protected Text rankText;
    [SerializeField] protected Image badgeImage;
    [SerializeField] protected Text memberCount;
    [SerializeField] protected Text pvpPoint;


    public string TeamId
    {
        get { return teamId; }
        set { teamId = value; }
    }

    public bool IsPlayerTeam
    {
        // True only while bgImage holds exactly the playerTeamBG sprite.
        get { return bgImage.sprite == playerTeamBG; }
        set
        {
            if (value)
            {
                bgImage.sprite = playerTeamBG;
            }
            else
            {
                bgImage.sprite = otherTeamBG;
            }
        }
    }

    public Image LevelImage { get { return levelImg; } }

    public virtual string TeamName
    {
        get { return nameText.text; }
        set
        {
            nameText.enabled = !string.IsNullOrEmpty(value);

            if (nameText.enabled)
            {
                nameText.text = value;
            }
        }
    }

    public virtual string Level
    {
        get { return levelText.text; }
        set
        {
            levelText.enabled = !string.IsNullOrEmpty(value);

            if (levelText.enabled)
            {
                levelText.text = value;
            }
        }
    }

    public virtual string TeamRank
    {
        get { return rankText.text; }
        set
        {
            rankText.enabled = !string.IsNullOrEmpty(value);

            if (rankText.enabled)
            {
                rankText.text = value;
            }
        }
    }

    public Image BadgeImage
    {
        get { return badgeImage; }
    }

    /// <summary>
    /// Unlike the other text properties, MemberCount and PvpPoint are not virtual, so subclasses
    /// cannot override them.
    /// </summary>
    public string MemberCount
    {
        get { return memberCount.text; }
        set
        {
            memberCount.enabled = !string.IsNullOrEmpty(value);

            if (memberCount.enabled)
            {
                memberCount.text = value;
            }
        }
    }

    public string PvpPoint
    {
        get { return pvpPoint.text; }
        set
        {
            pvpPoint.enabled = !string.IsNullOrEmpty(value);

            if (pvpPoint.enabled)
            {
                pvpPoint.text = value;
            }
        }
    }
}
