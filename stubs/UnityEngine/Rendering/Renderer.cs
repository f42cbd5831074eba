// Part of the stand-in for the Unity engine: renderers hold their materials and settings; bounds come from the mesh and transform.
using System.Collections.Generic;

namespace UnityEngine.Rendering {
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
	public enum LightShadowResolution { FromQualitySettings = -1, Low = 0, Medium = 1, High = 2, VeryHigh = 3 }
	public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }
}

namespace UnityEngine {
	public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3, Static = 4 }
	public enum LineAlignment { View = 0, Local = 1, TransformZ = 1 }

	public class Renderer : Component {
		Material[] _materials = new Material[0];
		bool[] instanced = new bool[0];
		public bool enabled { get; set; } = true;
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; } = Rendering.ReflectionProbeUsage.BlendProbes;
		public bool isVisible => enabled && gameObject.activeInHierarchy;

		public Material sharedMaterial { get => _materials.Length > 0 ? _materials[0] : null; set { if (_materials.Length == 0) sharedMaterials = new[] { value }; else { _materials[0] = value; instanced[0] = false; } } }
		public Material[] sharedMaterials { get => (Material[])_materials.Clone(); set { _materials = value == null ? new Material[0] : (Material[])value.Clone(); instanced = new bool[_materials.Length]; } }
		// As in Unity, reading material(s) gives this renderer its own copies of the shared materials.
		public Material material {
			get { if (_materials.Length == 0) return null; Instance(0); return _materials[0]; }
			set => sharedMaterial = value;
		}
		public Material[] materials {
			get { for (int i = 0; i < _materials.Length; i++) Instance(i); return (Material[])_materials.Clone(); }
			set => sharedMaterials = value;
		}
		void Instance(int i) {
			if (instanced.Length != _materials.Length) System.Array.Resize(ref instanced, _materials.Length);
			if (instanced[i] || _materials[i] == null) return;
			string n = _materials[i].name;
			_materials[i] = (Material)Instantiate(_materials[i]);
			_materials[i].name = n + " (Instance)";
			instanced[i] = true;
		}

		internal virtual Bounds LocalBounds() => new Bounds(Vector3.zero, Vector3.zero);
		public Bounds localBounds { get => LocalBounds(); set { } }
		public Bounds bounds => Physics.WorldBounds(LocalBounds(), transform.localToWorldMatrix);
	}

	public class MeshRenderer : Renderer {
		internal override Bounds LocalBounds() {
			MeshFilter f = GetComponent<MeshFilter>();
			return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : base.LocalBounds();
		}
	}

	public class SkinnedMeshRenderer : Renderer {
		Bounds _localBounds;
		bool boundsSet;
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }
		public bool updateWhenOffscreen { get; set; }
		public new Bounds localBounds { get => LocalBounds(); set { _localBounds = value; boundsSet = true; } }
		internal override Bounds LocalBounds() => boundsSet ? _localBounds : sharedMesh != null ? sharedMesh.bounds : base.LocalBounds();
		public void BakeMesh(Mesh mesh) { if (sharedMesh != null) { mesh.vertices = sharedMesh.vertices; mesh.triangles = sharedMesh.triangles; mesh.uv = sharedMesh.uv; mesh.normals = sharedMesh.normals; } }
	}

	public class LineRenderer : Renderer {
		Vector3[] points = new Vector3[0];
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public float widthMultiplier { get => startWidth; set { endWidth = endWidth * (startWidth == 0 ? 1 : value / startWidth); startWidth = value; } }
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public Gradient colorGradient { get; set; } = new Gradient();
		public bool useWorldSpace { get; set; } = true;
		public bool loop { get; set; }
		public LineTextureMode textureMode { get; set; }
		public LineAlignment alignment { get; set; }
		public int positionCount { get => points.Length; set => System.Array.Resize(ref points, value); }
		public void SetPosition(int index, Vector3 position) => points[index] = position;
		public Vector3 GetPosition(int index) => points[index];
		public void SetPositions(Vector3[] positions) { points = (Vector3[])positions.Clone(); }
		public int GetPositions(Vector3[] positions) { System.Array.Copy(points, positions, System.Math.Min(points.Length, positions.Length)); return points.Length; }
		internal override Bounds LocalBounds() {
			if (points.Length == 0) return base.LocalBounds();
			var b = new Bounds(points[0], Vector3.zero);
			foreach (Vector3 p in points) b.Encapsulate(useWorldSpace ? transform.InverseTransformPoint(p) : p);
			return b;
		}
	}

	public class TrailRenderer : Renderer {
		public float time { get; set; } = 5f;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public Gradient colorGradient { get; set; } = new Gradient();
		public float minVertexDistance { get; set; } = 0.1f;
		public bool autodestruct { get; set; }
		public bool emitting { get; set; } = true;
		public LineTextureMode textureMode { get; set; }
		public LineAlignment alignment { get; set; }
		public int positionCount => 0;
		public void Clear() { }
	}
}
