// Stand-in for Unity's RectTransformUtility (UnityEngine namespace, as in Unity): screen points to a rect's local space.
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		// Casts the screen point through the camera (straight in along +z when there is none, as for an overlay canvas)
		// onto the rect's plane; false when the ray runs parallel to it.
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			var ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
			var normal = rect.rotation * Vector3.back;
			float along = Vector3.Dot(ray.direction, normal);
			if (Mathf.Abs(along) < 1e-6f) return false;
			float distance = Vector3.Dot(rect.position - ray.origin, normal) / along;
			localPoint = rect.InverseTransformPoint(ray.GetPoint(distance));
			return true;
		}
	}
}
