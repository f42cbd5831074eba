// Part of the stand-in for the Unity engine: physics queries on the colliders' shapes, layers, and the fixed step (trigger/collision messages).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public struct LayerMask {
		int m_Mask;
		public static implicit operator int(LayerMask mask) => mask.m_Mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
		// The one layer the game looks up by name: a mech's torso box, beside its damage colliders (10, Main.layer_damageCollider);
		// weapons pass through it (Main.layer_noWeaponCollidees), as nothing takes their damage there.
		public static int NameToLayer(string layerName) => layerName == "Mech" ? 11 : -1;
	}

	public struct RaycastHit {
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
	}

	public struct ContactPoint {
		public Collider otherCollider { get; internal set; }
	}

	public class Collision {
		public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
	}

	public static class Physics {
		// Without a mask, rays pass layer 2, which the game gives the objects they should ignore.
		public const int DefaultRaycastLayers = ~(1 << 2), AllLayers = -1;
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		internal static Bounds WorldBounds(Bounds local, Matrix4x4 m) {
			Vector3 c = m.MultiplyPoint3x4(local.center), e = local.extents;
			Vector3 x = m.MultiplyVector(new Vector3(e.x, 0, 0)), y = m.MultiplyVector(new Vector3(0, e.y, 0)), z = m.MultiplyVector(new Vector3(0, 0, e.z));
			Vector3 ext = new Vector3(Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x), Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y), Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
			return new Bounds(c, ext * 2f);
		}

		// The colliders in the scene: on active objects, enabled.
		internal static List<T> Live<T>() where T : Component {
			var list = new List<T>();
			foreach (GameObject go in GameObject.all)
				if (go.activeInHierarchy)
					foreach (Component c in go.components)
						if (c is T t && !c.destroyed && (!(c is Collider col) || col.enabled) && (!(c is Collider2D c2) || c2.enabled)) list.Add(t);
			return list;
		}
		// Queries hit triggers too.
		static bool Queryable(Collider c, int layerMask) => (layerMask & (1 << c.gameObject.layer)) != 0;

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
			Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			hitInfo = default;
			bool any = false;
			foreach (RaycastHit h in Hits(ray, maxDistance, layerMask))
				if (!any || h.distance < hitInfo.distance) { hitInfo = h; any = true; }
			return any;
		}
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers) =>
			Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);
		static List<RaycastHit> Hits(Ray ray, float maxDistance, int layerMask) {
			var hits = new List<RaycastHit>();
			if (ray.direction == Vector3.zero) return hits;
			foreach (Collider c in Live<Collider>())
				if (Queryable(c, layerMask) && c.RaycastShape(ray, maxDistance, out float d, out Vector3 n))
					hits.Add(new RaycastHit { point = ray.GetPoint(d), normal = n, distance = d, collider = c });
			return hits;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) =>
			Live<Collider>().Where(c => Queryable(c, layerMask) && (c.ClosestPointShape(position) - position).sqrMagnitude <= radius * radius).ToArray();

		static (Collider, Collider) Key(Collider a, Collider b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

		// Shapes overlap: a sphere against the other's closest point, anything else by world bounds.
		static bool Overlaps(Collider a, Bounds ab, Collider b, Bounds bb) {
			if (!ab.Intersects(bb)) return false;
			if (a is SphereCollider sa) { Vector3 c = sa.worldCenter; return (b.ClosestPointShape(c) - c).magnitude <= sa.worldRadius; }
			if (b is SphereCollider sb) { Vector3 c = sb.worldCenter; return (a.ClosestPointShape(c) - c).magnitude <= sb.worldRadius; }
			return true;
		}

		static Dictionary<(Collider, Collider), bool> contacts = new Dictionary<(Collider, Collider), bool>();
		// One physics step: pairs touching now are compared with the last step's to send
		// OnTriggerEnter/Stay/Exit(Collider) and OnCollisionEnter/Stay/Exit(Collision). As in Unity, a pair needs a
		// Rigidbody on one side; a collision (no trigger) needs a non-kinematic one; no Exit is sent for a collider
		// that was disabled or destroyed.
		internal static void Simulate() {
			List<Collider> all = Live<Collider>();
			var bounds = all.ToDictionary(c => c, c => c.WorldBounds());
			var bodies = all.ToDictionary(c => c, c => c.attachedRigidbody);
			var now = new Dictionary<(Collider, Collider), bool>();
			foreach (Collider a in all) {
				Rigidbody ra = bodies[a];
				if (ra == null) continue;
				foreach (Collider b in all) {
					if (a == b) continue;
					Rigidbody rb = bodies[b];
					if (rb == ra) continue;
					if (rb != null && b.GetInstanceID() < a.GetInstanceID()) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && ra.isKinematic && (rb == null || rb.isKinematic)) continue;
					if (Overlaps(a, bounds[a], b, bounds[b])) now[Key(a, b)] = trigger;
				}
			}
			var before = contacts;
			contacts = now;
			foreach (var pair in now) Send(pair.Key.Item1, pair.Key.Item2, pair.Value, before.ContainsKey(pair.Key) ? "Stay" : "Enter");
			foreach (var pair in before)
				if (!now.ContainsKey(pair.Key) && pair.Key.Item1.live && pair.Key.Item2.live) Send(pair.Key.Item1, pair.Key.Item2, pair.Value, "Exit");
		}
		static void Send(Collider a, Collider b, bool trigger, string phase) {
			if (trigger) { Message(a, "OnTrigger" + phase, b); Message(b, "OnTrigger" + phase, a); return; }
			Message(a, "OnCollision" + phase, MakeCollision(b));
			Message(b, "OnCollision" + phase, MakeCollision(a));
		}
		// The scripts read the other collider of a contact.
		static Collision MakeCollision(Collider other) => new Collision { contacts = new[] { new ContactPoint { otherCollider = other } } };
		// To every MonoBehaviour of the collider's object, and of its Rigidbody's object when that is another one.
		internal static void Message(Component target, string method, object arg) {
			if (!target || !target.gameObject) return;
			var objects = new List<GameObject> { target.gameObject };
			GameObject body = (target as Collider)?.attachedRigidbody?.gameObject ?? (target as Collider2D)?.attachedRigidbody?.gameObject;
			if (body != null && body != target.gameObject) objects.Add(body);
			foreach (GameObject go in objects)
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour m && !m.destroyed && EngineLoop.Find(m.GetType(), method, arg == null ? 0 : 1) != null) EngineLoop.Call(m, method, arg);
		}

		// What the player loop runs after each FixedUpdate: the 3D and 2D physics steps.
		internal static void FixedStep() {
			Simulate();
			Physics2D.Simulate();
		}
	}
}
