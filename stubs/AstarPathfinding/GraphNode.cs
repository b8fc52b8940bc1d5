// Stand-in for the A* Pathfinding Project's GraphNode and GridNode (Pathfinding): a cell of the grid graph.
namespace Pathfinding
{
	public abstract class GraphNode
	{
		/// <summary>World position in Int3 units (1000 a world unit).</summary>
		public Int3 position;

		internal int area;
		bool walkable = true;

		/// <summary>Whether paths may go through the node; setting it takes effect for the next path.</summary>
		public bool Walkable
		{
			get => walkable;
			set
			{
				if (walkable == value) return;
				walkable = value;
				OnWalkableChanged();
			}
		}

		internal abstract void OnWalkableChanged();
	}

	public class GridNode : GraphNode
	{
		internal readonly GridGraph graph;
		internal readonly int index;

		internal GridNode(GridGraph graph, int index)
		{
			this.graph = graph;
			this.index = index;
		}

		internal int XCoordinate => index % graph.width;

		internal int ZCoordinate => index / graph.width;

		internal override void OnWalkableChanged() => graph.areasDirty = true;
	}
}
