using System.Collections.Generic;
using UnityEngine;

// Path finding over the MW3 AI nets (net_* blocks of a mission reader, or nets computed by InOut): nodes joined by
// connections, searched with A* from the node nearest the start to the node nearest the goal.
public class AStar
{
	/// <summary>
	/// A search graph: the nodes, and the links between them kept as Connection entries.
	/// </summary>
	public class Net
	{
		public enum NetType { AINet, Region }

		public string name;
		public NetType netType;
		public LinkedList<Node> nodes = new LinkedList<Node>();
		public LinkedList<Connection> connections = new LinkedList<Connection>();
	}

	public class Node
	{
		public Net waynet;
		public Vector3 position;
		public LinkedList<Node> neighbors = new LinkedList<Node>();
		// only nodes with coordinates are places on the ground (node_ entries of kind 12 in a reader net)
		public bool hasCoordinates;

		// as read from the reader net: the entry name, its number, the numbers of the nodes it links to, its labels
		public string nameInArray;
		public int myIndex;
		public int[] neighborIndices;
		public string name;
		public string auxname;
		public string arrangenodes;

		public Node(Net net, Vector3 position)
		{
			waynet = net;
			this.position = position;
		}
	}

	public class Connection
	{
		public Node a;
		public Node b;

		/// <summary>
		/// Drops the link both ways: neither node keeps the other as a neighbor.
		/// </summary>
		public void Disconnect()
		{
			a.neighbors.Remove(b);
			b.neighbors.Remove(a);
		}
	}

	public class Path
	{
		public GameObject follower;
		// a waypoint counts as reached within this distance (on the ground plane)
		public float checkDistance;
		// the waypoints still to go, the goal first and the next one to drive to last
		public LinkedList<Node> currentPath = new LinkedList<Node>();

		public Path(GameObject follower, float checkDistance)
		{
			this.follower = follower;
			this.checkDistance = checkDistance;
		}

		public void BuildPath(Vector3 from, Vector3 to, Net net)
		{
			currentPath.Clear();
			float d;
			// Both ends are the nearest nodes with coordinates. If the net has none, the path
			// stays empty.
			Node start = Closest(net, from, out d);
			Node goal = Closest(net, to, out d);
			if (start == null || goal == null)
			{
				return;
			}

			Dictionary<Node, float> cost = new Dictionary<Node, float>();
			Dictionary<Node, Node> cameFrom = new Dictionary<Node, Node>();
			HashSet<Node> closed = new HashSet<Node>();
			List<Node> open = new List<Node>();
			cost[start] = 0f;
			open.Add(start);

			while (open.Count > 0)
			{
				Node current = open[0];
				float best = float.PositiveInfinity;
				// Picks the open node with the lowest cost so far plus the straight-line distance
				// to the goal. A start node with cost 10 that is 30 from the goal scores 40. On a
				// tie, the node found first in open wins.
				foreach (Node n in open)
				{
					float f = cost[n] + Vector3.Distance(n.position, goal.position);
					if (f < best)
					{
						best = f;
						current = n;
					}
				}

				// The search stops when the goal is picked, not when it is first reached. At that
				// point its cost is final.
				if (current == goal)
				{
					// The exact destination goes in first, so it is the last waypoint driven to.
					currentPath.AddLast(new Node(net, to) { hasCoordinates = true });
					// TryGetValue sets n to null at the start node, which has no cameFrom entry.
					// That ends the loop with the start as the next waypoint.
					for (Node n = goal; n != null; cameFrom.TryGetValue(n, out n))
					{
						currentPath.AddLast(n);
					}
					return;
				}

				open.Remove(current);
				closed.Add(current);
				foreach (Node n in current.neighbors)
				{
					// Nodes without coordinates are never stepped on.
					if (!n.hasCoordinates || closed.Contains(n))
					{
						continue;
					}
					float c = cost[current] + Vector3.Distance(current.position, n.position);
					float known;
					if (!cost.TryGetValue(n, out known))
					{
						open.Add(n);
					}
					else if (c >= known)
					{
						// A route no shorter than the known one leaves cost and cameFrom as they
						// are. If open runs dry before the goal is picked, the path stays empty.
						continue;
					}
					cost[n] = c;
					cameFrom[n] = current;
				}
			}
		}

		// Drops the waypoints the follower has reached.
		public void Update()
		{
			while (currentPath.Count > 0)
			{
				Vector3 d = currentPath.Last.Value.position - follower.transform.position;
				d.y = 0f;
				// Height is ignored. Several waypoints can be dropped in one call.
				if (d.magnitude > checkDistance)
				{
					break;
				}
				currentPath.RemoveLast();
			}
		}
	}

	static Node Closest(Net net, Vector3 point, out float distance)
	{
		Node closest = null;
		distance = float.PositiveInfinity;
		foreach (Node n in net.nodes)
		{
			if (n.hasCoordinates)
			{
				float d = Vector3.Distance(n.position, point);
				if (d < distance)
				{
					distance = d;
					closest = n;
				}
			}
		}
		return closest;
	}

	// The net with the node nearest to the point.
	public static Net ClosestToPoint(List<Net> nets, Vector3 point)
	{
		Net closest = null;
		float best = float.PositiveInfinity;
		foreach (Net net in nets)
		{
			float d;
			if (Closest(net, point, out d) != null && d < best)
			{
				best = d;
				closest = net;
			}
		}
		return closest;
	}
}
