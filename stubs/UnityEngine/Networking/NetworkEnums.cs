// Part of the stand-in for the Unity engine (UNET transport): event kinds and the error codes the callers name
// (Ok, NoResources for a full queue or no free connection, UsageError for a call the transport cannot take), with
// Timeout, which the transport gives a connection that falls silent or is never answered.
namespace UnityEngine.Networking {
	public enum NetworkEventType { DataEvent, ConnectEvent, DisconnectEvent, Nothing }

	public enum NetworkError { Ok, NoResources, UsageError, Timeout }
}
