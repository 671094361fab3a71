/*
 * A cell that shows one racer: a background sprite for the local player or an opponent, plus name,
 * car name and lane texts. Each text setter disables its component on null or empty input and
 * writes only non-empty values.
 */
using UnityEngine;
using UnityEngine.UI;

public class RacerInfoCell : ItemTextCell
{
    [SerializeField] protected Image bg;
    [SerializeField] protected Sprite playerBG, oppBG;
    [SerializeField] protected Image avatarImage;
    [SerializeField] protected Text nameText;
    [SerializeField] protected Text carNameText;
    [SerializeField] protected Text laneText;

    /// <summary>
    /// Write-only: no getter reports which background is set.
    /// </summary>
    public void SetCurrentPlayer(bool isPlayer)
    {
        bg.sprite = isPlayer ? playerBG : oppBG;
    }

    /// <summary>
    /// Exposed directly so callers assign the avatar sprite themselves.
    /// </summary>
    public Image AvatarImage { get { return avatarImage; } }

    public virtual string PlayerName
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

    public virtual string CarName
    {
        get { return carNameText.text; }
        set
        {
            carNameText.enabled = !string.IsNullOrEmpty(value);

            if (carNameText.enabled)
            {
                carNameText.text = value;
            }
        }
    }

    public virtual string lane 
    { 
        get { return laneText.text; } 
        set 
        { 
            laneText.enabled = !string.IsNullOrEmpty(value);
            
            if (laneText.enabled)
            {
                laneText.text = value;
            }
        } 
    }
}
