/*
 * Drives the saturation/brightness square of a colour picker. Clicks, drags and drag ends all map
 * the mouse position to a 0–1 ratio inside the pane, move the pointer there and report the ratio
 * as (saturation, brightness) through onSaturationBrightnessChange. SetHue and SetColor retint the
 * pane's material to the pure hue. SetColor also moves the pointer, but it does not raise the
 * callback.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using Twitchy;

public class ColorSaturationBrightnessPickerUUI : TwitchyObject
{
  [SerializeField]
  protected Image saturationBrightnessDisplay;

  [SerializeField]
  protected ColorPicker_Pointer pointer;

  [SerializeField]
  protected RatioSensor2D ratioSensor2D;

	[SerializeField]
	protected RectTransform rectTransform;

  public System.Action<Vector2> onSaturationBrightnessChange;

  protected void MovePointer(Vector2 _ratio)
  {
    // Scales the ratio by the pane's rect size; on a 200 by 200 pane, (0.5, 0.25) gives anchored
    // position (100, 50).
    pointer.RectTrans.anchoredPosition = new Vector2(rectTransform.rect.height * _ratio.x, rectTransform.rect.width * _ratio.y);
  }

  public void SetHue(float hue)
  {
    // Full saturation and brightness give the pane the pure hue as its base tint.
    saturationBrightnessDisplay.material.SetColor("_Color", new HSBColor(hue, 1f, 1f).ToColor());
  }

  protected void AtPaneClicked()
  {
    Vector2 localPoint = Vector2.zero;
    Vector2 inputPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, inputPos, MainUIController.Instance.FrontUICanvas.worldCamera, out localPoint);
		Vector2 ratio = ratioSensor2D.RetrieveCornerLocalDistanceRatio(localPoint);
    // Points outside the sensor corners are pinned on each axis separately, so a press left of and
    // above the pane yields (0, 1).
    if (localPoint.x > ratioSensor2D.TopRightLocalCorner.x)
    {
      ratio.x = 1;
    }
    else if (localPoint.x < ratioSensor2D.BottomLeftLocalCorner.x)
    {
      ratio.x = 0;
    }

    if (localPoint.y > ratioSensor2D.TopRightLocalCorner.y)
    {
      ratio.y = 1;
    }
    else if (localPoint.y < ratioSensor2D.BottomLeftLocalCorner.y)
    {
      ratio.y = 0;
    }

    MovePointer(ratio);

    if (onSaturationBrightnessChange != null)
      onSaturationBrightnessChange(ratio);
  }

  protected override void Set()
  {
    
    DragDropEventListener.Get(gameObject).onDrag += delegate(Vector2 _delta) {
        AtPaneClicked();
    };

    DragDropEventListener.Get(gameObject).onEndDrag += delegate(Vector2 _delta) {
        AtPaneClicked();
    };

    PointerEventListener.Get(gameObject).onClick += delegate (GameObject _go) {
      AtPaneClicked();
    };

    base.Set();
  }

  protected void Awake()
  {
    ReportSet();
  }

  public void SetColor(HSBColor _hsbColor)
  {
    MovePointer(new Vector2(_hsbColor.s, _hsbColor.b));
    saturationBrightnessDisplay.material.SetColor("_Color", new HSBColor(_hsbColor.h, 1, 1).ToColor());
  }
}
