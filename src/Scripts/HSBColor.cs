/*
 * Converts between Unity's RGB Color and hue, saturation and brightness, passing alpha through
 * unchanged; FromColor and the static ToColor do the work, and the Color constructor and instance
 * ToColor forward to them.
 */
using UnityEngine;

/// <summary>
/// A colour as hue, saturation and brightness (HSV), each from 0 to 1, with alpha.
/// </summary>
[System.Serializable]
public struct HSBColor
{
  public float h;
  public float s;
  public float b;
  public float a;

  public HSBColor(float h, float s, float b, float a)
  {
    this.h = h;
    this.s = s;
    this.b = b;
    this.a = a;
  }

  public HSBColor(float h, float s, float b) : this(h, s, b, 1f)
  {
  }

  public HSBColor(Color col)
  {
    HSBColor temp = FromColor(col);
    h = temp.h;
    s = temp.s;
    b = temp.b;
    a = temp.a;
  }

  public static HSBColor FromColor(Color color)
  {
    HSBColor ret = new HSBColor(0f, 0f, 0f, color.a);

    float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
    float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
    float delta = max - min;

    // Brightness is the largest channel and saturation is the spread over it; black leaves
    // saturation 0, which avoids dividing by zero.
    ret.b = max;
    if (max > 0f)
      ret.s = delta / max;

    // Grey (delta 0) keeps hue 0; otherwise hue is counted in sixths from the largest channel,
    // e.g. pure green (0,1,0) gives 2 + 0 = 2, then 2 / 6 ≈ 0.333.
    if (delta > 0f)
    {
      float hue;
      if (max == color.r)
        hue = (color.g - color.b) / delta;
      else if (max == color.g)
        hue = 2f + (color.b - color.r) / delta;
      else
        hue = 4f + (color.r - color.g) / delta;

      hue /= 6f;
      // Hue goes negative when red is largest and blue exceeds green, e.g. (1,0,0.5) gives -0.5 /
      // 6, which wraps to about 0.917.
      if (hue < 0f)
        hue += 1f;
      ret.h = hue;
    }
    return ret;
  }

  public static Color ToColor(HSBColor hsbColor)
  {
    float brightness = hsbColor.b;
    if (hsbColor.s <= 0f)
      return new Color(brightness, brightness, brightness, hsbColor.a);

    // Repeat wraps hue into [0,1), so 1.25 acts as 0.25; e.g. h 0.5 gives 3.0, sector 3, f 0, so q
    // equals brightness and the colour is cyan (p, b, b).
    float hue = Mathf.Repeat(hsbColor.h, 1f) * 6f;
    int sector = Mathf.FloorToInt(hue) % 6;
    float f = hue - Mathf.Floor(hue);
    float p = brightness * (1f - hsbColor.s);
    float q = brightness * (1f - hsbColor.s * f);
    float t = brightness * (1f - hsbColor.s * (1f - f));

    switch (sector)
    {
      case 0: return new Color(brightness, t, p, hsbColor.a);
      case 1: return new Color(q, brightness, p, hsbColor.a);
      case 2: return new Color(p, brightness, t, hsbColor.a);
      case 3: return new Color(p, q, brightness, hsbColor.a);
      case 4: return new Color(t, p, brightness, hsbColor.a);
      default: return new Color(brightness, p, q, hsbColor.a);
    }
  }

  public Color ToColor()
  {
    return ToColor(this);
  }

  public override string ToString()
  {
    return "H:" + h + " S:" + s + " B:" + b + " A:" + a;
  }
}
