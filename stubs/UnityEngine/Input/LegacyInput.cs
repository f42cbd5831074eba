// Part of the stand-in for the Unity engine: the legacy Input class, which the game only names (Mech.cs aliases it; it reads the new input system).
namespace UnityEngine {
	public static class Input { }
}
