using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A bar of the race HUD (stability, jump, battery). Its segments split the bar in parts
/// (the car's segment fractions, which add up to 1); the fill spans the bar up to the value and takes the colour of the segment it reaches.
/// </summary>
public class SegmentedValueBar : MonoBehaviour
{
	[SerializeField]
	private Image fill;

	[SerializeField]
	private RectTransform[] segments;

	[SerializeField]
	private Color[] segmentColors;

	private float value;
	private float[] segmentEnds = new float[0];

	public float Value
	{
		get
		{
			return value;
		}
	}

	public void SetSegments(float[] fractions)
	{
		segmentEnds = new float[fractions.Length];
		float start = 0f;
		for (int i = 0; i < fractions.Length; i++)
		{
			segmentEnds[i] = start + fractions[i];
			if (i < segments.Length)
			{
				segments[i].anchorMin = new Vector2(start, 0f);
				segments[i].anchorMax = new Vector2(segmentEnds[i], 1f);
			}
			start = segmentEnds[i];
		}
		SetValue(value);
	}

	public void SetValue(float val)
	{
		value = Mathf.Clamp01(val);
		fill.rectTransform.anchorMax = new Vector2(value, 1f);

		for (int i = 0; i < segmentEnds.Length && i < segmentColors.Length; i++)
		{
			if (value <= segmentEnds[i])
			{
				fill.color = segmentColors[i];
				break;
			}
		}
	}
}
