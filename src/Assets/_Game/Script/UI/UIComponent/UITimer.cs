/*
 * Shows a countdown to a UTC expiry time in a Text, using a coarser format and a longer refresh
 * interval the further away the expiry is. SetCountDownTimer stores the time, cancels any pending
 * refresh and renders at once. ExpiredTimer reschedules itself by name with Invoke until one
 * second or less remains, then clears the text and raises OnExpiredTimer. DisableTimer cancels the
 * refresh and hides the object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Twitchy;
using Twitchy.Localization;
using System.Runtime.CompilerServices;

[AddComponentMenu("UI/Timer", 104)]
[RequireComponent (typeof(Text))]
public class UITimer : MonoBehaviour
{
	/// <summary>
	/// When set, this localization key gives a format string whose {0} wraps every rendered
	/// countdown value.
	/// </summary>
	public string timerLocalizedFormat = string.Empty;
	public Action OnExpiredTimer;
	private Text targetText;
	private DateTime expireTime;

	public Text TargetText
	{
		get
		{
			if(this.targetText == null)
			{
				this.targetText = base.GetComponent<Text>();
			}
			return this.targetText;
		}
	}

	private string TimerText
	{
		get
		{
			return this.TargetText.text;
		}
		set
		{
			if (Util.IsNullOrEmpty(this.timerLocalizedFormat))
			{
				this.TargetText.text = value;
			}
			else
			{
				this.TargetText.text = string.Format(TwitchyDynamicLocalizer.Get(this.timerLocalizedFormat), value);
			}
		}
	}
    
	public void DisableTimer()
    {
		base.StopAllCoroutines();
		base.CancelInvoke("ExpiredTimer");
		this.TargetText.text = string.Empty;
		base.gameObject.SetActive(false);
	}

	public void SetCountDownTimer (DateTime _expireTime)
	{
		this.expireTime = _expireTime;
		base.CancelInvoke("ExpiredTimer");
		this.ExpiredTimer();
		base.gameObject.SetActive(true);
	}

	protected void ExpiredTimer()
	{
		// expireTime must be in UTC, since it is compared with DateTime.UtcNow.
		TimeSpan timeSpan = this.expireTime - DateTime.UtcNow;
		if (timeSpan.TotalDays > 1.0)
		{
			// More than a day shows whole days and leftover hours, so 2 days 5 hours 30 minutes
			// gives 2 and 5; it refreshes every minute.
			this.TimerText = string.Format(TwitchyDynamicLocalizer.Get("DAYS_FORMAT"), (int)Mathf.FloorToInt((float)timeSpan.Days)) + string.Format(TwitchyDynamicLocalizer.Get("HOURS_FORMAT"), (int)Mathf.FloorToInt((float)timeSpan.Hours));
			base.Invoke("ExpiredTimer", 60f);
		}
		else
		{
			if (timeSpan.TotalHours > 1.0)
			{
				// Shows whole total hours, so 5.9 hours gives 5; it refreshes every 10 seconds.
				this.TimerText = string.Format(TwitchyDynamicLocalizer.Get("HOURS_FORMAT"), (int)Mathf.FloorToInt((float)timeSpan.TotalHours));
				base.Invoke("ExpiredTimer", 10f);
			}
			else
			{
				if (timeSpan.TotalMinutes > 1.0)
				{
					// Splits total seconds into minutes and seconds, so 754 seconds gives 12 and
					// 34; it refreshes twice a second.
					int num = Mathf.FloorToInt((float)timeSpan.TotalSeconds);
					this.TimerText = string.Format(TwitchyDynamicLocalizer.Get("MINUTES_FORMAT"), (num / 60).ToString(), (num % 60).ToString());
					base.Invoke("ExpiredTimer", 0.5f);
				}
				else
				{
					if (timeSpan.TotalSeconds > 1.0)
					{
						int num2 = Mathf.FloorToInt((float)timeSpan.TotalSeconds);
						this.TimerText = string.Format(TwitchyDynamicLocalizer.Get("SECONDS_FORMAT"), num2.ToString());
						base.Invoke("ExpiredTimer", 0.5f);
					}
					else
					{
						this.TargetText.text = string.Empty;
						if (this.OnExpiredTimer != null)
						{
							this.OnExpiredTimer();
						}
					}
				}
			}
		}
	}
}
