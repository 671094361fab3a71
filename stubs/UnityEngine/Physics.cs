// Stand-in for UnityEngine's physics components: colliders and rigid bodies keep their values and simulate nothing.
namespace UnityEngine
{
	public partial class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		// The world box of the object: its position and scale, as for a unit box collider.
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
	}

	public partial class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
	}

	public partial class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
	}
}
