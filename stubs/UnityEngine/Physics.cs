// Stand-in for the Unity engine (UnityEngine): colliders and ray casts (Collider, BoxCollider, Physics, RaycastHit).
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		/// <summary>
		/// Here the base Collider always gives a zero-size box at the object's position, while
		/// Unity's Collider.bounds gives the collider's world-space bounding box.
		/// </summary>
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

		Vector3 half()
		{
			Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
			return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
		}

		// World AABB of the oriented box.
		public override Bounds bounds
		{
			get
			{
				Quaternion r = transform.rotation;
				Vector3 h = half(), ax = r * new Vector3(1f, 0f, 0f), ay = r * new Vector3(0f, 1f, 0f), az = r * new Vector3(0f, 0f, 1f);
				var e = new Vector3(
					Math.Abs(ax.x) * h.x + Math.Abs(ay.x) * h.y + Math.Abs(az.x) * h.z,
					Math.Abs(ax.y) * h.x + Math.Abs(ay.y) * h.y + Math.Abs(az.y) * h.z,
					Math.Abs(ax.z) * h.x + Math.Abs(ay.z) * h.y + Math.Abs(az.z) * h.z);
				return new Bounds(transform.TransformPoint(center), e * 2f);
			}
		}

		// Slab test in the box frame; a ray starting inside the box does not hit it (as in Unity).
		internal bool raycast(Ray ray, out float dist)
		{
			dist = 0f;
			Quaternion inv = Quaternion.Inverse(transform.rotation);
			Vector3 o = inv * (ray.origin - transform.TransformPoint(center)), d = inv * ray.direction, h = half();
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z, hi = i == 0 ? h.x : i == 1 ? h.y : h.z;
				if (Math.Abs(di) < 1e-9f) { if (Math.Abs(oi) > hi) return false; continue; }
				float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
				if (t1 > t2) (t1, t2) = (t2, t1);
				tmin = Math.Max(tmin, t1);
				tmax = Math.Min(tmax, t2);
				if (tmin > tmax) return false;
			}
			if (tmin < 0f) return false;
			dist = tmin;
			return true;
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; set; }
		public float distance { get; set; }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);

		// Nearest enabled BoxCollider of an active object whose layer is in the mask.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default;
			bool found = false;
			float best = maxDistance;
			foreach (GameObject go in GameObject.sceneObjects)
			{
				if ((layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy) continue;
				// Only BoxCollider components are tested by this stub's ray cast, while Unity's
				// Physics.Raycast tests every collider type.
				foreach (BoxCollider bc in go.GetComponents<BoxCollider>())
					if (bc.enabled && bc.raycast(ray, out float d) && d <= best)
					{
						if (found && d == best) continue;
						best = d;
						found = true;
						hitInfo = new RaycastHit { collider = bc, distance = d, point = ray.origin + ray.direction * d };
					}
			}
			return found;
		}
	}
}
