/*
 * Each Show method opens one content and hides the others. It stores that content's skip action
 * and the caller's ok callback, then starts the content's result animation. When the animation
 * ends, or skip is pressed, the skip button gives way to ok and, if onClickRepeatRace is set, to
 * repeat. The Init methods only pass start data on to their content.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// The race result: one content for each kind of race (story, pvp, time attack).
/// Hidden until a race ends (its prefab node starts inactive). The result animates, the skip button ends its animation,
/// then ok leaves and repeat closes the box and races again.
/// </summary>
public class ResultBox : MonoBehaviour
{
	/// <summary>
	/// Set by the owner; while it is null, ShowButtons keeps the repeat button hidden.
	/// </summary>
	public Action onClickRepeatRace;

	[SerializeField]
	private StageResultContent stageResult;

	[SerializeField]
	private PvpResultContent pvpResult;

	[SerializeField]
	private TimeAttackResultContent taResult;

	[SerializeField]
	private Button skipBtn;

	[SerializeField]
	private Button okBtn;

	[SerializeField]
	private Button repeatBtn;

	private Action onSkip;
	private Action onOk;

	private void Awake()
	{
		skipBtn.onClick.AddListener(HandleOnClickSkip);
		okBtn.onClick.AddListener(HandleOnClickOk);
		repeatBtn.onClick.AddListener(HandleOnClickRepeat);
	}

	public void InitStoryResult(int level, float exp, Func<int, int> expGetter)
	{
		stageResult.Init(level, exp, expGetter);
	}

	public void InitPvcStartData(int point, int rank, int total)
	{
		pvpResult.Init(point, rank, total);
	}

	public void InitTaStartData(int pBestTime, int numLap)
	{
		taResult.Init(pBestTime, numLap);
	}

	public void ShowStoryResult(int stars, int pTime, int pScore, int level, float exp, Dictionary<string, object> result, Action callback)
	{
		// Unlike the pvp and time attack results, the story animation starts only once
		// SetFinalResult calls back.
		Open(stageResult.gameObject, stageResult.SkipAnimation, callback);
		stageResult.SetFinalResult(stars, pTime, pScore, level, exp, result, delegate
		{
			stageResult.StartResultAnimation(ShowButtons);
		});
	}

	public void ShowPvpResult(bool isWin, int pTime, int pScore, int point, int rank, int total, Dictionary<string, object> result, Action callback)
	{
		Open(pvpResult.gameObject, pvpResult.SkipAnimation, callback);
		pvpResult.SetFinalResult(isWin, pTime, pScore, point, rank, total, result);
		pvpResult.StartResultAnimation(ShowButtons);
	}

	public void ShowTaResult(bool isWin, int pTime, int[] lapTimes, Action callback)
	{
		Open(taResult.gameObject, taResult.SkipAnimation, callback);
		taResult.SetFinalResult(isWin, pTime, lapTimes);
		taResult.StartResultAnimation(ShowButtons);
	}

	private void Open(GameObject content, Action skip, Action callback)
	{
		// The box is activated first. Exactly one content stays active, the one matching content,
		// and only skip is shown until the buttons swap.
		gameObject.SetActive(true);
		stageResult.gameObject.SetActive(content == stageResult.gameObject);
		pvpResult.gameObject.SetActive(content == pvpResult.gameObject);
		taResult.gameObject.SetActive(content == taResult.gameObject);
		onSkip = skip;
		onOk = callback;
		skipBtn.gameObject.SetActive(true);
		okBtn.gameObject.SetActive(false);
		repeatBtn.gameObject.SetActive(false);
	}

	private void ShowButtons()
	{
		skipBtn.gameObject.SetActive(false);
		okBtn.gameObject.SetActive(true);
		repeatBtn.gameObject.SetActive(onClickRepeatRace != null);
	}

	private void HandleOnClickSkip()
	{
		AudioManager.PlaySFX(AudioManager.SFXEnum.GeneralBtnClick);
		if (onSkip != null)
		{
			onSkip();
		}
		// Skip swaps in the buttons itself rather than waiting for the animation's callback.
		ShowButtons();
	}

	private void HandleOnClickOk()
	{
		AudioManager.PlaySFX(AudioManager.SFXEnum.GeneralBtnClick);
		// Ok hides itself before calling back, so it cannot be clicked twice.
		okBtn.gameObject.SetActive(false);
		if (onOk != null)
		{
			onOk();
		}
	}

	private void HandleOnClickRepeat()
	{
		AudioManager.PlaySFX(AudioManager.SFXEnum.GeneralBtnClick);
		// The whole box hides and stays inactive until a Show method opens it again.
		gameObject.SetActive(false);
		if (onClickRepeatRace != null)
		{
			onClickRepeatRace();
		}
	}
}
