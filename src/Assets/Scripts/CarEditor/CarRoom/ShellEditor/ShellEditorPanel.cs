/*
 * Edits a colour as hue, saturation and brightness. A hue wheel and two sliders each write one
 * part of the shared hsbColor. Every change re-tints the slider tracks that depend on it and
 * reports the whole colour through OnColorPicked. SetStartingState seeds the editor and records
 * the colour that the reset button (internal button 0) restores. Set must run first, because it
 * connects the wheel, sliders and button to the handlers.
 */
using System;
using Twitchy;
using Twitchy.UI;
using UnityEngine;

public class ShellEditorPanel : UIPanelView
{
	/// <summary>
	/// Set only by SetStartingState, and read by atResetColor to rebuild hsbColor.
	/// </summary>
	protected Color startingColor;

	[SerializeField]
	protected ShellEditor_ColorWheel colorWheel;

	[SerializeField]
	protected TwitchySlider intensitySlider;

	[SerializeField]
	protected TwitchySlider brightnessSlider;

	protected HSBColor hsbColor;

	public Action<Color> OnColorPicked;

	/// <summary>
	/// Paints the saturation track through the _leftColor and _rightColor properties of the slider
	/// image's rendering material. The left end is saturation 0, a grey at the current brightness,
	/// and the right end is full saturation.
	/// </summary>
	protected void setIntensitySliderColor(float _hue, float _brightness)
	{
		HSBColor hSBColor = new HSBColor(_hue, 1f, _brightness);
		Color color = hSBColor.ToColor();
		HSBColor hSBColor2 = new HSBColor(_hue, 0f, _brightness);
		Color color2 = hSBColor2.ToColor();
		intensitySlider.Slider.image.materialForRendering.SetVector("_leftColor", color2);
		intensitySlider.Slider.image.materialForRendering.SetVector("_rightColor", color);
	}

	protected void setBrightnessSliderColor(float _hue, float _saturate)
	{
		HSBColor hSBColor = new HSBColor(_hue, _saturate, 1f);
		Color color = hSBColor.ToColor();
		HSBColor hSBColor2 = new HSBColor(_hue, _saturate, 0f);
		Color color2 = hSBColor2.ToColor();
		brightnessSlider.Slider.image.materialForRendering.SetVector("_leftColor", color2);
		brightnessSlider.Slider.image.materialForRendering.SetVector("_rightColor", color);
	}

	protected void atColorPicked(Color _color)
	{
		if (OnColorPicked != null)
		{
			OnColorPicked(_color);
		}
	}

	protected void atResetColor()
	{
		hsbColor = new HSBColor(startingColor);
		handleOnHuePicked(hsbColor.h);
		intensitySlider.Value = hsbColor.s;
		brightnessSlider.Value = hsbColor.b;
	}

	/// <summary>
	/// A hue change redraws both tracks because both gradients use the hue. The saturation and
	/// brightness handlers each redraw only the other slider's track.
	/// </summary>
	protected void handleOnHuePicked(float _hue)
	{
		hsbColor.h = _hue;
		colorWheel.Hue = hsbColor.h;
		setIntensitySliderColor(_hue, hsbColor.b);
		setBrightnessSliderColor(_hue, hsbColor.s);
		atColorPicked(hsbColor.ToColor());
	}

	protected void handleOnSaturationPicked(float _saturation)
	{
		hsbColor.s = _saturation;
		setBrightnessSliderColor(hsbColor.h, hsbColor.s);
		atColorPicked(hsbColor.ToColor());
	}

	protected void handleOnBrightnessPicked(float _brightness)
	{
		hsbColor.b = _brightness;
		setIntensitySliderColor(hsbColor.h, hsbColor.b);
		atColorPicked(hsbColor.ToColor());
	}

	protected override void Set()
	{
		internalButtonAry[0].onClick += delegate
		{
			atResetColor();
		};
		colorWheel.OnHuePicked += handleOnHuePicked;
		intensitySlider.OnValueChange += delegate(float _value)
		{
			handleOnSaturationPicked(_value);
		};
		brightnessSlider.OnValueChange += delegate(float _value)
		{
			handleOnBrightnessPicked(_value);
		};
		base.Set();
	}

	public void SetStartingState(Color _startingColor)
	{
		startingColor = _startingColor;
		hsbColor = new HSBColor(startingColor);
		colorWheel.Hue = hsbColor.h;
		handleOnHuePicked(hsbColor.h);
		intensitySlider.Value = hsbColor.s;
		brightnessSlider.Value = hsbColor.b;
	}
}
