// Part of the stand-in for the Unity engine: the input system's "Rebinding UI" sample component, as the game uses it.
using System;
using UnityEngine.UI;

namespace UnityEngine.InputSystem.Samples.RebindUI {
	public class RebindActionUI : MonoBehaviour {
		InputActionReference m_Action;
		string m_BindingId;
		Text m_ActionLabel, m_BindingText, m_RebindText;
		GameObject m_RebindOverlay;
		InputActionRebindingExtensions.RebindingOperation m_RebindOperation;

		public InputActionReference actionReference { get => m_Action; set { m_Action = value; UpdateActionLabel(); UpdateBindingDisplay(); } }
		public string bindingId { get => m_BindingId; set { m_BindingId = value; UpdateBindingDisplay(); } }
		public Text actionLabel { get => m_ActionLabel; set { m_ActionLabel = value; UpdateActionLabel(); } }
		public Text bindingText { get => m_BindingText; set { m_BindingText = value; UpdateBindingDisplay(); } }
		public Text rebindPrompt { get => m_RebindText; set => m_RebindText = value; }
		public GameObject rebindOverlay { get => m_RebindOverlay; set => m_RebindOverlay = value; }

		public bool ResolveActionAndBinding(out InputAction action, out int bindingIndex) {
			bindingIndex = -1;
			action = m_Action?.action;
			if (action == null || string.IsNullOrEmpty(m_BindingId)) return false;
			Guid id = new Guid(m_BindingId);
			for (int i = 0; i < action.bindings.Count && bindingIndex < 0; i++) if (action.bindings[i].id == id) bindingIndex = i;
			if (bindingIndex == -1) { Debug.LogError("Cannot find binding with ID '" + id + "' on '" + action + "'"); return false; }
			return true;
		}

		public void UpdateBindingDisplay() {
			string display = "";
			if (m_Action?.action != null && !string.IsNullOrEmpty(m_BindingId) && ResolveActionAndBinding(out InputAction action, out int index))
				display = action.GetBindingDisplayString(index);
			if (m_BindingText != null) m_BindingText.text = display;
		}

		public void ResetToDefault() {
			if (!ResolveActionAndBinding(out InputAction action, out int bindingIndex)) return;
			if (action.bindings[bindingIndex].isComposite) {
				for (int i = bindingIndex + 1; i < action.bindings.Count && action.bindings[i].isPartOfComposite; ++i) action.RemoveBindingOverride(i);
			} else action.RemoveBindingOverride(bindingIndex);
			UpdateBindingDisplay();
		}

		public void StartInteractiveRebind() {
			if (!ResolveActionAndBinding(out InputAction action, out int bindingIndex)) return;
			if (action.bindings[bindingIndex].isComposite) {
				int first = bindingIndex + 1;
				if (first < action.bindings.Count && action.bindings[first].isPartOfComposite) PerformInteractiveRebind(action, first, true);
			} else PerformInteractiveRebind(action, bindingIndex);
		}

		void PerformInteractiveRebind(InputAction action, int bindingIndex, bool allCompositeParts = false) {
			m_RebindOperation?.Cancel();
			void CleanUp() {
				m_RebindOperation?.Dispose();
				m_RebindOperation = null;
				action.Enable();
			}
			action.Disable();
			m_RebindOperation = action.PerformInteractiveRebinding(bindingIndex)
				.OnCancel(operation => {
					if (m_RebindOverlay != null) m_RebindOverlay.SetActive(false);
					UpdateBindingDisplay();
					CleanUp();
				})
				.OnComplete(operation => {
					if (m_RebindOverlay != null) m_RebindOverlay.SetActive(false);
					UpdateBindingDisplay();
					CleanUp();
					if (allCompositeParts) {
						int next = bindingIndex + 1;
						if (next < action.bindings.Count && action.bindings[next].isPartOfComposite) PerformInteractiveRebind(action, next, true);
					}
				});
			string partName = action.bindings[bindingIndex].isPartOfComposite ? "Binding '" + action.bindings[bindingIndex].name + "'. " : "";
			if (m_RebindOverlay != null) m_RebindOverlay.SetActive(true);
			if (m_RebindText != null)
				m_RebindText.text = !string.IsNullOrEmpty(m_RebindOperation.expectedControlType)
					? partName + "Waiting for " + m_RebindOperation.expectedControlType + " input..." : partName + "Waiting for input...";
			if (m_RebindOverlay == null && m_RebindText == null && m_BindingText != null) m_BindingText.text = "<Waiting...>";
			m_RebindOperation.Start();
		}

		void OnEnable() => InputHost.bindingsChanged += OnBindingsChanged;
		void OnDisable() {
			m_RebindOperation?.Dispose();
			m_RebindOperation = null;
			InputHost.bindingsChanged -= OnBindingsChanged;
		}
		void OnBindingsChanged(InputAction action) { if (m_Action != null && m_Action.action == action) UpdateBindingDisplay(); }

		void UpdateActionLabel() {
			if (m_ActionLabel != null) m_ActionLabel.text = m_Action?.action != null ? m_Action.action.name : "";
		}
	}
}
