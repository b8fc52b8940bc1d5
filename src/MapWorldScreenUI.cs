/*
 * Fills the world map with one zone button per zone, and opens the objective chooser screen
 * whenever a map node is selected. SetZones clears existing children first, so calling it again
 * replaces the buttons.
 */
using GameEvents;
using UnityEngine;

public class MapWorldScreenUI : MonoBehaviour
{
	[SerializeField] GameObject zoneDisplayPrefab;
	[SerializeField] Transform parent;


	//---------------------------------------- MONOBEHAVIOR METHODS ---------------------------------------- 

	void OnEnable()
	{
		Events.instance.AddListener<SelectMapNodeEvent>(onSelectMapNode);
	}

	void OnDisable()
	{
		Events.instance.RemoveListener<SelectMapNodeEvent>(onSelectMapNode);
	}

	//---------------------------------------- CLASS METHODS ---------------------------------------- 
	public void SetZones(Zone[] zones) {
		parent.ClearChildren();
		foreach (var z in zones) {
			addZone(z);
		}
	}

	void addZone(Zone zone) {
		var zoneButton = UIUtils.InstantiatePrefab(zoneDisplayPrefab, parent);
		zoneButton.SendMessage("SetNode", zone);
	}

	void onSelectMapNode(SelectMapNodeEvent e) {
		// The selected node is cast to Zone, so every node selected while this is listening must
		// be a Zone.
		Events.instance.Raise(new ShowScreenEvent<ObjectiveScreensManager.Screen> {
			Screen = ObjectiveScreensManager.Screen.Chooser,
			Zone = (Zone)e.Node
		});
	}
}
