using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace AssemblyCSharp.Tests {
	public class AStarTests {
		static AStar.Node Add(AStar.Net net, float x, float z) {
			var n = new AStar.Node(net, new Vector3(x, 0, z)) { hasCoordinates = true };
			net.nodes.AddLast(n);
			return n;
		}
		static void Link(AStar.Net net, AStar.Node a, AStar.Node b) {
			a.neighbors.AddLast(b); b.neighbors.AddLast(a);
			net.connections.AddLast(new AStar.Connection { a = a, b = b });
		}

		// The AI follows the shortest way through the net's connections, not the straight line, and drops reached waypoints.
		[Fact]
		public void PathTakesTheShortestConnectedRouteAndDropsReachedWaypoints() {
			var net = new AStar.Net { name = "net_ai", netType = AStar.Net.NetType.AINet };
			AStar.Node start = Add(net, 0, 0), wall = Add(net, 50, 0), detourShort = Add(net, 50, 40), detourLong = Add(net, 50, -120), goal = Add(net, 100, 0);
			Link(net, start, detourShort); Link(net, detourShort, goal);
			Link(net, start, detourLong); Link(net, detourLong, goal);
			var mech = new GameObject("mech");
			var path = new AStar.Path(mech, 5f);
			path.BuildPath(new Vector3(1, 0, 1), new Vector3(102, 0, 0), net);
			var route = new List<AStar.Node>(path.currentPath);
			Assert.Equal(new Vector3(102, 0, 0), route[0].position);
			Assert.Same(goal, route[1]);
			Assert.Same(detourShort, route[2]);
			Assert.Same(start, route[3]);
			Assert.DoesNotContain(wall, route);
			path.Update();
			Assert.Same(detourShort, path.currentPath.Last.Value);

			net.connections.First.Value.Disconnect();
			path.BuildPath(Vector3.zero, new Vector3(100, 0, 0), net);
			Assert.Contains(detourLong, path.currentPath);

			var island = new AStar.Net { name = "net_far" };
			Add(island, 1000, 1000);
			Assert.Same(island, AStar.ClosestToPoint(new List<AStar.Net> { net, island }, new Vector3(900, 0, 900)));
			path.BuildPath(Vector3.zero, new Vector3(1000, 0, 1000), island);
			Assert.Equal(new[] { new Vector3(1000, 0, 1000), new Vector3(1000, 0, 1000) }, path.currentPath.Select(n => n.position));
		}
	}

	public class ConversionsTests {
		[Fact]
		public void ToUnityMapsVectorsRangesAndActivations() {
			Assert.Equal(new Vector3(1, 2, 3), new Mech3DotNet.Types.Vec3(1, 2, 3).ToUnity());
			Assert.Equal(Vector3.zero, ((Mech3DotNet.Types.Vec3?)null).ToUnity());
			Assert.Equal(new Vector2(5, 9), new Mech3DotNet.Types.Range(5, 9).ToUnity());
			Assert.Equal(AnimDef.AnimActivation.WeaponOrCollideHit, Mech3DotNet.Types.Anim.AnimActivation.WeaponOrCollideHit.ToUnity());
			Assert.Equal(AnimDef.AnimActivation.OnStartup, Mech3DotNet.Types.Anim.AnimActivation.OnStartup.ToUnity());
			Assert.Equal(AnimDef.SeqActivation.OnCall, Mech3DotNet.Types.Anim.SeqActivation.OnCall.ToUnity());
			Assert.Equal(AnimDef.SeqActivation.Initial, Mech3DotNet.Types.Anim.SeqActivation.Initial.ToUnity());
		}
	}
}
