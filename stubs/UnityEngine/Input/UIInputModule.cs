// Part of the stand-in for the Unity engine: the input system's UI module (uGUI gets its clicks from the player's commands instead).
namespace UnityEngine.InputSystem.UI {
	public class InputSystemUIInputModule : MonoBehaviour { }
}
