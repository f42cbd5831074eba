// Part of the stand-in for the Unity engine: colliders with their shapes in world space (bounds, closest point, ray tests) and Rigidbody.
using System;

namespace UnityEngine {
	/// <summary>
	/// FreezeRotation is the only member and has the value 0, so it is also the default of
	/// Rigidbody.constraints. In Unity it is a combination of three flags (112), and the default is
	/// None.
	/// </summary>
	public enum RigidbodyConstraints { FreezeRotation }

	public class Collider : Component {
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody => gameObject == null ? null : GetComponentInParent<Rigidbody>();
		internal bool live => !destroyed && enabled && gameObject != null && gameObject.activeInHierarchy;

		// As in Unity, a collider added to an object with a mesh is fitted to it (done on first use of its shape).
		bool fitted;
		internal void Fit() {
			if (fitted || gameObject == null) return;
			fitted = true;
			Mesh m = GetComponent<MeshFilter>()?.sharedMesh;
			if (m != null) FitTo(m);
		}
		internal virtual void FitTo(Mesh mesh) { }
		internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);
		// Ray test against the shape; distance along the (unit) ray direction.
		internal virtual bool RaycastShape(Ray ray, float maxDistance, out float distance, out Vector3 normal) {
			distance = 0f; normal = Vector3.zero;
			return WorldBounds().IntersectRay(ray, out distance) && distance >= 0f && distance <= maxDistance;
		}
		internal virtual Vector3 ClosestPointShape(Vector3 position) => WorldBounds().ClosestPoint(position);

		// Ray tests in the shape's own space: the local ray keeps the world distance as its parameter.
		internal (Ray ray, Vector3 dir) ToLocal(Ray ray) {
			Matrix4x4 w2l = transform.worldToLocalMatrix;
			Vector3 o = w2l.MultiplyPoint3x4(ray.origin), d = w2l.MultiplyVector(ray.direction);
			return (new Ray(o, d), d);
		}
		internal Vector3 NormalToWorld(Vector3 localNormal) => transform.worldToLocalMatrix.transpose.MultiplyVector(localNormal).normalized;
		internal static bool RayBox(Vector3 o, Vector3 d, Vector3 lo, Vector3 hi, out float t, out Vector3 n) {
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = -1; float sign = 0f;
			t = 0f; n = Vector3.zero;
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(d[i]) < 1e-12f) { if (o[i] < lo[i] || o[i] > hi[i]) return false; continue; }
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				float s = -1f;
				if (t1 > t2) { float tt = t1; t1 = t2; t2 = tt; s = 1f; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (tmin < 0f || axis < 0) return false;
			t = tmin; Vector3 nn = Vector3.zero; nn[axis] = sign; n = nn;
			return true;
		}
	}

	public class BoxCollider : Collider {
		Vector3 _center, _size = Vector3.one;
		public Vector3 center { get { Fit(); return _center; } set { Fit(); _center = value; } }
		public Vector3 size { get { Fit(); return _size; } set { Fit(); _size = value; } }
		internal override void FitTo(Mesh mesh) { _center = mesh.bounds.center; _size = mesh.bounds.size; }
		internal override Bounds WorldBounds() => Physics.WorldBounds(new Bounds(center, size), transform.localToWorldMatrix);
		internal override bool RaycastShape(Ray ray, float maxDistance, out float distance, out Vector3 normal) {
			var (local, dir) = ToLocal(ray);
			Vector3 h = new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)) * 0.5f;
			bool hit = RayBox(local.origin, dir, center - h, center + h, out distance, out Vector3 n);
			normal = hit ? NormalToWorld(n) : Vector3.zero;
			return hit && distance <= maxDistance;
		}
		internal override Vector3 ClosestPointShape(Vector3 position) {
			Vector3 p = transform.InverseTransformPoint(position), h = size * 0.5f;
			Vector3 q = new Vector3(Mathf.Clamp(p.x, center.x - Math.Abs(h.x), center.x + Math.Abs(h.x)), Mathf.Clamp(p.y, center.y - Math.Abs(h.y), center.y + Math.Abs(h.y)), Mathf.Clamp(p.z, center.z - Math.Abs(h.z), center.z + Math.Abs(h.z)));
			return q == p ? position : transform.TransformPoint(q);
		}
	}

	public class SphereCollider : Collider {
		Vector3 _center; float _radius = 0.5f;
		public Vector3 center { get { Fit(); return _center; } set { Fit(); _center = value; } }
		public float radius { get { Fit(); return _radius; } set { Fit(); _radius = value; } }
		internal override void FitTo(Mesh mesh) { Vector3 e = mesh.bounds.extents; _center = mesh.bounds.center; _radius = Math.Max(e.x, Math.Max(e.y, e.z)); }
		internal Vector3 worldCenter => transform.TransformPoint(center);
		internal float worldRadius { get { Vector3 s = transform.lossyScale; return Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
		internal override Bounds WorldBounds() => new Bounds(worldCenter, Vector3.one * worldRadius * 2f);
		internal override bool RaycastShape(Ray ray, float maxDistance, out float distance, out Vector3 normal) {
			distance = 0f; normal = Vector3.zero;
			Vector3 c = worldCenter, oc = ray.origin - c; float r = worldRadius;
			float b = Vector3.Dot(oc, ray.direction), cc = oc.sqrMagnitude - r * r;
			if (cc <= 0f) return false;
			float disc = b * b - cc;
			if (disc < 0f) return false;
			float t = -b - (float)Math.Sqrt(disc);
			if (t < 0f || t > maxDistance) return false;
			distance = t; normal = (ray.GetPoint(t) - c).normalized;
			return true;
		}
		internal override Vector3 ClosestPointShape(Vector3 position) {
			Vector3 c = worldCenter, d = position - c; float r = worldRadius;
			return d.magnitude <= r ? position : c + d.normalized * r;
		}
	}

	// Ray tests hit the mesh's front faces, as in Unity; other queries use its bounds.
	public class MeshCollider : Collider {
		Mesh _mesh;
		public Mesh sharedMesh { get { Fit(); return _mesh; } set { Fit(); _mesh = value; } }
		internal override void FitTo(Mesh mesh) => _mesh = mesh;
		internal override Bounds WorldBounds() => sharedMesh == null ? new Bounds(transform.position, Vector3.zero) : Physics.WorldBounds(sharedMesh.bounds, transform.localToWorldMatrix);
		internal override bool RaycastShape(Ray ray, float maxDistance, out float distance, out Vector3 normal) {
			distance = 0f; normal = Vector3.zero;
			if (sharedMesh == null) return false;
			if (!WorldBounds().IntersectRay(ray, out float enter) || enter > maxDistance) return false;
			var (local, dir) = ToLocal(ray);
			Vector3 o = local.origin;
			Vector3[] v = sharedMesh.verticesInternal;
			float best = maxDistance; bool hit = false; Vector3 bestN = Vector3.zero;
			foreach (int[] tris in sharedMesh.subMeshesInternal)
				for (int i = 0; i + 2 < tris.Length; i += 3) {
					Vector3 v0 = v[tris[i]], e1 = v[tris[i + 1]] - v0, e2 = v[tris[i + 2]] - v0;
					Vector3 p = Vector3.Cross(dir, e2); float det = Vector3.Dot(e1, p);
					if (Math.Abs(det) < 1e-12f || det < 0f) continue;
					float inv = 1f / det; Vector3 s = o - v0;
					float u = Vector3.Dot(s, p) * inv; if (u < 0f || u > 1f) continue;
					Vector3 q = Vector3.Cross(s, e1);
					float w = Vector3.Dot(dir, q) * inv; if (w < 0f || u + w > 1f) continue;
					float t = Vector3.Dot(e2, q) * inv;
					if (t < 0f || t > best) continue;
					best = t; hit = true; bestN = Vector3.Cross(e1, e2);
				}
			if (!hit) return false;
			distance = best;
			normal = NormalToWorld(bestN);
			if (Vector3.Dot(normal, ray.direction) > 0f) normal = -normal;
			return true;
		}
	}

	// The game's bodies stay where their scripts put them (kinematic, or without gravity, with infinite drag and
	// no rotation), so the body only keeps its settings; a collision needs a non-kinematic one (Physics.Simulate).
	public class Rigidbody : Component {
		public float drag { get; set; }
		/// <summary>
		/// This starts at 0 in this stub, whereas a new Rigidbody in Unity has an angular drag of
		/// 0.05.
		/// </summary>
		public float angularDrag { get; set; }
		/// <summary>
		/// This starts false in this stub, whereas a new Rigidbody in Unity has gravity turned on.
		/// </summary>
		public bool useGravity { get; set; }
		public bool isKinematic { get; set; }
		public RigidbodyConstraints constraints { get; set; }
	}
}
