// Part of the stand-in for the Unity engine: renderers hold their materials and settings; bounds come from the mesh and transform.
using System.Collections.Generic;

namespace UnityEngine.Rendering {
	public enum ShadowCastingMode { Off, On, ShadowsOnly }
	public enum LightShadowResolution { FromQualitySettings }
}

namespace UnityEngine {
	public enum LineTextureMode { Stretch, Tile, Static }
	public enum LineAlignment { View, TransformZ }

	public class Renderer : Component {
		Material[] _materials = new Material[0];
		bool[] instanced = new bool[0];
		public bool enabled { get; set; } = true;
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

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
		/// <summary>
		/// The setter drops the value. In Unity, setting localBounds overrides the bounds taken
		/// from the mesh.
		/// </summary>
		public Bounds localBounds { get => LocalBounds(); set { } }
	}

	public class MeshRenderer : Renderer {
		internal override Bounds LocalBounds() {
			MeshFilter f = GetComponent<MeshFilter>();
			return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : base.LocalBounds();
		}
	}

	public class TrailRenderer : Renderer {
		public float time { get; set; } = 5f;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public Gradient colorGradient { get; set; } = new Gradient();
		public LineTextureMode textureMode { get; set; }
		public LineAlignment alignment { get; set; }
		/// <summary>
		/// This does nothing because the stub keeps no trail points. Unity's Clear removes all of
		/// them.
		/// </summary>
		public void Clear() { }
	}
}
