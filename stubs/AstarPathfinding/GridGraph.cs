// Stand-in for the A* Pathfinding Project's NavGraph, GridGraph and GraphCollision (Pathfinding): a 2D grid scanned with Physics2D, searched by A* and Dijkstra.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public abstract class NavGraph
	{
		/// <summary>Builds the nodes (walkability from the scene).</summary>
		internal abstract void ScanInternal();

		/// <summary>The node closest to the position that <paramref name="suitable"/> accepts (any node if null).</summary>
		internal abstract NNInfo GetNearest(Vector3 position, Func<GraphNode, bool> suitable, float maxDistance);
	}

	/// <summary>How a scan tests a node for obstacles: a Physics2D circle of diameter * nodeSize against the mask.</summary>
	public class GraphCollision
	{
		public bool collisionCheck = true;
		public float diameter = 1f;
		public LayerMask mask;

		/// <summary>True if no collider of the mask overlaps the node's circle.</summary>
		internal bool Check(Vector3 position, float nodeSize)
		{
			if (!collisionCheck) return true;
			// This stub always tests with Physics2D. The library's GraphCollision uses 3D physics
			// unless use2D is set.
			return Physics2D.OverlapCircle(position, diameter * nodeSize * 0.5f, mask) == null;
		}
	}

	/// <summary>
	/// A grid of width x depth nodes of nodeSize, centred on center, lying in the XY plane (a 2D graph): node (x, z) sits at
	/// center + ((x + 0.5 - width/2) * nodeSize, (z + 0.5 - depth/2) * nodeSize). Each node connects to its 8 neighbours;
	/// a diagonal needs both side cells walkable (no corner cutting). Costs in Int3 units: a straight step nodeSize * 1000,
	/// a diagonal nodeSize * 1414, or the same as a straight step with uniformEdgeCosts.
	/// </summary>
	public class GridGraph : NavGraph
	{
		public int width;
		public int depth;
		public float nodeSize = 1f;
		public Vector3 center;
		public bool uniformEdgeCosts;
		public GraphCollision collision = new GraphCollision();
		public GridNode[] nodes;

		internal bool areasDirty = true;

		static readonly int[] dx = { 0, 1, 0, -1, 1, 1, -1, -1 };
		static readonly int[] dz = { 1, 0, -1, 0, 1, -1, -1, 1 };

		public void SetDimensions(int width, int depth, float nodeSize)
		{
			this.width = width;
			this.depth = depth;
			this.nodeSize = nodeSize;
		}

		/// <summary>
		/// Nodes always lie in the XY plane in this stub. The library's GridGraph lies in XZ unless
		/// it is rotated.
		/// </summary>
		Vector3 NodeWorldPosition(int x, int z)
			=> center + new Vector3((x + 0.5f - width * 0.5f) * nodeSize, (z + 0.5f - depth * 0.5f) * nodeSize, 0f);

		/// <summary>Lays out the nodes (kept if the size did not change) and sets each node's walkability from the collision test.</summary>
		internal override void ScanInternal()
		{
			if (nodes == null || nodes.Length != width * depth)
			{
				nodes = new GridNode[width * depth];
				for (int i = 0; i < nodes.Length; i++) nodes[i] = new GridNode(this, i);
			}
			for (int z = 0; z < depth; z++)
				for (int x = 0; x < width; x++)
				{
					GridNode node = nodes[z * width + x];
					Vector3 world = NodeWorldPosition(x, z);
					node.position = (Int3)world;
					node.Walkable = collision.Check(world, nodeSize);
				}
			areasDirty = true;
		}

		/// <summary>The nodes whose position lies within the bounds' X and Y extent.</summary>
		public List<GraphNode> GetNodesInArea(Bounds b)
		{
			var result = new List<GraphNode>();
			if (nodes == null) return result;
			Vector3 min = b.min, max = b.max;
			foreach (GridNode node in nodes)
			{
				Vector3 p = (Vector3)node.position;
				if (p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y) result.Add(node);
			}
			return result;
		}

		internal override NNInfo GetNearest(Vector3 position, Func<GraphNode, bool> suitable, float maxDistance)
		{
			if (nodes == null || nodes.Length == 0) return new NNInfo();
			if (suitable == null)
			{
				// The cell under the position, clamped into the grid.
				Vector3 origin = NodeWorldPosition(0, 0);
				int x = Mathf.Clamp(Mathf.RoundToInt((position.x - origin.x) / nodeSize), 0, width - 1);
				int z = Mathf.Clamp(Mathf.RoundToInt((position.y - origin.y) / nodeSize), 0, depth - 1);
				return new NNInfo(nodes[z * width + x], position, nodeSize);
			}
			GridNode best = null;
			float bestSqr = maxDistance * maxDistance;
			foreach (GridNode node in nodes)
			{
				if (!suitable(node)) continue;
				Vector3 p = (Vector3)node.position;
				float sqr = (p.x - position.x) * (p.x - position.x) + (p.y - position.y) * (p.y - position.y);
				if (sqr < bestSqr)
				{
					bestSqr = sqr;
					best = node;
				}
			}
			return best == null ? new NNInfo() : new NNInfo(best, position, nodeSize);
		}

		int StraightCost => (int)Math.Round(nodeSize * Int3.Precision);

		int DiagonalCost => uniformEdgeCosts ? StraightCost : (int)Math.Round(nodeSize * Math.Sqrt(2.0) * Int3.Precision);

		/// <summary>The neighbour of node index i in direction d if it can be stepped to (walkable, in the grid, no corner cutting), else -1.</summary>
		int Neighbour(int i, int d)
		{
			int x = i % width + dx[d], z = i / width + dz[d];
			// Always eight neighbours with no corner cutting here. The library's GridGraph offers
			// both as settings.
			if (x < 0 || z < 0 || x >= width || z >= depth || !nodes[z * width + x].Walkable) return -1;
			if (d >= 4)
			{
				int x0 = i % width, z0 = i / width;
				if (!nodes[z0 * width + x].Walkable || !nodes[z * width + x0].Walkable) return -1;
			}
			return z * width + x;
		}

		/// <summary>Numbers the connected groups of walkable nodes (0 for unwalkable ones), again if walkability changed.</summary>
		internal void UpdateAreas()
		{
			if (!areasDirty || nodes == null) return;
			areasDirty = false;
			foreach (GridNode n in nodes) n.area = 0;
			int area = 0;
			var stack = new Stack<int>();
			for (int s = 0; s < nodes.Length; s++)
			{
				if (!nodes[s].Walkable || nodes[s].area != 0) continue;
				area++;
				nodes[s].area = area;
				stack.Push(s);
				while (stack.Count > 0)
				{
					int i = stack.Pop();
					for (int d = 0; d < 8; d++)
					{
						int j = Neighbour(i, d);
						if (j >= 0 && nodes[j].area == 0)
						{
							nodes[j].area = area;
							stack.Push(j);
						}
					}
				}
			}
		}

		/// <summary>A* (octile heuristic, so the shortest path) from start to end; null if end cannot be reached.</summary>
		internal List<GraphNode> FindPath(GridNode start, GridNode end)
		{
			int n = nodes.Length;
			var g = new long[n];
			var parent = new int[n];
			var closed = new bool[n];
			for (int i = 0; i < n; i++) g[i] = long.MaxValue;
			int straight = StraightCost, diagonal = DiagonalCost;
			int ex = end.XCoordinate, ez = end.ZCoordinate;
			long Heuristic(int i)
			{
				int ax = Math.Abs(i % width - ex), az = Math.Abs(i / width - ez);
				return (long)straight * Math.Abs(ax - az) + (long)diagonal * Math.Min(ax, az);
			}
			var open = new PriorityQueue<int, (long f, long h)>();
			g[start.index] = 0;
			parent[start.index] = -1;
			open.Enqueue(start.index, (Heuristic(start.index), Heuristic(start.index)));
			while (open.Count > 0)
			{
				int i = open.Dequeue();
				if (closed[i]) continue;
				closed[i] = true;
				if (i == end.index) return Trace(parent, i);
				for (int d = 0; d < 8; d++)
				{
					int j = Neighbour(i, d);
					if (j < 0 || closed[j]) continue;
					long cost = g[i] + (d < 4 ? straight : diagonal);
					if (cost < g[j])
					{
						g[j] = cost;
						parent[j] = i;
						long h = Heuristic(j);
						open.Enqueue(j, (cost + h, h));
					}
				}
			}
			return null;
		}

		List<GraphNode> Trace(int[] parent, int i)
		{
			var path = new List<GraphNode>();
			for (; i >= 0; i = parent[i]) path.Add(nodes[i]);
			path.Reverse();
			return path;
		}

		/// <summary>Dijkstra from start: every node whose cost from start is below maxGScore, nearest first.</summary>
		internal List<GraphNode> NodesWithin(GridNode start, int maxGScore)
		{
			int n = nodes.Length;
			var g = new long[n];
			var closed = new bool[n];
			for (int i = 0; i < n; i++) g[i] = long.MaxValue;
			int straight = StraightCost, diagonal = DiagonalCost;
			var result = new List<GraphNode>();
			var open = new PriorityQueue<int, long>();
			g[start.index] = 0;
			open.Enqueue(start.index, 0);
			while (open.Count > 0)
			{
				int i = open.Dequeue();
				if (closed[i]) continue;
				if (g[i] >= maxGScore) break;
				closed[i] = true;
				result.Add(nodes[i]);
				for (int d = 0; d < 8; d++)
				{
					int j = Neighbour(i, d);
					if (j < 0 || closed[j]) continue;
					long cost = g[i] + (d < 4 ? straight : diagonal);
					if (cost < g[j])
					{
						g[j] = cost;
						open.Enqueue(j, cost);
					}
				}
			}
			return result;
		}
	}
}
