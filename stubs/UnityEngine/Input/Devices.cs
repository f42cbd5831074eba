// Part of the stand-in for the Unity engine: the input devices (Keyboard, Mouse/Pointer) and the Key enum.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem {
	public enum Key {
		None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
		LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
		LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
		NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
		Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, OEM1, OEM2, OEM3, OEM4, OEM5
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
		const string punctuation = "`';,./\\[]-=";
		readonly KeyControl[] keys = new KeyControl[(int)Key.OEM5 + 1];
		public static Keyboard current => InputHost.keyboard;
		public AnyKeyControl anyKey { get; }
		public ButtonControl shiftKey { get; }
		public ButtonControl ctrlKey { get; }
		public ButtonControl altKey { get; }
		public KeyControl this[Key key] => key > Key.None && (int)key < keys.Length ? keys[(int)key] : throw new ArgumentOutOfRangeException(nameof(key));

		internal Keyboard() : base("Keyboard") {
			foreach (Key k in Enum.GetValues(typeof(Key))) {
				if (k == Key.None) continue;
				string n = k.ToString(), display;
				if (n.StartsWith("Digit")) n = display = n.Substring(5);
				else if (k >= Key.Backquote && k <= Key.Equals) display = punctuation[k - Key.Backquote].ToString();
				else display = Words(n);
				keys[(int)k] = Add(new KeyControl(), n.Length > 1 && char.IsUpper(n[1]) ? n : char.ToLowerInvariant(n[0]) + n.Substring(1), display);
			}
			anyKey = Add(new AnyKeyControl(), "anyKey", "Any Key");
			shiftKey = Add(new ButtonControl(), "shift", "Shift");
			ctrlKey = Add(new ButtonControl(), "ctrl", "Control");
			altKey = Add(new ButtonControl(), "alt", "Alt");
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
			shiftKey.Set(this[Key.LeftShift].isPressed || this[Key.RightShift].isPressed);
			ctrlKey.Set(this[Key.LeftCtrl].isPressed || this[Key.RightCtrl].isPressed);
			altKey.Set(this[Key.LeftAlt].isPressed || this[Key.RightAlt].isPressed);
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
		public void WarpCursorPosition(Vector2 position) => this.position.Set(position);
	}
}
