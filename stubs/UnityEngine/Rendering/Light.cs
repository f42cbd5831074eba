// Part of the stand-in for the Unity engine: lights, flares, quality levels and resolutions hold their values; GL draws nothing.
namespace UnityEngine {
	public enum LightType { Spot, Directional, Point }
	public enum LightShadows { None, Hard }

	public sealed class Light : Behaviour {
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
		public LightShadows shadows { get; set; } = LightShadows.None;
		public float shadowNearPlane { get; set; } = 0.2f;
		public Rendering.LightShadowResolution shadowResolution { get; set; } = Rendering.LightShadowResolution.FromQualitySettings;
		public Flare flare { get; set; }
	}

	public sealed class Flare : Object { }

	// Two levels, as the game reads them (level 1 is full graphics); the level chosen is kept in PlayerPrefs for the next start.
	public static class QualitySettings {
		const string key = "qualityLevel";
		public static string[] names => new[] { "Fast", "Fancy" };
		public static int GetQualityLevel() => Mathf.Clamp(PlayerPrefs.GetInt(key, names.Length - 1), 0, names.Length - 1);
		public static void SetQualityLevel(int index) => PlayerPrefs.SetInt(key, Mathf.Clamp(index, 0, names.Length - 1));
	}

	public struct Resolution {
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	public static class GL {
		/// <summary>
		/// Clears nothing, while Unity's GL.Clear clears the active render target.
		/// </summary>
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
	}
}
