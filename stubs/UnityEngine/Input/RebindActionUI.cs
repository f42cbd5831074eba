// Part of the stand-in for the Unity engine: the input system's "Rebinding UI" sample component, as the options menu uses it:
// it shows an action's name and one of its bindings, puts that binding back to the asset's path, and binds it to the next key pressed.
using System;
using UnityEngine.UI;

namespace UnityEngine.InputSystem.Samples.RebindUI {
	public class RebindActionUI : MonoBehaviour {
		InputActionReference reference;
		string id;
		Text nameText, keyText, promptText;
		GameObject overlay;
		InputActionRebindingExtensions.RebindingOperation rebind;

		public InputActionReference actionReference { get => reference; set { reference = value; ShowName(); ShowBinding(); } }
		public string bindingId { get => id; set { id = value; ShowBinding(); } }
		public Text actionLabel { get => nameText; set { nameText = value; ShowName(); } }
		public Text bindingText { get => keyText; set { keyText = value; ShowBinding(); } }
		public Text rebindPrompt { get => promptText; set => promptText = value; }
		// Shown while a rebind waits for its key.
		public GameObject rebindOverlay { get => overlay; set => overlay = value; }

		// The action and the index of the binding whose id this component holds.
		bool Binding(out InputAction action, out int index) {
			action = reference?.action;
			index = -1;
			if (action == null || string.IsNullOrEmpty(id)) return false;
			Guid g = new Guid(id);
			for (int i = 0; i < action.bindings.Count && index < 0; i++) if (action.bindings[i].id == g) index = i;
			return index >= 0;
		}

		void ShowName() {
			if (nameText != null) nameText.text = reference?.action != null ? reference.action.name : "";
		}
		void ShowBinding() {
			if (keyText != null) keyText.text = Binding(out InputAction action, out int index) ? action.GetBindingDisplayString(index) : "";
		}

		// A composite binding is reset through its parts.
		public void ResetToDefault() {
			if (!Binding(out InputAction action, out int index)) return;
			if (action.bindings[index].isComposite) {
				for (int i = index + 1; i < action.bindings.Count && action.bindings[i].isPartOfComposite; i++) action.RemoveBindingOverride(i);
			} else action.RemoveBindingOverride(index);
			ShowBinding();
		}

		// A composite binding is rebound part after part.
		public void StartInteractiveRebind() {
			if (!Binding(out InputAction action, out int index)) return;
			if (!action.bindings[index].isComposite) Rebind(action, index, false);
			else if (index + 1 < action.bindings.Count && action.bindings[index + 1].isPartOfComposite) Rebind(action, index + 1, true);
		}

		void Rebind(InputAction action, int index, bool thenNextPart) {
			rebind?.Cancel();
			void Done() {
				if (overlay != null) overlay.SetActive(false);
				ShowBinding();
				rebind?.Dispose();
				rebind = null;
				action.Enable();
			}
			action.Disable();
			rebind = action.PerformInteractiveRebinding(index)
				.OnCancel(operation => Done())
				.OnComplete(operation => {
					Done();
					if (thenNextPart && index + 1 < action.bindings.Count && action.bindings[index + 1].isPartOfComposite) Rebind(action, index + 1, true);
				});
			if (overlay != null) overlay.SetActive(true);
			if (promptText != null) {
				InputBinding b = action.bindings[index];
				promptText.text = "Press the new key for " + action.name + (b.isPartOfComposite ? " (" + b.name + ")" : "");
			}
			rebind.Start();
		}

		void OnEnable() => InputHost.bindingsChanged += OnBindingsChanged;
		void OnDisable() {
			rebind?.Dispose();
			rebind = null;
			InputHost.bindingsChanged -= OnBindingsChanged;
		}
		void OnBindingsChanged(InputAction action) { if (reference != null && reference.action == action) ShowBinding(); }
	}
}
