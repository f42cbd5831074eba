// Part of the stand-in for the Unity engine: GL draws nothing.
namespace UnityEngine {
	public static class GL {
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
	}
}
