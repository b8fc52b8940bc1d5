// Stand-in for the A* Pathfinding Project's AstarData (Pathfinding): the graphs of an AstarPath.
using System;

namespace Pathfinding
{
	public class AstarData
	{
		/// <summary>The active AstarPath (the old static shortcut).</summary>
		public static AstarPath active => AstarPath.active;

		public NavGraph[] graphs = new NavGraph[0];

		/// <summary>The first grid graph.</summary>
		public GridGraph gridGraph { get; private set; }

		/// <summary>Adds a new graph of the given type (GridGraph).</summary>
		public NavGraph AddGraph(Type type)
		{
			var graph = (NavGraph)Activator.CreateInstance(type);
			Array.Resize(ref graphs, graphs.Length + 1);
			graphs[graphs.Length - 1] = graph;
			if (gridGraph == null && graph is GridGraph grid) gridGraph = grid;
			return graph;
		}
	}
}
