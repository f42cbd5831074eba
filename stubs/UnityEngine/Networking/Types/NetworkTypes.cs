// Part of the stand-in for the Unity engine (UNET transport): relay/match identifiers (no relay here, always Invalid).
namespace UnityEngine.Networking.Types {
	/// <summary>
	/// Invalid is 0 here; in Unity it is ulong.MaxValue.
	/// </summary>
	public enum NetworkID { Invalid }
	public enum NodeID { Invalid }
}
