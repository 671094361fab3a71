/*
 * Serializable bundle of display settings: colour pairs for speed, stability and function,
 * rich-text formats that colour a change green with an up arrow or red with a down arrow, and
 * numeric ability factors. Every field is public, so a serialized copy can override these
 * defaults.
 */
using System;
using Twitchy;
using UnityEngine;
using Twitchy.Animation;

[System.Serializable]
public class UIStatics
{
	/// <summary>
	/// Each colour has an _N partner at half its brightness, for example (1, 0, 1) and (0.5, 0,
	/// 0.5).
	/// </summary>
	public Color DISPLAY_SPEED_COLOR = new Color  (1, 0, 1);
	public Color DISPLAY_SPEED_COLOR_N = new Color(0.5f, 0, 0.5f);

	public Color DISPLAY_STABILITY_COLOR = new Color (1, 0.5f, 0);
	public Color DISPLAY_STABILITY_COLOR_N = new Color (0.5f, 0.25f, 0);

	public Color DISPLAY_FUNCTION_COLOR = new Color  (0, 1, 1);
	public Color DISPLAY_FUNCTION_COLOR_N = new Color (0, 0.5f, 0.5f);

	/// <summary>
	/// D0 accepts integer arguments only, and a float argument throws FormatException; 12 renders
	/// as ▲12 in green.
	/// </summary>
	public string MOD_VALUE_FORMAT_POSITIVE = "<color=#00ff00>▲{0:D0}</color>";	
	public string MOD_VALUE_FORMAT_NEGATIVE = "<color=#ff0000>▼{0:D0}</color>";

	/// <summary>
	/// F1 rounds to one decimal place, so 12.34 renders as ▲12.3%.
	/// </summary>
	public string MOD_VALUE_FORMAT_POSITIVE_PERCENT = "<color=#00ff00>▲{0:F1}%</color>";
	public string MOD_VALUE_FORMAT_NEGATIVE_PERCENT = "<color=#ff0000>▼{0:F1}%</color>";

	/// <summary>
	/// Takes a label and the low and high ends of a range, so "Speed", 3, 7 gives Speed ▲3 ~ ▲7 in
	/// green.
	/// </summary>
	public string MOD_LIST_POSI = "{0} <color=#00ff00>▲{1:D0} ~ ▲{2:D0}</color>";	
	public string MOD_LIST_NEGA = "{0} <color=#ff0000>▼{1:D0} ~ ▼{2:D0}</color>";

	public string MOD_LIST_POSI_PERCENT = "{0} <color=#00ff00>▲{1:F1}% ~ ▲{2:F1}%</color>";	
	public string MOD_LIST_NEGA_PERCENT = "{0} <color=#ff0000>▼{1:F1}% ~ ▼{2:F1}%</color>";

	public string VALUE_CHANGE_FORMAT_POSITIVE = "<color=#00ff00>{0}</color>";
	public string VALUE_CHANGE_FORMAT_NEGATIVE = "<color=#ff0000>{0}</color>";

	public int STAB_DISPLAY_FACTOR = 1000;

	public int ABILITY_COUNT = 5;

	/// <summary>
	/// Each array has five entries, matching ABILITY_COUNT; the weight and power consumption
	/// factors fall as the index rises, while the others rise.
	/// </summary>
	public float[] SPEED_ABILITY_FACTORS = new float[] { 10f, 20f, 30f, 40f, 50f };
	public float[] FORCE_ABILITY_FACTORS = new float[] { 400f, 800f, 1200f, 1600f, 2000f };
	public float[] WEIGHT_ABILITY_FACTORS = new float[] { 350f, 300f, 250f, 200f, 150f };
	public float[] POWCONS_ABILITY_FACTORS = new float[] { 5000f, 4000f, 3000f, 2000f, 1000f };
    public float[] STABILITY_ABILITY_FACTORS = new float[] { 100f, 200f, 300f, 400f, 500f };
    
	public float SPEED_ABILITY_FACTOR = 10f;
	public float FORCE_ABILITY_FACTOR = 200f;
	public float WEIGHT_ABILITY_FACTOR = 150f;
	public float POWCONS_ABILITY_FACTOR = 1000f;
	public float ANTI_RES_ABILITY_FACTOR = 600f;
	public float STABILITY_ABILITY_FACTOR = 400f;
	public float DOWNFORCE_ABILITY_FACTOR = 1200f;

}
