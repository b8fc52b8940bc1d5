/*
 * Controls which action-confirmation panel is on screen during a battle turn. It listens to
 * selection, interaction and turn events. A matching ShowInteractionEvent opens the fire, usable
 * or generic confirm panel and remembers the item, entity and interaction it shows. Most other
 * events, and pressing Cancel or the close button, go through clearConfirmSelection, which hides
 * every panel and clears ActionConfirmUI.IsOpen. That flag is set when a panel opens and cleared
 * one frame after the panel closes. Panels get their data through SendMessage, so each target
 * object only needs a method with the matching name.
 */
using UnityEngine;
using System.Collections;

public class ActionsUI : MonoBehaviour {
	[SerializeField] private GameObject confirmFire;
	[SerializeField] private GameObject confirmUsable;
	[SerializeField] private GameObject targets;
    [SerializeField] private GameObject confirmInteraction;
	[SerializeField] private GameObject hotKey;
	[SerializeField] private ButtonUI closeButton;

	/// <summary>
	/// The entity, item and interaction currently shown; showConfirm compares new events against
	/// them.
	/// </summary>
	private IEntity selectedEntity;
	private IUsable selectedItem;
	private Interaction currentInteraction;

	/// <summary>
	/// True while any of the three confirm panels is visible; the targets object is not counted.
	/// </summary>
	private bool isConfirmOpen {
		get {
			return (confirmFire != null && confirmFire.activeInHierarchy) 
				|| (confirmUsable != null && confirmUsable.activeInHierarchy)
				|| (confirmInteraction != null && confirmInteraction.activeInHierarchy);
		}
	}

	private void Awake() {
		if (closeButton) {
			closeButton.OnClick = onClickClose;
		}
		hideAllConfirms();
	}

	private void Update() {
		if (isConfirmOpen) {
			if (!DialogDisplayUI.Open) {
				// Cancel closes an open confirm unless a dialog is showing.
				if (ArenaInput.IsActionTriggered("Cancel")) {
					onClickClose();
				} 
			}
		}
	}

	private void OnEnable(){
		GameEvents.Events.instance.AddListener<GameEvents.SelectEvent>(onSelect);
		GameEvents.Events.instance.AddListener<GameEvents.ClearSelectionEvent>(onClearSelection);
		GameEvents.Events.instance.AddListener<GameEvents.AttackEvent>(onAttack);
		GameEvents.Events.instance.AddListener<GameEvents.DrawPathEvent>(onDrawPath);
		GameEvents.Events.instance.AddListener<GameEvents.MoveReadyEvent>(onMoveReady);
		GameEvents.Events.instance.AddListener<GameEvents.AreaAttackDisplayEvent>(onAreaAttackDisplay);
		GameEvents.Events.instance.AddListener<GameEvents.ShowInteractionEvent>(onShowInteraction);
		GameEvents.Events.instance.AddListener<GameEvents.ChooseDefendEvent>(onChooseDefend);
		GameEvents.Events.instance.AddListener<GameEvents.ChooseReloadEvent>(onChooseReload);
		GameEvents.Events.instance.AddListener<GameEvents.ChooseOverwatchEvent>(onChooseOverwatch);
		GameEvents.Events.instance.AddListener<GameEvents.ChooseUseItemEvent>(onChooseUseItem);
		GameEvents.Events.instance.AddListener<GameEvents.ChooseEndTurnEvent>(onChooseEndTurn);
		GameEvents.Events.instance.AddListener<GameEvents.EndTurnEvent>(onEndTurn);
		GameEvents.Events.instance.AddListener<GameEvents.HideHUDEvent>(onHideHud);
	}

	private void OnDisable(){
		GameEvents.Events.instance.RemoveListener<GameEvents.SelectEvent>(onSelect);
		GameEvents.Events.instance.RemoveListener<GameEvents.ClearSelectionEvent>(onClearSelection);
		GameEvents.Events.instance.RemoveListener<GameEvents.AttackEvent>(onAttack);
		GameEvents.Events.instance.RemoveListener<GameEvents.DrawPathEvent>(onDrawPath);
		GameEvents.Events.instance.RemoveListener<GameEvents.MoveReadyEvent>(onMoveReady);
		GameEvents.Events.instance.RemoveListener<GameEvents.AreaAttackDisplayEvent>(onAreaAttackDisplay);
		GameEvents.Events.instance.RemoveListener<GameEvents.ShowInteractionEvent>(onShowInteraction);
		GameEvents.Events.instance.RemoveListener<GameEvents.ChooseDefendEvent>(onChooseDefend);
		GameEvents.Events.instance.RemoveListener<GameEvents.ChooseReloadEvent>(onChooseReload);
		GameEvents.Events.instance.RemoveListener<GameEvents.ChooseOverwatchEvent>(onChooseOverwatch);
		GameEvents.Events.instance.RemoveListener<GameEvents.ChooseUseItemEvent>(onChooseUseItem);
		GameEvents.Events.instance.RemoveListener<GameEvents.ChooseEndTurnEvent>(onChooseEndTurn);
		GameEvents.Events.instance.RemoveListener<GameEvents.EndTurnEvent>(onEndTurn);
		GameEvents.Events.instance.RemoveListener<GameEvents.HideHUDEvent>(onHideHud);

		// Clears the shared flag right away, since clearConfirmSelection's delayed reset cannot
		// run here.
		ActionConfirmUI.IsOpen = false;
	}

    private void onClickClose(){
		// A usable weapon is toggled off before the selection is cleared.
		if (ArenaManager.CurrentPlayer != null && ArenaManager.CurrentPlayer.Weapon is IUsable) {
			GameEvents.Events.instance.Raise(new GameEvents.ToggleWeaponEvent());
		}
		GameEvents.Events.instance.Raise(new GameEvents.ClearSelectionEvent());
	}

	private void onHideHud(GameEvents.HideHUDEvent e) {
		hideAllConfirms();
	}

	private void onChooseEndTurn(GameEvents.ChooseEndTurnEvent e) {
		clearConfirmSelection();
	}

	private void onChooseUseItem(GameEvents.ChooseUseItemEvent e) {
		clearConfirmSelection();
	}

	private void onEndTurn(GameEvents.EndTurnEvent e) {
		clearConfirmSelection();
	}

	/// <summary>
	/// Decides whether an event opens a confirm (true) or closes the open one (false). Example: two
	/// Attack events on the same enemy in a row. The first shows the fire panel. On the second,
	/// selectedEntity equals e.Selected, selectedItem is null and the interaction matches, so the
	/// result is false and the panel closes. A Reload with no item or entity always passes the
	/// first clause, so it re-shows instead of toggling.
	/// </summary>
	private bool showConfirm(GameEvents.ShowInteractionEvent e) {		
		return (selectedItem == null && selectedEntity == null)
			|| ((selectedItem != null && selectedItem != e.Item) || (selectedEntity != null && selectedEntity != e.Selected))
			|| (currentInteraction != e.Interaction);
	}

	private void onShowInteraction(GameEvents.ShowInteractionEvent e) {
		GameObject ui = getInteractionUI(e.Interaction);
		if (ui != null && showConfirm(e)) {
			// State is stored before the switch, so any Reload event raised below is compared
			// against Attack or Overwatch, not against itself.
			selectedItem = e.Item;
			selectedEntity = e.Selected;
			currentInteraction = e.Interaction;
			showInteractionUI(ui);
			ActionConfirmUI.IsOpen = true;

			switch (e.Interaction) {
				case Interaction.Attack:
					// With no ammo left, the panel asks for a Reload interaction instead of
					// setting a target.
					if (ArenaManager.CurrentPlayer.Weapon.AmmoLeft > 0) {
						ui.SendMessage("SetTarget", e.Selected);
					} else {
						GameEvents.Events.instance.Raise(new GameEvents.ShowInteractionEvent() { Interaction = Interaction.Reload});
					}
					break;
				case Interaction.Use:
					ui.SendMessage("SetUsableItem", e.Item);
					break;
				case Interaction.Overwatch:
					if (ArenaManager.CurrentPlayer.Weapon.AmmoLeft == 0) {
						GameEvents.Events.instance.Raise(new GameEvents.ShowInteractionEvent() { Interaction = Interaction.Reload});
					} else if (e.Asset != null) {
						ui.SendMessage("SetInteraction", e.Asset);
					}					
					break;
				default:
					if (e.Asset != null) {
						ui.SendMessage("SetInteraction", e.Asset);
					}
					break;
			}
		} else {
			clearConfirmSelection();
		}
	}

	/// <summary>
	/// Hides everything first, so only one confirm panel is visible at a time.
	/// </summary>
	private void showInteractionUI(GameObject ui) {
		hideAllConfirms();
		ui.SetActive(true);
		if (hotKey) {
			hotKey.SetActive(true);
		}
		if (closeButton) {
			closeButton.gameObject.SetActive(true);
		}
	}

	private void clearConfirmSelection() {
		selectedItem = null;
		selectedEntity = null;
		currentInteraction = Interaction.None;
		hideAllConfirms();
		// StartCoroutine needs an active object; when inactive, the flag is cleared at once.
		if (gameObject.activeInHierarchy) {
			StartCoroutine(resetOpen());
		} else {
			ActionConfirmUI.IsOpen = false;
		}
	}

	/// <summary>
	/// Waiting one frame means code that runs later in the same frame, such as a confirm panel's
	/// Update reading the same Confirm input, still sees IsOpen as true.
	/// </summary>
	private IEnumerator resetOpen() {
		yield return null;
		ActionConfirmUI.IsOpen = false;
	}

	private void hideAllConfirms() {
		if (confirmFire) {
			confirmFire.SetActive(false);
		}
		if (confirmUsable) {
			confirmUsable.SetActive(false);
		}
		if (targets) {
			targets.SetActive(false);
		}
	    if (confirmInteraction) {
			confirmInteraction.SetActive(false);
		}
		if (hotKey) {
			hotKey.SetActive(false);
		}
		if (closeButton) {
			closeButton.gameObject.SetActive(false);
		}
		// Raised on every hide, including the one in Awake.
		GameEvents.Events.instance.Raise(new GameEvents.ClearInteractionEvent());
	}

	private GameObject getInteractionUI(Interaction interaction) {
		switch (interaction) {
			case Interaction.Attack:
				return confirmFire;
			case Interaction.Use:
				return confirmUsable;
			// None has no panel, so onShowInteraction treats it as a request to close.
			case Interaction.None:
				return null;
			default:
				return confirmInteraction;
		}
	}

	private void onSelect(GameEvents.SelectEvent e) {
		// Only a non-null selection during an ally turn in battle counts; the empty SelectEvent
		// raised by onClearSelection stops here.
		if (BattleManager.InBattle && BattleManager.IsAllyTurn() && e.Selected != null) {
			// Clearing resets currentInteraction to None. The Attack event raised below then
			// passes showConfirm even though selectedEntity already matches.
			clearConfirmSelection();
			selectedEntity = e.Selected;
			Character character = null;
			if (e.Selected is Character) {
				character = (Character)e.Selected;
			}
			// Selecting a player-controlled character opens no confirm; any other entity gets a
			// usable or attack confirm.
			if (character == null || !character.IsPlayerControlled()) {
				if (ArenaManager.CurrentPlayer.Weapon is IUsable) {
					confirmUsable.SetActive(true);
					confirmUsable.SendMessage("SetTarget", e.Selected);
				} else {
					GameEvents.Events.instance.Raise(new GameEvents.ShowInteractionEvent() { Interaction = Interaction.Attack, Selected = e.Selected });
				}
			}
		}
	}

	private void onClearSelection(GameEvents.ClearSelectionEvent e) {
		clearConfirmSelection();
		// An empty interaction and an empty selection are broadcast so other listeners reset too,
		// and area targeting is switched off for the current player.
		GameEvents.Events.instance.Raise(new GameEvents.ShowInteractionEvent());
		GameEvents.Events.instance.Raise(new GameEvents.SelectEvent());
		GameEvents.Events.instance.Raise(new GameEvents.ToggleAreaAttackEvent() {
			Character = ArenaManager.CurrentPlayer,
			SelectArea = false
		});
	}

    private void onAreaAttackDisplay(GameEvents.AreaAttackDisplayEvent e)
    {
		// Area targets open the fire panel directly at a location, skipping showConfirm and
		// leaving the stored selection unchanged.
		if (BattleManager.InBattle && BattleManager.IsPlayerControlledTurn() && ArenaManager.CurrentPlayer.WeaponType != EquipmentType.Usable) {
			if (ArenaManager.CurrentPlayer.Weapon.AmmoLeft > 0) {
				showInteractionUI(confirmFire);
				confirmFire.SendMessage("SetTarget", e.Location);
			} else {
				GameEvents.Events.instance.Raise(new GameEvents.ShowInteractionEvent() { Interaction = Interaction.Reload});
			}
		}
	}

	private void onChooseReload(GameEvents.ChooseReloadEvent e) {
		clearConfirmSelection();
	}

	private void onChooseDefend(GameEvents.ChooseDefendEvent e) {
		clearConfirmSelection();
	}

	private void onChooseOverwatch(GameEvents.ChooseOverwatchEvent e) {
		clearConfirmSelection();
	}

	private void onAttack(GameEvents.AttackEvent e) {
		clearConfirmSelection();
	}

	private void onDrawPath(GameEvents.DrawPathEvent e) {
		clearConfirmSelection();
	}

	private void onMoveReady(GameEvents.MoveReadyEvent e) {
		clearConfirmSelection();
	}
}
