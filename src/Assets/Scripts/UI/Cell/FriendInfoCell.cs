/*
 * Shows one friend entry with name, level and last-login texts, plus up to five action buttons
 * whose set and background depend on the friend's relation mode. SetButtonListener stores the row
 * index and one callback and wires every button to it, so each click reports the row index
 * together with the ButtonIdx pressed. The gift button is also driven by a countdown: while the
 * expiry time lies ahead it is locked and greyed, and the timer's expiry event unlocks it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/*
 * 친구 정보 Cell
 */
public class FriendInfoCell : ItemTextCell
{
	/// <summary>
	/// These values double as indices into cellButtons and buttonThumbnails, so both arrays must
	/// list the buttons in this order, Home at 0 through Add at 4.
	/// </summary>
	public enum ButtonIdx
	{
		Home,
		Gift,
		Remove,
		Accept,
		Add
	}

	public enum ButtonMode
	{
		InList, Waiting, Pending, New
	}

    [SerializeField] protected Text nameText;    // 이름 텍스트
    [SerializeField] protected Text levelText;   // 레벨 텍스트
    [SerializeField] protected Text loginText;   // 최종 접속일 텍스트
    [SerializeField] protected Image cellBG;
    [SerializeField] protected Sprite[] bgSprites;
    [SerializeField] protected Button[] cellButtons;
    [SerializeField] protected Image[] buttonThumbnails;
    [SerializeField] protected UITimer giftTimer;           // 선물 타이머

	[SerializeField] protected int cellIdx = -1;

	private Action<int, ButtonIdx> OnClickButton;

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

	public virtual string Level 
	{
		get { return levelText.text; }
		set
		{
			levelText.enabled = !string.IsNullOrEmpty(value);
			if (levelText.enabled)
				levelText.text = value;
		}
	}

	public virtual string LastLogin 
	{
		get { return loginText.text; }
		set
		{
			loginText.enabled = !string.IsNullOrEmpty(value);
			if (loginText.enabled)
				loginText.text = value;
		}
	}
	
	public int CellIdx
	{
		get { return cellIdx; }
		set { cellIdx = value; }
	}

	public Button[] CellButtons
	{
		get { return cellButtons; }
	}

	public Image[] ButtonThumbnails
	{
		get { return buttonThumbnails; }
	}

	public void SetButtonListener(ButtonMode mode, int idx, Action<int, ButtonIdx> callback)
	{
		cellIdx = idx;
		OnClickButton = callback;

		cellButtons[(int)ButtonIdx.Home].onClick.AddListener(onClickHomeButton);
		cellButtons[(int)ButtonIdx.Gift].onClick.AddListener(onClickGiftButton);
		cellButtons[(int)ButtonIdx.Remove].onClick.AddListener(onClickRemoveButton);
		cellButtons[(int)ButtonIdx.Accept].onClick.AddListener(onClickAcceptButton);
		cellButtons[(int)ButtonIdx.Add].onClick.AddListener(onClickAddButton);

		// Home is switched on in every mode, and the branches below only activate buttons and
		// never deactivate any.
		cellButtons[(int)ButtonIdx.Home].gameObject.SetActive(true);

		// InList uses bgSprites[0] with Gift, Waiting uses bgSprites[1] with Remove, Pending uses
		// bgSprites[1] with Remove and Accept, and New uses bgSprites[0] with Add, so bgSprites
		// needs at least two entries.
		if (mode == ButtonMode.InList)
		{
			cellBG.sprite = bgSprites[0];
			cellButtons[(int)ButtonIdx.Gift].gameObject.SetActive(true);
		}
		else if(mode == ButtonMode.Waiting)
		{
			cellBG.sprite = bgSprites[1];
			cellButtons[(int)ButtonIdx.Remove].gameObject.SetActive(true);
		}
		else if(mode == ButtonMode.Pending)
		{
			cellBG.sprite = bgSprites[1];
			cellButtons[(int)ButtonIdx.Remove].gameObject.SetActive(true);
			cellButtons[(int)ButtonIdx.Accept].gameObject.SetActive(true);
		}
		else if(mode == ButtonMode.New)
		{
			cellBG.sprite = bgSprites[0];
			cellButtons[(int)ButtonIdx.Add].gameObject.SetActive(true);
		}
	}

	public void SetButtonInteractable(ButtonIdx btnIdx, bool interactable)
	{
		// The thumbnail is tinted with the button's own normal or disabled colour, so it follows
		// the button's interactable state.
		if(interactable)
		{
			cellButtons[(int)btnIdx].interactable = interactable;
			buttonThumbnails[(int)btnIdx].color = cellButtons[(int)btnIdx].colors.normalColor;
		}
		else
		{
			cellButtons[(int)btnIdx].interactable = interactable;
			buttonThumbnails[(int)btnIdx].color = cellButtons[(int)btnIdx].colors.disabledColor;
		}
	}

	public void SetGiftTimer(DateTime expireTime)
	{
		// expireTime is compared with DateTime.UtcNow, so it must be in UTC. An expiry 30 seconds
		// ahead gives 30 > 0 and locks the gift button, while an expiry at or before now unlocks
		// it at once and stops the timer.
		if((expireTime - DateTime.UtcNow).TotalSeconds > 0)
		{
			giftTimer.OnExpiredTimer += onExpiredTimer;
			cellButtons[(int)ButtonIdx.Gift].interactable = false;
			buttonThumbnails[(int)ButtonIdx.Gift].color = cellButtons[(int)ButtonIdx.Gift].colors.disabledColor;
			giftTimer.SetCountDownTimer(expireTime);
		}
		else
		{
			giftTimer.DisableTimer();
			cellButtons[(int)ButtonIdx.Gift].interactable = true;
			buttonThumbnails[(int)ButtonIdx.Gift].color = cellButtons[(int)ButtonIdx.Gift].colors.normalColor;
		}
	}

	private void onExpiredTimer()
	{
		// Restores the gift button to the same unlocked state as the expired branch of
		// SetGiftTimer.
		cellButtons[(int)ButtonIdx.Gift].interactable = true;
		buttonThumbnails[(int)ButtonIdx.Gift].color = cellButtons[(int)ButtonIdx.Gift].colors.normalColor;
		giftTimer.DisableTimer();
	}

	private void onClickHomeButton()
	{
		// Skipped when SetButtonListener has not supplied a callback.
		if(OnClickButton != null)
			OnClickButton(cellIdx, ButtonIdx.Home);
	}
	

	private void onClickGiftButton()
	{
		if (OnClickButton != null)
			OnClickButton(cellIdx, ButtonIdx.Gift);
	}

	private void onClickRemoveButton()
	{
		if (OnClickButton != null)
			OnClickButton(cellIdx, ButtonIdx.Remove);
	}

	private void onClickAcceptButton()
	{
		if (OnClickButton != null)
			OnClickButton(cellIdx, ButtonIdx.Accept);
	}

	private void onClickAddButton()
	{
		if (OnClickButton != null)
			OnClickButton(cellIdx, ButtonIdx.Add);
	}
}
