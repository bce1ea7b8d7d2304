// Part of the stand-in for the Unity engine: Collider, BoxCollider, Rigidbody and Collision, data holders with real bounds; no physics is simulated.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		// The world-space box that holds a local box (center, size) under the transform.
		internal static Bounds WorldBounds(Transform t, Vector3 center, Vector3 size)
		{
			Bounds b = new Bounds(t.TransformPoint(center), Vector3.zero);
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
				b.Encapsulate(t.TransformPoint(center + Vector3.Scale(corner, size)));
			}
			return b;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds { get { return WorldBounds(transform, center, size); } }
	}

	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public float mass { get; set; } = 1f;
		public Vector3 velocity { get; set; }

		// An impulse away from the explosion, fading to nothing at the radius (as ForceMode.Impulse over the mass).
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
		{
			if (isKinematic) return;
			Vector3 away = transform.position - explosionPosition;
			float falloff = explosionRadius > 0f ? 1f - away.magnitude / explosionRadius : 1f;
			if (falloff > 0f) velocity += away.normalized * explosionForce * falloff / mass;
		}
	}

	public class Collision
	{
		public Collider collider { get; set; }
	}
}
