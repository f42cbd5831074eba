// Part of the stand-in for the Unity engine: PlayerPrefs, kept in persistentDataPath/PlayerPrefs.json.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
	public static class PlayerPrefs {
		static Dictionary<string, JsonElement> prefs;
		static string file => Application.persistentDataPath + "/PlayerPrefs.json";
		static Dictionary<string, JsonElement> Prefs => prefs ??= File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) : new Dictionary<string, JsonElement>();
		/// <summary>
		/// Each set writes the file at once; Unity writes its prefs on Save or when the application
		/// quits.
		/// </summary>
		static void Set(string key, object value) { Prefs[key] = JsonSerializer.SerializeToElement(value); Save(); }
		public static void SetInt(string key, int value) => Set(key, value);
		public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? (int)e.GetDouble() : defaultValue;
		public static void Save() => File.WriteAllText(file, JsonSerializer.Serialize(Prefs));
	}
}
