/*
 * Subclasses call showNodeCard to spawn a card from nodeCardPrefab for a node and clearNodeCards
 * to destroy all of them; the cards list is the only record of what was spawned.
 */
using System.Collections.Generic;
using UnityEngine;

// Base of the map's node cards: a card with a node's details (and its objective) placed beside the node's button.
public class MapNodeDetails : MonoBehaviour
{
	[SerializeField] protected GameObject nodeCardPrefab;
	[SerializeField] protected RectTransform cardParent;

	/// <summary>
	/// Entries may already be destroyed by Unity, hence the null check when clearing.
	/// </summary>
	readonly List<GameObject> cards = new List<GameObject>();

	protected void clearNodeCards()
	{
		foreach (GameObject card in cards)
		{
			if (card != null)
			{
				Destroy(card);
			}
		}
		cards.Clear();
	}

	protected void showNodeCard(RectTransform relativeTo, IScreenNode node, Objective objective)
	{
		RectTransform parent = cardParent != null ? cardParent : transform as RectTransform;
		GameObject card = UIUtils.InstantiatePrefab(nodeCardPrefab, parent);
		if (card == null)
		{
			return;
		}
		cards.Add(card);
		card.SetActive(true);
		// DontRequireReceiver lets the prefab lack a SetNode or SetObjective handler without an
		// error.
		card.SendMessage("SetNode", node, SendMessageOptions.DontRequireReceiver);
		if (objective != null)
		{
			card.SendMessage("SetObjective", objective, SendMessageOptions.DontRequireReceiver);
		}
		RectTransform box = card.GetComponent<RectTransform>();
		// Positioning is skipped when the card has no RectTransform or no anchor was given.
		if (box != null && relativeTo != null && parent != null)
		{
			UIUtils.PositionHoverBox(relativeTo, box, parent);
		}
	}
}
