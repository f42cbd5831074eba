/*
 * Checks that NetBenchPacket.Inflate returns null for a null or 11-byte buffer, and that a
 * compressed packet with no payload inflates back with data1 still null.
 */
using Xunit;

namespace AssemblyCSharp.Tests {
	public class NetBenchPacketTests {
		[Fact]
		public void InflateRefusesShortBuffersAndKeepsEmptyPayloadNull() {
			Assert.Null(NetBenchPacket.Inflate(new byte[11]));
			Assert.Null(NetBenchPacket.Inflate(null));
			NetBenchPacket bare = NetBenchPacket.Inflate(new NetBenchPacket { msgType = NetBenchPacket.MessageType.FullAuth, from = 1, to = 0 }.Compress());
			Assert.Equal(NetBenchPacket.MessageType.FullAuth, bare.msgType);
			Assert.Null(bare.data1);
		}
	}
}
