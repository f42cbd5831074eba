// Part of the stand-in for the Unity engine (UNET transport): relay/match identifiers (no relay here, always Invalid).
namespace UnityEngine.Networking.Types {
	public enum NetworkID : ulong { Invalid = ulong.MaxValue }
	public enum NodeID : ushort { Invalid = 0 }
}
