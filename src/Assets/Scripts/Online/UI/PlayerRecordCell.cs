/*
 * A list cell that shows one player's record. Its background sprite marks the local player or an
 * opponent, and text fields show name, score, wins, total and time. A button reports clicks with a
 * stored index. Setting Score shows the point row and hides the time row, and setting Time does
 * the reverse, so whichever was assigned last decides which row is visible. Each text setter
 * disables its Text on null or empty input and leaves the old text in place, so the getter still
 * returns that old text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PlayerRecordCell : ItemTextCell
{
	/// <summary>
	/// Receives the stored buttonIdx and this cell when homeBtn is clicked.
	/// </summary>
	private Action<int, PlayerRecordCell> OnClickButton;
	
	[SerializeField] protected Image bgImage;
	[SerializeField] protected Sprite playerBG, oppBG;
	[SerializeField] protected Image avatarImage;
	[SerializeField] protected Text nameText;
	[SerializeField] protected Text scoreText;
	[SerializeField] protected Text winText;
	[SerializeField] protected Text totalText;
	[SerializeField] protected Text timeText;
	[SerializeField] protected GameObject pointRow;
	[SerializeField] protected GameObject timeRow;
	[SerializeField] protected Button homeBtn;
	[SerializeField] protected int buttonIdx = -1;
	
	/// <summary>
	/// Reads back by comparing the current sprite with playerBG, so it is true only while that
	/// exact sprite is on bgImage.
	/// </summary>
	public bool IsPlayer { 
        get { return bgImage.sprite == playerBG; }
        set { 
            if (value)
            {
                bgImage.sprite = playerBG;
            }
            else
            {
                bgImage.sprite = oppBG;
            }
        }
    }

    public Image AvatarImage { get { return avatarImage; } }

	public virtual string PlayerName 
    {
        get { return nameText.text; }
        set { 
            nameText.enabled = !string.IsNullOrEmpty(value);

            if (nameText.enabled)
            {
                nameText.text = value;
            }
        }
    }

    public virtual string Score
    {
        get { return scoreText.text; }
        set
        {
            scoreText.enabled = !string.IsNullOrEmpty(value);

            if (scoreText.enabled)
            {
                scoreText.text = value;
            }

			// Score and Time share one display area: only one of pointRow and timeRow is active
			// after either setter runs.
			if(!pointRow.activeSelf)
				pointRow.SetActive(true);
			
			if(timeRow.activeSelf)
				timeRow.SetActive(false);
        }
    }

	public virtual string Win
    {
        get { return winText.text; }
        set
        {
            winText.enabled = !string.IsNullOrEmpty(value);

            if (winText.enabled)
            {
                winText.text = value;
            }
        }
    }
	
	public virtual string Total
    {
        get { return totalText.text; }
        set
        {
            totalText.enabled = !string.IsNullOrEmpty(value);

            if (totalText.enabled)
            {
                totalText.text = value;
            }
        }
    }

    public virtual string Time
    {
        get { return timeText.text; }
        set
        {
            timeText.enabled = !string.IsNullOrEmpty(value);

            if (timeText.enabled)
            {
                timeText.text = value;
            }

			if(!timeRow.activeSelf)
				timeRow.SetActive(true);
			
			if(pointRow.activeSelf)
				pointRow.SetActive(false);
        }
    }

    public Button HomeButton { get { return homeBtn; } }

	/// <summary>
	/// Each call adds one more listener to homeBtn without removing earlier ones. After two calls a
	/// click runs onClickButton twice, and both runs use the latest callback and index.
	/// </summary>
	public void SetupButtonListener(int idx, Action<int, PlayerRecordCell> callback)
	{
		buttonIdx = idx;
        OnClickButton = callback;
        homeBtn.onClick.AddListener(onClickButton);
	}

	private void onClickButton()
	{
		// The guard covers a null callback passed to SetupButtonListener.
		if(OnClickButton != null)
        {
            OnClickButton(buttonIdx, this);
        }
	}
}
