// Stand-in for physics: nothing simulates and a raycast hits the colliders' bounds; bodies and colliders hold their values, bounds come from the transform.
using System;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Nothing moves or collides: gravity, bodies and colliders only keep their values. A raycast
	/// tests axis-aligned boxes built from each transform's position and scale.
	/// </summary>
	public static class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
		public const int DefaultRaycastLayers = -5;
		/// <summary>The nearest enabled collider of an active scene object on the mask's layers whose bounds the ray enters within maxDistance.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default;
			foreach (var g in Engine.objects.ToArray())
			{
				if (g.destroyed || !g.activeInHierarchy || (layerMask & (1 << g.layer)) == 0) continue;
				foreach (var c in g.components.OfType<Collider>())
				{
					// Every collider, a sphere too, is tested as its axis-aligned box, whereas
					// Unity uses the real shape. hitInfo.normal is never set. A ray that starts
					// inside a box hits it at distance 0, where Unity does not detect a collider
					// that contains the origin.
					float d = Enter(ray, c.bounds);
					if (c.enabled && d <= maxDistance && (hitInfo.collider == null || d < hitInfo.distance))
						hitInfo = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) };
				}
			}
			return hitInfo.collider != null;
		}

		/// <summary>Distance along the ray to where it enters the box (0 from inside); infinity when it misses.</summary>
		static float Enter(Ray ray, Bounds b)
		{
			float near = 0f, far = float.PositiveInfinity;
			Vector3 ro = ray.origin, rd = ray.direction, bmin = b.min, bmax = b.max;
			float[] os = { ro.x, ro.y, ro.z }, ds = { rd.x, rd.y, rd.z }, mins = { bmin.x, bmin.y, bmin.z }, maxs = { bmax.x, bmax.y, bmax.z };
			for (int i = 0; i < 3; i++)
			{
				float o = os[i], d = ds[i], min = mins[i], max = maxs[i];
				if (Math.Abs(d) < 1e-9f) { if (o < min || o > max) return float.PositiveInfinity; continue; }
				float t1 = (min - o) / d, t2 = (max - o) / d;
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
				if (near > far) return float.PositiveInfinity;
			}
			return near;
		}
	}

	public struct Ray
	{
		public Vector3 origin;
		Vector3 dir;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
		public Vector3 direction { get => dir; set => dir = value.normalized; }
		public Vector3 GetPoint(float distance) => origin + dir * distance;
	}

	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Transform transform => collider?.transform;
		public Rigidbody rigidbody => collider?.GetComponent<Rigidbody>();
	}

	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	/// <summary>Stores what it is given: AddForce with Impulse or VelocityChange changes velocity at once (mass 1).</summary>
	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public float mass { get; set; } = 1f;
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (mode == ForceMode.Impulse || mode == ForceMode.VelocityChange) velocity += force / (mode == ForceMode.Impulse ? mass : 1f);
			else velocity += force * Time.fixedDeltaTime / (mode == ForceMode.Force ? mass : 1f);
		}
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => angularVelocity += torque / mass;
		public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);
	}

	/// <summary>A unit box scaled by the transform unless a subclass says otherwise.</summary>
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody => GetComponent<Rigidbody>();
		protected virtual Vector3 LocalSize => Vector3.one;
		public Bounds bounds => new Bounds(transform.position, Vector3.Scale(LocalSize, transform.lossyScale));
		public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
	}
	public class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
		public Vector3 center { get; set; }
		/// <summary>
		/// center is not used, so the box stays on the transform's position, unlike Unity, which
		/// offsets the bounds by center.
		/// </summary>
		protected override Vector3 LocalSize => size;
	}
	public class SphereCollider : Collider
	{
		public float radius { get; set; } = 0.5f;
		public Vector3 center { get; set; }
		protected override Vector3 LocalSize => Vector3.one * radius * 2f;
	}

	/// <summary>What OnCollisionEnter receives; tests fill it in.</summary>
	public class Collision
	{
		public Collider collider { get; set; }
		public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
		public Vector3 relativeVelocity { get; set; }
		public GameObject gameObject => collider?.gameObject;
		public Transform transform => collider?.transform;
		public Rigidbody rigidbody => collider?.GetComponent<Rigidbody>();
	}

	public struct ContactPoint
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public Collider thisCollider { get; set; }
		public Collider otherCollider { get; set; }
	}

	/// <summary>Layer names: Unity's built-in ones and the game's ("bubbleCollision" is 11, as BubbleParticle assumes); unknown names get the next free index.</summary>
	public struct LayerMask
	{
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "monsterHitBoxes", "", "", "bubbleCollision",
			"", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
		public int value;
		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			lock (names)
			{
				int i = Array.IndexOf(names, layerName);
				if (i < 0 && (i = Array.IndexOf(names, "", 8)) >= 0) names[i] = layerName;
				return i;
			}
		}
		public static string LayerToName(int layer) { lock (names) return layer >= 0 && layer < 32 ? names[layer] : ""; }
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (var n in layerNames) { int i = NameToLayer(n); if (i >= 0) mask |= 1 << i; }
			return mask;
		}
	}
}
