// Part of the stand-in for the Unity engine: the input system's controls (buttons, keys, axes, 2D vectors) and InputState.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem {
	public abstract class InputControl {
		internal string subPath;
		public string name { get; internal set; }
		public string displayName { get; internal set; }
		public InputDevice device { get; internal set; }
		public string path => device == null || device == this ? "/" + name : "/" + device.name + "/" + subPath;
		internal string bindingPath => "<" + device.name + ">/" + subPath;
		public override string ToString() => GetType().Name + ":" + path;
	}

	public abstract class InputControl<TValue> : InputControl where TValue : struct {
		public abstract TValue ReadValue();
	}
}

namespace UnityEngine.InputSystem.Controls {
	public class AxisControl : InputControl<float> {
		internal float value;
		public override float ReadValue() => value;
		internal virtual void Set(float v) { value = v; }
	}

	public class ButtonControl : AxisControl {
		int downFrame = -1;
		public bool isPressed => value >= 0.5f;
		public bool wasPressedThisFrame => isPressed && downFrame == InputHost.frame;
		internal override void Set(float v) => Set(v >= 0.5f);
		internal void Set(bool down) {
			if (down == isPressed) return;
			value = down ? 1f : 0f;
			if (down) downFrame = InputHost.frame;
		}
	}

	public class KeyControl : ButtonControl { }

	public class AnyKeyControl : ButtonControl { }

	public class Vector2Control : InputControl<Vector2> {
		public AxisControl x { get; } = new AxisControl();
		public AxisControl y { get; } = new AxisControl();
		public override Vector2 ReadValue() => new Vector2(x.value, y.value);
		internal void Set(Vector2 v) { x.value = v.x; y.value = v.y; }
	}

	public class DeltaControl : Vector2Control { }
}

namespace UnityEngine.InputSystem.LowLevel {
	public static class InputState {
		public static void Change<TValue>(InputControl control, TValue state) where TValue : struct {
			switch (control) {
				case Vector2Control v when state is Vector2 s: v.Set(s); break;
				case AxisControl a when state is float f: a.Set(f); break;
				case ButtonControl b when state is bool d: b.Set(d); break;
				default: throw new System.ArgumentException("Cannot write a " + typeof(TValue).Name + " to " + control);
			}
		}
	}
}
