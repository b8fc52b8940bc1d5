/*
 * Shows a details card for the node named in each ShowMapNodeEvent, listening only while enabled.
 * An event with a null node only clears the existing cards.
 */
using UnityEngine;
using GameEvents;

public class MapNodeDetailsSelect : MapNodeDetails
{
	//---------------------------------------- MONOBEHAVIOR METHODS ---------------------------------------- 

	void OnEnable()
	{
		Events.instance.AddListener<ShowMapNodeEvent>(onSelectNode);
	}

	void OnDisable()
	{
		Events.instance.RemoveListener<ShowMapNodeEvent>(onSelectNode);
	}

	//---------------------------------------- EVENT METHODS ---------------------------------------- 

	void onSelectNode(ShowMapNodeEvent e) {
		clearNodeCards();
		if (e.Node != null) {
			clearNodeCards();
			showNodeCard(e.RT, e.Node, e.Objective);
		}
	}
}
