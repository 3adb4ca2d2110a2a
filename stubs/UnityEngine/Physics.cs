// Stand-in for Unity 4's physics, so that the game's scripts run here: plain axis-aligned boxes. Bodies fall,
// move by their velocity and are pushed out of solid colliders; trigger overlaps and contacts send their messages;
// raycasts test the boxes.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class Rigidbody : Component
	{
		public Vector3 velocity;
		public bool useGravity = true;
		public bool isKinematic;
		public void AddForce(Vector3 force) { velocity += force * Time.fixedDeltaTime; }	// a mass of 1, as the game leaves it
		/// <summary>
		/// Does nothing, because bodies in this stub never sleep; Unity's WakeUp forces a sleeping
		/// rigidbody awake.
		/// </summary>
		public void WakeUp() { }
	}

	public class Collider : Component
	{
		internal bool enabledField = true;
		public bool enabled { get { return enabledField; } set { enabledField = value; } }
		public bool isTrigger;
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
					if (t.GetComponent<Rigidbody>() != null) return t.GetComponent<Rigidbody>();
				return null;
			}
		}

		internal virtual Vector3 localCenter { get { return Vector3.zero; } }
		internal virtual Vector3 localSize { get { return Vector3.one; } }

		// The world box: the local box scaled, and its extents turned with the object.
		public Bounds bounds
		{
			get
			{
				Vector3 e = Vector3.Scale(localSize, transform.lossyScale) / 2, r = Vector3.zero;
				Quaternion q = transform.rotation;
				for (int i = 0; i < 3; i++)
				{
					Vector3 axis = Vector3.zero;
					axis[i] = e[i];
					Vector3 t = q * axis;
					r += new Vector3(Mathf.Abs(t.x), Mathf.Abs(t.y), Mathf.Abs(t.z));
				}
				return new Bounds(transform.TransformPoint(localCenter), r * 2);
			}
		}
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		internal override Vector3 localCenter { get { return center; } }
		internal override Vector3 localSize { get { return size; } }
	}

	public sealed class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		internal override Vector3 localCenter { get { return center; } }
		/// <summary>
		/// A sphere collides as the cube around it, so its corners can overlap things that a true
		/// sphere in Unity would not touch.
		/// </summary>
		internal override Vector3 localSize { get { return Vector3.one * radius * 2; } }
	}

	public sealed class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2;
		public int direction = 1;
		internal override Vector3 localCenter { get { return center; } }
		internal override Vector3 localSize
		{
			// A capsule becomes the box around it, with the long side along the axis chosen by
			// direction. Unity collides against the rounded shape.
			get { Vector3 s = Vector3.one * radius * 2; s[direction] = Mathf.Max(height, radius * 2); return s; }
		}
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		internal float distance;	// to keep the nearest hit
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);

		internal static HashSet<KeyValuePair<Collider, Collider>> triggerPairs = new HashSet<KeyValuePair<Collider, Collider>>();
		internal static HashSet<KeyValuePair<Collider, Collider>> contactPairs = new HashSet<KeyValuePair<Collider, Collider>>();

		static List<Collider> Colliders()
		{
			return EngineHost.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Collider>().Where(c => c.enabledField).ToList();
		}

		// One fixed step: bodies fall and move, are pushed out of solid colliders, then trigger overlaps are sent.
		internal static void Simulate()
		{
			List<Collider> colliders = Colliders();
			HashSet<KeyValuePair<Collider, Collider>> contacts = new HashSet<KeyValuePair<Collider, Collider>>();
			foreach (Rigidbody body in colliders.Select(c => c.attachedRigidbody).Where(b => b != null && !b.isKinematic).Distinct().ToList())
			{
				if (body.useGravity) body.velocity += gravity * Time.fixedDeltaTime;
				body.transform.position += body.velocity * Time.fixedDeltaTime;
				foreach (Collider own in colliders.Where(c => !c.isTrigger && c.attachedRigidbody == body))
					foreach (Collider other in colliders.Where(c => !c.isTrigger && c.attachedRigidbody != body))
					{
						Bounds a = own.bounds, b = other.bounds;
						if (!a.Intersects(b)) continue;
						int axis = 0;
						float best = float.MaxValue, push = 0;
						for (int i = 0; i < 3; i++)
						{
							float up = b.max[i] - a.min[i], down = a.max[i] - b.min[i];
							if (Mathf.Min(up, down) < best) { best = Mathf.Min(up, down); axis = i; push = up < down ? up : -down; }
						}
						Vector3 move = Vector3.zero, v = body.velocity;
						move[axis] = push;
						body.transform.position += move;
						if (v[axis] * push < 0) { v[axis] = 0; body.velocity = v; }
						KeyValuePair<Collider, Collider> pair = new KeyValuePair<Collider, Collider>(own, other);
						contacts.Add(pair);
						if (!contactPairs.Contains(pair))
						{
							// Only OnCollisionEnter is sent in this stub. Unity also sends
							// OnCollisionStay on each step of contact and OnCollisionExit when the
							// contact ends.
							Send(own, "OnCollisionEnter", new Collision { collider = other });
							Send(other, "OnCollisionEnter", new Collision { collider = own });
						}
					}
			}
			contactPairs = contacts;

			HashSet<KeyValuePair<Collider, Collider>> overlaps = new HashSet<KeyValuePair<Collider, Collider>>();
			for (int i = 0; i < colliders.Count; i++)
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					if ((a.isTrigger || b.isTrigger) && (ra != null || rb != null) && ra != rb && a.bounds.Intersects(b.bounds))
						overlaps.Add(new KeyValuePair<Collider, Collider>(a, b));
				}
			foreach (KeyValuePair<Collider, Collider> pair in overlaps)
				SendBoth(pair, triggerPairs.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
			foreach (KeyValuePair<Collider, Collider> pair in triggerPairs.Where(p => !overlaps.Contains(p) && p.Key.enabledField && p.Value.enabledField && p.Key.gameObject.activeInHierarchy && p.Value.gameObject.activeInHierarchy))
				SendBoth(pair, "OnTriggerExit");
			triggerPairs = overlaps;
		}

		static void SendBoth(KeyValuePair<Collider, Collider> pair, string message)
		{
			Send(pair.Key, message, pair.Value);
			Send(pair.Value, message, pair.Key);
		}

		// To the collider's object, and to its rigidbody's object when that is another one.
		static void Send(Collider to, string message, object argument)
		{
			if (to.destroyed) return;
			List<GameObject> targets = new List<GameObject> { to.gameObject };
			Rigidbody body = to.attachedRigidbody;
			if (body != null && body.gameObject != to.gameObject) targets.Add(body.gameObject);
			foreach (GameObject go in targets)
				foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
					if (!mb.destroyed && mb.awoken) mb.SendMessageNow(message, argument);
		}

		public static bool Raycast(Ray ray, float distance, int layerMask) { RaycastHit hit; return Raycast(ray, out hit, distance, layerMask); }
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask)
		{
			hit = new RaycastHit { distance = float.MaxValue };
			foreach (Collider c in Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0))
			{
				Bounds b = c.bounds;
				if (b.Contains(ray.origin)) continue;
				float near = 0, far = distance;
				bool miss = false;
				for (int i = 0; i < 3 && !miss; i++)
				{
					if (Mathf.Abs(ray.direction[i]) < 1e-9f) { miss = ray.origin[i] < b.min[i] || ray.origin[i] > b.max[i]; continue; }
					float t1 = (b.min[i] - ray.origin[i]) / ray.direction[i], t2 = (b.max[i] - ray.origin[i]) / ray.direction[i];
					near = Mathf.Max(near, Mathf.Min(t1, t2));
					far = Mathf.Min(far, Mathf.Max(t1, t2));
					miss = near > far;
				}
				if (!miss && near < hit.distance)
					hit = new RaycastHit { collider = c, distance = near };
			}
			return hit.collider != null;
		}
	}

	public struct Bounds
	{
		public Vector3 center, extents;
		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size / 2; }
		public Vector3 size { get { return extents * 2; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }
		public bool Contains(Vector3 p) { return p.x > min.x && p.x < max.x && p.y > min.y && p.y < max.y && p.z > min.z && p.z < max.z; }
		/// <summary>
		/// The tests here are strict, so boxes that only share a face do not intersect. Unity's
		/// Bounds.Intersects uses &lt;= and &gt;=, so it counts such touching boxes as
		/// intersecting.
		/// </summary>
		public bool Intersects(Bounds b)
		{
			return min.x < b.max.x && max.x > b.min.x && min.y < b.max.y && max.y > b.min.y && min.z < b.max.z && max.z > b.min.z;
		}
	}
}
