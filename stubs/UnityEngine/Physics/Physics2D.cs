// Part of the stand-in for the Unity engine: 2D colliders in their transforms' XY plane and the 2D step sending OnTrigger*2D on their shapes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	// The game's 2D bodies are kinematic: they carry their colliders into the trigger tests and do not move.
	public class Rigidbody2D : Component {
		public bool isKinematic { get; set; }
	}

	public class Collider2D : Behaviour {
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
		public Rigidbody2D attachedRigidbody => gameObject == null ? null : GetComponentInParent<Rigidbody2D>();
		internal bool live => !destroyed && isActiveAndEnabled;
		// The shape as a world polygon (a circle is its centre and radius instead).
		internal virtual Vector2[] WorldPolygon() => new[] { (Vector2)transform.TransformPoint(offset) };
		internal Vector2 World(Vector2 local) => transform.TransformPoint(new Vector3(local.x, local.y, 0f));
		internal virtual Rect WorldRect() {
			Vector2[] p = WorldPolygon();
			Vector2 lo = p[0], hi = p[0];
			foreach (Vector2 v in p) { lo = Vector2.Min(lo, v); hi = Vector2.Max(hi, v); }
			return Rect.MinMaxRect(lo.x, lo.y, hi.x, hi.y);
		}
	}

	public class CircleCollider2D : Collider2D {
		public float radius { get; set; } = 0.5f;
		internal Vector2 worldCenter => World(offset);
		internal float worldRadius { get { Vector3 s = transform.lossyScale; return Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
		internal override Vector2[] WorldPolygon() => new[] { worldCenter };
		internal override Rect WorldRect() { Vector2 c = worldCenter; float r = worldRadius; return new Rect(c.x - r, c.y - r, 2 * r, 2 * r); }
	}

	public class PolygonCollider2D : Collider2D {
		Vector2[] path = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
		public Vector2[] points { get => (Vector2[])path.Clone(); set => path = (Vector2[])(value ?? new Vector2[0]).Clone(); }
		internal override Vector2[] WorldPolygon() => path.Length == 0 ? base.WorldPolygon() : path.Select(p => World(p + offset)).ToArray();
		internal override Object ShallowCopy() { var c = (PolygonCollider2D)base.ShallowCopy(); c.path = (Vector2[])path.Clone(); return c; }
	}

	public static class Physics2D {
		internal static bool Inside(Vector2 p, Vector2[] poly) {
			if (poly.Length < 3) return false;
			bool inside = false;
			for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
				if ((poly[i].y > p.y) != (poly[j].y > p.y) && p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x) inside = !inside;
			return inside;
		}
		static float SegmentDistance(Vector2 p, Vector2 a, Vector2 b) {
			Vector2 ab = b - a; float l = ab.sqrMagnitude;
			float t = l < 1e-12f ? 0f : Mathf.Clamp01(Vector2.Dot(p - a, ab) / l);
			return (p - (a + ab * t)).magnitude;
		}
		static bool SegmentsCross(Vector2 a, Vector2 b, Vector2 c, Vector2 d) {
			float Cross(Vector2 u, Vector2 v) => u.x * v.y - u.y * v.x;
			float d1 = Cross(b - a, c - a), d2 = Cross(b - a, d - a), d3 = Cross(d - c, a - c), d4 = Cross(d - c, b - c);
			return d1 * d2 <= 0f && d3 * d4 <= 0f;
		}
		static bool CircleHits(Vector2 c, float r, Vector2[] poly) {
			if (poly.Length == 1) return (poly[0] - c).magnitude <= r;
			if (Inside(c, poly)) return true;
			for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++) if (SegmentDistance(c, poly[j], poly[i]) <= r) return true;
			return false;
		}
		internal static bool Overlaps(Collider2D a, Collider2D b) {
			if (!a.WorldRect().Overlaps(b.WorldRect(), true) && !Touching(a.WorldRect(), b.WorldRect())) return false;
			if (a is CircleCollider2D ca && b is CircleCollider2D cb) return (ca.worldCenter - cb.worldCenter).magnitude <= ca.worldRadius + cb.worldRadius;
			if (a is CircleCollider2D c1) return CircleHits(c1.worldCenter, c1.worldRadius, b.WorldPolygon());
			if (b is CircleCollider2D c2) return CircleHits(c2.worldCenter, c2.worldRadius, a.WorldPolygon());
			Vector2[] pa = a.WorldPolygon(), pb = b.WorldPolygon();
			if (pa.Any(p => Inside(p, pb)) || pb.Any(p => Inside(p, pa))) return true;
			for (int i = 0, j = pa.Length - 1; i < pa.Length; j = i++)
				for (int k = 0, l = pb.Length - 1; k < pb.Length; l = k++)
					if (SegmentsCross(pa[j], pa[i], pb[l], pb[k])) return true;
			return false;
		}
		static bool Touching(Rect a, Rect b) => a.xMin <= b.xMax && b.xMin <= a.xMax && a.yMin <= b.yMax && b.yMin <= a.yMax;

		static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
		static (Collider2D, Collider2D) Key(Collider2D a, Collider2D b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
		internal static void Simulate() {
			List<Collider2D> all = Physics.Live<Collider2D>();
			var bodies = all.ToDictionary(c => c, c => c.attachedRigidbody);
			var now = new HashSet<(Collider2D, Collider2D)>();
			foreach (Collider2D a in all) {
				Rigidbody2D ra = bodies[a];
				if (ra == null) continue;
				foreach (Collider2D b in all) {
					Rigidbody2D rb = bodies[b];
					// Only pairs with a trigger are kept, so this stub never sends
					// OnCollisionEnter2D, Stay2D or Exit2D, which Unity sends for touching
					// non-trigger colliders.
					if (a == b || rb == ra || !(a.isTrigger || b.isTrigger)) continue;
					if (rb != null && b.GetInstanceID() < a.GetInstanceID()) continue;
					if (Overlaps(a, b)) now.Add(Key(a, b));
				}
			}
			var before = contacts;
			contacts = now;
			foreach (var p in now) { string m = before.Contains(p) ? "OnTriggerStay2D" : "OnTriggerEnter2D"; Physics.Message(p.Item1, m, p.Item2); Physics.Message(p.Item2, m, p.Item1); }
			// No OnTriggerExit2D is sent when either collider was disabled or destroyed. Unity, by
			// default (Physics2D.callbacksOnDisable), sends it when a collider is disabled.
			foreach (var p in before)
				if (!now.Contains(p) && p.Item1.live && p.Item2.live) { Physics.Message(p.Item1, "OnTriggerExit2D", p.Item2); Physics.Message(p.Item2, "OnTriggerExit2D", p.Item1); }
		}
	}
}
