// Stand-in for the A* Pathfinding Project's NNInfo (Pathfinding): the result of a nearest-node query.
using UnityEngine;

namespace Pathfinding
{
	public struct NNInfo
	{
		public GraphNode node;

		/// <summary>The queried position clamped into the node's cell.</summary>
		public Vector3 position;

		internal NNInfo(GraphNode node, Vector3 query, float nodeSize)
		{
			this.node = node;
			Vector3 c = (Vector3)node.position;
			float h = nodeSize * 0.5f;
			position = new Vector3(Mathf.Clamp(query.x, c.x - h, c.x + h), Mathf.Clamp(query.y, c.y - h, c.y + h), c.z);
		}
	}
}
