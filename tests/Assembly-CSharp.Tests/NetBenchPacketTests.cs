/*
 * Round-trips packets and payloads through NetBenchPacket's Compress and Inflate and NetBench's
 * SerializeData and DeserializeData, checking what comes back and which inputs are refused.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;
using Xunit;

namespace AssemblyCSharp.Tests {
	public class NetBenchPacketTests {
		[Fact]
		public void InflateRefusesShortBuffersAndKeepsEmptyPayloadNull() {
			// An 11-byte buffer and a null buffer both inflate to null rather than to a packet.
			Assert.Null(NetBenchPacket.Inflate(new byte[11]));
			Assert.Null(NetBenchPacket.Inflate(null));
			// A packet built with no payload keeps its message type through Compress and Inflate,
			// and data1 comes back null, not empty.
			NetBenchPacket bare = NetBenchPacket.Inflate(new NetBenchPacket { msgType = NetBenchPacket.MessageType.FullAuth, from = 1, to = 0 }.Compress());
			Assert.Equal(NetBenchPacket.MessageType.FullAuth, bare.msgType);
			Assert.Null(bare.data1);
		}

		// A payload is read back as the values and the game's own types that messages carry; another type is refused.
		[Fact]
		public void PayloadsAreReadBackAsTheGamesOwnTypesOnly() {
			NetBench netBench = new GameObject("NetBench").AddComponent<NetBench>();
			// The game's own payload type keeps both its id and its byte array through
			// serialization.
			NetBenchPersistentData pdu = (NetBenchPersistentData)netBench.DeserializeData(netBench.SerializeData(new NetBenchPersistentData { id = 7, data0 = new byte[] { 1, 2 } }).ToArray());
			Assert.Equal(7, pdu.id);
			Assert.Equal(new byte[] { 1, 2 }, pdu.data0);
			Assert.Equal(3.5f, netBench.DeserializeData(netBench.SerializeData(3.5f).ToArray()));
			// System.Version is not one of the accepted types, so reading it back throws
			// SerializationException.
			Assert.Throws<SerializationException>(() => netBench.DeserializeData(netBench.SerializeData(new Version(1, 0)).ToArray()));
		}
	}
}
