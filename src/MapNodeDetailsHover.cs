/*
 * Shows a details card for whichever map node is hovered, and removes it when the hover ends or
 * the player starts a move. Listeners exist only while the component is enabled, so a disabled
 * instance ignores both events.
 */
using UnityEngine;
using GameEvents;

public class MapNodeDetailsHover : MapNodeDetails
{
	//---------------------------------------- MONOBEHAVIOR METHODS ---------------------------------------- 

	void OnEnable()
	{
		Events.instance.AddListener<HoverMapNodeEvent>(onHoverNode);
		Events.instance.AddListener<PlayerNodeMoveEvent>(onMovePlayer);
	}

	void OnDisable()
	{
		Events.instance.RemoveListener<HoverMapNodeEvent>(onHoverNode);
		Events.instance.RemoveListener<PlayerNodeMoveEvent>(onMovePlayer);
	}

	//---------------------------------------- EVENT METHODS ---------------------------------------- 

	void onHoverNode(HoverMapNodeEvent e) {
		// Cards are cleared on every hover event, so an empty hover event (null node) just hides
		// the card.
		clearNodeCards();
		if (e.Node != null) {
			showNodeCard(e.RT, e.Node, e.Objective);
		}
	}

	void onMovePlayer(PlayerNodeMoveEvent e) {
		clearNodeCards();
	}
}
