// Part of the stand-in for the Unity engine (UNET transport): channel kinds, connection config, host topology.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking {
	public enum QosType { Unreliable, UnreliableSequenced, Reliable, ReliableSequenced, StateUpdate, ReliableStateUpdate }

	public class ConnectionConfig {
		readonly List<QosType> channels = new List<QosType>();
		public uint DisconnectTimeout { get; set; } // ms of silence before the peer counts as gone

		internal QosType[] Channels => channels.ToArray();
		public byte AddChannel(QosType value) {
			channels.Add(value);
			return (byte)(channels.Count - 1);
		}
		public QosType GetChannel(byte idx) => channels[idx];
	}

	public class HostTopology {
		public HostTopology(ConnectionConfig defCfg, int maxDefaultConnections) {
			DefaultConfig = defCfg;
			MaxDefaultConnections = maxDefaultConnections;
		}
		public ConnectionConfig DefaultConfig { get; }
		public int MaxDefaultConnections { get; }
	}

	// Accepted by ConnectWithSimulator; the stand-in connects as Connect does and simulates no delay or loss.
	public class ConnectionSimulatorConfig : IDisposable {
		public ConnectionSimulatorConfig(int outMinDelay, int outAvgDelay, int inMinDelay, int inAvgDelay, float packetLossPercentage) { }
		public void Dispose() { }
	}
}
