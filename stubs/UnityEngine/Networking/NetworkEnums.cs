// Part of the stand-in for the Unity engine (UNET transport): event kinds and error codes, with Unity's values.
namespace UnityEngine.Networking {
	public enum NetworkEventType { DataEvent = 0, ConnectEvent = 1, DisconnectEvent = 2, Nothing = 3 }

	public enum NetworkError {
		Ok = 0, WrongHost = 1, WrongConnection = 2, WrongChannel = 3, NoResources = 4, BadMessage = 5, Timeout = 6,
		MessageToLong = 7, VersionMismatch = 9, CRCMismatch = 10, DNSFailure = 11, UsageError = 12
	}
}
