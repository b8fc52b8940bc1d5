/*
 * A button that opens the class modal when clicked and is interactable only while the latest
 * ChangeStatPointEvent reports points left above zero.
 */
using GameEvents;

public class ClassAddButton : ButtonUI {
	protected override void OnEnable(){
		base.OnEnable ();
		Events.instance.AddListener<AddClassEvent> (onAddClass);
		Events.instance.AddListener<ChangeStatPointEvent> (onChangePoints);
	}
	protected override void OnDisable(){
		base.OnDisable ();
		Events.instance.RemoveListener<AddClassEvent> (onAddClass);
		Events.instance.RemoveListener<ChangeStatPointEvent> (onChangePoints);
	}
	void onAddClass(AddClassEvent e){

	}
	void onChangePoints(ChangeStatPointEvent e){
		Interactable = e.PointsLeft > 0;
	}
	protected override void onClick(){
		Events.instance.Raise (new OpenClassModalEvent());
	}
}
