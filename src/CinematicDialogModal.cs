/*
 * Shows the modal while a cinematic dialog runs by setting modalVisible on the dialog start and
 * end events. The listeners are added on enable and removed on disable, so events raised while
 * disabled are missed.
 */
using UnityEngine;

public class CinematicDialogModal : Modal {
	protected override void OnEnable() {
		GameEvents.Events.instance.AddListener<GameEvents.CinematicDialogStartEvent>( onCinematicDialogStart );
		GameEvents.Events.instance.AddListener<GameEvents.CinematicDialogEndEvent>( onCinematicDialogEnd );
	}

	protected override void OnDisable() {
		GameEvents.Events.instance.RemoveListener<GameEvents.CinematicDialogStartEvent>( onCinematicDialogStart );
		GameEvents.Events.instance.RemoveListener<GameEvents.CinematicDialogEndEvent>( onCinematicDialogEnd );
	}

	private void onCinematicDialogStart( GameEvents.CinematicDialogStartEvent e ) {
		modalVisible = true;
	}
	private void onCinematicDialogEnd( GameEvents.CinematicDialogEndEvent e ) {
		modalVisible = false;
	}
}
