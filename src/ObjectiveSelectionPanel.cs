/*
 * Fills the objective selection screen for one zone: the base inventory, the zone and its
 * objective list go to three child displays by SendMessage. Afterwards the zone's first objective
 * is selected automatically by raising a show-objective event.
 */
using System.Linq;
using UnityEngine;
using DG.Tweening;

public class ObjectiveSelectionPanel : MonoBehaviour {
	[SerializeField] GameObject baseDisplay;
	[SerializeField] GameObject zoneDisplay;
	[SerializeField] GameObject objectivesDisplay;
	[SerializeField] ButtonUI backButton;

	void Awake() {
	}
	
	public void SetZone(Zone zone) {
		if(baseDisplay) {
			baseDisplay.SendMessage("SetBaseInventory", GameState.BaseInventory);
		}
		if(zoneDisplay) {
			zoneDisplay.SendMessage("SetZone", zone);
		}
		if(objectivesDisplay) {
			objectivesDisplay.SendMessage("SetObjectives", zone.Objectives);
		}	
		// A zone with no objectives yields null here and no selection event is raised.
		var initialSelect = zone.Objectives.FirstOrDefault();
		if(initialSelect != null) {
			// Raised through a 0.1-second delayed call instead of at once, so it fires only after
			// this method and the messages sent above have completed.
			DOVirtual.DelayedCall(0.1f, ()=>{GameEvents.Events.instance.Raise(new GameEvents.ShowObjectiveEvent(){Objective = initialSelect});});
		}
	}
}
