/*
 * A grid button for one CharacterClass, set through SetClass. A click raises ShowDisplayItemEvent
 * with that class; every ClassButton hears it and marks itself selected only if it shows the same
 * class, while a null item clears them all. Selection while a controller is in use also raises
 * PreviewClassEvent, so the class screen follows the highlight.
 */
using UnityEngine.EventSystems;
using GameEvents;

public class ClassButton : ButtonUI {
	CharacterClass displayedClass;
	protected override void OnEnable(){
		base.OnEnable ();
		Events.instance.AddListener<ShowDisplayItemEvent> (onSelectClass);
	}
	protected override void OnDisable(){
		base.OnDisable ();
		Events.instance.RemoveListener<ShowDisplayItemEvent> (onSelectClass);
	}
	void Start () {
	}
	protected override void onClick(){
		if (displayedClass != null && displayedClass != null) {
			Events.instance.Raise (new ShowDisplayItemEvent { DisplayItem = displayedClass});
		}
	}
	public override void OnSelect (BaseEventData eventData)
	{
		if (InputConsolidated.IsControllerInUse && displayedClass != null) {
			Events.instance.Raise (new PreviewClassEvent { Class = displayedClass });
		}
		base.OnSelect (eventData);
	}
	void onSelectClass(ShowDisplayItemEvent e){
		if (e.DisplayItem is CharacterClass) {
			Selected = e.DisplayItem == displayedClass;
		} else if(e.DisplayItem == null){
			Selected = false;
		}
	}
	public void SetClass(CharacterClass c){
		displayedClass = c;
	}
}
