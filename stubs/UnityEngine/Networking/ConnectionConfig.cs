// Part of the stand-in for the Unity engine (UNET transport): channel kinds, connection config, host topology.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking {
	public enum QosType { Unreliable, UnreliableSequenced, Reliable, ReliableSequenced, StateUpdate, ReliableStateUpdate }

	public class ConnectionConfig {
		readonly List<QosType> channels = new List<QosType>();
		public uint DisconnectTimeout { get; set; } = 2000;        // ms of silence before the peer counts as gone
		public uint PingTimeout { get; set; } = 500;              // ms without sending before a keepalive ping
		public uint ConnectTimeout { get; set; } = 500;           // ms between connect requests
		public byte MaxConnectionAttempt { get; set; } = 10;      // connect requests before the connect fails
		public ushort MaxSentMessageQueueSize { get; set; } = 512; // reliable messages waiting or unacknowledged, per connection

		public ConnectionConfig() { }
		public ConnectionConfig(ConnectionConfig config) {
			if (config == null) throw new NullReferenceException("config is not defined");
			channels.AddRange(config.channels);
			DisconnectTimeout = config.DisconnectTimeout; PingTimeout = config.PingTimeout; ConnectTimeout = config.ConnectTimeout;
			MaxConnectionAttempt = config.MaxConnectionAttempt; MaxSentMessageQueueSize = config.MaxSentMessageQueueSize;
		}
		public int ChannelCount => channels.Count;
		public byte AddChannel(QosType value) {
			if (channels.Count > 255) throw new ArgumentOutOfRangeException(nameof(value), "channels count should be less than 256");
			channels.Add(value);
			return (byte)(channels.Count - 1);
		}
		public QosType GetChannel(byte idx) {
			if (idx >= channels.Count) throw new ArgumentOutOfRangeException(nameof(idx), "requested index greater than maximum channels count");
			return channels[idx];
		}
	}

	public class HostTopology {
		public HostTopology(ConnectionConfig defCfg, int maxDefaultConnections) {
			if (defCfg == null) throw new NullReferenceException("config is not defined");
			if (maxDefaultConnections <= 0) throw new ArgumentOutOfRangeException(nameof(maxDefaultConnections), "count connection should be > 0");
			if (maxDefaultConnections > 65535) throw new ArgumentOutOfRangeException(nameof(maxDefaultConnections), "count connection should be < 65535");
			DefaultConfig = new ConnectionConfig(defCfg);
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
