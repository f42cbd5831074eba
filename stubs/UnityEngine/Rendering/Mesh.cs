// Part of the stand-in for the Unity engine: Mesh holds its geometry (bounds computed for real), MeshFilter, primitives.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public enum PrimitiveType { Sphere, Cube }
	namespace Rendering { public enum IndexFormat { UInt16, UInt32 } }

	public sealed class Mesh : Object {
		Vector3[] _vertices = new Vector3[0];
		Vector2[] _uv = new Vector2[0];
		List<int[]> subMeshes = new List<int[]> { new int[0] };
		public Bounds bounds { get; set; }
		public Rendering.IndexFormat indexFormat { get; set; }
		public Mesh() { name = ""; }

		static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
		public Vector3[] vertices { get => Copy(_vertices); set { _vertices = Copy(value); RecalculateBounds(); } }
		public Vector2[] uv { get => Copy(_uv); set => _uv = Copy(value); }
		public int[] triangles {
			get => subMeshes.SelectMany(s => s).ToArray();
			// Unlike Unity, which recalculates the bounds when triangles are assigned, this stub
			// leaves the bounds as the vertices last set them; RecalculateBounds or SetTriangles
			// updates them.
			set { subMeshes = new List<int[]> { Copy(value) }; }
		}
		public int subMeshCount {
			get => subMeshes.Count;
			set { while (subMeshes.Count < value) subMeshes.Add(new int[0]); if (value >= 0 && subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value); }
		}
		public int[] GetTriangles(int submesh) => Copy(subMeshes[submesh]);
		public void SetTriangles(List<int> triangles, int submesh) {
			// An index past the end grows subMeshCount in this stub, while Unity logs an error and
			// sets nothing, so code that relies on the growth would fail there.
			if (submesh >= subMeshes.Count) subMeshCount = submesh + 1;
			subMeshes[submesh] = triangles.ToArray();
			RecalculateBounds();
		}
		public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
		// The scripts set the first channel only.
		public void SetUVs(int channel, List<Vector2> uvs) => uv = uvs.ToArray();

		public void RecalculateBounds() {
			if (_vertices.Length == 0) { bounds = default; return; }
			Vector3 lo = _vertices[0], hi = _vertices[0];
			foreach (Vector3 v in _vertices) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
			var b = new Bounds(); b.SetMinMax(lo, hi); bounds = b;
		}
		// Nothing reads a mesh's normals.
		public void RecalculateNormals() { }
		internal override Object ShallowCopy() {
			var m = (Mesh)base.ShallowCopy();
			m.subMeshes = subMeshes.Select(s => (int[])s.Clone()).ToList();
			return m;
		}
		internal Vector3[] verticesInternal => _vertices;
		internal IEnumerable<int[]> subMeshesInternal => subMeshes;

		// Built-in primitive meshes (GameObject.CreatePrimitive), in Unity's sizes.
		static readonly Dictionary<PrimitiveType, Mesh> primitives = new Dictionary<PrimitiveType, Mesh>();
		internal static Mesh Primitive(PrimitiveType type) {
			if (primitives.TryGetValue(type, out Mesh cached) && cached) return cached;
			var verts = new List<Vector3>(); var uvs = new List<Vector2>(); var tris = new List<int>();
			void Quad(Vector3 o, Vector3 u, Vector3 v) {
				int i = verts.Count;
				verts.Add(o); verts.Add(o + u); verts.Add(o + u + v); verts.Add(o + v);
				uvs.Add(new Vector2(0, 0)); uvs.Add(new Vector2(1, 0)); uvs.Add(new Vector2(1, 1)); uvs.Add(new Vector2(0, 1));
				tris.AddRange(new[] { i, i + 2, i + 1, i, i + 3, i + 2 });
			}
			void Lathe(Func<float, float> radius, Func<float, float> height, int rings, int segments) {
				for (int r = 0; r <= rings; r++)
					for (int s = 0; s <= segments; s++) {
						float t = (float)r / rings, a = 2f * Mathf.PI * s / segments;
						verts.Add(new Vector3(Mathf.Cos(a) * radius(t), height(t), Mathf.Sin(a) * radius(t)));
						uvs.Add(new Vector2((float)s / segments, t));
					}
				for (int r = 0; r < rings; r++)
					for (int s = 0; s < segments; s++) {
						int i = r * (segments + 1) + s, j = i + segments + 1;
						tris.AddRange(new[] { i, j, i + 1, i + 1, j, j + 1 });
					}
			}
			switch (type) {
				case PrimitiveType.Cube:
					Vector3 h = Vector3.one * 0.5f;
					Quad(new Vector3(-h.x, -h.y, -h.z), Vector3.right, Vector3.up); Quad(new Vector3(h.x, -h.y, h.z), Vector3.left, Vector3.up);
					Quad(new Vector3(h.x, -h.y, -h.z), Vector3.forward, Vector3.up); Quad(new Vector3(-h.x, -h.y, h.z), Vector3.back, Vector3.up);
					Quad(new Vector3(-h.x, h.y, -h.z), Vector3.right, Vector3.forward); Quad(new Vector3(-h.x, -h.y, h.z), Vector3.right, Vector3.back);
					break;
				case PrimitiveType.Sphere: Lathe(t => 0.5f * Mathf.Sin(t * Mathf.PI), t => -0.5f * Mathf.Cos(t * Mathf.PI), 12, 24); break;
			}
			var mesh = new Mesh { name = type.ToString(), vertices = verts.ToArray(), uv = uvs.ToArray(), triangles = tris.ToArray() };
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			return primitives[type] = mesh;
		}
		// What GameObject.CreatePrimitive makes: the mesh, a MeshRenderer with the default material, and the collider its callers
		// remove (a BoxCollider on a cube, a SphereCollider on a sphere).
		internal static GameObject CreatePrimitive(PrimitiveType type) {
			var go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>().sharedMesh = Primitive(type);
			go.AddComponent<MeshRenderer>().sharedMaterial = Material.defaultMaterial;
			switch (type) {
				case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
				case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
			}
			return go;
		}
	}

	public sealed class MeshFilter : Component {
		Mesh _mesh;
		bool instanced;
		public Mesh sharedMesh { get => _mesh; set { _mesh = value; instanced = false; } }
		// As in Unity, reading mesh gives this filter its own copy of the shared mesh.
		public Mesh mesh {
			get {
				if (_mesh != null && !instanced) { string n = _mesh.name; _mesh = (Mesh)Instantiate(_mesh); _mesh.name = n + " Instance"; instanced = true; }
				if (_mesh == null) { _mesh = new Mesh(); instanced = true; }
				return _mesh;
			}
			set { _mesh = value; instanced = value != null; }
		}
	}
}
