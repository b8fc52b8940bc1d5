/*
 * Builds a help screen with a cover page and a hints page on the generic ScreenManager. Startup
 * first rebuilds the navigation buttons, then opens the cover screen. Each button raises
 * ShowScreenEvent for its screen.
 */
using System;
using I2.Loc;
using TMPro;
using UnityEngine;

/// <summary>
/// Should implement ScreenManager
/// </summary>
public class HelpModal : ScreenManager<HelpModal.Screen> {
	public enum Screen {
		None,
		Cover,
		Hints,
	}
	// Fields
	[SerializeField] private Transform buttonParent;
	[SerializeField] private GameObject buttonPrefab;
	private UIPanel panel;

	// Inits
	protected override void Awake() {
		base.Awake();
		panel = UIUtils.GetOrAddComponent<UIPanel>(this.gameObject);
	}

	// Public Methods

	public void Startup() {
		setupButtons();
		showScreen(getStartScreen());
	}

	protected override Screen getStartScreen() {
		return Screen.Cover;
	}

	protected override void startupScreen (Screen screen) {

	}

	private void setupButtons() {
		UIUtils.ClearChildren( buttonParent );
		foreach( Screen screen in System.Enum.GetValues( typeof( Screen ) ) ) {
			// Creates one button per Screen value except None, and skips Hints when the language
			// is not English. Each label uses the enum name as its translation key.
			if( screen != Screen.None && (Language.IsEnglish || screen != Screen.Hints)) {
				GameObject go 				= UIUtils.InstantiatePrefab( buttonPrefab, buttonParent, null );
				ButtonUI button 			= go.GetComponent<ButtonUI>();
				TextMeshProUGUI label 		= go.GetComponentInChildren<TextMeshProUGUI>();
				if( button != null ) clickAndLoadScreen( button, screen );
				if( label != null ) label.text = LocalizationManager.GetTranslation(screen.ToString());
			}
		}
	}

	private void clickAndLoadScreen(ButtonUI button, HelpModal.Screen screen) {
		// Selecting a button, for example by controller focus, switches the screen just as
		// clicking does.
		button.OnSelectEvent = () => {
			GameEvents.Events.instance.Raise(new GameEvents.ShowScreenEvent<Screen>() { Screen = screen});
		};
		button.OnClick = () => {
			GameEvents.Events.instance.Raise(new GameEvents.ShowScreenEvent<Screen>() { Screen = screen});
		};
	}
}
