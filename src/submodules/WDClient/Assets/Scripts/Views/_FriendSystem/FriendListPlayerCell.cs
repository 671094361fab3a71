/*
 * Friend list row holding the player's name and level. Each setter stores its value and updates
 * the label, and AcceptSetData copies both from a PlayerData.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendListPlayerCell : FriendListCell
{
    /// <summary>
    /// This field hides the inherited Object.name, so here and in subclasses name means the player
    /// name, not the GameObject name.
    /// </summary>
    protected string name = string.Empty;
    [SerializeField]
    protected Text nameText;

    public string Name
    {
        get
        {
            return name;
        }
        
        set
        {
            name = value;

            nameText.text = name;
        }
    }

    protected int level;
    [SerializeField]
    protected Text levelText;

    public int Level
    {
        get
        {
            return level;
        }

        set
        {
            level = value;

            levelText.text = "LV " + level.ToString();
        }
    }

    /// <summary>
    /// Virtual so that subclasses such as FriendCell and RankCell can call it first and then fill
    /// their extra fields.
    /// </summary>
    public virtual void AcceptSetData(PlayerData _playerData)
    {
        Name = _playerData.Name;
        Level = _playerData.Level;
    }
}
