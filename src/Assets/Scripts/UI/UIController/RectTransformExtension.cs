using UnityEngine;

public static class RectTransformExtension
{
	/// <summary>
	/// The rectangle in screen pixels that the RectTransform covers on the canvas: through the canvas camera,
	/// or as it is for an overlay canvas, which has none.
	/// </summary>
	public static Rect GetScreenRect(this RectTransform _rectTransform, Canvas _canvas)
	{
		Vector3[] corners = new Vector3[4];
		_rectTransform.GetWorldCorners(corners);

		Camera camera = _canvas != null ? _canvas.worldCamera : null;
		Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
		Vector2 max = new Vector2(float.MinValue, float.MinValue);
		for (int i = 0; i < corners.Length; i++)
		{
			Vector3 point = camera != null ? camera.WorldToScreenPoint(corners[i]) : corners[i];
			min = Vector2.Min(min, point);
			max = Vector2.Max(max, point);
		}
		return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
	}
}
