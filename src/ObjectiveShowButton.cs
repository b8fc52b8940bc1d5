/*
 * A button for one objective that stays highlighted while that objective is the one shown.
 * Clicking raises a show-objective event; every enabled button of this type listens for that event
 * and sets Selected only if the event's objective is its own. Controller selection raises a
 * separate preview event instead.
 */
using UnityEngine.EventSystems;

public class ObjectiveShowButton : ButtonUI {
	Objective objective;
	
	protected override void OnEnable() {
		base.OnEnable();
		GameEvents.Events.instance.AddListener<GameEvents.ShowObjectiveEvent>(onShowNode);
	}
	
	protected override void OnDisable() {
		base.OnDisable();
		GameEvents.Events.instance.RemoveListener<GameEvents.ShowObjectiveEvent>(onShowNode);
	}

	public void SetObjective(Objective objective) {
		this.objective = objective;
	}

	public void SetDisplayItem(IDisplay item) {
		if(item is Objective) {
			SetObjective((Objective)item);
		}
	}
	
	/// <summary>
	/// A true/false comparison, so a button whose objective differs from the shown one is
	/// deselected.
	/// </summary>
	void onShowNode(GameEvents.ShowObjectiveEvent e) {
		Selected = e.Objective == objective;
	}
	
	public override void OnSelect (BaseEventData eventData) {
		base.OnSelect(eventData);
		// Previews only while a controller is in use; other input relies on a click.
		if(InputConsolidated.IsControllerInUse) {
			GameEvents.Events.instance.Raise(new GameEvents.PreviewObjectiveEvent() {
					Objective = objective
				});		
		}
	}

	protected override void onClick () {
		GameEvents.Events.instance.Raise(new GameEvents.ShowObjectiveEvent(){Objective = objective});
	}
}
