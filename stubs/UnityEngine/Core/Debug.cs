// Part of the stand-in for the Unity engine: Debug writes to standard output; drawing calls draw nothing.
using System;

namespace UnityEngine {
	public static class Debug {
		static void Write(string kind, object message) {
			string text = kind + (message == null ? "Null" : message.ToString());
			lock (Console.Out) Console.Out.WriteLine(text);
		}
		public static void Log(object message) => Write("", message);
		public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
		public static void LogWarning(object message) => Write("Warning: ", message);
		public static void LogError(object message) => Write("Error: ", message);
		public static void LogErrorFormat(string format, params object[] args) => Write("Error: ", string.Format(format, args));
		public static void LogException(Exception exception) => Write("Exception: ", exception);
		/// <summary>
		/// Draws nothing here; Unity draws the ray in the Scene view.
		/// </summary>
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
	}
}

namespace UnityEngine.Assertions {
	// The scripts name this namespace in a using and call nothing of it; one type makes it exist.
	public static class Assert { }
}
