/*
 * An HSB colour picker that takes hue from a Unity Slider when sliderMode is on, or from a
 * ShellEditor_ColorWheel otherwise. Saturation and brightness come from two sliders. Each change
 * updates the shared hsbColor, repaints the slider tracks that depend on it and raises
 * OnColorPicked with the whole colour. useGradient chooses whether track colours go to UIGradient
 * components or to shader properties.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TwitchyColorPicker : MonoBehaviour
{
	public Action<Color> OnColorPicked;

	[SerializeField]
	private RectTransform cacheTransform;

	[SerializeField]
	private bool sliderMode;

	[SerializeField]
	private bool useGradient;

	[SerializeField]
	private ShellEditor_ColorWheel colorWheel;

	[SerializeField]
	private Slider colorSlider;

	[SerializeField]
	private Slider intensitySlider;

	[SerializeField]
	private UIGradient intensityGradient;

	[SerializeField]
	private Slider brightnessSlider;

	[SerializeField]
	private UIGradient brightnessGradient;

	private HSBColor hsbColor;

	public RectTransform CacheTransform
	{
		get
		{
			if (cacheTransform == null)
			{
				// Falls back to this object's own transform when none is assigned. The cast
				// requires the object to have a RectTransform.
				cacheTransform = (RectTransform)base.transform;
			}
			return cacheTransform;
		}
	}

	/// <summary>
	/// Listeners are added here and removed in OnDisable, so repeated enable and disable cycles
	/// never stack duplicate handlers.
	/// </summary>
	private void OnEnable()
	{
		if (sliderMode)
		{
			colorSlider.onValueChanged.AddListener(handleOnHuePicked);
		}
		else
		{
			colorWheel.OnHuePicked += handleOnHuePicked;
		}
		intensitySlider.onValueChanged.AddListener(handleOnSaturationPicked);
		brightnessSlider.onValueChanged.AddListener(handleOnBrightnessPicked);
	}

	private void OnDisable()
	{
		if (sliderMode)
		{
			colorSlider.onValueChanged.RemoveListener(handleOnHuePicked);
		}
		else
		{
			colorWheel.OnHuePicked -= handleOnHuePicked;
		}
		intensitySlider.onValueChanged.RemoveListener(handleOnSaturationPicked);
		brightnessSlider.onValueChanged.RemoveListener(handleOnBrightnessPicked);
	}

	private void setIntensitySliderColor(float _hue, float _brightness)
	{
		HSBColor hSBColor = new HSBColor(_hue, 1f, _brightness);
		Color color = hSBColor.ToColor();
		HSBColor hSBColor2 = new HSBColor(_hue, 0f, _brightness);
		Color color2 = hSBColor2.ToColor();
		if (useGradient)
		{
			intensityGradient.SetColors(color2, color);
		}
		else
		{
			intensitySlider.image.materialForRendering.SetVector("_leftColor", color2);
			intensitySlider.image.materialForRendering.SetVector("_rightColor", color);
		}
	}

	private void setBrightnessSliderColor(float _hue, float _saturate)
	{
		HSBColor hSBColor = new HSBColor(_hue, _saturate, 1f);
		Color color = hSBColor.ToColor();
		HSBColor hSBColor2 = new HSBColor(_hue, _saturate, 0f);
		Color color2 = hSBColor2.ToColor();
		if (useGradient)
		{
			brightnessGradient.SetColors(color2, color);
		}
		else
		{
			brightnessSlider.image.materialForRendering.SetVector("_leftColor", color2);
			brightnessSlider.image.materialForRendering.SetVector("_rightColor", color);
		}
	}

	public void SetStartingColor(Color _startingColor)
	{
		hsbColor = new HSBColor(_startingColor);
		// Alpha is forced to 1 here; ResetColor does not do this.
		hsbColor.a = 1f;
		handleOnHuePicked(hsbColor.h);
		// While the picker is enabled, a changed slider value raises onValueChanged. So these
		// assignments run the saturation and brightness handlers, which raise further
		// OnColorPicked calls.
		intensitySlider.value = hsbColor.s;
		brightnessSlider.value = hsbColor.b;
	}

	public void ResetColor(Color _color)
	{
		hsbColor = new HSBColor(_color);
		handleOnHuePicked(hsbColor.h);
		intensitySlider.value = hsbColor.s;
		brightnessSlider.value = hsbColor.b;
	}

	private void changeColor(Color _color)
	{
		if (OnColorPicked != null)
		{
			OnColorPicked(_color);
		}
	}

	private void handleOnHuePicked(float _hue)
	{
		hsbColor.h = _hue;
		if (sliderMode)
		{
			// Writing back the value the slider already holds raises no new onValueChanged, so
			// this does not recurse in slider mode.
			colorSlider.value = hsbColor.h;
		}
		else
		{
			colorWheel.Hue = hsbColor.h;
		}
		setIntensitySliderColor(_hue, hsbColor.b);
		setBrightnessSliderColor(_hue, hsbColor.s);
		changeColor(hsbColor.ToColor());
	}

	private void handleOnSaturationPicked(float _saturation)
	{
		hsbColor.s = _saturation;
		// Saturation affects only the brightness track, because the intensity track is drawn from
		// hue and brightness.
		setBrightnessSliderColor(hsbColor.h, hsbColor.s);
		changeColor(hsbColor.ToColor());
	}

	private void handleOnBrightnessPicked(float _brightness)
	{
		hsbColor.b = _brightness;
		setIntensitySliderColor(hsbColor.h, hsbColor.b);
		changeColor(hsbColor.ToColor());
	}
}
