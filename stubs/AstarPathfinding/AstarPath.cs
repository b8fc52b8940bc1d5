// Stand-in for the A* Pathfinding Project's AstarPath (global namespace, as in the package) and OnScanDelegate (Pathfinding): scans the graphs, answers nearest-node queries and runs paths.
using System;
using Pathfinding;
using UnityEngine;

namespace Pathfinding
{
	public delegate void OnScanDelegate(AstarPath script);
}

/// <summary>
/// The pathfinding component of a scene: <see cref="active"/> while it lives. Scan() fires OnPreScan, scans every graph
/// (walkability from Physics2D) and fires OnPostScan. StartPath calculates a path at once and calls its callback.
/// </summary>
public class AstarPath : MonoBehaviour
{
	public static AstarPath active;

	public static OnScanDelegate OnPreScan;
	public static OnScanDelegate OnPostScan;

	public AstarData data = new AstarData();

	/// <summary>Nearest-node searches for paths look this far (world units) at most.</summary>
	public float maxNearestNodeDistance = 100f;

	public AstarData astarData => data;

	public NavGraph[] graphs => data.graphs;

	void Awake()
	{
		active = this;
	}

	void OnDestroy()
	{
		if (active == this) active = null;
	}

	public void Scan()
	{
		OnPreScan?.Invoke(this);
		foreach (NavGraph graph in data.graphs) graph.ScanInternal();
		OnPostScan?.Invoke(this);
	}

	/// <summary>The node nearest the position, walkable or not (the grid cell under it, clamped into the grid).</summary>
	public NNInfo GetNearest(Vector3 position) => Nearest(position, null, float.PositiveInfinity);

	/// <summary>The walkable node nearest the position (within maxNearestNodeDistance), in the given area unless area is 0.</summary>
	internal GraphNode NearestWalkable(Vector3 position, int area)
	{
		foreach (NavGraph g in data.graphs)
			if (g is GridGraph grid) grid.UpdateAreas();
		return Nearest(position, n => n.Walkable && (area == 0 || n.area == area), maxNearestNodeDistance).node;
	}

	NNInfo Nearest(Vector3 position, Func<GraphNode, bool> suitable, float maxDistance)
	{
		NNInfo best = new NNInfo();
		float bestSqr = float.PositiveInfinity;
		foreach (NavGraph graph in data.graphs)
		{
			NNInfo info = graph.GetNearest(position, suitable, maxDistance);
			if (info.node == null) continue;
			float sqr = ((Vector3)info.node.position - position).sqrMagnitude;
			if (sqr < bestSqr)
			{
				bestSqr = sqr;
				best = info;
			}
		}
		return best;
	}

	/// <summary>Calculates the path on the active AstarPath and calls its callback (an exception there is logged).</summary>
	public static void StartPath(Path p, bool pushToFront = false)
	{
		AstarPath astar = active;
		if (ReferenceEquals(astar, null))
		{
			Debug.LogError("There is no AstarPath object in the scene or it has not been initialized yet");
			return;
		}
		p.Calculate(astar);
		if (p.error) Debug.LogWarning("Path Failed : " + p.errorLog);
		try
		{
			p.callback?.Invoke(p);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}
}
