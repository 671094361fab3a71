/*
 * Drives the in-race HUD: property setters push score, time, speed, lap and bar values into
 * display widgets, and UI events leave through the public Action fields. The start runs in steps.
 * Setup resets the widgets and picks the music, ShowCarControl enables the start button and sets
 * readyToStart, and ReadyToCountDown stores the callbacks and arms the hold. Pressing hold then
 * runs a three-second countdown coroutine, whose end fires the start callback; the release
 * callback receives the seconds from that end to the release. The flags readyToStart,
 * readyToCountDown, heldCar and countEnd gate each step, and tutorial mode changes the release
 * rules.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Twitchy;
using System.Collections;

public class RaceStatusPanelView : UIPanelView
{
	public System.Action<int> OnClickChangeCam;
	public System.Action<bool> OnPaused;
	public System.Action OnSpeedUp;

	[SerializeField]
	private PulsateNumber score;

	[SerializeField]
	private PulsateNumber timePass;

	[SerializeField]
	private PulsateNumber lastLapTime;

	[SerializeField]
	private Text speed;

	[SerializeField]
	private Text lapText;

	[SerializeField]
	private Text totalLapText;

	[SerializeField]
	private CountDownLightBox countDownLightBox;

	[SerializeField]
	private ProgressBox progressBox;

	[SerializeField]
	private SegmentedValueBar jumpBox;

	[SerializeField]
	private SegmentedValueBar stabilityBox;

	[SerializeField]
	private SegmentedValueBar durabilityBar;

	[SerializeField]
	private ResultBox resultBox;

	[SerializeField]
	private Text gradeText;

	[SerializeField]
	private EnhancedToggleGroup changeCamToggles;

	[SerializeField]
	private GameObjectToggleGroup powerupsGroup;

	[SerializeField]
	private LaneInfoBox laneInfoBox;

	private int lap;

	[SerializeField]
	private LapRecordBox lapRecord;

	[SerializeField]
	private Button startBtn;

	[SerializeField]
	private SequenceAnimationBox topAnimations;

	[SerializeField]
	private SequenceAnimationBox botAnimations;

	[SerializeField]
	private SequenceAnimationBox startBtnAnimations;

	[SerializeField]
	private TwitchyGeneralInterface msgAnimations;

	private int totalLap = 3;

	private Action countEndCallback;

	private Action<float> releaseCarCallback;

	/// <summary>
	/// Holds Time.time at the moment the countdown finished; release timing is measured from this
	/// value.
	/// </summary>
	private float countEndTime;

	private bool countEnd;

	private bool heldCar;

	private bool readyToStart;

	private bool readyToCountDown;

	private bool autoStart;

	/// <summary>
	/// Sets how many seconds a manual start may stay held after the countdown ends before the car
	/// is released anyway.
	/// </summary>
	private float timeOut = 1f;

	[SerializeField]
	private bool tutorial;

	[SerializeField]
	protected AudioManager.BGMEnum[] bgms;

	public Action OnClickRepeatRace
	{
		get
		{
			return resultBox.onClickRepeatRace;
		}
		set
		{
			resultBox.onClickRepeatRace = value;
		}
	}

	public void StartTutorial()
	{
		tutorial = true;
	}

	public int Score
	{
		get
		{
			return score.TargetNum;
		}
		set
		{
			score.TargetNum = value;
		}
	}

	public int TimePass
	{
		get
		{
			return timePass.TargetNum;
		}
		set
		{
			timePass.TargetNum = value;
		}
	}

	public int LastLapTime
	{
		get
		{
			return lastLapTime.TargetNum;
		}
		set
		{
			lastLapTime.TargetNum = value;
		}
	}

	public float Speed
	{
		get
		{
			// Reads back the text written by the setter, which rounds to one decimal place, so
			// setting 12.34 reads back as 12.3.
			return float.Parse(speed.text);
		}
		set
		{
			speed.text = value.ToString("F1");
		}
	}

	public float Stability
	{
		get
		{
			return stabilityBox.Value;
		}
		set
		{
			stabilityBox.SetValue(value);
		}
	}

	public float JumpStab
	{
		get
		{
			return jumpBox.Value;
		}
		set
		{
			jumpBox.SetValue(value);
		}
	}

	public float Energy
	{
		get
		{
			return durabilityBar.Value;
		}
		set
		{
			durabilityBar.SetValue(value);
		}
	}

	public int Lap
	{
		get
		{
			return lap;
		}
		set
		{
			lap = value;
			// The "00" format pads to two digits, so lap 3 shows as "03".
			lapText.text = lap.ToString("00");
		}
	}

	public int TotalLap
	{
		get
		{
			return totalLap;
		}
		set
		{
			totalLap = value;
			totalLapText.text = totalLap.ToString("00");
		}
	}

	public string Grade
	{
		get
		{
			return gradeText.text;
		}
		set
		{
			gradeText.text = value;
		}
	}

	public string RaceSpeed
	{
		get
		{
			return valueAry[0].text;
		}
		set
		{
			valueAry[0].text = value;
		}
	}

	public void SetupPowerups(bool b, bool b2, bool b3)
	{
		powerupsGroup.TurnToggle(0, b);
		powerupsGroup.TurnToggle(1, b2);
		powerupsGroup.TurnToggle(2, b3);
	}

	public void SetupCarProgress(int numOfCar, int playerIdx)
	{
		progressBox.SetCarPoint(numOfCar, playerIdx);
	}

	public void UpdateCarProgress(int idx, float prog)
	{
		progressBox.UpdateCarPoint(idx, prog);
	}

	public void AddLapRecord(int lap, int time)
	{
		lapRecord.SetLapTime(lap, time);
	}

	protected override void OnEnable()
	{
		// Button 0 raises pause and button 1 raises speed-up. OnDisable removes the same handlers,
		// so re-enabling the panel does not add them twice.
		changeCamToggles.onToggleOn += HandleOnClickChangeCam;
		buttonList[0].onClick.AddListener(HandleOnPaused);
		buttonList[1].onClick.AddListener(HandleOnSpeedUp);
		FlurryTopManager.LogEnterPage("InGame", "Main");
	}

	protected override void OnDisable()
	{
		changeCamToggles.onToggleOn -= HandleOnClickChangeCam;
		buttonList[0].onClick.RemoveListener(HandleOnPaused);
		buttonList[1].onClick.RemoveListener(HandleOnSpeedUp);
	}

	public void Setup(string bgm, int numLap, float[] stabSetting, float[] enSetting, float[] lapLengths)
	{
		topAnimations.Reset();
		botAnimations.Reset();
		startBtnAnimations.Reset();
		startBtn.interactable = false;
		Energy = 1f;
		Score = 0;
		TimePass = 0;
		LastLapTime = 0;
		Speed = 0f;
		Lap = 0;
		TotalLap = numLap;
		lapRecord.SetupLaps(numLap);
		// Builds cumulative lap end points as fractions of the whole race. Example: lengths 100,
		// 100 and 200 give running sums 100, 200 and 400, which become 0.25, 0.5 and 1.
		float num = 0f;
		float[] array = new float[lapLengths.Length];
		for (int i = 0; i < lapLengths.Length; i++)
		{
			num += lapLengths[i];
			array[i] = num;
		}
		for (int j = 0; j < array.Length; j++)
		{
			array[j] /= num;
		}
		progressBox.SetLapPoints(array);
		jumpBox.SetSegments(stabSetting);
		stabilityBox.SetSegments(stabSetting);
		durabilityBar.SetSegments(enSetting);
		int num2 = 0;
		// Picks one of three music tracks from the race mode. Any string not listed keeps index 0,
		// and bgms must hold at least three entries.
		switch (bgm)
		{
		case "STORY":
		case "ACTIVITY":
			num2 = 0;
			break;
		case "PVP":
		case "TEST_PVP":
			num2 = 1;
			break;
		case "TA":
		case "TEST_TA":
			num2 = 2;
			break;
		}
		AudioManager.ChangeBGM(bgms[num2], true);
	}

	public void Reset()
	{
		topAnimations.Reset();
		botAnimations.Reset();
		startBtnAnimations.Reset();
		startBtn.interactable = false;
		Energy = 1f;
		Score = 0;
		TimePass = 0;
		LastLapTime = 0;
		Speed = 0f;
		Lap = 0;
		// Keeps the TotalLap from the last Setup and rebuilds the lap record for that count.
		lapRecord.SetupLaps(TotalLap);
		jumpBox.SetValue(0f);
		stabilityBox.SetValue(0f);
		durabilityBar.SetValue(1f);
		countDownLightBox.SetLightStep(4);
	}

	public void InitStoryResult(int level, float exp, Func<int, int> expGetter)
	{
		resultBox.InitStoryResult(level, exp, expGetter);
	}

	public void InitPvpResult(int point, int rank, int total)
	{
		resultBox.InitPvcStartData(point, rank, total);
	}

	public void InitTaResult(int pBestTime, int numLap)
	{
		resultBox.InitTaStartData(pBestTime, numLap);
	}

	/// <summary>
	/// Arms the countdown, with countEndTime held at zero until the countdown finishes. In auto
	/// mode the button stays disabled and the hold is pressed after half a second, but that press
	/// only takes effect if ShowCarControl has already set readyToStart.
	/// </summary>
	public void ReadyToCountDown(bool auto, Action startCallback, Action<float> releaseCallback)
	{
		autoStart = auto;
		countEndTime = 0f;
		countEnd = false;
		countEndCallback = startCallback;
		releaseCarCallback = releaseCallback;
		Grade = string.Empty;
		readyToCountDown = true;
		startBtn.interactable = !autoStart;
		AudioManager.PlaySFX(AudioManager.SFXEnum.RACE_READY);
		if (autoStart)
		{
			TweenBridge.delayedCall(0.5f, delegate(object obj)
			{
				HandleOnPressHoldBtn();
			});
		}
	}

	public void SetTimeOut(float value)
	{
		timeOut = value;
	}

	private void StartCountDown()
	{
		countDownLightBox.SetLightStep(4);
		StartCoroutine(UpdateCountDown(3f, delegate
		{
			countEndTime = Time.time;
			countEnd = true;
			if (!tutorial)
			{
				countEndCallback();
				// In auto mode the car is released in the same frame, so the time passed on is 0.
				if (autoStart)
				{
					HandleOnReleaseHoldBtn();
				}
				else
				{
					// A button still held after timeOut seconds is released by force. If the
					// player has already released, heldCar is false and this release does nothing.
					TweenBridge.delayedCall(timeOut, delegate(object obj)
					{
						if (heldCar)
						{
							TimeOut();
						}
						HandleOnReleaseHoldBtn();
					});
				}
			}
			else
			{
				ReleaseButton();
			}
		}));
	}

	private void TimeOut()
	{
	}

	public void ReleaseButton()
	{
	}

	/// <summary>
	/// Both readyToStart and readyToCountDown must be set. Clearing readyToCountDown at once stops
	/// a second press from starting another countdown.
	/// </summary>
	public void HandleOnPressHoldBtn()
	{
		if (readyToStart && readyToCountDown)
		{
			AudioManager.PlaySFX(AudioManager.SFXEnum.RACE_HOLD);
			readyToCountDown = false;
			heldCar = true;
			StartCountDown();
		}
	}

	public void HandleOnReleaseHoldBtn()
	{
		// In auto mode, a release before the countdown ends is ignored; the heldCar check keeps a
		// release from being handled twice.
		if (countEnd || !autoStart)
		{
			if (heldCar)
			{
				float obj = Time.time - countEndTime;
				// A tutorial release before the countdown ends stops the countdown and re-arms the
				// hold, so the player can try again.
				if (tutorial && !countEnd)
				{
					StopAllCoroutines();
					heldCar = false;
					readyToCountDown = true;
					countDownLightBox.SetLightStep(4);
					if (TutorialController.Instance != null)
					{
						TutorialController.Instance.ReleaseTooEarly();
					}
				}
				else
				{
					startBtn.interactable = false;
					// Multiplying white by 0.5 also halves the alpha, which gives a
					// half-transparent grey button.
					startBtn.image.color = Color.white * 0.5f;
					readyToStart = false;
					heldCar = false;
					if (tutorial)
					{
						countEndCallback();
						releaseCarCallback(0f);
					}
					else
					{
						// The value passed is the number of seconds between the end of the
						// countdown and this release.
						releaseCarCallback(obj);
					}
					if (tutorial)
					{
						countEnd = true;
						countEndCallback();
					}
				}
			}
		}
	}

	public void PlayerPerfectStart()
	{
		AudioManager.PlaySFX(AudioManager.SFXEnum.RACE_PERFECT);
		msgAnimations.Imgs[0].enabled = true;
		// Plays message 0 through states 1, 2 and 3, requesting each state once the previous one
		// is accepted. Message 1 meanwhile shows for two seconds and then returns to state 0.
		msgAnimations.Anims[0].AcceptSetRequestedStateIndex(1, delegate
		{
			msgAnimations.Anims[0].AcceptSetRequestedStateIndex(2, delegate
			{
				msgAnimations.Anims[0].RequestedStateIndex = 3;
			});
		});
		msgAnimations.Imgs[1].enabled = true;
		msgAnimations.Anims[1].RequestedStateIndex = 1;
		TweenBridge.delayedCall(2f, delegate()
		{
			msgAnimations.Imgs[1].enabled = false;
			msgAnimations.Anims[1].RequestedStateIndex = 0;
		});
	}

	public void PlayerGoodStart()
	{
		AudioManager.PlaySFX(AudioManager.SFXEnum.RACE_GOOD);
	}

	public void PlayerFailStart()
	{
		AudioManager.PlaySFX(AudioManager.SFXEnum.RACE_FAIL);
	}

	public void PlayerNormalStart()
	{
		AudioManager.PlaySFX(AudioManager.SFXEnum.RACE_FAIL);
	}

	public void PlayerGoal()
	{
		msgAnimations.Imgs[2].enabled = true;
		msgAnimations.Anims[2].AcceptSetRequestedStateIndex(1, delegate
		{
			msgAnimations.Anims[2].AcceptSetRequestedStateIndex(2, delegate
			{
				msgAnimations.Anims[2].RequestedStateIndex = 3;
			});
		});
	}

	public void ShowStoryResultBox(int stars, bool goal, int pTime, int pScore, int level, float exp, Dictionary<string, object> result, Action callback)
	{
		resultBox.ShowStoryResult(stars, pTime, pScore, level, exp, result, callback);
	}

	public void ShowPvpResultBox(int stars, bool goal, int pTime, int pScore, int point, int rank, int total, Dictionary<string, object> result, Action callback)
	{
		// Any star count above zero is passed on as a win.
		resultBox.ShowPvpResult(stars > 0, pTime, pScore, point, rank, total, result, callback);
	}

	public void ShowTaResultBox(bool isWin, int pTime, Action callback)
	{
		resultBox.ShowTaResult(isWin, pTime, lapRecord.GetLapTimes(), callback);
	}

	public void PlayGradeAnimation(CarSteer.SteerGrade sgrade, Action<CarSteer.SteerGrade> callback)
	{
		Grade = Enum.GetName(typeof(CarSteer.SteerGrade), sgrade);
		// Places the grade text 1000 units to the right and slides it to the centre in 0.1 s. It
		// holds there for 0.5 s, slides 1000 units to the left, and then hands the grade to the
		// callback.
		gradeText.rectTransform.anchoredPosition = new Vector3(1000f, -400f);
		TweenBridge.move(gradeText.rectTransform, new Vector3(0f, -400f, 0f), 0.1f).setOnComplete(delegate()
		{
			TweenBridge.move(gradeText.rectTransform, new Vector3(-1000f, -400f, 0f), 0.1f).setDelay(0.5f).setOnComplete(delegate()
			{
				if (callback != null)
				{
					callback(sgrade);
				}
			});
		});
	}

	private IEnumerator UpdateCountDown(float time, Action<bool> callback)
	{
		// t starts one second above time, so with time 3 it counts down from 4. Each time its
		// integer part drops to 3, 2 or 1, a beep plays and that many lights show. Once t reaches
		// 1, the lights go to 0, the go sounds play and the callback runs, about three seconds
		// after the start.
		float t = time + 1f;
		int lastCountDownNo = 4;
		while (true)
		{
			t -= Time.deltaTime;
			if (t > 1f)
			{
				if (lastCountDownNo != (int)t)
				{
					lastCountDownNo = (int)t;
					if ((int)t == 3)
					{
						AudioManager.PlaySFX(AudioManager.SFXEnum.RACE_3);
					}
					else if ((int)t == 2)
					{
						AudioManager.PlaySFX(AudioManager.SFXEnum.RACE_2);
					}
					else
					{
						AudioManager.PlaySFX(AudioManager.SFXEnum.RACE_1);
					}
					countDownLightBox.SetLightStep((int)t);
				}
			}
			else
			{
				break;
			}
			yield return null;
		}
		countDownLightBox.SetLightStep(0);
		AudioManager.PlaySFX(AudioManager.SFXEnum.RACE_0);
		AudioManager.PlaySFX(AudioManager.SFXEnum.RACE_GO);
		callback(true);
		yield return new WaitForSeconds(0.5f);
	}

	private void TestAnimation()
	{
		topAnimations.Reset();
		botAnimations.Reset();
		startBtnAnimations.Reset();
		PlayViewEnterAnimation(null);
	}

	public void HideStartButton()
	{
		// Plays the start button animation, then the bottom animations, and then switches the
		// camera toggle group to its first toggle.
		startBtnAnimations.PlaySequenceAnimation(delegate
		{
			botAnimations.PlaySequenceAnimation(delegate
			{
				changeCamToggles.TurnOnToggle(0);
			}, false);
		}, true);
	}

	public void HandleOnClickChangeCam(int idx)
	{
		AudioManager.PlaySFX(AudioManager.SFXEnum.RACE_CAM);
		if (OnClickChangeCam != null)
		{
			OnClickChangeCam(idx);
		}
	}

	public override void PlayViewEnterAnimation(Action callback)
	{
		topAnimations.PlaySequenceAnimation(delegate
		{
			callback();
		}, false);
	}

	public void Stop()
	{

	}

	public void HandleOnPaused()
	{
		if (OnPaused != null)
		{
			OnPaused(RaceManager.Instance.Pause);
		}
	}

	public void HandleOnSpeedUp()
	{
		if (OnSpeedUp != null)
		{
			OnSpeedUp();
		}
	}

	protected override bool HandleOnGlobalBackButtonClick(bool isPlayLeaveAnimation, Delegate.VoidDelegate _callback)
	{
		if (OnPaused != null)
		{
			OnPaused(RaceManager.Instance.Pause);
		}
		return true;
	}

	public void ShowLaneInfos(List<Dictionary<string, object>> racerInfoList, int carLane, Action callback)
	{
		laneInfoBox.gameObject.SetActive(true);
		laneInfoBox.ShowInfos(racerInfoList, carLane, callback);
	}

	public void ShowCarControl(Action callback)
	{
		startBtnAnimations.PlaySequenceAnimation(delegate
		{
			startBtn.interactable = true;
			// readyToStart is set only after the button animation finishes, so hold presses made
			// during the animation are ignored.
			readyToStart = true;
			if (callback != null)
			{
				callback();
			}
		}, false);
	}

	/// <summary>
	/// Joins HUD state into one digit string. Score, elapsed time and last lap take six digits
	/// each, and the lap number and car count are unpadded. Each car's progress and the jump and
	/// stability bars follow as whole percents in three digits, then the lap-time count and each
	/// lap time in six digits. Example: score 1234 gives "001234", and progress 0.456 gives "045".
	/// The unpadded parts grow wider once they reach 10.
	/// </summary>
	public string GetDataString()
	{
		string text = string.Empty;
		text += score.TargetNum.ToString("000000");
		text += timePass.TargetNum.ToString("000000");
		text += lastLapTime.TargetNum.ToString("000000");
		text += lap.ToString();
		float[] carProgress = progressBox.CarProgress;
		text += carProgress.Length.ToString();
		for (int i = 0; i < carProgress.Length; i++)
		{
			text += Mathf.FloorToInt(carProgress[i] * 100f).ToString("000");
		}
		text += Mathf.FloorToInt(jumpBox.Value * 100f).ToString("000");
		text += Mathf.FloorToInt(stabilityBox.Value * 100f).ToString("000");
		int[] lapTimes = lapRecord.GetLapTimes();
		text += lapTimes.Length.ToString();
		for (int j = 0; j < lapTimes.Length; j++)
		{
			text += lapTimes[j].ToString("000000");
		}
		return text;
	}

	private void OnApplicationPause(bool IsPaused)
	{
		// OnPaused is raised only when the app goes into pause, and always with false; resuming
		// raises nothing.
		if (IsPaused && OnPaused != null)
		{
			OnPaused(false);
		}
	}
}
