// Part of the stand-in for the Unity engine: shaders are named placeholders; materials hold their properties.
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class Shader : Object {
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		public int renderQueue { get; internal set; } = 2000;
		Shader() { }
		/// <summary>
		/// Any non-empty name gives a shader here. Unity returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) {
			if (string.IsNullOrEmpty(name)) return null;
			if (!shaders.TryGetValue(name, out Shader s) || !s) shaders[name] = s = new Shader { name = name, renderQueue = name.Contains("Transparent") || name.Contains("Particles") ? 3000 : 2000 };
			return s;
		}
		public static int PropertyToID(string name) {
			if (!ids.TryGetValue(name, out int id)) id = ids[name] = ids.Count + 1;
			return id;
		}
		// Nothing reads the global shader values back.
		public static void SetGlobalColor(string name, Color value) { }
		public static void SetGlobalFloat(string name, float value) { }
	}

	public class Material : Object {
		Dictionary<int, object> props = new Dictionary<int, object>();
		int _renderQueue = -1;
		public Shader shader { get; set; }
		static Material _default;
		internal static Material defaultMaterial => _default ? _default : _default = new Material(Shader.Find("Standard")) { name = "Default-Material" };
		Material() { name = ""; }
		public Material(Shader shader) { this.shader = shader; name = ""; }
		public int renderQueue { get => _renderQueue >= 0 ? _renderQueue : shader != null ? shader.renderQueue : 2000; set => _renderQueue = value; }
		internal override Object ShallowCopy() {
			var m = (Material)base.ShallowCopy();
			m.props = new Dictionary<int, object>(props);
			return m;
		}

		T Get<T>(int id, T fallback) => props.TryGetValue(id, out object v) && v is T t ? t : fallback;
		public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
		/// <summary>
		/// Any property counts as present once a shader is set. Unity checks the shader's declared
		/// properties.
		/// </summary>
		public bool HasProperty(int nameID) => props.ContainsKey(nameID) || shader != null;
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

		public void SetColor(string name, Color value) => props[Shader.PropertyToID(name)] = value;
		public void SetColor(int nameID, Color value) => props[nameID] = value;
		public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
		public Color GetColor(int nameID) => Get(nameID, Color.white);
		public void SetFloat(int nameID, float value) => props[nameID] = value;
		public float GetFloat(int nameID) => Get(nameID, 0f);
		public void SetVector(string name, Vector4 value) => props[Shader.PropertyToID(name)] = value;
		public void SetTexture(string name, Texture value) => props[Shader.PropertyToID(name)] = value;
		public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
		public Texture GetTexture(int nameID) => Get<Texture>(nameID, null);
		public void SetTextureScale(string name, Vector2 value) => props[Shader.PropertyToID(name + "_ST.scale")] = value;
	}
}
