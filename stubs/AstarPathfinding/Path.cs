// Stand-in for the A* Pathfinding Project's Path, ABPath, ConstantPath and OnPathDelegate (Pathfinding): path requests and their results.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public delegate void OnPathDelegate(Path p);

	public abstract class Path
	{
		/// <summary>Called with the path once it is calculated (or failed).</summary>
		public OnPathDelegate callback;

		/// <summary>The world positions of the path's nodes, from the start node to the end node.</summary>
		public List<Vector3> vectorPath = new List<Vector3>();

		internal List<GraphNode> path = new List<GraphNode>();
		internal string errorLog = "";

		public bool error { get; private set; }

		/// <summary>Sum of the distances between the points of vectorPath.</summary>
		public float GetTotalLength()
		{
			float total = 0f;
			for (int i = 1; i < vectorPath.Count; i++) total += Vector3.Distance(vectorPath[i - 1], vectorPath[i]);
			return total;
		}

		internal void Fail(string message)
		{
			error = true;
			errorLog = message;
		}

		/// <summary>Searches the graph; on failure calls <see cref="Fail"/>.</summary>
		internal abstract void Calculate(AstarPath astar);

		internal void SetNodes(List<GraphNode> nodes)
		{
			path = nodes;
			vectorPath = new List<Vector3>(nodes.Count);
			foreach (GraphNode n in nodes) vectorPath.Add((Vector3)n.position);
		}
	}

	/// <summary>A path from a start point to an end point: from the walkable node nearest the start to the walkable node nearest
	/// the end that can be reached from it, the shortest way.</summary>
	public class ABPath : Path
	{
		internal Vector3 startPoint;
		internal Vector3 endPoint;

		public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
			=> new ABPath { startPoint = start, endPoint = end, callback = callback };

		internal override void Calculate(AstarPath astar)
		{
			GridNode startNode = astar.NearestWalkable(startPoint, 0) as GridNode;
			if (startNode == null)
			{
				Fail("Couldn't find a close node to the start point");
				return;
			}
			GridNode endNode = astar.NearestWalkable(endPoint, startNode.area) as GridNode;
			if (endNode == null)
			{
				Fail("Couldn't find a close node to the end point");
				return;
			}
			List<GraphNode> nodes = startNode.graph == endNode.graph ? startNode.graph.FindPath(startNode, endNode) : null;
			if (nodes == null)
			{
				Fail("Searched whole area but could not find target");
				return;
			}
			SetNodes(nodes);
		}
	}

	/// <summary>Every node that can be reached from the start point with a cost below maxGScore (Int3 units: 1000 a straight step).</summary>
	public class ConstantPath : Path
	{
		public List<GraphNode> allNodes = new List<GraphNode>();

		internal Vector3 startPoint;
		internal int maxGScore;

		public static ConstantPath Construct(Vector3 start, int maxGScore, OnPathDelegate callback = null)
			=> new ConstantPath { startPoint = start, maxGScore = maxGScore, callback = callback };

		internal override void Calculate(AstarPath astar)
		{
			GridNode startNode = astar.NearestWalkable(startPoint, 0) as GridNode;
			if (startNode == null)
			{
				Fail("Couldn't find a close node to the start point");
				return;
			}
			allNodes = startNode.graph.NodesWithin(startNode, maxGScore);
			SetNodes(new List<GraphNode> { startNode });
		}
	}
}
