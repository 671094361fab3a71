/*
 * Combines a hue slider and a saturation/brightness pane into one HSB colour. Either input updates
 * the shared hsbColor, converts it to a Color, raises onColorPicked and tints colorDisplay. Set
 * wires both inputs, and SetColor pushes an outside colour back into them.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using Twitchy;

public class ColorPicker : TwitchyObject
{
  [SerializeField]
  protected Slider huePicker;
  [SerializeField]
  protected ColorSaturationBrightnessPickerUUI saturationBrightnessPicker;
  [SerializeField]
  protected Image colorDisplay;

  protected Color color;
  protected HSBColor hsbColor;

  public Action<Color> onColorPicked;

  private void atColorChange(HSBColor hsbColor)
  {
    color = hsbColor.ToColor();

    if (onColorPicked != null)
      onColorPicked(color);

    if (colorDisplay != null)
      colorDisplay.color = color;
  }

  protected void atHuePicked(float _value)
  {
    saturationBrightnessPicker.SetHue(_value);
    hsbColor.h = _value;
    atColorChange(hsbColor);
  }

  protected void atSaturationBrightnessPicked(Vector2 _sb)
  {
    hsbColor.s = _sb.x;
    hsbColor.b = _sb.y;
    atColorChange(hsbColor);
  }

  protected override void Set()
  {
    hsbColor = new HSBColor(0, 0, 0);

    huePicker.onValueChanged.AddListener(delegate (float _value) {
      atHuePicked(_value);
    });

    saturationBrightnessPicker.onSaturationBrightnessChange = delegate (Vector2 _vector2) {
      atSaturationBrightnessPicked(_vector2);
    };

    base.Set();
  }

  protected void Awake()
  {
    ReportSet();
  }

  public void SetColor(Color _newColor)
  {
    hsbColor = HSBColor.FromColor(_newColor);
    saturationBrightnessPicker.SetColor(hsbColor);
    // A Slider raises onValueChanged when this assignment changes its value, so atHuePicked runs
    // and onColorPicked fires; if the hue is unchanged, nothing is raised.
    huePicker.value = hsbColor.h;
  }
}
