// Part of the stand-in for the Unity engine: binding overrides, display strings and interactive rebinding (InputActionRebindingExtensions).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem {
	public static class InputActionRebindingExtensions {
		public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path) => action.SetOverride(bindingIndex, path);
		public static void RemoveBindingOverride(this InputAction action, int bindingIndex) => action.SetOverride(bindingIndex, null);

		public static string GetBindingDisplayString(this InputAction action, int bindingIndex) {
			InputBinding[] b = action.bindingArray;
			if (bindingIndex < 0 || bindingIndex >= b.Length) throw new ArgumentOutOfRangeException(nameof(bindingIndex));
			if (!b[bindingIndex].isComposite) return Display(b[bindingIndex].effectivePath);
			var parts = new List<string>();
			for (int i = bindingIndex + 1; i < b.Length && b[i].isPartOfComposite; i++) parts.Add(Display(b[i].effectivePath));
			return string.Join((b[bindingIndex].path ?? "").IndexOf("Modifier", StringComparison.OrdinalIgnoreCase) >= 0 ? "+" : "/", parts);
		}
		static string Display(string path) {
			if (string.IsNullOrEmpty(path)) return "";
			InputControl c = InputHost.Resolve(path);
			return c != null ? c.displayName : path.Substring(path.LastIndexOf('/') + 1);
		}

		public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1) {
			var op = new RebindingOperation { action = action, bindingIndex = bindingIndex };
			op.expectedControlType = bindingIndex >= 0 && action.bindingArray[bindingIndex].isPartOfComposite ? "Button"
				: !string.IsNullOrEmpty(action.expectedControlType) ? action.expectedControlType
				: action.type == InputActionType.Button ? "Button" : null;
			if (op.expectedControlType != "Button") op.WithCancelingThrough("<Keyboard>/escape");
			return op;
		}

		// Waits for the next key or mouse button the player presses; the press is taken by the rebind and reaches nothing else.
		public sealed class RebindingOperation : IDisposable {
			Action<RebindingOperation> onComplete, onCancel;
			string cancelPath;
			internal InputAction action;
			internal int bindingIndex;
			bool started, completed, canceled;
			internal string expectedControlType;

			public RebindingOperation WithCancelingThrough(string binding) { cancelPath = binding; return this; }
			public RebindingOperation OnComplete(Action<RebindingOperation> callback) { onComplete = callback; return this; }
			public RebindingOperation OnCancel(Action<RebindingOperation> callback) { onCancel = callback; return this; }
			public RebindingOperation Start() {
				if (started) return this;
				started = true; completed = canceled = false;
				InputHost.rebinds.Add(this);
				return this;
			}
			public void Cancel() {
				if (!started || completed || canceled) return;
				canceled = true;
				InputHost.rebinds.Remove(this);
				onCancel?.Invoke(this);
			}
			public void Dispose() { InputHost.rebinds.Remove(this); }

			internal bool Offer(ButtonControl control) {
				if (cancelPath != null && InputHost.Resolve(cancelPath) == control) { Cancel(); return true; }
				// An operation that expects a Vector2 or Stick control can only be canceled here,
				// because only buttons are offered; Unity can bind a moved stick.
				if (expectedControlType == "Vector2" || expectedControlType == "Stick" || control is AnyKeyControl) return false;
				completed = true;
				InputHost.rebinds.Remove(this);
				if (bindingIndex >= 0) action.ApplyBindingOverride(bindingIndex, control.bindingPath);
				onComplete?.Invoke(this);
				return true;
			}
		}
	}
}
