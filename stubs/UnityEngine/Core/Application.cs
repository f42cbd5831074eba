// Part of the stand-in for the Unity engine: Application, with its paths and version from settings
// (UNITY_DATA_PATH, UNITY_PERSISTENT_DATA_PATH, UNITY_APP_VERSION); Quit ends the player.
using System;
using System.IO;

namespace UnityEngine {
	public enum RuntimePlatform { LinuxPlayer }

	public static class Application {
		static string Setting(string name, string fallback) {
			string v = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(v) ? fallback : v;
		}
		// A player's data folder is always there.
		public static string dataPath {
			get {
				string p = Setting("UNITY_DATA_PATH", Path.Combine(Environment.CurrentDirectory, "Data")).Replace('\\', '/');
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static string persistentDataPath {
			get {
				string p = Setting("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MechWarrior 3")).Replace('\\', '/');
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static string version => Setting("UNITY_APP_VERSION", "1.0");
		public static bool isFocused => true;
		public static bool isBatchMode => false;
		public static int targetFrameRate { get; set; }
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static void Quit() => EngineLoop.quitRequested = true;
	}
}

namespace UnityEngine {
	public static class SystemInfo {
		// A stable id of this machine (UNITY_DEVICE_ID overrides it, so two players on one machine can differ).
		public static string deviceUniqueIdentifier {
			get {
				string id = System.Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
				if (string.IsNullOrEmpty(id)) id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : System.Environment.MachineName;
				using var sha = System.Security.Cryptography.SHA1.Create();
				return System.BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(id))).Replace("-", "").ToLowerInvariant();
			}
		}
	}
}
