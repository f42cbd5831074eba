using Xunit;

namespace AssemblyCSharp.Tests {
	public class NetBenchPacketTests {
		[Fact]
		public void CompressThenInflateKeepsHeaderAndPayload() {
			var p = new NetBenchPacket { msgType = NetBenchPacket.MessageType.Data, from = 3, to = -2, data1 = new byte[] { 1, 2, 250 } };
			byte[] wire = p.Compress();
			Assert.Equal(15, wire.Length);
			NetBenchPacket back = NetBenchPacket.Inflate(wire);
			Assert.Equal(NetBenchPacket.MessageType.Data, back.msgType);
			Assert.Equal(3, back.from);
			Assert.Equal(-2, back.to);
			Assert.Equal(new byte[] { 1, 2, 250 }, back.data1);
		}

		[Fact]
		public void InflateRefusesShortBuffersAndKeepsEmptyPayloadNull() {
			Assert.Null(NetBenchPacket.Inflate(new byte[11]));
			Assert.Null(NetBenchPacket.Inflate(null));
			NetBenchPacket bare = NetBenchPacket.Inflate(new NetBenchPacket { msgType = NetBenchPacket.MessageType.FullAuth, from = 1, to = 0 }.Compress());
			Assert.Equal(NetBenchPacket.MessageType.FullAuth, bare.msgType);
			Assert.Null(bare.data1);
		}
	}

	// The teams it makes join IFF.teams, which the game (GameFixture) fills at its start only while it is empty.
	[Collection("Game")]
	public class IFFTests {
		[Fact]
		public void BelligeranceIsOneSidedUnlessMutualAndSwitchesSides() {
			var a = new IFF("House Steiner", "Steiner", "LA", IFF.TeamType.InnerSphere);
			var b = new IFF("Clan Jade Falcon", "Falcon", "CJF", IFF.TeamType.Clan);
			Assert.True(a.IsAllied(a));
			a.SetBelligerance(b, IFF.Belligerance.Enemy);
			Assert.True(a.IsEnemy(b));
			Assert.False(b.IsEnemy(a));
			a.SetBelligerance(b, IFF.Belligerance.Allied, true);
			Assert.False(a.IsEnemy(b));
			Assert.True(a.IsAllied(b) && b.IsAllied(a));
			a.SetBelligerance(b, IFF.Belligerance.Neutral, true);
			Assert.False(a.IsAllied(b) || a.IsEnemy(b) || b.IsAllied(a));
			Assert.False(a.IsEnemy(null));
			Assert.Equal(b.id, IFF.GetTeam("CJF"));
			Assert.Equal(-1, IFF.GetTeam("nobody"));
		}
	}
}
