// Part of the stand-in for the Unity engine: InputAction (bindings, composites, processors; read by polling) and InputBinding.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem {
	public enum InputActionType { Value, Button }

	public struct InputBinding {
		public string name { get; set; }
		public Guid id { get; set; }
		public string path { get; set; }
		public string overridePath { get; set; }
		public string processors { get; set; }
		public string action { get; set; }
		public bool isComposite { get; set; }
		public bool isPartOfComposite { get; set; }
		public string effectivePath => overridePath ?? path;
		public override string ToString() => (action != null ? action + ":" : "") + effectivePath;
	}

	public sealed class InputAction {
		/// <summary>
		/// The press point is fixed here, while Unity takes it from the input settings, where it is
		/// 0.5 by default but can be changed.
		/// </summary>
		const float pressPoint = 0.5f;
		internal InputBinding[] bindingArray = new InputBinding[0];
		internal readonly string processors;
		float fval, magnitude;
		Vector2 vval;
		bool isVec, pressed;
		InputControl active;
		int pressFrame = -1;

		internal InputAction(string name, InputActionType type, Guid id, string expectedControlType, string processors) {
			this.name = name; this.type = type; this.id = id; this.expectedControlType = expectedControlType; this.processors = processors;
		}

		public string name { get; }
		public InputActionType type { get; }
		public Guid id { get; }
		public string expectedControlType { get; }
		public InputActionMap actionMap { get; internal set; }
		public IReadOnlyList<InputBinding> bindings => Array.AsReadOnly(bindingArray);
		public bool enabled { get; private set; }

		public void Enable() {
			if (enabled) return;
			enabled = true;
			InputHost.enabledActions.Add(this);
		}
		public void Disable() {
			if (!enabled) return;
			enabled = false;
			InputHost.enabledActions.Remove(this);
			fval = magnitude = 0f; vval = default; isVec = pressed = false; active = null;
		}

		public TValue ReadValue<TValue>() where TValue : struct {
			if (!enabled || magnitude == 0f) return default;
			if (typeof(TValue) == typeof(Vector2) && isVec) return (TValue)(object)vval;
			if (typeof(TValue) == typeof(float) && !isVec) return (TValue)(object)fval;
			throw new InvalidOperationException(this + " holds a " + (isVec ? "Vector2" : "float") + ", not a " + typeof(TValue).Name);
		}
		public bool IsPressed() => enabled && pressed;
		public bool WasPressedThisFrame() => enabled && pressFrame == InputHost.frame;
		public override string ToString() => (actionMap != null ? actionMap.name + "/" : "") + name;

		internal void SetOverride(int bindingIndex, string path) {
			if (bindingIndex < 0 || bindingIndex >= bindingArray.Length) throw new ArgumentOutOfRangeException(nameof(bindingIndex));
			bindingArray[bindingIndex].overridePath = path;
			InputHost.BindingsChanged(this);
		}

		// Once a frame (InputHost) for enabled actions: the strongest binding wins; presses cross the press point.
		internal void Update() {
			bool wasPressed = pressed;
			Evaluate();
			pressed = magnitude >= pressPoint;
			if (pressed && !wasPressed) pressFrame = InputHost.frame;
		}

		void Evaluate() {
			fval = magnitude = 0f; vval = default; isVec = false; active = null;
			for (int i = 0; i < bindingArray.Length; i++) {
				InputBinding b = bindingArray[i];
				if (b.isPartOfComposite) continue;
				float f = 0f; Vector2 v = default; bool vec = false; InputControl c;
				if (b.isComposite) {
					int end = i + 1;
					while (end < bindingArray.Length && bindingArray[end].isPartOfComposite) end++;
					vec = Composite(b.path, i + 1, end, out f, out v, out c);
				} else {
					c = InputHost.Resolve(b.effectivePath);
					if (c is AxisControl a) f = a.ReadValue();
					else if (c is Vector2Control vc) { v = vc.ReadValue(); vec = true; }
					else continue;
				}
				Process(b.processors, ref f, ref v);
				float m = vec ? Mathf.Sqrt(v.x * v.x + v.y * v.y) : Mathf.Abs(f);
				if (active == null || m > magnitude) { fval = f; vval = v; isVec = vec; magnitude = m; active = c; }
			}
			if (active == null) return;
			Process(processors, ref fval, ref vval);
			magnitude = isVec ? Mathf.Sqrt(vval.x * vval.x + vval.y * vval.y) : Mathf.Abs(fval);
		}

		bool Composite(string path, int from, int to, out float f, out Vector2 v, out InputControl control) {
			f = 0f; v = default; control = null;
			var parts = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
			float best = -1f;
			for (int j = from; j < to; j++) {
				float x = InputHost.Resolve(bindingArray[j].effectivePath) is AxisControl a ? a.ReadValue() : 0f;
				Vector2 unused = default;
				Process(bindingArray[j].processors, ref x, ref unused);
				string part = bindingArray[j].name ?? "";
				parts[part] = parts.TryGetValue(part, out float old) ? Mathf.Max(old, x) : x;
				if (x > best && x > 0f) { best = x; control = InputHost.Resolve(bindingArray[j].effectivePath); }
			}
			float P(string n) => parts.TryGetValue(n, out float x) ? x : 0f;
			string kind = (path ?? "").Split('(')[0].Trim().ToLowerInvariant();
			switch (kind) {
				case "2dvector": case "dpad":
					v = new Vector2(P("right") - P("left"), P("up") - P("down"));
					float len = Mathf.Sqrt(v.x * v.x + v.y * v.y);
					string mode = Param(path, "mode");
					if ((mode == null || mode == "0") && len > 0f) v = new Vector2(v.x / len, v.y / len);
					return true;
				case "1daxis": case "axis":
					f = P("positive") - P("negative");
					return false;
				// A composite kind not named above, such as Unity's 3DVector, is read here as a
				// button that any modifier parts gate.
				default:
					bool mods = true;
					foreach (var kv in parts) if (kv.Key.StartsWith("modifier", StringComparison.OrdinalIgnoreCase) && kv.Value < pressPoint) mods = false;
					f = mods ? Mathf.Max(P("button"), P("binding")) : 0f;
					return false;
			}
		}

		static readonly Regex processorPattern = new Regex(@"(\w+)\s*(?:\(([^)]*)\))?");
		static string Param(string call, string name) {
			Match m = Regex.Match(call ?? "", @"[(,]\s*" + name + @"\s*=\s*([^,)]*)", RegexOptions.IgnoreCase);
			return m.Success ? m.Groups[1].Value.Trim() : null;
		}
		static float Num(string call, string name, float fallback) =>
			float.TryParse(Param(call, name), NumberStyles.Float, CultureInfo.InvariantCulture, out float x) ? x : fallback;
		static void Process(string list, ref float f, ref Vector2 v) {
			if (string.IsNullOrEmpty(list)) return;
			foreach (Match m in processorPattern.Matches(list)) {
				string call = m.Value;
				// Processors not named in this switch, such as Unity's axisDeadzone, stickDeadzone
				// or normalize, leave the value unchanged here.
				switch (m.Groups[1].Value.ToLowerInvariant()) {
					case "invert": f = -f; break;
					case "invertvector2":
						v = new Vector2(Param(call, "invertX") == "false" ? v.x : -v.x, Param(call, "invertY") == "false" ? v.y : -v.y); break;
					case "scale": f *= Num(call, "factor", 1f); break;
					case "scalevector2": v = new Vector2(v.x * Num(call, "x", 1f), v.y * Num(call, "y", 1f)); break;
					case "clamp": f = Mathf.Clamp(f, Num(call, "min", 0f), Num(call, "max", 0f)); break;
					case "normalizevector2": float l = Mathf.Sqrt(v.x * v.x + v.y * v.y); if (l > 0f) v = new Vector2(v.x / l, v.y / l); break;
				}
			}
		}
	}
}
