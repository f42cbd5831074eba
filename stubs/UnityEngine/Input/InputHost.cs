// Part of the stand-in for the Unity engine: the input system's host side, where the player feeds the keyboard and mouse.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem {
	// Calls made between frames take effect at the start of the next frame (EngineLoop.beforeFrame), as a device event would.
	public static class InputHost {
		internal static readonly Keyboard keyboard = new Keyboard();
		internal static readonly Mouse mouse = new Mouse();
		internal static readonly List<InputAction> enabledActions = new List<InputAction>();
		internal static readonly List<InputActionRebindingExtensions.RebindingOperation> rebinds = new List<InputActionRebindingExtensions.RebindingOperation>();
		internal static event Action<InputAction> bindingsChanged;
		static readonly List<Action> queue = new List<Action>();
		static readonly List<ButtonControl> releaseNext = new List<ButtonControl>();
		static bool installed;

		public static int frame { get; private set; }

		static InputHost() { Install(); }
		public static void Install() {
			if (installed) return;
			installed = true;
			EngineLoop.beforeFrame += Update;
		}

		public static void Press(string name) { ButtonControl b = Find(name); queue.Add(() => { if (Down(b)) releaseNext.Add(b); }); }
		public static void Hold(string name) { ButtonControl b = Find(name); queue.Add(() => Down(b)); }
		public static void Release(string name) { ButtonControl b = Find(name); queue.Add(() => b.Set(false)); }
		public static void MoveMouse(float x, float y) => queue.Add(() => {
			Vector2 p = mouse.position.ReadValue(), d = mouse.delta.ReadValue();
			mouse.delta.Set(new Vector2(d.x + x - p.x, d.y + y - p.y));
			mouse.position.Set(new Vector2(x, y));
		});

		// Key names ("Escape", "Space", "A", "Digit1" or "1", "F1"...; see Key), mouse buttons ("leftButton", "mouse0"...) or a control path ("<Keyboard>/space").
		public static ButtonControl Find(string name) {
			string n = (name ?? "").Trim();
			switch (n.ToLowerInvariant()) {
				case "leftbutton": case "mouse0": return mouse.leftButton;
				case "rightbutton": case "mouse1": return mouse.rightButton;
				case "middlebutton": case "mouse2": return mouse.middleButton;
			}
			if (n.Length == 1 && char.IsDigit(n[0])) n = "Digit" + n;
			if (n.Length > 0 && char.IsLetter(n[0]) && Enum.TryParse(n, true, out Key k) && Enum.IsDefined(typeof(Key), k)) return keyboard[k];
			if (Resolve(n) is ButtonControl c) return c;
			throw new ArgumentException("No key or mouse button named '" + name + "'");
		}

		static bool Down(ButtonControl b) {
			foreach (var r in rebinds.ToArray()) if (r.Offer(b)) return false;
			b.Set(true);
			return true;
		}

		static void Update() {
			frame++;
			mouse.delta.Set(new Vector2(0f, 0f));
			mouse.scroll.Set(new Vector2(0f, 0f));
			foreach (ButtonControl b in releaseNext) b.Set(false);
			releaseNext.Clear();
			Action[] now = queue.ToArray();
			queue.Clear();
			foreach (Action a in now) a();
			keyboard.Refresh();
			foreach (InputAction a in enabledActions.ToArray()) if (a.enabled) a.Update();
		}

		internal static void BindingsChanged(InputAction action) => bindingsChanged?.Invoke(action);

		// "<Keyboard>/space", "<Mouse>/delta/x", "/Mouse/leftButton"; devices the stand-in lacks (Gamepad, Joystick...) resolve to nothing.
		internal static InputControl Resolve(string path) {
			if (string.IsNullOrEmpty(path)) return null;
			string layout, rest;
			if (path[0] == '<') {
				int e = path.IndexOf('>');
				if (e < 0) return null;
				layout = path.Substring(1, e - 1);
				rest = path.Substring(e + 1).TrimStart('/');
			} else if (path[0] == '/') {
				int s = path.IndexOf('/', 1);
				if (s < 0) return null;
				layout = path.Substring(1, s - 1);
				rest = path.Substring(s + 1);
			} else return null;
			InputDevice d = layout.Equals("Keyboard", StringComparison.OrdinalIgnoreCase) ? keyboard
				: layout.Equals("Mouse", StringComparison.OrdinalIgnoreCase) || layout.Equals("Pointer", StringComparison.OrdinalIgnoreCase) ? (InputDevice)mouse : null;
			return d?.Control(rest);
		}
	}
}
