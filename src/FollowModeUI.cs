/*
 * Per-character follow settings panel whose four toggles make the given character the leader or
 * trailer and switch follow mode and offensive mode, all stored in GameState. SetCharacter picks
 * the character, and updateFormState copies GameState into the toggles on enable, on a character
 * change and on each FollowModeUpdatedEvent. Each toggle handler writes GameState and raises
 * FollowModeUpdatedEvent, so every open panel resyncs. Hovering a toggle, reported by
 * TriggerHelpEvent, shows its help object inside helpBox.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class FollowModeUI : MonoBehaviour
{
	[SerializeField] Toggle followLeaderToggle;
	[SerializeField] Toggle followTrailerToggle;
	[SerializeField] Toggle followOnToggle;
	[SerializeField] Toggle followOffensiveToggle;

	[SerializeField] GameObject helpBox;
	[SerializeField] GameObject leaderHelp;
	[SerializeField] GameObject trailerHelp;
	[SerializeField] GameObject followHelp;
	[SerializeField] GameObject offensiveHelp;

	/// <summary>
	/// Shared leader slot in GameState; only one character holds it at a time, whichever panel set
	/// it.
	/// </summary>
	Character point {
		get {
			return GameState.FollowLeader;
		}
		set {
			GameState.FollowLeader = value;
		}
	}
	Character trailer {
		get {
			return GameState.FollowTrailer;
		}
		set {
			GameState.FollowTrailer = value;
		}
	}

	/// <summary>
	/// Character this panel edits; while it is null, leader and trailer changes are refused.
	/// </summary>
	Character character;

	bool isEnabled;

	void Awake()
	{
		if (followLeaderToggle)
		{
			followLeaderToggle.onValueChanged.AddListener(onLeaderToggled);
		}
		if (followTrailerToggle)
		{
			followTrailerToggle.onValueChanged.AddListener(onTrailerToggled);
		}
		if (followOnToggle)
		{
			followOnToggle.onValueChanged.AddListener(onOnToggled);
		}
		if (followOffensiveToggle)
		{
			followOffensiveToggle.onValueChanged.AddListener(onOffensiveToggled);
		}
	}

	void OnEnable()
	{
		updateFormState();

		// Listeners are added after the first refresh and removed in OnDisable, which also closes
		// any open help.
		GameEvents.Events.instance.AddListener<GameEvents.FollowModeUpdatedEvent>(onFollowModeUpdated);
		GameEvents.Events.instance.AddListener<GameEvents.TriggerHelpEvent>(onTriggerHelp);
		GameEvents.Events.instance.AddListener<GameEvents.HideHelpEvent>(onHideHelp);
	}

	void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.FollowModeUpdatedEvent>(onFollowModeUpdated);
		GameEvents.Events.instance.RemoveListener<GameEvents.TriggerHelpEvent>(onTriggerHelp);
		GameEvents.Events.instance.RemoveListener<GameEvents.HideHelpEvent>(onHideHelp);

		showHelp(null);
	}

	void onTriggerHelp(GameEvents.TriggerHelpEvent e)
	{
		GameObject helpObject = null;
		// IsChildOf is true when the toggle is the hovered object or sits under it, so hovering
		// its row counts. The first match in the order leader, trailer, follow, offensive wins,
		// and no match hides all help.
		if (followLeaderToggle && followLeaderToggle.transform.IsChildOf(e.HoverObject.transform))
		{
			helpObject = leaderHelp;
		}
		else if (followTrailerToggle && followTrailerToggle.transform.IsChildOf(e.HoverObject.transform))
		{
			helpObject = trailerHelp;
		}
		else if (followOnToggle && followOnToggle.transform.IsChildOf(e.HoverObject.transform))
		{
			helpObject = followHelp;
		}
		else if (followOffensiveToggle && followOffensiveToggle.transform.IsChildOf(e.HoverObject.transform))
		{
			helpObject = offensiveHelp;
		}
		showHelp(helpObject);
	}

	void onHideHelp(GameEvents.HideHelpEvent e)
	{
		showHelp(null);
	}

	/// <summary>
	/// Turns on only the help object equal to obj and turns the rest off. helpBox is shown only
	/// when obj matched one of the four assigned objects, so null or an unknown object hides the
	/// box.
	/// </summary>
	void showHelp(GameObject obj = null)
	{
		bool found = false;

		if (leaderHelp)
		{
			if (!found && obj == leaderHelp) {
				found = true;
			}
			leaderHelp.SetActive(obj == leaderHelp);
		}
		if (trailerHelp)
		{
			if (!found && obj == trailerHelp) {
				found = true;
			}
			trailerHelp.SetActive(obj == trailerHelp);
		}
		if (followHelp)
		{
			if (!found && obj == followHelp) {
				found = true;
			}
			followHelp.SetActive(obj == followHelp);
		}
		if (offensiveHelp)
		{
			if (!found && obj == offensiveHelp) {
				found = true;
			}
			offensiveHelp.SetActive(obj == offensiveHelp);
		}

		if (helpBox)
		{
			helpBox.SetActive(found);
		}
	}

	void onFollowModeUpdated(GameEvents.FollowModeUpdatedEvent e)
	{
		updateFormState();
	}

	public void SetCharacter(Character character)
	{
		this.character = character;
		updateFormState();
	}

	void onLeaderToggled(bool value)
	{
		// With no character, a dead one, or one not in the battle, the toggle is forced back off
		// and an error sound plays.
		if (character == null || character.Dead || !BattleManager.IsInBattle(character))
		{
			followLeaderToggle.isOn = false;
			SoundManager.PlayClip(SoundEffects.Type.ButtonClickError);
			return;
		}

		// Becoming leader unticks this character's trailer toggle if it held that slot. It also
		// ticks followOnToggle, whose handler enables follow mode and raises its own update event.
		if (value)
		{
			point = character;
			if (trailer == character) {
				followTrailerToggle.isOn = false;
			}
			followOnToggle.isOn = true;
		}
		else
		{
			//only toggle leader off if character is currently leader
			if (point == character)
			{
				// Clearing the leader also switches follow mode off through followOnToggle's
				// handler.
				point = null;
				followOnToggle.isOn = false;
			}
		}
		GameEvents.Events.instance.Raise(new GameEvents.FollowModeUpdatedEvent());
	}

	void onTrailerToggled(bool value)
	{
		if (character == null || character.Dead || !BattleManager.IsInBattle(character))
		{
			followTrailerToggle.isOn = false;
			SoundManager.PlayClip(SoundEffects.Type.ButtonClickError);
			return;
		}

		if (value)
		{
			// A character cannot hold both slots: taking trailer unticks the leader toggle, whose
			// handler clears the leader and turns follow mode off.
			trailer = character;
			if (point == character) {
				followLeaderToggle.isOn = false;
			}
		}
		else {
			// Only clears the trailer slot when this character holds it, so a trailer set from
			// another panel is kept.
			if (trailer == character)
			{
				trailer = null;
			}
		}
		GameEvents.Events.instance.Raise(new GameEvents.FollowModeUpdatedEvent());
	}

	void onOnToggled(bool value)
	{
		GameState.FollowModeEnabled = value;
		GameEvents.Events.instance.Raise(new GameEvents.FollowModeUpdatedEvent());
	}

	void onOffensiveToggled(bool value)
	{
		GameState.FollowModeOffensive = value;
		GameEvents.Events.instance.Raise(new GameEvents.FollowModeUpdatedEvent());
	}

	/// <summary>
	/// Assigning isOn with a new value makes Unity's Toggle invoke onValueChanged, so the handlers
	/// above can run from here and raise further update events.
	/// </summary>
	void updateFormState()
	{
		if (followOnToggle)
		{
			followOnToggle.isOn = GameState.FollowModeEnabled;
		}

		if (followOffensiveToggle)
		{
			followOffensiveToggle.isOn = GameState.FollowModeOffensive;
		}

		//only one character can be leader or trailer so we toggle appropriately
		if (followLeaderToggle)
		{
			followLeaderToggle.isOn = character == GameState.FollowLeader;
		}
		if (followTrailerToggle)
		{
			followTrailerToggle.isOn = character == GameState.FollowTrailer;
		}
	}
}
