/*
 * Shows the local player's level and league. Each setter stores its value and writes the label,
 * and Start copies both from PlayerData.MyPlayer.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendListPanel_PlayerRankDataDisplay : MonoBehaviour
{
    [SerializeField]
    protected Text levelText;
    [SerializeField]
    protected Text leagueText;

    protected int level;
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
    
    protected PlayerData.LeagueEnum league;
    public PlayerData.LeagueEnum League
    {
		get
    	{
    		return league;
    	}
    	set
    	{
    		league = value;

			leagueText.text = Util.GetName(league);
    	}
    }

	/// <summary>
	/// Runs once, so later changes to the player's level or league appear only if Level or League
	/// is set again.
	/// </summary>
	private void Start()
	{
		Level = PlayerData.MyPlayer.Level;
	    League = PlayerData.MyPlayer.League;
	}
}
