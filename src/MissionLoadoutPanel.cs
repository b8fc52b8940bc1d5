/*
 * Drives the pre-mission loadout screen as a small state machine. SetMission stores the mission
 * and shows the Start view. After that, game events for previewing, choosing and levelling
 * characters and for picking equipment move the screen between states through showPanels, which
 * toggles the child displays and refreshes them by SendMessage. The handlers share the selected
 * character, slot type and item, and available and currentItem recompute from these on every read.
 * Listeners exist only while the component is enabled, and launching goes through a confirm
 * dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DG.Tweening;

using I2.Loc;

using SpriteGlow;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class MissionLoadoutPanel : MonoBehaviour {

	[SerializeField] ButtonUI launchButton;

	[SerializeField] GameObject characterGrid;
	[SerializeField] GameObject characterCurrentGo;
	[SerializeField] GameObject characterLevelUp;
	[SerializeField] GameObject characterInventory;
	[SerializeField] GameObject missionDisplay;
	[SerializeField] GameObject objectiveDisplay;

	List<int> tiers;
	int currentTier = 0;
	Mission mission;
	Character selectedCharacter;
	IEquipment selectedItem;
	/// <summary>
	/// The item the selected character already has in the selected slot. It is null when no
	/// character or no slot is chosen, and onSelectEquipment passes it as the item to remove.
	/// </summary>
	IEquipment currentItem {
		get { return (selectedCharacter != null && selectedType != EquipmentType.None) ? selectedCharacter.GetEquipment(selectedType) : null; }
	}
	EquipmentType selectedType;
	/// <summary>
	/// Sorts the items that fit the selected slot for the selected character, then filters them by
	/// tier. A currentTier of 0 compares each item with its own tier, so nothing is dropped; a
	/// value of 2 would keep only tier-2 items. Returns an empty list when no slot or character is
	/// chosen.
	/// </summary>
	List<IEquipment> available {
		get { return (selectedType != EquipmentType.None && selectedCharacter != null) ?
				CharacterUtils.SortInventory(GameState.instance.GetAvailableInventory(selectedType, selectedCharacter), selectedType, selectedCharacter).Where(i => i.Tier == (currentTier == 0 ? i.Tier : currentTier)).ToList()
				: new List<IEquipment>(); }
	}

	[SerializeField] UIPanel panel;

	State currentState;

	enum State
	{
		Start,
		Character,
		Slot,
		Equipment,
		LevelUp
	}

	/// <summary>
	/// Does nothing until SetMission has stored a mission. The current-character display shows
	/// whenever a character is selected, and either the level-up display or the inventory display
	/// shows with it, depending on whether the state is LevelUp. Only the Start state refreshes the
	/// mission or objective display, the team grid and the launch button, and then queues
	/// initialSelect.
	/// </summary>
	void showPanels(State state)
	{
		if (mission == null)
		{
			return;
		}

		currentState = state;

		characterCurrentGo.SetActive(selectedCharacter != null);
		characterLevelUp.SetActive(selectedCharacter != null && state == State.LevelUp);
		characterInventory.SetActive(selectedCharacter != null && state != State.LevelUp);

		if (selectedCharacter != null)
		{
			characterCurrentGo.SendMessage("SetCharacter", selectedCharacter);
			if (state == State.LevelUp)
			{
				characterLevelUp.SendMessage("SetCharacter", selectedCharacter);
			}
			else
			{
				characterInventory.SendMessage("SetCharacter", selectedCharacter);
			}
		}

		if (state == State.Start)
		{
			// A final mission shows its objective instead of the mission summary, and only the
			// visible display receives data.
			objectiveDisplay.SetActive(mission.IsFinalMission);
			missionDisplay.SetActive(!mission.IsFinalMission);
			if (mission.IsFinalMission)
			{
				objectiveDisplay.SendMessage("SetObjective", mission.Objective);
			}
			else
			{
				missionDisplay.SendMessage("SetMission", mission);
			}

			characterGrid.SendMessage("SetCharacters", GameState.Team);

			launchButton.Interactable = true;

			StartCoroutine(initialSelect());
		}
	}

	void Awake()
	{
		if (panel == null)
		{
			// Falls back to a UIPanel on this object when none is assigned. The cancel and launch
			// handlers are bound once here, not on each enable.
			panel = UIUtils.GetOrAddComponent<UIPanel>(gameObject);
		}

		panel.OnCancelEvent += onCancel;

		launchButton.OnClick += onClickLaunch;
	}

	void onCancel(UIPanel p)
	{
		// Cancelling this panel re-registers it with InputConsolidated instead of closing
		// anything.
		if (p == panel)
		{
			InputConsolidated.AddPanel(panel);
		}
	}

	void OnEnable()
	{
		GameEvents.Events.instance.AddListener<GameEvents.PreviewCharacterEvent>(onPreviewCharacter);
		GameEvents.Events.instance.AddListener<GameEvents.ShowCharacterEvent>(onShowCharacter);
		GameEvents.Events.instance.AddListener<GameEvents.ChooseCharacterEvent>(onChooseCharacter);
		GameEvents.Events.instance.AddListener<GameEvents.ShowLevelUpEvent>(onShowLevelUp);
		GameEvents.Events.instance.AddListener<GameEvents.LevelUpEvent>(onLevelUp);
		GameEvents.Events.instance.AddListener<GameEvents.ShowEquipmentChooserEvent>(onShowEquipmentChooser);
		GameEvents.Events.instance.AddListener<GameEvents.SelectEquipmentEvent>(onSelectEquipment);
	}

	void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.PreviewCharacterEvent>(onPreviewCharacter);
		GameEvents.Events.instance.RemoveListener<GameEvents.ShowCharacterEvent>(onShowCharacter);
		GameEvents.Events.instance.RemoveListener<GameEvents.ChooseCharacterEvent>(onChooseCharacter);
		GameEvents.Events.instance.RemoveListener<GameEvents.ShowLevelUpEvent>(onShowLevelUp);
		GameEvents.Events.instance.RemoveListener<GameEvents.LevelUpEvent>(onLevelUp);
		GameEvents.Events.instance.RemoveListener<GameEvents.ShowEquipmentChooserEvent>(onShowEquipmentChooser);
		GameEvents.Events.instance.RemoveListener<GameEvents.SelectEquipmentEvent>(onSelectEquipment);
	}

	public void Startup()
	{
	}

	public void SetMission(Mission mission)
	{
		this.mission = mission;
		showPanels(State.Start);

		// Input registration runs 0.1 seconds after the panels are set up.
		DOVirtual.DelayedCall(0.1f, () =>
		{
			InputConsolidated.AddPanel(panel);
		});
	}

	/// <summary>
	/// Waits one frame after the Start setup, then shows the first team member. When a controller
	/// is in use and that member is awaiting level-up, it is not shown automatically. First throws
	/// if GameState.Team is empty.
	/// </summary>
	IEnumerator initialSelect()
	{
		yield return null;
		var c1 = GameState.Team.First();
		if (!InputConsolidated.IsControllerInUse || !c1.IsLevelUp)
		{
			GameEvents.Events.instance.Raise(new GameEvents.ShowCharacterEvent { Character = c1 });
		}
	}

	void onPreviewCharacter(GameEvents.PreviewCharacterEvent e)
	{
		// Previewing sets selectedCharacter but leaves currentState alone. A character awaiting
		// level-up previews in the level-up display; any other previews in the inventory display.
		selectedCharacter = e.Character;
		characterCurrentGo.SetActive(true);
		characterCurrentGo.SendMessage("SetCharacter", e.Character);
		characterLevelUp.SetActive(false);

		if (selectedCharacter.IsLevelUp)
		{
			characterLevelUp.SetActive(true);
			characterLevelUp.SendMessage("PreviewCharacter", selectedCharacter);
		}
		else
		{
			characterInventory.SetActive(true);
			characterInventory.SendMessage("PreviewCharacter", selectedCharacter);
		}
	}

	/// <summary>
	/// True while the launch confirm dialog is open. Choosing or showing a character also clears
	/// it.
	/// </summary>
	bool isModalOpen;

	/// <summary>
	/// A null character is ignored. Otherwise the slot and item selection are cleared, and with a
	/// controller a character awaiting level-up opens straight into LevelUp; all others open in
	/// Character. onShowCharacter does the same for its own event.
	/// </summary>
	void onChooseCharacter(GameEvents.ChooseCharacterEvent e)
	{
		if (e.Character != null)
		{
			isModalOpen = false;
			selectedCharacter = e.Character;
			selectedType = EquipmentType.None;
			selectedItem = null;

			if (InputConsolidated.IsControllerInUse && selectedCharacter != null && selectedCharacter.IsLevelUp)
			{
				showPanels(State.LevelUp);
			}
			else
			{
				showPanels(State.Character);
			}
		}
	}

	void onShowCharacter(GameEvents.ShowCharacterEvent e)
	{
		if (e.Character != null)
		{
			isModalOpen = false;
			selectedCharacter = e.Character;
			selectedType = EquipmentType.None;
			selectedItem = null;

			if (InputConsolidated.IsControllerInUse && selectedCharacter != null && selectedCharacter.IsLevelUp)
			{
				showPanels(State.LevelUp);
			}
			else
			{
				showPanels(State.Character);
			}
		}
	}

	void onShowLevelUp(GameEvents.ShowLevelUpEvent e)
	{
		// Unlike choose and show, this keeps the current slot type and item selection.
		selectedCharacter = e.Character;
		showPanels(State.LevelUp);
	}

	// a slot chosen (EquipmentTypeButton): the items that fit it, then the item chosen replaces the slot's one
	void onShowEquipmentChooser(GameEvents.ShowEquipmentChooserEvent e)
	{
		selectedType = e.Type;
		selectedItem = null;
		showPanels(State.Equipment);
		// available is read after selectedType is set, so it lists items for this slot.
		// DontRequireReceiver avoids an error when the inventory display has no SetEquipment
		// method.
		characterInventory.SendMessage("SetEquipment", available, SendMessageOptions.DontRequireReceiver);
	}

	void onSelectEquipment(GameEvents.SelectEquipmentEvent e)
	{
		// Ignored unless both a character and a slot are selected. currentItem is read before
		// selectedType is reset, so ToRemove is the item in the slot being replaced.
		if (selectedCharacter == null || selectedType == EquipmentType.None)
		{
			return;
		}
		selectedItem = e.Equipment;
		GameEvents.Events.instance.Raise(new GameEvents.ReplaceEquipmentEvent { Character = selectedCharacter, ToAdd = selectedItem, ToRemove = currentItem });
		selectedType = EquipmentType.None;
		showPanels(State.Character);
	}

	void onLevelUp(GameEvents.LevelUpEvent e)
	{
		// After 0.2 seconds, reshows the levelled character through ShowCharacterEvent, which
		// leads back to onShowCharacter.
		DOVirtual.DelayedCall(0.2f, () =>
		{
			GameEvents.Events.instance.Raise(new GameEvents.ShowCharacterEvent { Character = e.Character });
		});
	}

	void onClickLaunch()
	{
		// Repeat clicks are dropped while the dialog is open. The dialog callback clears the flag
		// whether or not the player confirms.
		if (isModalOpen)
		{
			return;
		}

		isModalOpen = true;

		GameEvents.Events.instance.Raise(new GameEvents.OpenConfirmEvent
		{
			Message = ScriptLocalization.code_mission_start_confirm,
			Action = (execute) =>
			{
				if (execute)
				{
					GameEvents.Events.instance.Raise(new GameEvents.LaunchMissionEvent { Mission = mission });
				}
				isModalOpen = false;
			}
		});
	}
}
