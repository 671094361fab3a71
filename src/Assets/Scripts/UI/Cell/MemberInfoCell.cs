/*
 * Shows a member row with avatar, name, rank, position and PvP points. It marks the row as the
 * player's own or another member's by swapping the background sprite. Each text property hides its
 * Text on a null or empty value and leaves the old string in place.
 */
using UnityEngine;
using UnityEngine.UI;

public class MemberInfoCell : ButtonCell
{
    [SerializeField] protected Image bgImage;
    [SerializeField] protected Sprite playerBG;
    [SerializeField] protected Sprite memberBG;
    [SerializeField] protected Image avatarImage;
    [SerializeField] protected Text nameText;
    [SerializeField] protected Text rankText;
    [SerializeField] protected Text positionText;

    [SerializeField] protected GameObject pvpGroup;
    [SerializeField] protected Text pvpPoint;

    public bool IsPlayer 
    { 
        // No separate flag is stored: the state is read back from the current background sprite
        // and is true only when that sprite is playerBG. If both sprites were the same asset, the
        // getter would report true for members as well.
        get { return bgImage.sprite == playerBG; }
        set 
        {
            if (value == true)
            {
                bgImage.sprite = playerBG;
            }
            else
            {
                bgImage.sprite = memberBG;
            }
        }
    }

    public Image AvatarImage
    {
        get { return avatarImage; }
    }

    public virtual string PlayerName 
    {
        get { return nameText.text; }
        set
        {
            nameText.enabled = !string.IsNullOrEmpty(value);
            if (nameText.enabled)
                nameText.text = value;
        }
    }

    public virtual string Rank
    {
        get { return rankText.text; }
        set
        {
            rankText.enabled = !string.IsNullOrEmpty(value);
            if (rankText.enabled)
                rankText.text = value;
        }
    }

    public string Position 
	{
		get { return positionText.text; }
		set
		{
			positionText.enabled = !string.IsNullOrEmpty(value);
			if (positionText.enabled)
				positionText.text = value;
		}
	}

    public GameObject PvpGroup
	{
		get { return pvpGroup; }
	}

    public string PvpPoint
	{
		get { return pvpPoint.text; }
		set
		{
			pvpPoint.enabled = !string.IsNullOrEmpty(value);
			if (pvpPoint.enabled)
				pvpPoint.text = value;
		}
	}
}
