/*
 * Builds an AI navigation net from the meshes under a transform. Compute collects every MeshFilter
 * in the hierarchy through ReadHierarchy, turns each triangle into three edges and each distinct
 * vertex into a node, all offset by the owning transform's world position.
 * LinkNodesWithoutCrossings then links node pairs whose segment, seen on the XZ plane, crosses no
 * mesh edge, keeping the shorter of two crossing links. EdgesIntersect and AreLinesIntersecting
 * supply that 2D crossing test, and the finished net is added to the world's AI nets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InOut
{
	/// <summary>
	/// Depth-first walk that appends each transform carrying a MeshFilter, parents before their
	/// children; the Contains check stops a transform from being listed twice. A null transform or
	/// list makes it a no-op.
	/// </summary>
	public static void ReadHierarchy(Transform t, LinkedList<Transform> meshList)
	{
		if (t != null && meshList != null)
		{
			var meshF = t.gameObject.GetComponent<MeshFilter>();

			if (meshF != null)
			{
				if (!meshList.Contains(t))
				{
					meshList.AddLast(t);
				}
			}

			foreach (Transform child in t)
			{
				ReadHierarchy(child, meshList);
			}
		}
	}

	/// <summary>
	/// Segment between two world points; the Vec2 views drop the height so crossing tests happen on
	/// the ground plane, while length stays a 3D distance.
	/// </summary>
	public struct Edge
	{
		public static Edge FromVec3(Vector3 a, Vector3 b)
		{
			return new Edge() { a = a, b = b };
		}

		public Vector3 a;
		public Vector3 b;
		Vector2 _aVec2, _bVec2;

		/// <summary>
		/// Maps x to x and z to y, so a = (3, 7, 5) reads as (3, 5); the backing field is rewritten
		/// on every read.
		/// </summary>
		public Vector2 aVec2
		{
			get
			{
				_aVec2.x = a.x;
				_aVec2.y = a.z;
				return _aVec2;
			}
		}
		public Vector2 bVec2
		{
			get
			{
				_bVec2.x = b.x;
				_bVec2.y = b.z;
				return _bVec2;
			}
		}

		public float length => Vector3.Distance(a, b);

		/// <summary>
		/// Set only on links accepted by LinkNodesWithoutCrossings, so a later, shorter crossing
		/// link can find and disconnect it.
		/// </summary>
		public AStar.Connection representedAstarConnection;

		public AStar.Node representedNodeA;

		public AStar.Node representedNodeB;
	}

	/// <summary>
	/// Returns null when inout is null or no mesh lies below it; otherwise the net is also
	/// registered in Main.reader.world.aiNets.
	/// </summary>
	public static AStar.Net Compute(Transform inout)
	{
		AStar.Net net = null;

		if (inout != null)
		{
			var meshList = new LinkedList<Transform>();
			ReadHierarchy(inout, meshList);

			LinkedList<Edge> edgesList = null;
			LinkedList<Vector3> vertsList = null;
			LinkedList<Vector3> vecList = null;

			foreach (Transform t in meshList)
			{
				var meshF = t.gameObject.GetComponent<MeshFilter>();

				if (meshF != null)
				{
					// The lists are created lazily, so vertsList stays null and no net is built
					// unless at least one MeshFilter was seen.
					if (edgesList == null)
					{
						edgesList = new LinkedList<Edge>();
					}

					if (vertsList == null)
					{
						vertsList = new LinkedList<Vector3>();
					}


					if (vecList == null)
					{
						vecList = new LinkedList<Vector3>();
					}

					if (meshF.sharedMesh.subMeshCount >= 1)
					{
						// Each group of three indices is a triangle with edges i→i+1, i+1→i+2 and
						// i+2→i. Only transform.position is added, so the mesh object's rotation
						// and scale are not applied.
						for (int i = 0; i < meshF.sharedMesh.triangles.Length; i += 3)
						{
							int v1a = meshF.sharedMesh.triangles[i];
							int v1b = meshF.sharedMesh.triangles[i + 1];

							int v2a = meshF.sharedMesh.triangles[i + 1];
							int v2b = meshF.sharedMesh.triangles[i + 2];

							int v3a = meshF.sharedMesh.triangles[i + 2];
							int v3b = meshF.sharedMesh.triangles[i];

							edgesList.AddLast(Edge.FromVec3(
								meshF.sharedMesh.vertices[v1a] + t.gameObject.transform.position,
								meshF.sharedMesh.vertices[v1b] + t.gameObject.transform.position));

							edgesList.AddLast(Edge.FromVec3(
								meshF.sharedMesh.vertices[v2a] + t.gameObject.transform.position,
								meshF.sharedMesh.vertices[v2b] + t.gameObject.transform.position));
							
							edgesList.AddLast(Edge.FromVec3(
								meshF.sharedMesh.vertices[v3a] + t.gameObject.transform.position,
								meshF.sharedMesh.vertices[v3b] + t.gameObject.transform.position));
						}

						for (int i = 0; i < meshF.sharedMesh.vertices.Length; i++)
						{
							var vert = meshF.sharedMesh.vertices[i] + t.gameObject.transform.position;

							{
								// A vertex equal to one already collected is dropped, so corners
								// shared by triangles or meshes become a single node; the check is
								// a linear scan.
								if (!vertsList.Contains(vert))
								{
									vertsList.AddLast(vert);
									vecList.AddLast(vert);
								}
							}
						}
					}
					else
					{
						int sub = 0;
						while (sub < meshF.sharedMesh.subMeshCount)
						{
							for (int i = 0; i < meshF.mesh.GetTriangles(sub).Length; i += 3)
							{
								int v1a = meshF.sharedMesh.triangles[i];
								int v1b = meshF.sharedMesh.triangles[i + 1];

								int v2a = meshF.sharedMesh.triangles[i + 1];
								int v2b = meshF.sharedMesh.triangles[i + 2];

								int v3a = meshF.sharedMesh.triangles[i + 2];
								int v3b = meshF.sharedMesh.triangles[i];

								edgesList.AddLast(Edge.FromVec3(
									meshF.sharedMesh.vertices[v1a] + t.gameObject.transform.position,
									meshF.sharedMesh.vertices[v1b] + t.gameObject.transform.position));

								edgesList.AddLast(Edge.FromVec3(
									meshF.sharedMesh.vertices[v2a] + t.gameObject.transform.position,
									meshF.sharedMesh.vertices[v2b] + t.gameObject.transform.position));

								edgesList.AddLast(Edge.FromVec3(
									meshF.sharedMesh.vertices[v3a] + t.gameObject.transform.position,
									meshF.sharedMesh.vertices[v3b] + t.gameObject.transform.position));
							}

							for (int i = 0; i < meshF.sharedMesh.vertices.Length; i++)
							{
								var vert = meshF.sharedMesh.vertices[i] + t.gameObject.transform.position;

								{
									if (!vertsList.Contains(vert))
									{
										if (vert != Vector3.zero)
										{ 
											vertsList.AddLast(vert);
											vecList.AddLast(vert);
										}
									}
								}
							}
							break;
						}
					}
				}
			}

			if (vertsList != null)
			{
				net = new AStar.Net();
				net.name = "outNet";
				net.netType = AStar.Net.NetType.AINet;
				LinkedList<AStar.Node> netNodes = new LinkedList<AStar.Node>();
				foreach (Vector3 v in vertsList)
				{
					AStar.Node n = new AStar.Node(null, v);
					n.hasCoordinates = true;
					netNodes.AddLast(n);
				}
				LinkNodesWithoutCrossings(netNodes, edgesList, net);
			}

			if (net != null)
			{
				var world = Main.reader.world;
				world.aiNets.Add(net);
			}
		}

		return net;
	}

	/// <summary>
	/// Pops nodes from the front and tries to link each one to every node still in the list, so
	/// each pair is tested once and veclist ends empty. A candidate is rejected if an endpoint is
	/// within 10 units of the origin, if it crosses any mesh edge, or if it crosses an accepted
	/// link that is shorter. Accepted links that are longer, or equal in length, and that it
	/// crosses are removed from the net and disconnected.
	/// </summary>
	public static void LinkNodesWithoutCrossings(LinkedList<AStar.Node> veclist, LinkedList<Edge> edges, AStar.Net theNet)
	{
		if (theNet != null)
		{
			var accepted = new LinkedList<Edge>();
			var toDisconnect = new LinkedList<Edge>();

			do
			{
				if (veclist.Count > 0)
				{
					// get first node
					var node = veclist.First;
					var vn = node.Value;
					veclist.RemoveFirst();

					theNet.nodes.AddLast(vn);
					vn.waynet = theNet;

					LinkedList<AStar.Node> newNodes = null;

					foreach (var v in veclist)
					{
						if (!vn.neighbors.Contains(v))
						{
							var edge = Edge.FromVec3(vn.position, v.position);

							edge.representedNodeA = vn;
							edge.representedNodeB = v;

							if (Vector3.Distance(Vector3.zero, edge.a) > 10f)
							{
								if (Vector3.Distance(Vector3.zero, edge.b) > 10f)
								{
									toDisconnect.Clear();

									bool itersects = false;

									foreach (Edge e in edges)
									{
										if (EdgesIntersect(edge, e))
										{
											itersects = true;
											break;
										}
									}

									if (!itersects)
									{
										itersects = false;

										foreach (Edge e in accepted)
										{
											{
												if (EdgesIntersect(edge, e))
												{
													// Ties go to the new link: a crossing accepted link
													// of equal length is scheduled for removal.
													if (edge.length <= e.length)
													{
														toDisconnect.AddLast(e);
													}
													else
													{
														itersects = true;
														break;
													}
												}
											}
										}

										if (!itersects)
										{
											// Removal waits until every accepted link has been
											// checked, so a candidate that loses to one link never
											// disconnects others.
											foreach (Edge e in toDisconnect)
											{
												if (e.representedAstarConnection != null)
												{
													accepted.Remove(e);
													theNet.connections.Remove(e.representedAstarConnection);
													e.representedAstarConnection.Disconnect();
												}
											}
										}
									}

									if (!itersects)
									{
										v.waynet = theNet;

										vn.neighbors.AddLast(v);
										v.neighbors.AddLast(vn);
										edge.representedAstarConnection = new AStar.Connection() { a = vn, b = v };
										theNet.connections.AddLast(edge.representedAstarConnection);
										accepted.AddLast(edge);
									}
								}
							}
						}
					}

					if (newNodes != null)
					{
						foreach (var n in newNodes)
						{
							veclist.AddLast(n);
						}

						newNodes.Clear();
					}
				}
			}
			while (veclist.Count > 0);
		}
	}

	/// <summary>
	/// The same endpoints in the same order count as crossing; AreLinesIntersecting would report
	/// such collinear segments as parallel and therefore not crossing.
	/// </summary>
	public static bool EdgesIntersect(Edge a, Edge b)
	{
		if (a.aVec2 == b.aVec2 && a.bVec2 == b.bVec2)
		{
			return true;
		}

		return AreLinesIntersecting(a.aVec2, a.bVec2, b.aVec2, b.bVec2, true);
	}

	/// <summary>
	/// u_a and u_b are the fractions along each segment where the two lines meet. Example:
	/// (0,0)-(2,2) and (0,2)-(2,0) give a denominator of -8 and u_a = u_b = 0.5, a crossing at both
	/// midpoints. Both branches need u_a and u_b to lie at least epsilon inside 0..1, so segments
	/// that only share an endpoint, as a link does with a mesh corner, do not count.
	/// </summary>
	public static bool AreLinesIntersecting(Vector2 l1_p1, Vector2 l1_p2, Vector2 l2_p1, Vector2 l2_p2, bool shouldIncludeEndPoints)
	{
		//To avoid floating point precision issues we can add a small value
		float epsilon = 0.00001f;

		bool isIntersecting = false;

		float denominator = (l2_p2.y - l2_p1.y) * (l1_p2.x - l1_p1.x) - (l2_p2.x - l2_p1.x) * (l1_p2.y - l1_p1.y);

		//Make sure the denominator is not 0, if it is the lines are parallel
		if (denominator != 0f)
		{
			float u_a = ((l2_p2.x - l2_p1.x) * (l1_p1.y - l2_p1.y) - (l2_p2.y - l2_p1.y) * (l1_p1.x - l2_p1.x)) / denominator;
			float u_b = ((l1_p2.x - l1_p1.x) * (l1_p1.y - l2_p1.y) - (l1_p2.y - l1_p1.y) * (l1_p1.x - l2_p1.x)) / denominator;

			if (shouldIncludeEndPoints)
			{
				if (u_a >= 0f + epsilon && u_a <= 1f - epsilon && u_b >= 0f + epsilon && u_b <= 1f - epsilon)
				{
					isIntersecting = true;
				}
			}
			else
			{
				//Is intersecting if u_a and u_b are between 0 and 1
				if (u_a > 0f + epsilon && u_a < 1f - epsilon && u_b > 0f + epsilon && u_b < 1f - epsilon)
				{
					isIntersecting = true;
				}
			}
		}

		return isIntersecting;
	}
}
