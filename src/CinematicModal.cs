/*
 * Toggles modal visibility on cinematic start and end events. The listeners are registered before
 * the base Modal's enable logic runs and removed before its disable logic.
 */
using UnityEngine;

public class CinematicModal : Modal {
	protected override void OnEnable() {
		GameEvents.Events.instance.AddListener<GameEvents.CinematicStartEvent>( onCinematicStart );
		GameEvents.Events.instance.AddListener<GameEvents.CinematicEndEvent>( onCinematicEnd );
		base.OnEnable();
	}

	protected override void OnDisable() {
		GameEvents.Events.instance.RemoveListener<GameEvents.CinematicStartEvent>( onCinematicStart );
		GameEvents.Events.instance.RemoveListener<GameEvents.CinematicEndEvent>( onCinematicEnd );
		base.OnDisable();
	}

	private void onCinematicStart( GameEvents.CinematicStartEvent e ) {
		modalVisible = true;
	}
	private void onCinematicEnd( GameEvents.CinematicEndEvent e ) {
		modalVisible = false;
	}
}
