/*
 * Shows the mission-ending controls that MissionManager currently allows: evacuate, abort or
 * leave, each with a display and a button, plus one shared button. Every button calls onClick,
 * which runs the first allowed action in the order evac, abort, leave and then hides the menu.
 * Visibility is recomputed on enable, at turn start, at mission step start, on a death and on an
 * input switch; switching to controller hides the three specific buttons.
 */
using UnityEngine;
using TMPro;

public class MissionEndDisplay : MonoBehaviour
{
	[SerializeField] ButtonUI button;
	[SerializeField] GameObject evacDisplay;
	[SerializeField] ButtonUI evacButton;
	[SerializeField] GameObject abortDisplay;
	[SerializeField] ButtonUI abortButton;
	[SerializeField] GameObject leaveDisplay;
	[SerializeField] ButtonUI leaveButton;

	/// <summary>
	/// Found once by FindObjectOfType and cached. Unity's == null also treats a destroyed manager
	/// as missing, so it is searched for again.
	/// </summary>
	MissionManager _mgr;
	MissionManager mgr
	{
		get
		{
			if (_mgr == null)
			{
				_mgr = FindObjectOfType<MissionManager>();
			}
			return _mgr;
		}
	}

	bool canEvac
	{
		get
		{
			// With no manager every option is false, which hides all controls.
			return mgr && mgr.CanEvac;
		}
	}

	bool canAbort
	{
		get
		{
			return mgr && mgr.CanAbort;
		}
	}

	bool canLeave
	{
		get
		{
			return mgr && mgr.CanLeave;
		}
	}

	void Awake()
	{
		if (button) {
			button.OnClick = onClick;
		}

		if (evacButton) {
			evacButton.OnClick = onClick;
		}

		if (abortButton) {
			abortButton.OnClick = onClick;
		}

		if (leaveButton) {
			leaveButton.OnClick = onClick;
		}

		// The shared button starts hidden; displayEvacButtons in OnEnable shows it once any option
		// is allowed.
		if (button) {
			button.gameObject.SetActive(false);
		}
	}

	void OnEnable()
	{
		displayEvacButtons();

		GameEvents.Events.instance.AddListener<GameEvents.StartTurnEvent>(onStartTurn);
		GameEvents.Events.instance.AddListener<GameEvents.DeathEvent>(onDeath);
		GameEvents.Events.instance.AddListener<GameEvents.MissionStepStartEvent>(onMissionStepStart);
		GameEvents.Events.instance.AddListener<GameEvents.SwitchInputEvent>(onSwitchInput);
		GameEvents.Events.instance.AddListener<GameEvents.SwitchControllerEvent>(onSwitchController);
	}

	void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.StartTurnEvent>(onStartTurn);
		GameEvents.Events.instance.RemoveListener<GameEvents.DeathEvent>(onDeath);
		GameEvents.Events.instance.RemoveListener<GameEvents.MissionStepStartEvent>(onMissionStepStart);
		GameEvents.Events.instance.RemoveListener<GameEvents.SwitchInputEvent>(onSwitchInput);
		GameEvents.Events.instance.RemoveListener<GameEvents.SwitchControllerEvent>(onSwitchController);
	}

	void onClick()
	{
		// Only one action runs per click; for example, with CanEvac and CanAbort both true, only
		// Evac is called.
		if (canEvac) {
			mgr.Evac();
		}
		else if (canAbort) {
			mgr.Abort();
		}
		else if (canLeave) {
			mgr.Leave();
		}

		// Permissions are read again after the action, so the menu is hidden only if some option
		// is still allowed.
		if (canEvac || canAbort || canLeave) {
			GameEvents.Events.instance.Raise(new GameEvents.HideMenuEvent());
		}
	}

	void displayEvacButtons()
	{
		if (button) {
			button.gameObject.SetActive(canEvac || canAbort || canLeave);
		}
		if (evacDisplay) {
			evacDisplay.SetActive(canEvac);
		}
		if (abortDisplay) {
			abortDisplay.SetActive(canAbort);
		}
		if (leaveDisplay) {
			leaveDisplay.SetActive(canLeave);
		}
		if (evacButton) {
			evacButton.gameObject.SetActive(canEvac);
		}
		if (abortButton) {
			abortButton.gameObject.SetActive(canAbort);
		}
		if (leaveButton) {
			leaveButton.gameObject.SetActive(canLeave);
		}
	}

	void hideEvacButtons()
	{
		if (evacButton) {
			evacButton.gameObject.SetActive(false);
		}
		if (abortButton) {
			abortButton.gameObject.SetActive(false);
		}
		if (leaveButton) {
			leaveButton.gameObject.SetActive(false);
		}
	}

	void onMissionStepStart(GameEvents.MissionStepStartEvent e)
	{
		displayEvacButtons();
	}

	void onStartTurn(GameEvents.StartTurnEvent e)
	{
		displayEvacButtons();
	}

	void onDeath(GameEvents.DeathEvent e)
	{
		displayEvacButtons();

		// On a player death in a non-tutorial mission with an encounter outcome, Easy mode gets
		// the revive tip. The abort tip below follows when abort is possible, so one death can
		// raise both.
		if (e.Character.IsPlayerCharacter && GameState.GameMode == GameMode.Easy
			&& GameState.CurrentMission != null && GameState.CurrentMission.EncounterOutcome != null
			&& !GameState.CurrentMission.IsTutorial) {
			GameEvents.Events.instance.Raise(new GameEvents.ShowTutorialBoxEvent { Key = "ReviveSub" });
		}

		if (e.Character.IsPlayerCharacter && GameState.CurrentMission != null && GameState.CurrentMission.EncounterOutcome != null
			&& !GameState.CurrentMission.IsTutorial && canAbort) {
			GameEvents.Events.instance.Raise(new GameEvents.ShowTutorialBoxEvent { Key = "AbortMission" });
		}

	}

	void onSwitchInput(GameEvents.SwitchInputEvent e)
	{
		// Controller input hides only the three specific buttons; their displays and the shared
		// button keep their last state.
		if (e.InputType == InputConsolidated.InputType.Controller)
		{
			hideEvacButtons();
		}
		else
		{
			displayEvacButtons();
		}
	}

	void onSwitchController(GameEvents.SwitchControllerEvent e)
	{
		// Handled the same way as SwitchInputEvent.
		if (e.InputType == InputConsolidated.InputType.Controller)
		{
			hideEvacButtons();
		}
		else
		{
			displayEvacButtons();
		}
	}

	GameObject getAbortHelpButton()
	{
		if (button)
		{
			return button.gameObject;
		}
		if (abortButton)
		{
			return abortButton.gameObject;
		}
		return null;
	}
}
