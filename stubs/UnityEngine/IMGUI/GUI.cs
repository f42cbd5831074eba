// Part of the stand-in for the Unity engine: IMGUI draws nothing; it records its labels, buttons, fields and toggles
// as the screen, and a button answers true in the pass after the player clicked its label.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine {
	public class GUIStyleState { public Color textColor = Color.black; public Texture2D background; }
	public class GUIStyle {
		public GUIStyleState normal = new GUIStyleState();
		public string name = "";
		public GUIStyle() { }
		public static implicit operator GUIStyle(string str) => GUI.skin.customStyles.FirstOrDefault(s => s.name == str) ?? new GUIStyle { name = str };
	}
	public class GUISkin : ScriptableObject {
		public GUIStyle box = new GUIStyle { name = "box" };
		public GUIStyle[] customStyles = { new GUIStyle(), new GUIStyle(), new GUIStyle(), new GUIStyle() };
		public Font font;
	}
	public sealed class GUILayoutOption { internal GUILayoutOption() { } }

	public static class GUI {
		static GUISkin _skin;
		public static GUISkin skin { get => _skin ??= new GUISkin(); set => _skin = value; }
		public static Color backgroundColor = Color.white;
		public static bool enabled = true;

		// The screen as the last frame's OnGUI passes recorded it, one line a layout row.
		static readonly List<string> lines = new List<string>();
		static List<string> screen = new List<string>();
		static readonly Stack<bool> groups = new Stack<bool>();
		static StringBuilder row = new StringBuilder();
		static string lastLabel;
		/// <summary>The label of the button or toggle the player clicked, until a pass answers it.</summary>
		public static string pendingClick;
		/// <summary>Text the player typed into the IMGUI field that follows a label.</summary>
		public static string pendingTypeLabel, pendingTypeText;
		public static IReadOnlyList<string> Screen => screen;

		internal static void BeginFrame() { lines.Clear(); row.Clear(); groups.Clear(); }
		internal static void BeginScript() { Flush(); groups.Clear(); lastLabel = null; }
		internal static void EndFrame() { Flush(); screen = new List<string>(lines); }
		static void Flush() { if (row.Length > 0) lines.Add(row.ToString()); row.Clear(); }
		// A horizontal group lays its items on one line; a vertical group, one line each.
		internal static void BeginGroup(bool horizontal) { Flush(); groups.Push(horizontal); }
		internal static void EndGroup() { Flush(); if (groups.Count > 0) groups.Pop(); }
		static void Record(string text) {
			if (string.IsNullOrEmpty(text)) return;
			if (groups.Count > 0 && groups.Peek()) { if (row.Length > 0) row.Append("  "); row.Append(text); }
			else { Flush(); lines.Add(text); }
		}
		internal static void RecordLabel(string text) { Record(text); lastLabel = text; }
		internal static bool RecordButton(string text) {
			Record("[" + text + "]");
			if (pendingClick == null || pendingClick != text || !enabled) return false;
			pendingClick = null;
			return true;
		}
		internal static bool RecordToggle(bool value, string text) {
			if (pendingClick != null && pendingClick == text && enabled && text != "") { pendingClick = null; value = !value; }
			Record((value ? "[x] " : "[ ] ") + text);
			return value;
		}
		internal static string RecordField(string text, bool hidden) {
			if (pendingTypeLabel != null && pendingTypeLabel == lastLabel) { text = pendingTypeText; pendingTypeLabel = null; }
			Record("{" + (hidden ? new string('*', (text ?? "").Length) : text) + "}");
			lastLabel = null;
			return text;
		}
	}

	public static class GUILayout {
		/// <summary>
		/// Width, MinWidth and MaxWidth return an option that carries no value, so the sizes they
		/// set in Unity have no effect here.
		/// </summary>
		public static GUILayoutOption Width(float width) => new GUILayoutOption();
		public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption();
		public static GUILayoutOption MaxWidth(float maxWidth) => new GUILayoutOption();

		public static void Label(string text, params GUILayoutOption[] options) => GUI.RecordLabel(text);
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.RecordLabel(text);
		public static bool Button(string text, params GUILayoutOption[] options) => GUI.RecordButton(text);
		public static string TextField(string text, params GUILayoutOption[] options) => GUI.RecordField(text, false);
		/// <summary>
		/// maxLength is ignored here, while Unity's field keeps the text to at most that many
		/// characters.
		/// </summary>
		public static string TextField(string text, int maxLength, params GUILayoutOption[] options) => GUI.RecordField(text, false);
		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.RecordField(text, false);
		public static string TextArea(string text, params GUILayoutOption[] options) => GUI.RecordField(text, false);
		/// <summary>
		/// maskChar is ignored here: the recorded field always masks with '*', while Unity draws
		/// each hidden character as maskChar.
		/// </summary>
		public static string PasswordField(string password, char maskChar, params GUILayoutOption[] options) => GUI.RecordField(password, true);
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => GUI.RecordToggle(value, text);
		/// <summary>
		/// Space and FlexibleSpace add nothing here, unlike Unity, which inserts empty room into
		/// the current layout group.
		/// </summary>
		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) => GUI.BeginGroup(true);
		public static void EndHorizontal() => GUI.EndGroup();
		public static void BeginVertical(params GUILayoutOption[] options) => GUI.BeginGroup(false);
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) => GUI.BeginGroup(false);
		public static void EndVertical() => GUI.EndGroup();
		public static void BeginArea(Rect screenRect) => GUI.BeginGroup(false);
		public static void EndArea() => GUI.EndGroup();
		/// <summary>
		/// The scroll position comes back unchanged because nothing scrolls here; in Unity this
		/// returns the position after the player's scrolling.
		/// </summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { GUI.BeginGroup(false); return scrollPosition; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) { GUI.BeginGroup(false); return scrollPosition; }
		public static void EndScrollView() => GUI.EndGroup();
	}
}
