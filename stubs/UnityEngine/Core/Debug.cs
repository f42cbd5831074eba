// Part of the stand-in for the Unity engine: Debug writes to standard output; drawing calls draw nothing.
using System;

namespace UnityEngine {
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug {
		public static bool isDebugBuild => true;
		public static ILogger unityLogger { get; } = new Logger();
		static void Write(string kind, object message) {
			string text = kind + (message == null ? "Null" : message.ToString());
			lock (Console.Out) Console.Out.WriteLine(text);
			Application.RaiseLog(message?.ToString() ?? "Null", "", kind == "" ? LogType.Log : kind.StartsWith("Warning") ? LogType.Warning : kind.StartsWith("Exception") ? LogType.Exception : LogType.Error);
		}
		public static void Log(object message) => Write("", message);
		public static void Log(object message, Object context) => Write("", message);
		public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
		public static void LogWarning(object message) => Write("Warning: ", message);
		public static void LogWarning(object message, Object context) => Write("Warning: ", message);
		public static void LogWarningFormat(string format, params object[] args) => Write("Warning: ", string.Format(format, args));
		public static void LogError(object message) => Write("Error: ", message);
		public static void LogError(object message, Object context) => Write("Error: ", message);
		public static void LogErrorFormat(string format, params object[] args) => Write("Error: ", string.Format(format, args));
		public static void LogException(Exception exception) => Write("Exception: ", exception);
		public static void LogException(Exception exception, Object context) => Write("Exception: ", exception);
		public static void Assert(bool condition) { if (!condition) Write("Assertion failed", ""); }
		public static void Assert(bool condition, object message) { if (!condition) Write("Assertion failed: ", message); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
		public static void Break() { }
		public static void ClearDeveloperConsole() { }
	}
	public interface ILogger { bool logEnabled { get; set; } }
	class Logger : ILogger { public bool logEnabled { get; set; } = true; }
}

namespace UnityEngine.Assertions {
	public static class Assert {
		public static void IsTrue(bool condition, string message = null) { if (!condition) Debug.LogError("Assertion failed: " + message); }
	}
}
