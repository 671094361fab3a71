// Stand-in for UnityEngine's physics components: colliders and rigid bodies keep their values and simulate nothing.
// Rays are real geometry: Physics.Raycast and Collider.Raycast hit the boxes of the enabled colliders in the scene.

namespace UnityEngine
{
	public partial class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		// The world box of the object: its position and scale, as for a unit box collider.
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }

		// The box that the collider covers, in the object's own space.
		internal virtual Bounds LocalBox { get { return new Bounds(Vector3.zero, Vector3.one); } }

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			if (!enabled || !gameObject.activeInHierarchy) return false;
			// The ray in the object's space, where the box is axis-aligned (scale folded in).
			var inverse = Quaternion.Inverse(transform.rotation);
			var scale = transform.lossyScale;
			Vector3 Local(Vector3 v) { var r = inverse * v; return new Vector3(Div(r.x, scale.x), Div(r.y, scale.y), Div(r.z, scale.z)); }
			var origin = Local(ray.origin - transform.position);
			var direction = Local(ray.direction);
			var box = LocalBox;
			float tMin = 0f, tMax = float.MaxValue;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(direction[i]) < 1e-8f)
				{
					if (origin[i] < box.min[i] || origin[i] > box.max[i]) return false;
					continue;
				}
				float t1 = (box.min[i] - origin[i]) / direction[i], t2 = (box.max[i] - origin[i]) / direction[i];
				if (t1 > t2) { var s = t1; t1 = t2; t2 = s; }
				tMin = Mathf.Max(tMin, t1); tMax = Mathf.Min(tMax, t2);
				if (tMin > tMax) return false;
			}
			var point = ray.origin + ray.direction * tMin;
			float distance = Vector3.Distance(ray.origin, point);
			if (distance > maxDistance) return false;
			hitInfo = new RaycastHit { point = point, distance = distance, collider = this };
			return true;
		}

		static float Div(float a, float b) { return b != 0f ? a / b : a * 1e8f; }
	}

	public partial class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override Bounds LocalBox { get { return new Bounds(center, size); } }
	}

	public partial class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
	}

	public partial class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		public Vector2 offset { get; set; }
	}

	public struct Ray
	{
		Vector3 directionValue;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; directionValue = direction.normalized; }
		public Vector3 origin { get; set; }
		public Vector3 direction { get { return directionValue; } set { directionValue = value.normalized; } }
		public Vector3 GetPoint(float distance) { return origin + direction * distance; }
		public override string ToString() { return "Origin: " + origin + ", Dir: " + direction; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
	}

	public static class Physics
	{
		const int DefaultRaycastLayers = -5;

		// The nearest enabled collider in the scene that the ray meets within the distance, on the layers of the mask.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default(RaycastHit);
			bool found = false;
			foreach (var c in Object.FindObjectsOfType<Collider>())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				if (c.Raycast(ray, out var hit, maxDistance) && (!found || hit.distance < hitInfo.distance)) { hitInfo = hit; found = true; }
			}
			return found;
		}
	}
}
