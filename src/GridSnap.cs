/*
 * Aligns an object with the nearest A* graph node, offsetting objects whose bounds span an even
 * number of tiles so they sit centered across them. Start reads the bounds once from the collider
 * or sprite, then snaps.
 */
using UnityEngine;
using Pathfinding;

public class GridSnap : MonoBehaviour
{
	[SerializeField] private Collider2D coll;
	[SerializeField] private SpriteRenderer sprite;
	private Bounds bounds;

	void Start ()
	{
		setBounds ();
		SnapToNode ();
	}

	public void SnapToNode ()
	{
		// A move happens only when the node nearest the offset position is not already exactly
		// there. The node is then looked up again from the unadjusted position.
		Vector3 centerAdj = getCenterAdjustment ();
		if (AstarPath.active != null)
		{
			NNInfo closestNode = AstarPath.active.GetNearest (transform.position + centerAdj);
			if (closestNode.node != null && transform.position + centerAdj != (Vector3)closestNode.node.position)
			{
				closestNode = AstarPath.active.GetNearest (transform.position);

				if(closestNode.node != null)
					SnapToNode(closestNode.node);
				else
					Debug.Log("Node is null");
			}
		}
	}

	public void SnapToNode (Pathfinding.GraphNode node)
	{
		transform.position = (Vector3)node.position + getCenterAdjustment ();
	}

	// This is to ensure things centered in the tile align correctly
	// Tiles only take up 1x1x0 in size, so this is to ensure buildings and big tiles are centered correctly
	private Vector3 getCenterAdjustment ()
	{
		// For example, 2×3 bounds give (-0.5, 0, 0): x is even and larger than 1, while y is odd.
		// 1×1 bounds give zero.
		Vector3 adj = Vector3.zero;
		if (bounds.size.x > 1 && Mathf.RoundToInt (bounds.size.x) % 2 == 0)
		{
			adj += new Vector3 (-0.5f, 0, 0);
		}

		if (bounds.size.y > 1 && Mathf.RoundToInt (bounds.size.y) % 2 == 0)
		{
			adj += new Vector3 (0, 0.5f, 0);
		}
		return adj;
	}

	void setBounds ()
	{
		if (coll == null)
		{
			coll = GetComponent<Collider2D> ();
		}

		if (sprite == null)
		{
			sprite = GetComponent<SpriteRenderer> ();
		}

		// An enabled collider takes priority over an enabled sprite. With neither, the bounds keep
		// their default zero size, so no offset applies.
		if (coll != null && coll.enabled)
		{
			bounds = coll.bounds;
		}
		else if (sprite != null && sprite.enabled)
		{
			bounds = sprite.bounds;
		}
	}
}
