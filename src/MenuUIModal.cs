/*
 * Opens and closes the main menu modal from input and menu events. Update ignores the Title scene:
 * Open Main Menu raises a show or hide event, and Open Settings opens the Settings screen or hides
 * the menu. Showing goes through showMenu, which sets modalVisible and raises a screen event only
 * when the modal is not already visible, passing the character from the last ShowMenuEvent. Hiding
 * raises HideHelpEvent and clears the flag.
 */
using UnityEngine;

public class MenuUIModal : Modal
{
	/// <summary>
	/// Set by each ShowMenuEvent and kept afterwards, so opening Settings by key reuses the last
	/// character.
	/// </summary>
	private Character character;

	protected override void OnEnable()
	{
		GameEvents.Events.instance.AddListener<GameEvents.ShowMenuEvent>(onShowMenu);
		GameEvents.Events.instance.AddListener<GameEvents.HideMenuEvent>(onHideMenu);

		base.OnEnable();
	}

	protected override void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.ShowMenuEvent>(onShowMenu);
		GameEvents.Events.instance.RemoveListener<GameEvents.HideMenuEvent>(onHideMenu);

		base.OnDisable();
	}

	private void Update()
	{
		if (GameManager.IsTitleScene)
		{
			return;
		}

		// Either input layer toggles the menu, and handling goes through the same events other
		// code raises.
		if (InputConsolidated.IsButtonDown("Open Main Menu", InputConsolidated.InputLayer.Game) || InputConsolidated.IsButtonDown("Open Main Menu", InputConsolidated.InputLayer.Modal))
		{
			if (modalVisible)
			{
				GameEvents.Events.instance.Raise(new GameEvents.HideMenuEvent());
			}
			else
			{
				GameEvents.Events.instance.Raise(new GameEvents.ShowMenuEvent());
			}
		}

		if (InputConsolidated.IsButtonDown("Open Settings", InputConsolidated.InputLayer.Game) || InputConsolidated.IsButtonDown("Open Settings", InputConsolidated.InputLayer.Modal))
		{
			if (modalVisible)
			{
				GameEvents.Events.instance.Raise(new GameEvents.HideMenuEvent());
			}
			else
			{
				// Settings opens directly rather than through ShowMenuEvent, so the stored
				// character is not replaced.
				showMenu(MainMenu.Screen.Settings);
			}

			return;
		}
	}

	private void onShowMenu(GameEvents.ShowMenuEvent e)
	{
		character = e.Character;
		showMenu(e.Screen);
	}

	private void onHideMenu(GameEvents.HideMenuEvent e)
	{
		hideMenu();
	}

	protected override void closeModal(UIPanel p)
	{
		base.closeModal(p);
	}

	private void showMenu(MainMenu.Screen screen)
	{
		showMenu(new GameEvents.ShowScreenEvent<MainMenu.Screen>()
		{
			Screen = screen,
			Character = character
		});
	}

	private void showMenu(GameEvents.ShowScreenEvent<MainMenu.Screen> e)
	{
		// While the modal is visible, further show requests are ignored, including ones for a
		// different screen.
		if (!modalVisible)
		{
			modalVisible = true;
			GameEvents.Events.instance.Raise(e);
		}
	}

	private void hideMenu()
	{
		// Raises HideHelpEvent before clearing the flag, so the next show request is accepted.
		GameEvents.Events.instance.Raise(new GameEvents.HideHelpEvent());
		modalVisible = false;
	}
}
