/*
 * A base for confirm panels whose button can be pressed by a click, by the panel's own action, or
 * by the shared "Confirm" action. Awake sets the button's click to the subclass's onClick and
 * builds the Confirm action. Update then polls input each frame. The static IsOpen flag is not
 * written here; ActionsUI sets and clears it.
 */
using UnityEngine;
using TMPro;
using System;

public abstract class ActionConfirmUI : MonoBehaviour, IHotKey {

	/// <summary>
	/// Shared by all panels; ActionsUI sets it when a confirm is shown and clears it when the
	/// selection is cleared or ActionsUI is disabled.
	/// </summary>
	public static bool IsOpen;

	[SerializeField] protected ButtonUI button;
	[SerializeField] private GameObject hotkeyParent;

	protected TextMeshProUGUI buttonLabel;

	private GameAction action;
	public GameAction Action {
		get {
			return action;
		}
		set {
			action = value;
		}
	}

	private GameAction defaultAction;

	/// <summary>
	/// True when either the assigned action or the fixed "Confirm" action fires this frame, so both
	/// keys confirm.
	/// </summary>
	private bool isActionTriggered {
		get {
			return (action != null && ArenaInput.IsActionTriggered(action.Name)) 
				|| (defaultAction != null && ArenaInput.IsActionTriggered(defaultAction.Name));
		}
	}

	protected virtual void Awake(){
		if (button) {
			button.OnClick = onClick;
			buttonLabel = button.GetComponentInChildren<TextMeshProUGUI>();
		}
		defaultAction = new GameAction() { Name = "Confirm" };
	}

	protected virtual void OnEnable() {
	}

	protected virtual void OnDisable() {
	}

    protected virtual void Update()
    {
        // Input is accepted only when battle input is open, the panel is active and the button is
        // interactable, so a disabled Fire button can't be forced by hotkey.
        if (BattleManager.CanAcceptInput && gameObject.activeSelf && button.Interactable)
        {
            if ((!GameManager.IsTutorial || !DialogDisplayUI.Open) && isActionTriggered)
            {
                onClick();
            }
        }
    }

	/// <summary>
	/// Points the joystick glyph at "Confirm", whatever Action holds.
	/// </summary>
	protected void showDefaultAction() {
		ShowJoystickGlyph input = GetComponent<ShowJoystickGlyph>();
		if (input) {
			input.Action = defaultAction;
		}
	}

	protected abstract void onClick();
}
