// Part of the stand-in for the Unity engine: lights, flares, sky and render/quality settings hold their values and draw nothing.
namespace UnityEngine {
	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
	public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }
	public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

	public sealed class Light : Behaviour {
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
		public float bounceIntensity { get; set; } = 1f;
		public LightShadows shadows { get; set; } = LightShadows.None;
		public float shadowStrength { get; set; } = 1f;
		public float shadowBias { get; set; } = 0.05f;
		public float shadowNormalBias { get; set; } = 0.4f;
		public float shadowNearPlane { get; set; } = 0.2f;
		public Rendering.LightShadowResolution shadowResolution { get; set; } = Rendering.LightShadowResolution.FromQualitySettings;
		public LightRenderMode renderMode { get; set; }
		public int cullingMask { get; set; } = -1;
		public Flare flare { get; set; }
		public Texture cookie { get; set; }
	}

	public sealed class Flare : Object { }

	public sealed class LensFlare : Behaviour {
		public Flare flare { get; set; }
		public float brightness { get; set; } = 1f;
		public float fadeSpeed { get; set; } = 3f;
		public Color color { get; set; } = Color.white;
	}

	public sealed class Skybox : Behaviour {
		public Material material { get; set; }
	}

	public static class RenderSettings {
		public static bool fog { get; set; }
		public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static float fogDensity { get; set; } = 0.01f;
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static float ambientIntensity { get; set; } = 1f;
		public static Material skybox { get; set; }
		public static Light sun { get; set; }
	}

	// Two levels, as the game reads them (level 1 is full graphics); the level is kept in PlayerPrefs as Unity does.
	public static class QualitySettings {
		const string key = "UnityGraphicsQuality";
		public static string[] names => new[] { "Fast", "Fancy" };
		public static int GetQualityLevel() => Mathf.Clamp(PlayerPrefs.GetInt(key, names.Length - 1), 0, names.Length - 1);
		public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) => PlayerPrefs.SetInt(key, Mathf.Clamp(index, 0, names.Length - 1));
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
		public static float shadowDistance { get; set; } = 150f;
		public static float lodBias { get; set; } = 1f;
		public static int pixelLightCount { get; set; } = 4;
		public static int masterTextureLimit { get; set; }
	}

	public struct Resolution {
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	public static class GL {
		public const int TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7, LINES = 1, LINE_STRIP = 2;
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadOrtho() { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void Vertex3(float x, float y, float z) { }
		public static void Vertex(Vector3 v) { }
	}
}
