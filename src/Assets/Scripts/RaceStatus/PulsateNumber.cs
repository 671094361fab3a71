using UnityEngine;
using System;
using UnityEngine.UI;

/// <summary>
/// A number of the race HUD. Setting TargetNum shows it and gives the text a short pulse.
/// As a time it shows milliseconds as mm:ss.fff.
/// </summary>
public class PulsateNumber : MonoBehaviour
{
	[SerializeField]
	private Text numText;

	[SerializeField]
	private string format = "0";

	[SerializeField]
	private bool isTime;

	[SerializeField]
	private float pulseScale = 1.2f;

	[SerializeField]
	private float pulseTime = 0.1f;

	private int targetNum;

	public int TargetNum
	{
		get
		{
			return targetNum;
		}
		set
		{
			bool changed = value != targetNum;
			targetNum = value;
			if (isTime)
			{
				TimeSpan t = TimeSpan.FromMilliseconds(targetNum);
				numText.text = string.Format("{0:00}:{1:00}.{2:000}", t.Minutes, t.Seconds, t.Milliseconds);
			}
			else
			{
				numText.text = targetNum.ToString(format);
			}
			if (changed && !isTime)
			{
				Pulsate();
			}
		}
	}

	private void Pulsate()
	{
		TweenBridge.cancel(numText.gameObject);
		numText.transform.localScale = Vector3.one * pulseScale;
		TweenBridge.scale(numText.gameObject, Vector3.one, pulseTime);
	}
}
