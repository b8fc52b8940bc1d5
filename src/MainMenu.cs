/*
 * Wires a ScreenManager over the Screen enum. Awake matches each navigation child to a Screen
 * through UIUtils.ParseChildrenToEnum and makes its button raise ShowScreenEvent; it also binds
 * the fixed buttons to their handlers. Showing a screen sets IsOpen, selects the matching
 * navigation button and pushes the menu's panel onto InputConsolidated. close() undoes all three,
 * whether it is reached by HideMenuEvent, the panel's cancel or OnDisable. Quit and exit act only
 * when the confirm's callback gets true.
 */
using System.Collections.Generic;
using GameEvents;
using I2.Loc;
using UnityEngine;

// The main / pause menu inside MenuUIModal: its screens (team, character and follower details, settings, controls) open
// on ShowScreenEvent<MainMenu.Screen>; its buttons quit to the title or exit the game after a confirm, and open the
// credits, the bug report, the language choice and (convention build) the scoreboard.
public class MainMenu : ScreenManager<MainMenu.Screen>
{
	public enum Screen
	{
		Team,
		CharacterDetails,
		FollowDetails,
		Settings,
		Controls
	}

	/// <summary>
	/// Set true in onShowScreen and false in close, so it stays right whatever closes the menu.
	/// </summary>
	public static bool IsOpen { get; private set; }

	// Buttons named after the screens they open.
	[SerializeField] Transform navigation;
	[SerializeField] ButtonUI closeButton;
	[SerializeField] ButtonUI quitButton;
	[SerializeField] ButtonUI exitButton;
	[SerializeField] ButtonUI creditsButton;
	[SerializeField] ButtonUI bugReportButton;
	[SerializeField] ButtonUI languageButton;
	[SerializeField] ButtonUI scoreboardButton;

	UIPanel panel;
	/// <summary>
	/// Starts empty, so startupScreen's loop does nothing when no navigation transform is set.
	/// </summary>
	Dictionary<Screen, GameObject> navigationButtons = new Dictionary<Screen, GameObject>();

	protected override void Awake()
	{
		base.Awake();
		panel = UIUtils.GetOrAddComponent<UIPanel>(gameObject);
		panel.OnCancelEvent += onCancel;

		if (navigation)
		{
			navigationButtons = UIUtils.ParseChildrenToEnum<Screen>(navigation);
			foreach (KeyValuePair<Screen, GameObject> pair in navigationButtons)
			{
				ButtonUI button = pair.Value.GetComponent<ButtonUI>();
				Screen screen = pair.Key;
				if (button)
				{
					// Each closure captures its own copy of screen, so every button opens its own
					// screen.
					button.OnClick = () => Events.instance.Raise(new ShowScreenEvent<Screen> { Screen = screen });
				}
			}
		}
		if (closeButton) closeButton.OnClick = onClickClose;
		if (quitButton) quitButton.OnClick = onClickQuit;
		if (exitButton) exitButton.OnClick = onClickExit;
		if (creditsButton) creditsButton.OnClick = onClickCredits;
		if (bugReportButton) bugReportButton.OnClick = onClickBugReport;
		if (languageButton) languageButton.OnClick = onClickLanguage;
		if (scoreboardButton) scoreboardButton.OnClick = onClickScoreboard;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		Events.instance.AddListener<HideMenuEvent>(onHideMenu);
		// Visibility is refreshed on each enable: quit is hidden in the title scene, and the
		// scoreboard shows only in the convention scene.
		if (quitButton) quitButton.gameObject.SetActive(!GameManager.IsTitleScene);
		if (scoreboardButton) scoreboardButton.gameObject.SetActive(GameManager.IsConventionScene);
	}

	protected override void OnDisable()
	{
		Events.instance.RemoveListener<HideMenuEvent>(onHideMenu);
		base.OnDisable();
		// Closing on disable leaves IsOpen false and the panel off the input stack when the menu
		// object goes inactive.
		close();
	}

	protected override void onShowScreen(ShowScreenEvent<Screen> e)
	{
		IsOpen = true;
		base.onShowScreen(e);
	}

	protected override void startupScreen(Screen screen)
	{
		foreach (KeyValuePair<Screen, GameObject> pair in navigationButtons)
		{
			ButtonUI button = pair.Value.GetComponent<ButtonUI>();
			if (button)
			{
				// Only the button for the opened screen ends up selected; all others are
				// deselected.
				button.Selected = pair.Key == screen;
			}
		}
		sendScreenData();
		InputConsolidated.AddPanel(panel);
	}

	void onHideMenu(HideMenuEvent e)
	{
		close();
	}

	void close()
	{
		IsOpen = false;
		// Hides every screen, not just the open one.
		foreach (GameObject screen in screens.Values)
		{
			screen.SetActive(false);
		}
		openScreen = null;
		InputConsolidated.RemovePanel(panel);
	}

	void onCancel(UIPanel p)
	{
		// Cancel goes through HideMenuEvent rather than calling close(), so other HideMenuEvent
		// listeners react too.
		onClickClose();
	}

	void onClickClose()
	{
		Events.instance.Raise(new HideMenuEvent());
	}

	void onClickQuit()
	{
		Events.instance.Raise(new OpenConfirmEvent
		{
			Message = ScriptLocalization.code_quit_confirm,
			Action = quit =>
			{
				if (quit)
				{
					// The menu is hidden before QuitEvent is raised.
					Events.instance.Raise(new HideMenuEvent());
					Events.instance.Raise(new QuitEvent());
				}
			}
		});
	}

	void onClickExit()
	{
		Events.instance.Raise(new OpenConfirmEvent
		{
			Message = ScriptLocalization.code_exit_confirm,
			Action = exit =>
			{
				if (exit)
				{
					Events.instance.Raise(new ExitEvent());
				}
			}
		});
	}

	void onClickCredits()
	{
		// The menu is hidden before the credits are shown.
		Events.instance.Raise(new HideMenuEvent());
		Events.instance.Raise(new ShowCreditsEvent());
	}

	void onClickBugReport()
	{
		Events.instance.Raise(new OpenBugReportEvent());
	}

	void onClickLanguage()
	{
		Events.instance.Raise(new ShowLanguageModalEvent());
	}

	void onClickScoreboard()
	{
		Events.instance.Raise(new ShowScoreboardEvent());
	}
}
