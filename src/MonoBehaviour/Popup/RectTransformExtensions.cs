/*
 * Extension helpers that read a RectTransform's size from its computed rect, or set that size.
 */
using UnityEngine;

public static class RectTransformExtensions
{
	// Resizes the rect about its pivot, whatever its anchors.
	public static void SetSize(this RectTransform trans, Vector2 newSize)
	{
		Vector2 deltaSize = newSize - trans.rect.size;
		// With pivot 0.5, widening by 20 moves offsetMin.x left by 10 and offsetMax.x right by 10,
		// so the pivot stays put.
		trans.offsetMin = trans.offsetMin - new Vector2(deltaSize.x * trans.pivot.x, deltaSize.y * trans.pivot.y);
		trans.offsetMax = trans.offsetMax + new Vector2(deltaSize.x * (1f - trans.pivot.x), deltaSize.y * (1f - trans.pivot.y));
	}

	public static float GetWidth(this RectTransform trans)
	{
		return trans.rect.width;
	}

	public static float GetHeight(this RectTransform trans)
	{
		return trans.rect.height;
	}
}
