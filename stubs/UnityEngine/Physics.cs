// Stand-in for Unity 4's physics, so that the game's scripts run here: rigidbodies, colliders and raycasts.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	public sealed class Rigidbody : Component
	{
		public Vector3 velocity;
		public bool useGravity = true;
		public bool isKinematic;
		public float mass = 1;
		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce(Vector3 force, ForceMode mode) { }
		public void WakeUp() { }
	}

	public class Collider : Component
	{
		[System.NonSerialized] internal bool enabledField = true;
		public bool enabled { get { return enabledField; } set { enabledField = value; } }
		public bool isTrigger;
		public Rigidbody attachedRigidbody { get { return GetComponent<Rigidbody>(); } }
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public sealed class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
	}

	public sealed class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2;
		public int direction = 1;
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
		public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
		public Vector3 relativeVelocity { get; internal set; }
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		public const int DefaultRaycastLayers = -5;

		internal static void Simulate() { }

		public static bool Raycast(Ray ray, float distance, int layerMask) { RaycastHit hit; return Raycast(ray, out hit, distance, layerMask); }
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask) { hit = new RaycastHit(); return false; }
	}
}
