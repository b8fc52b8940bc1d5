/*
 * Shows the modal when a game mode must be chosen and hides it when the menu is hidden. These
 * listeners are added on top of the base Modal setup.
 */
using UnityEngine;

public class GameModeModal : Modal {
	protected override void OnEnable() {
		base.OnEnable();

		GameEvents.Events.instance.AddListener<GameEvents.ChooseGameModeEvent>( onChooseGameMode );
		GameEvents.Events.instance.AddListener<GameEvents.HideMenuEvent>( onHideMenu );
	}

	protected override void OnDisable() {
		base.OnDisable();

		GameEvents.Events.instance.RemoveListener<GameEvents.ChooseGameModeEvent>( onChooseGameMode );
		GameEvents.Events.instance.RemoveListener<GameEvents.HideMenuEvent>( onHideMenu );
	}

	private void onChooseGameMode( GameEvents.ChooseGameModeEvent e ) {
		modalVisible = true;
	}

	private void onHideMenu( GameEvents.HideMenuEvent e ) {
		modalVisible = false;
	}

	/// <summary>
	/// With this empty override, a close request from the panel does nothing, and hiding comes from
	/// HideMenuEvent instead.
	/// </summary>
	protected override void closeModal( UIPanel p ) {}
}
