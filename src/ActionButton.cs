/*
 * A base for HUD buttons that are bound to a named input action as well as to clicks. Each frame,
 * Update polls ArenaInput for the bound action and runs the same onClick a mouse click would run.
 * Assigning Action also passes it to a sibling ShowJoystickGlyph, if there is one. While the
 * button is enabled it listens for ShowInteractionEvent, and subclasses decide how to react to it
 * and how to show their help.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class ActionButton : ButtonUI, IHotKey {

	[SerializeField] private GameObject helpDisplay;
	[SerializeField] private Image icon;

	/// <summary>
	/// Stays null until a value with HasValue is assigned, so Update does nothing for a fresh
	/// button.
	/// </summary>
	private GameAction action;
	public GameAction Action {
		get {
			return action;
		}
		set {
			// Values without HasValue are ignored, so the previous action and glyph stay in place.
			if (value.HasValue) {
				action = value;
				// The glyph is looked up on first use and then cached; if none is found, later
				// assignments look again.
				if (glyph == null) {
					glyph = GetComponent<ShowJoystickGlyph>();
				}
				if (glyph != null) {
					glyph.Action = value;
				}
			}			
		}
	}

	protected override void Awake() {
		base.Awake();
	}

	protected override void Update() {
		base.Update();
		if (action != null && (!string.IsNullOrEmpty(action.Name) || action.Name != "None") && ArenaInput.IsActionTriggered(action.Name)) {
			// The hotkey is ignored while a tutorial dialog is open and while this button is
			// already Selected.
			if ((!GameManager.IsTutorial || !DialogDisplayUI.Open) && !Selected) {
				onClick();
			}
		}
	}

	protected override void OnEnable() {
		base.OnEnable();
		GameEvents.Events.instance.AddListener<GameEvents.ShowInteractionEvent>(onShowInteraction);
	}

	protected override void OnDisable() {
		base.OnDisable();
		GameEvents.Events.instance.RemoveListener<GameEvents.ShowInteractionEvent>(onShowInteraction);
	}

    protected virtual void Start() {
		if (helpDisplay) {
			helpDisplay.SetActive(false);
		}
	}

	public override Color Color {
		get {
			return base.Color;
		}
		set {
			base.Color = value;
			// The icon is recolored only when it already has a tint; an icon that is approximately
			// white or black keeps its color.
			if (icon && !Utils.Approximately(icon.color, Color.white) && !Utils.Approximately(icon.color, Color.black)) {
				icon.color = Color;
			}
		}
	}

	protected abstract void onShowInteraction(GameEvents.ShowInteractionEvent e);

	/// <summary>
	/// Lets other code press the button in code, through the same path as a click or hotkey.
	/// </summary>
	public void Trigger() {
		onClick();
	}

	protected override void onShowHelp() {
		showHelpHover();
	}

	protected abstract void showHelpHover();
}
