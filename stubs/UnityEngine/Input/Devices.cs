// Part of the stand-in for the Unity engine: the input devices (Keyboard, Mouse/Pointer) and the Key enum.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem {
	// The keys that the game's input actions, its scripts and the player's commands name. A key's control is its name with a
	// lower-case first letter ("<Keyboard>/leftShift"), a digit's is the digit ("<Keyboard>/1").
	public enum Key {
		/// <summary>
		/// Members and their numeric values differ from Unity's Key, which starts with None as 0
		/// and holds many more keys, so casting between Key and int does not match Unity.
		/// </summary>
		A, C, D, E, F, G, H, I, M, N, O, P, R, S, T, V, W, X, Z,
		Digit0, Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9,
		Space, Enter, Tab, Backspace, Escape, Backquote, Quote, Comma, Period, Backslash, RightBracket, Minus, Equals,
		LeftShift, LeftCtrl, RightAlt, UpArrow, DownArrow, LeftArrow, RightArrow,
		F1, F2, F3, F4, F5, F6, F9, F12
	}

	public class InputDevice : InputControl {
		readonly Dictionary<string, InputControl> controls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);
		internal InputDevice(string layout) { name = displayName = layout; device = this; }
		internal InputControl Control(string subPath) => controls.TryGetValue(subPath, out InputControl c) ? c : null;
		internal T Add<T>(T c, string subPath, string display) where T : InputControl {
			c.device = this; c.subPath = subPath; c.name = subPath.Substring(subPath.LastIndexOf('/') + 1); c.displayName = display;
			controls[subPath] = c;
			if (c is Vector2Control v) { Add(v.x, subPath + "/x", display + " X"); Add(v.y, subPath + "/y", display + " Y"); }
			return c;
		}
	}

	public class Keyboard : InputDevice {
		// What the options menu shows for a punctuation key: the character on it.
		static readonly Dictionary<Key, string> signs = new Dictionary<Key, string> {
			{ Key.Backquote, "`" }, { Key.Quote, "'" }, { Key.Comma, "," }, { Key.Period, "." }, { Key.Backslash, "\\" },
			{ Key.RightBracket, "]" }, { Key.Minus, "-" }, { Key.Equals, "=" } };
		readonly KeyControl[] keys = new KeyControl[Enum.GetValues(typeof(Key)).Length];
		public static Keyboard current => InputHost.keyboard;
		public AnyKeyControl anyKey { get; }
		public KeyControl this[Key key] => keys[(int)key];

		internal Keyboard() : base("Keyboard") {
			foreach (Key k in Enum.GetValues(typeof(Key))) {
				string n = k.ToString(), display;
				if (n.StartsWith("Digit")) n = display = n.Substring(5);
				else if (!signs.TryGetValue(k, out display)) display = Words(n);
				keys[(int)k] = Add(new KeyControl(), char.ToLowerInvariant(n[0]) + n.Substring(1), display);
			}
			anyKey = Add(new AnyKeyControl(), "anyKey", "Any Key");
		}
		static string Words(string n) {
			var sb = new StringBuilder();
			for (int i = 0; i < n.Length; i++) {
				if (i > 0 && char.IsLower(n[i - 1]) && (char.IsUpper(n[i]) || char.IsDigit(n[i]))) sb.Append(' ');
				sb.Append(n[i]);
			}
			return sb.ToString();
		}
		internal void Refresh() {
			bool any = false;
			foreach (KeyControl k in keys) if (k != null && k.isPressed) { any = true; break; }
			anyKey.Set(any);
		}
	}

	public class Pointer : InputDevice {
		public static Pointer current => InputHost.mouse;
		public Vector2Control position { get; }
		public DeltaControl delta { get; }
		internal Pointer(string layout) : base(layout) {
			position = Add(new Vector2Control(), "position", "Position");
			delta = Add(new DeltaControl(), "delta", "Delta");
		}
	}

	public class Mouse : Pointer {
		public static new Mouse current => InputHost.mouse;
		public DeltaControl scroll { get; }
		public ButtonControl leftButton { get; }
		public ButtonControl rightButton { get; }
		public ButtonControl middleButton { get; }
		internal Mouse() : base("Mouse") {
			scroll = Add(new DeltaControl(), "scroll", "Scroll");
			leftButton = Add(new ButtonControl(), "leftButton", "LMB");
			rightButton = Add(new ButtonControl(), "rightButton", "RMB");
			middleButton = Add(new ButtonControl(), "middleButton", "MMB");
		}
		/// <summary>
		/// This only sets the position control's value; Unity's call also moves the system cursor.
		/// </summary>
		public void WarpCursorPosition(Vector2 position) => this.position.Set(position);
	}
}
