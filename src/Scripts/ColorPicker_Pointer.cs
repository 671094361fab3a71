/*
 * Holds the picker pointer's RectTransform and Image, and exposes the RectTransform read-only so
 * it can be positioned.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorPicker_Pointer : MonoBehaviour {

  [SerializeField]
  protected RectTransform rectTransform;
  [SerializeField]
  protected Image img;

  public RectTransform RectTrans {
    get {
      return rectTransform;
    }
  }
}
