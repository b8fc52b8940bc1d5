/*
 * Shows the details of one chosen objective and lets the player go back or move on to its loadout.
 * SetObjective stores the objective and passes the base inventory, the objective's zone and the
 * objective itself to three child displays by Unity SendMessage. The back and loadout handlers
 * read that stored objective, so both buttons do nothing until SetObjective has run once.
 */
using UnityEngine;

public class ObjectiveDetailsPanel : MonoBehaviour {
	[SerializeField] GameObject baseDisplay;
	[SerializeField] GameObject zoneDisplay;
	[SerializeField] GameObject objectiveDisplay;
	[SerializeField] ButtonUI backButton;
	[SerializeField] ButtonUI loadoutButton;

	Objective objective;
	
	/// <summary>
	/// Button handlers are wired once here; each assignment replaces any earlier OnClick instead of
	/// adding to it.
	/// </summary>
	void Awake() {
		if(backButton) {
			backButton.OnClick = onClickBack;
		}
		if(loadoutButton) {
			loadoutButton.OnClick = onClickLoadout;
		}
	}
	
	public void SetObjective(Objective objective) {
		this.objective = objective;
		if(baseDisplay) {
			baseDisplay.SendMessage("SetBaseInventory", GameState.BaseInventory);
		}
		if(zoneDisplay) {
			zoneDisplay.SendMessage("SetZone", objective.Zone);
		}
		if(objectiveDisplay) {
			objectiveDisplay.SendMessage("SetObjective", objective);
		}
	}
	
	/// <summary>
	/// Returns to the chooser screen for the objective's own zone rather than for a fixed zone.
	/// </summary>
	void onClickBack() {
		if(objective != null) {
			GameEvents.Events.instance.Raise(new GameEvents.ShowScreenEvent<ObjectiveScreensManager.Screen>(){Screen = ObjectiveScreensManager.Screen.Chooser, Zone = objective.Zone});
		}
	}
	
	/// <summary>
	/// Hands the stored objective to whoever listens for the loadout event; this panel does not
	/// open the loadout itself.
	/// </summary>
	void onClickLoadout() {
		if(objective != null) {
			GameEvents.Events.instance.Raise(new GameEvents.LoadoutObjectiveEvent(){Objective = objective});
		}
	}
}
