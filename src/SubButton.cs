/*
 * A button for one sub: selecting it with a controller previews the sub, and clicking raises a
 * show event followed by a select event for the same sub.
 */
using UnityEngine.EventSystems;

public class SubButton : ButtonUI {
	Sub sub;
	
	public void SetSub(Sub sub) {
		this.sub = sub;
	}
	
	public override void OnSelect (BaseEventData eventData) {
		base.OnSelect(eventData);
		if(InputConsolidated.IsControllerInUse) {
			GameEvents.Events.instance.Raise(new GameEvents.PreviewSubEvent() { Sub = sub});
		}
	}

	/// <summary>
	/// Show is raised before select, so listeners see the events in that order.
	/// </summary>
	protected override void onClick () {
		GameEvents.Events.instance.Raise(new GameEvents.ShowSubEvent(){Sub = sub});
		GameEvents.Events.instance.Raise(new GameEvents.SelectSubEvent(){Sub = sub});
	}
}
