/*
 * Shows the follow-mode state as a localized label with a green (on), gray (paused) or red (off)
 * swatch, and lets a button or the "Toggle Follow Mode" input flip it. Update compares
 * FollowManager.CurrentState with the cached currentState each frame and redraws only when they
 * differ. A click opens the team menu when no leader is set or the leader has left the team;
 * otherwise it toggles GameState.FollowModeEnabled, raises a sync event and redraws at once.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class FollowModeStateUI : MonoBehaviour
{
	[SerializeField] TextMeshProUGUI followModeState;
	[SerializeField] Image followModeStateColor;
	[SerializeField] ButtonUI openButton;
	/// <summary>
	/// Last state drawn; setButtonMode updates it, so Update redraws only after a change.
	/// </summary>
	FollowManager.State currentState;

	private void Awake()
	{
		if (openButton) {
			openButton.OnClick = onOpenClicked;
		}
	}

	void OnEnable()
	{
		updateButtonState();
	}

	void Update()
	{
		if (currentState != FollowManager.CurrentState)
		{
			updateButtonState();
		}

		// The shortcut works only in battle and never while a dialog is open.
		if (BattleManager.InBattle && ArenaInput.IsActionTriggered("Toggle Follow Mode") && !DialogDisplayUI.Open)
		{
			onOpenClicked();
		}
	}

	void onOpenClicked()
	{
		if (GameState.FollowLeader == null || !GameState.Team.Contains(GameState.FollowLeader)) {
			GameEvents.Events.instance.Raise(new GameEvents.ShowMenuEvent { Screen = MainMenu.Screen.Team });
		}
		else {
			GameState.FollowModeEnabled = !GameState.FollowModeEnabled;
			GameEvents.Events.instance.Raise(new GameEvents.SyncFollowModeEvent());
		}
		updateButtonState();
	}

	void onFollowModeUpdated(GameEvents.FollowModeUpdatedEvent e)
	{
		updateButtonState();
	}

	void updateButtonState()
	{
		if (FollowManager.IsDisabled)
		{
			openButton.gameObject.SetActive(false);
			return;
		}

		openButton.gameObject.SetActive(true);
		setButtonMode();
	}

	void setButtonMode()
	{
		currentState = FollowManager.CurrentState;
		if (FollowManager.CurrentState == FollowManager.State.On) {
			followModeState.text = ScriptLocalization.follow_toggle_on;
			followModeStateColor.color = Color.green;
		}
		else if (FollowManager.CurrentState == FollowManager.State.Paused) {
			followModeState.text = ScriptLocalization.follow_toggle_pause;
			followModeStateColor.color = Color.gray;
		}
		else {
			followModeState.text = ScriptLocalization.follow_toggle_off;
			followModeStateColor.color = Color.red;
		}
	}
}
