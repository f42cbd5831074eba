// Part of the stand-in for the Unity engine: PlayerInput (one local player: its actions asset and current action map).
namespace UnityEngine.InputSystem {
	public class PlayerInput : MonoBehaviour {
		InputActionAsset m_Actions;
		InputActionMap m_CurrentActionMap;
		bool m_InputActive;

		// Left empty, the first map of the asset is the default (Unity's inspector fills it in so).
		public string defaultActionMap { get; set; }
		public InputActionAsset actions {
			get => m_Actions;
			set {
				if (m_Actions == value) return;
				m_CurrentActionMap?.Disable();
				m_CurrentActionMap = null;
				m_Actions = value;
				if (m_InputActive) ActivateInput();
			}
		}
		public InputActionMap currentActionMap {
			get => m_CurrentActionMap;
			set { InputActionMap old = m_CurrentActionMap; m_CurrentActionMap = null; old?.Disable(); m_CurrentActionMap = value; m_CurrentActionMap?.Enable(); }
		}

		public void ActivateInput() {
			m_InputActive = true;
			if (m_CurrentActionMap == null && m_Actions != null && m_Actions.maps.Count > 0)
				m_CurrentActionMap = string.IsNullOrEmpty(defaultActionMap) ? m_Actions.maps[0] : m_Actions.FindActionMap(defaultActionMap);
			m_CurrentActionMap?.Enable();
		}
		public void DeactivateInput() {
			m_CurrentActionMap?.Disable();
			m_InputActive = false;
		}

		void OnEnable() => ActivateInput();
		void OnDisable() => DeactivateInput();
	}
}
