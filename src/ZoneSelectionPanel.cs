/*
 * Passes the base inventory to one child display and the full zone list to another through
 * SendMessage.
 */
using System.Collections.Generic;
using UnityEngine;

public class ZoneSelectionPanel : MonoBehaviour {
	[SerializeField] GameObject baseDisplay;
	[SerializeField] GameObject zoneDisplay;
	
	public void SetZones(IEnumerable<Zone> zones) {
		if(baseDisplay) {
			baseDisplay.SendMessage("SetBaseInventory", GameState.BaseInventory);
		}
		if(zoneDisplay) {
			zoneDisplay.SendMessage("SetZones", zones);
		}
	}
}
