/*
 * Runs the loadout screen for an objective: picking a sub, building the team and moving credits
 * between the base pool and the objective's budget before launch. SetObjective resets and
 * prepopulates the objective, then opens the Team screen if a sub is already set and the Subs
 * screen otherwise. The startupScreen override here refreshes the loadout box and the open screen.
 * Game events for selecting subs, showing or choosing characters and refreshing drive most later
 * changes, and each handler ends by refreshing the credit texts, sub display and launch button as
 * needed. A static instance answers team and removal queries for other code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DG.Tweening;

using I2.Loc;

using SpriteGlow;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class ObjectiveLoadoutPanel : ScreenManager<ObjectiveLoadoutPanel.Screen>
{
	/// <summary>
	/// Set to the latest instance in Awake. Both static queries return false until an instance
	/// exists.
	/// </summary>
	static ObjectiveLoadoutPanel instance;

	public enum Screen
	{
		None,
		Team,
		Subs,
		Loadout
	}

	[SerializeField] TextMeshProUGUI totalCreditsDisplay;
	[SerializeField] TextMeshProUGUI fundingDisplay;
	[SerializeField] GameObject subDisplay;
	[SerializeField] GameObject characterDisplay;
	[SerializeField] GameObject objectiveDisplay;
	[SerializeField] ButtonUI subChooseButton;
	[SerializeField] ButtonUI launchButton;
	[SerializeField] ButtonUI backButton;
	[SerializeField] ButtonUI addMoneyButton;
	[SerializeField] ButtonUI removeMoneyButton;
	[SerializeField] ButtonUI prepopulateButton;

	[SerializeField] GameObject loadoutBox;
	[SerializeField] GameObject characterBox;
	[SerializeField] GameObject subBox;

	UIPanel panel;
	SaveData _save;
	Objective objective;
	Character selectedCharacter;
	/// <summary>
	/// Credits in the base pool as this screen tracks them. The value is copied from
	/// GameState.BaseInventory.Credits in SetObjective and onRefreshCharacters, then moved into or
	/// out of the objective by the money buttons.
	/// </summary>
	int baseMoney;
	bool isModalOpen;
	Display currentPanel;

	public static bool IsCharacterOnTeam(Character character)
	{
		if (instance == null)
		{
			return false;
		}

		return instance.objective.Inventory.Team.Contains(character);
	}

	/// <summary>
	/// True only for the character currently held in toRemove.
	/// </summary>
	public static bool WillCharacterRemove(Character character)
	{
		if (instance == null)
		{
			return false;
		}

		return instance.toRemove == character;
	}

	/// <summary>
	/// Takes GameState.instance.SaveData on the first read, unless SetSaveData has already assigned
	/// a value.
	/// </summary>
	SaveData save { get { if (_save == null) { save = GameState.instance.SaveData; } return _save; } set { _save = value; } }

	protected override void Awake()
	{
		// Button handlers are assigned with =, which replaces any earlier handler. base.Awake runs
		// after all of them are set.
		instance = this;

		if (launchButton)
		{
			launchButton.OnClick = onClickLaunchButton;
		}

		if (backButton)
		{
			backButton.OnClick = onClickBackButton;
		}

		// The cancel handler goes on the loadoutBox panel, the same panel that startupScreen
		// registers for input.
		panel = UIUtils.GetOrAddComponent<UIPanel>(loadoutBox);

		panel.OnCancelEvent += LoadoutPanel_OnCancelEvent;

		if (addMoneyButton)
		{
			addMoneyButton.OnClick = onClickAddMoney;
		}

		if (removeMoneyButton)
		{
			removeMoneyButton.OnClick = onClickRemoveMoney;
		}

		if (subChooseButton)
		{
			subChooseButton.OnClick = onClickChooseSubs;
		}

		if (prepopulateButton)
		{
			prepopulateButton.OnClick = onClickPrepopulate;
		}

		base.Awake();
	}

	protected override void OnEnable()
	{
		GameEvents.Events.instance.AddListener<GameEvents.SelectSubEvent>(onSelectSub);
		GameEvents.Events.instance.AddListener<GameEvents.ShowCharacterLoadoutEvent>(onShowCharacterLoadout);
		GameEvents.Events.instance.AddListener<GameEvents.ChooseCharacterEvent>(onChooseCharacter);
		GameEvents.Events.instance.AddListener<GameEvents.RefreshCharactersEvent>(onRefreshCharacters);

		base.OnEnable();

		// isLaunching is cleared on every enable, so a flag left true by an unanswered confirm
		// cannot keep the launch button locked.
		isLaunching = false;
	}

	protected override void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.SelectSubEvent>(onSelectSub);
		GameEvents.Events.instance.RemoveListener<GameEvents.ShowCharacterLoadoutEvent>(onShowCharacterLoadout);
		GameEvents.Events.instance.RemoveListener<GameEvents.ChooseCharacterEvent>(onChooseCharacter);
		GameEvents.Events.instance.RemoveListener<GameEvents.RefreshCharactersEvent>(onRefreshCharacters);

		base.OnDisable();
	}

	/// <summary>
	/// Does nothing until SetObjective has run. Every screen registers the panel for input and
	/// refreshes the loadout box. Team passes the save data and objective to the open screen when
	/// it is active in the hierarchy. Subs clears the selected character and lists the save's sub
	/// options. Each of these two shows its own tutorial box.
	/// </summary>
	protected override void startupScreen(Screen screen)
	{
		Debug.LogFormat("startupScreen {0} has objective {1} and active {2}", screen, objective != null, objective != null && objective.Active);
		if (objective == null)
		{
			return;
		}

		InputConsolidated.AddPanel(panel);

		loadoutBox.SendMessage("SetObjective", objective);
		loadoutBox.SendMessage("SetCharacters", objective.Inventory.Team);

		switch (screen)
		{
			case Screen.Team:
				if (openScreen.activeInHierarchy)
				{
					openScreen.SendMessage("SetSaveData", save);
					openScreen.SendMessage("SetObjective", objective);
				}
				GameEvents.Events.instance.Raise(new GameEvents.ShowTutorialBoxEvent { Key = "ObjectiveLoadoutTeam", Settings = new BoxAutoPosition.Settings { AnchorPosition = new Vector2(180, -70) } });
				break;
			case Screen.Subs:
				selectedCharacter = null;
				openScreen.SendMessage("SetSubs", save.SubOptions);
				GameEvents.Events.instance.Raise(new GameEvents.ShowTutorialBoxEvent { Key = "ObjectiveSubSlotFirst", Settings = new BoxAutoPosition.Settings { AnchorPosition = new Vector2(325, 170) } });
				break;
			default:
				break;
		}
	}

	protected override Screen getStartScreen()
	{
		// Needs objective to be set. A sub already in the inventory skips straight to Team.
		if (objective.Inventory.Sub != null)
		{
			return Screen.Team;
		}
		return Screen.Subs;
	}

	public void SetSaveData(SaveData save)
	{
		this.save = save;
	}

	public void SetObjective(Objective objective)
	{
		this.objective = objective;

		// baseMoney keeps its previous value when there is no base inventory.
		if (GameState.BaseInventory != null)
		{
			baseMoney = GameState.BaseInventory.Credits;
		}

		// always start off fresh with the loadout screen - this will fill in pre-existing data
		objective.Reset();

		objective.PrePopulate(GameState.instance.DoTutorial);

		if (objectiveDisplay)
		{
			objectiveDisplay.SendMessage("SetObjective", objective);
		}

		showScreen(getStartScreen());

		// Outside the tutorial, the credits overview box appears after 1.5 seconds, and a second
		// credits box appears at once when the base pool holds credits.
		if (!GameState.instance.DoTutorial)
		{
			GameEvents.Events.instance.Raise(new GameEvents.ShowTutorialBoxEvent { Key = "ObjectiveLoadoutOverviewCredits", RelativeToGO = fundingDisplay.transform.parent.parent.gameObject, Delay = 1.5f });
		}

		if (!GameState.instance.DoTutorial && baseMoney > 0)
		{
			GameEvents.Events.instance.Raise(new GameEvents.ShowTutorialBoxEvent { Key = "ObjectiveLoadoutCredits", RelativeToGO = fundingDisplay.transform.parent.parent.gameObject });
		}

		setMoneyState();
		setSubState();
		setButtonState();
	}

	/// <summary>
	/// Values are shown with thousands separators (N0), so 12500 becomes 12,500 in an English
	/// culture. Add is enabled while the pool has credits, and remove is enabled while the
	/// objective has credits it can give back.
	/// </summary>
	void setMoneyState()
	{
		if (objective != null && fundingDisplay)
		{
			fundingDisplay.text = objective.SpendLeft.ToString("N0");
		}

		if (totalCreditsDisplay)
		{
			totalCreditsDisplay.text = baseMoney.ToString("N0");
		}

		addMoneyButton.Interactable = baseMoney > 0;
		removeMoneyButton.Interactable = objective.SpendCanRemove > 0;
	}

	void setSubState()
	{
		Debug.LogFormat("setSubState objective {0} sub {1}", objective != null && objective.Inventory != null, objective != null && objective.Inventory != null && objective.Inventory.Sub != null);
		if (subDisplay && objective != null && objective.Inventory != null)
		{
			subDisplay.SetActive(true);

			if (objective.Inventory.Sub != null)
			{
				subDisplay.SendMessage("SetSub", objective.Inventory.Sub);
			}
			else
			{
				subDisplay.SendMessage("SetEmpty", true);
			}
		}
	}

	void setButtonState()
	{
		if (objective != null && launchButton)
		{
			// Launch needs the objective's CanLaunch and no launch or dialog in progress.
			launchButton.Interactable = objective.CanLaunch && !isLaunching && !isModalOpen;
		}
	}

	void onClickChooseSubs()
	{
		Debug.Log("click subs");
		GameEvents.Events.instance.Raise(new GameEvents.ShowScreenEvent<Screen> { Screen = Screen.Subs });
	}

	bool isLaunching;

	/// <summary>
	/// The confirm callback clears both flags and refreshes the button whether the player confirms
	/// or cancels. Confirming also hides tutorial boxes before raising LaunchObjectiveEvent.
	/// </summary>
	void onClickLaunchButton()
	{
		if (!objective.CanLaunch || isLaunching || isModalOpen)
		{
			return;
		}

		setButtonState();
		isLaunching = true;
		isModalOpen = true;

		GameEvents.Events.instance.Raise(new GameEvents.OpenConfirmEvent
		{
			Message = ScriptLocalization.code_ready_to_launch,
			OKButton = ScriptLocalization.code_launch,
			Action = (execute) =>
			{
				if (execute)
				{
					GameEvents.Events.instance.Raise(new GameEvents.HideAllTutorialBoxesEvent());
					GameEvents.Events.instance.Raise(new GameEvents.LaunchObjectiveEvent { Objective = objective });
				}
				isModalOpen = false;
				isLaunching = false;
				setButtonState();
			}
		});
	}

	/// <summary>
	/// Holds the character last shown through ShowCharacterLoadoutEvent. A second show of the same
	/// character removes it from the team, and a later non-null choice removes it and clears the
	/// field.
	/// </summary>
	Character toRemove;

	/// <summary>
	/// The first event for a character flags it and shows it on the Team screen. A repeat event for
	/// the flagged character removes it, refreshes the team list and raises an empty
	/// ChooseCharacterEvent, which in onChooseCharacter only runs the closing refreshes.
	/// </summary>
	void onShowCharacterLoadout(GameEvents.ShowCharacterLoadoutEvent e)
	{
		// intercept remove team member
		if (toRemove != null && toRemove == e.Character)
		{
			objective.Inventory.RemoveTeamMember(toRemove);
			loadoutBox.SendMessage("SetCharacters", objective.Inventory.Team);
			GameEvents.Events.instance.Raise(new GameEvents.ChooseCharacterEvent());
			return;
		}

		toRemove = e.Character;
		GameEvents.Events.instance.Raise(new GameEvents.ShowScreenEvent<Screen> { Screen = Screen.Team });
		GameEvents.Events.instance.Raise(new GameEvents.ShowCharacterEvent { Character = e.Character });
	}

	void onChooseCharacter(GameEvents.ChooseCharacterEvent e)
	{
		// A non-null choice first removes any flagged character, so picking while one is flagged
		// swaps it out. An over-budget merc or a character already on the team raises an alert;
		// any other character is added only if CanAddCharacter allows it.
		if (e.Character != null)
		{
			Debug.LogFormat("onChooseCharacter {0}, can add {1}", e.Character != null, objective.CanAddCharacter(e.Character));
			if (toRemove != null)
			{
				objective.Inventory.RemoveTeamMember(toRemove);
				toRemove = null;
			}

			// A merc costing 300 with SpendLeft 250 is refused here; with SpendLeft 300 it passes
			// this check.
			if (e.Character.IsMerc && e.Character.Cost > objective.SpendLeft)
			{
				GameEvents.Events.instance.Raise(new GameEvents.OpenAlertEvent { Message = string.Format(ScriptLocalization.code_objective_merc_error, e.Character.Name, e.Character.Cost) });
			}
			else if (objective.Inventory.Team.Contains(e.Character))
			{
				GameEvents.Events.instance.Raise(new GameEvents.OpenAlertEvent { Message = string.Format(ScriptLocalization.code_objective_team_error, e.Character.Name) });
			}
			else if (objective.CanAddCharacter(e.Character))
			{
				objective.Inventory.AddTeamMember(e.Character);
				GameEvents.Events.instance.Raise(new GameEvents.ShowCharacterEvent());
			}
		}

		loadoutBox.SendMessage("SetCharacters", objective.Inventory.Team);
		setMoneyState();
		setButtonState();
	}

	void showBackButton()
	{
		if (backButton)
		{
			// Back shows when more than one objective exists or any screen is open.
			backButton.gameObject.SetActive(GameState.Objectives.Count > 1 || open != Screen.None);
		}
	}

	void onClickBackButton()
	{
		// Removes every input panel under this transform, then switches to the objective chooser
		// for this objective's zone.
		InputConsolidated.RemovePanels(transform);
		GameEvents.Events.instance.Raise(new GameEvents.ShowScreenEvent<ObjectiveScreensManager.Screen> { Screen = ObjectiveScreensManager.Screen.Chooser, Zone = objective.Zone });
	}

	void onClickPrepopulate()
	{
		// Hands the whole base pool to PrePopulate and sets baseMoney to 0, so add money stays
		// disabled until a refresh reloads credits.
		int money = baseMoney;
		baseMoney = 0;
		objective.PrePopulate(money);
		setSubState();
		GameEvents.Events.instance.Raise(new GameEvents.UpdateObjectiveMoneyEvent());
		loadoutBox.SendMessage("SetCharacters", objective.Inventory.Team);
		setMoneyState();
		setButtonState();
	}

	void onClickAddMoney()
	{
		int value = 0;

		// The step shrinks with the pool: over 1000 moves 100, over 500 moves 50, over 100 moves
		// 25, over 10 moves 10, and 10 or less moves all of it. An objective holding over 1000
		// also allows 100-credit steps once the pool has at least 100. For example, a pool of 600
		// moves 50 and leaves 550, and a pool of 7 moves 7 and leaves 0.
		if (baseMoney > 1000 ||  (objective.SpendCanRemove > 1000 && baseMoney >= 100))
		{
			value = 100;
		}
		else if (baseMoney > 500)
		{
			value = 50;
		}
		else if (baseMoney > 100)
		{
			value = 25;
		}
		else if (baseMoney > 10)
		{
			value = 10;
		}
		else if (baseMoney > 0)
		{
			value = baseMoney;
		}

		if (value > 0)
		{
			objective.AddMoney(value);
			baseMoney -= value;
			setMoneyState();
			setButtonState();
			GameEvents.Events.instance.Raise(new GameEvents.UpdateObjectiveMoneyEvent());
		}
	}

	void onClickRemoveMoney()
	{
		int value = 0;

		// Mirrors the add steps against SpendCanRemove, using negative values. Over 1000 (or a
		// pool over 1000 with at least 100 removable) returns 100, over 500 returns 50, over 100
		// returns 25, 10 or more returns 10, and below 10 returns the rest. For example,
		// SpendCanRemove 40 gives -10: AddMoney(-10) takes 10 from the objective, and baseMoney -=
		// -10 adds 10 to the pool.
		if (objective.SpendCanRemove > 1000 || (baseMoney > 1000 && objective.SpendCanRemove >= 100))
		{
			value = -100;
		}
		else if (objective.SpendCanRemove > 500)
		{
			value = -50;
		}
		else if (objective.SpendCanRemove > 100)
		{
			value = -25;
		}
		else if (objective.SpendCanRemove >= 10)
		{
			value = -10;
		}
		else if (objective.SpendCanRemove > 0)
		{
			value = -objective.SpendCanRemove;
		}

		if (value < 0)
		{
			objective.AddMoney(value);
			baseMoney -= value;
			setMoneyState();
			setButtonState();
			GameEvents.Events.instance.Raise(new GameEvents.UpdateObjectiveMoneyEvent());
		}
	}

	void onRefreshCharacters(GameEvents.RefreshCharactersEvent e)
	{
		if (GameState.BaseInventory != null)
		{
			// Replaces the locally tracked pool with GameState.BaseInventory.Credits when a base
			// inventory exists.
			baseMoney = GameState.BaseInventory.Credits;
		}
		setMoneyState();
		setButtonState();
		loadoutBox.SendMessage("SetCharacters", objective.Inventory.Team);
	}

	void onSelectSub(GameEvents.SelectSubEvent e)
	{
		GameEvents.Events.instance.Raise(new GameEvents.HideAllTutorialBoxesEvent());
		// With no screen open, a selection only opens the Subs screen. Every path then raises
		// ShowSubEvent and refreshes the money, button and sub displays.
		if (open == Screen.None)
		{
			GameEvents.Events.instance.Raise(new GameEvents.ShowScreenEvent<Screen> { Screen = Screen.Subs });
		}
		else
		{
			// if swapping rented subs, trim extra team members
			if (e.Sub.IsRented && objective.Inventory.Team.Count > e.Sub.GetStatValue(PlayerStat.Type.TeamSize))
			{
				// A team of 5 and a rented sub with TeamSize 3 loses its last two members. This
				// trim happens before the rent check below.
				while (objective.Inventory.Team.Count > e.Sub.GetStatValue(PlayerStat.Type.TeamSize))
				{
					objective.Inventory.Team.Remove(objective.Inventory.Team.Last());
				}
			}

			// if renting a sub, make sure they have enough credits
			if (!e.Sub.IsRented || (e.Sub.IsRented && e.Sub.CostRent <= objective.SpendLeft && e.Sub.GetStatValue(PlayerStat.Type.TeamSize) >= objective.Inventory.Team.Count))
			{
				objective.Inventory.AddSub(e.Sub);
				loadoutBox.SendMessage("SetCharacters", objective.Inventory.Team);
				GameEvents.Events.instance.Raise(new GameEvents.ShowScreenEvent<Screen> { Screen = Screen.Loadout});
			}
			else
			{
				GameEvents.Events.instance.Raise(new GameEvents.OpenAlertEvent { Message = string.Format(ScriptLocalization.code_objective_rent_error, e.Sub.NameDisplay, e.Sub.CostRent) });
			}
		}
		GameEvents.Events.instance.Raise(new GameEvents.ShowSubEvent());
		setMoneyState();
		setButtonState();
		setSubState();
	}

	void LoadoutPanel_OnCancelEvent(UIPanel obj)
	{
		// Asks for confirmation and, if the player confirms, leaves the same way the back button
		// does.
		GameEvents.Events.instance.Raise(new GameEvents.OpenConfirmEvent { Message = ScriptLocalization.code_objective_loadout_exit_confirm, OKButton = ScriptLocalization.code_exit, Action = (bool confirm) =>
		{
			if (confirm)
			{
				onClickBackButton();
			}
		} });
	}
}
