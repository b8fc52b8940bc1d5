/*
 * Builds each crew screen of the base by hand and drives it the way a player would, then reads the
 * results back from GameState, the character or the wired text. Each screen's root is kept
 * inactive while its parts are added and wired, and is activated only once everything is in place.
 * Parts whose own display is art are Probe children, so a test checks what the screen sent them
 * through Probe.Told instead of reading text. State comes from the CampaignScene helpers newGame
 * or onObjective. Actions go in as raised events or clicks, and any confirm a screen opens is
 * answered through the confirms list.
 */
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using TMPro;
using UnityEngine;
using Xunit;

// The base's crew screens: the crew bar, equipment, level up and classes, names, and the subs of an objective's loadout.
public class BaseTests : CampaignScene
{
	[Fact]
	public void TheCrewBarFollowsFuelAndCreditsAndItsLevelUpButtonOpensWhoCanLevelUp()
	{
		// onObjective gives a launched home objective; its inventory holds the credits that the
		// bar shows.
		var objective = onObjective();
		var bar = new GameObject("PlayerState");
		// Unity delays Awake and OnEnable for components added to an inactive object, so the
		// display and buttons start only after all their fields are wired.
		bar.SetActive(false);
		var display = bar.AddComponent<PlayerStateDisplay>();
		// Nested child calls build the Fuel/Value path under the bar; Credits/Value is built the
		// same way below.
		var fuel = child(child(bar, "Fuel"), "Value").AddComponent<TextMeshProUGUI>();
		var credits = child(child(bar, "Credits"), "Value").AddComponent<TextMeshProUGUI>();
		// The ValueReduced object is a separate root and is passed to the display as a prefab
		// rather than placed under the bar.
		var reduced = new GameObject("ValueReduced");
		reduced.AddComponent<ValueReduced>();
		child(reduced, "Text").AddComponent<TextMeshProUGUI>();
		Wire(display, "fuel", fuel);
		Wire(display, "credits", credits);
		Wire(display, "ValueReducedPrefab", reduced);
		var notes = bar.AddComponent<NotificationButtons>();
		var levelUp = button(bar, "LevelUp");
		Wire(notes, "levelUpButton", levelUp);
		Wire(notes, "levelUpCountDisplay", child(bar, "Count").AddComponent<TextMeshProUGUI>());
		bar.SetActive(true);
		EngineLoop.Step(10);
		Assert.Equal(GameState.instance.Fuel.ToString(), fuel.text);
		// No one can level up right after a new game, so the button starts disabled.
		Assert.False(levelUp.Interactable);

		// Fuel is shown with plain ToString, while credits use N0 grouping (for example 1,040).
		var before = GameState.instance.Fuel;
		Events.instance.Raise(new ResourceChangedEvent { Resource = Objective.Resource.Fuel, Value = -2 });
		// Credits are checked against the objective's inventory rather than against a sum of their
		// own, so the test reads whatever that inventory ends up with after the +40.
		Events.instance.Raise(new ResourceChangedEvent { Resource = Objective.Resource.Credits, Value = 40 });
		EngineLoop.Step(10);
		Assert.Equal((before - 2).ToString(), fuel.text);
		Assert.Equal(objective.Inventory.Credits.ToString("N0"), credits.text);

		var second = GameState.Team[1];
		// Granting exactly the ExperienceGoal is enough to set IsLevelUp.
		second.AddExperience(second.GameStats.ExperienceGoal);
		Assert.True(second.IsLevelUp);
		// The button is read only after frames have run, not straight after AddExperience.
		EngineLoop.Step(90);
		Assert.True(levelUp.Interactable);
		Character shown = null;
		// The listener is added before the click so that the ShowCharacterEvent raised by the
		// click is caught; it must name Team[1], the only one who can level up.
		Events.instance.AddListener<ShowCharacterEvent>(e => shown = e.Character);
		click(levelUp);
		Assert.Same(second, shown);
	}

	[Fact]
	public void ChoosingASlotListsTheItemsThatFitAndTheChosenOneReplacesTheWornOneUntilRemoved()
	{
		var objective = onObjective();
		var go = new GameObject("LoadoutMission");
		go.SetActive(false);
		var panel = go.AddComponent<MissionLoadoutPanel>();
		Wire(panel, "launchButton", button(go, "Launch"));
		var parts = new Dictionary<string, Probe>();
		// These six names must match the panel's field names; each Probe records the last value
		// the panel sent to it.
		foreach (var name in new[] { "characterGrid", "characterCurrentGo", "characterLevelUp", "characterInventory", "missionDisplay", "objectiveDisplay" })
		{
			parts[name] = probe(go, name);
			Wire(panel, name, parts[name].gameObject);
		}
		// The slot is a child of the panel's object but is not wired to the panel.
		var slot = child(go, "WeaponSlot").AddComponent<EquipmentTypeButton>();
		slot.SetType(EquipmentType.Weapon);
		go.SetActive(true);
		var diver = GameState.Team[0];
		// This takes the first weapon asset whose ID differs from the one the diver wears; if the
		// diver wears none, the ?. gives null and any weapon qualifies.
		var spare = Utils.CreateEquipmentInstance(AssetFinder.AllEquipment.First(e => e.Type == EquipmentType.Weapon && e.ID != diver.GetEquipment(EquipmentType.Weapon)?.ID));
		objective.Inventory.AddEquipment(spare);
		// The worn weapon is captured before the pick, so that the replacement can be checked
		// afterwards.
		var worn = diver.GetEquipment(EquipmentType.Weapon);
		panel.SetMission(GameState.CurrentMapArea.Missions.First(m => m.MissionType == MissionType.Pirates));
		EngineLoop.Step(2);

		click(slot);
		// The slot click must make the panel send a List<IEquipment> to characterInventory; the
		// cast throws if the panel sent any other type.
		var offered = (List<IEquipment>)parts["characterInventory"].Told["SetEquipment"];
		Assert.Contains(spare, offered);
		Assert.All(offered, e => Assert.Equal(EquipmentType.Weapon, e.Type));

		// The pick button is bound straight to the spare weapon, so clicking it equips the spare
		// without going through the grid.
		var pick = child(go, "Item").AddComponent<EquipmentSelectButton>();
		pick.SetEquipment(spare);
		click(pick);
		Assert.Same(spare, diver.GetEquipment(EquipmentType.Weapon));
		// The replaced weapon leaves the diver's own inventory.
		Assert.DoesNotContain(worn, diver.Inventory);

		// The remove button needs both the character and the item before it becomes interactable.
		var remove = child(go, "Remove").AddComponent<EquipmentRemoveButton>();
		remove.SetCharacter(diver);
		remove.SetEquipment(spare);
		Assert.True(remove.Interactable);
		click(remove);
		Assert.DoesNotContain(spare, diver.Inventory);
	}

	[Fact]
	public void ARookieLevellingUpTakesAClassAndAPointAndTheConfirmedLevelUpKeepsThem()
	{
		newGame();
		// First throws if the new game has no classless character.
		var rookie = GameState.BaseInventory.Team.First(c => c.Class == Character.ClassType.None);
		rookie.AddExperience(rookie.GameStats.ExperienceGoal);
		var go = new GameObject("LevelUp");
		go.SetActive(false);
		var levelUp = go.AddComponent<CharacterLevelUp>();
		var submit = button(go, "Submit");
		Wire(levelUp, "submitButton", submit);
		Wire(levelUp, "statsUpgradeScreen", probe(go, "Stats").gameObject);
		Wire(levelUp, "detailScreen", probe(go, "Details").gameObject);
		var classes = probe(go, "Classes");
		Wire(levelUp, "classGrid", classes.gameObject);
		var modalObject = child(go, "ClassChooser");
		var modal = modalObject.AddComponent<ClassChooserModal>();
		var confirm = button(modalObject, "Confirm");
		Wire(modal, "confirmButton", confirm);
		Wire(levelUp, "classScreen", modalObject);
		go.SetActive(true);
		// One frame lets the level-up screen start before SetCharacter is called.
		EngineLoop.Step();
		levelUp.SetCharacter(rookie);
		// A character with no class is shown the class grid first, and submit stays off until both
		// a class and a point are chosen.
		Assert.True(classes.gameObject.activeSelf);
		Assert.False(submit.Interactable);

		var soldier = AssetFinder.AllCharacterClasses.First(c => c.Class == Character.ClassType.Soldier);
		// The ShowDisplayItemEvent carrying the soldier class is what enables the modal's confirm
		// button.
		Events.instance.Raise(new ShowDisplayItemEvent { Class = soldier });
		Assert.True(confirm.Interactable);
		click(confirm);
		EngineLoop.Step(2);
		Assert.False(classes.gameObject.activeSelf);
		Assert.False(submit.Interactable);
		// The event carries the current value plus five, yet the check below expects only one
		// point above the value read just before submit, for example 3 read and 4 kept.
		Events.instance.Raise(new ClickStatPointEvent { Type = PlayerStat.Type.Constitution, Value = rookie.Stats.GetStatValue(PlayerStat.Type.Constitution) + 5 });
		Assert.True(submit.Interactable);

		var constitution = rookie.Stats.GetStatValue(PlayerStat.Type.Constitution);
		click(submit);
		// Submit opens a confirm; calling its Action with true accepts it, and only then are the
		// class and the point applied.
		confirms.Last().Action(true);
		Assert.Equal(1, rookie.Level);
		Assert.Equal(Character.ClassType.Soldier, rookie.Class);
		Assert.Equal(constitution + 1, rookie.Stats.GetStatValue(PlayerStat.Type.Constitution));
		Assert.False(rookie.IsLevelUp);
	}

	[Fact]
	public void ANameTypedOrDrawnAtRandomNamesTheCharacter()
	{
		newGame();
		var diver = GameState.BaseInventory.Team[0];
		var go = new GameObject("Name");
		go.SetActive(false);
		var edit = go.AddComponent<CharacterNameEdit>();
		var field = child(go, "Field").AddComponent<TMP_InputField>();
		Wire(edit, "nameField", field);
		go.SetActive(true);
		edit.SetCharacter(diver);
		Assert.Equal(diver.Name, field.text);

		// onEndEdit stands in for the player finishing typing; the name is taken at once.
		field.onEndEdit.Invoke("Marlowe");
		Assert.Equal("Marlowe", diver.Name);
		// Clicking the edit component itself draws a new name from the trimmed lines of Resources
		// Names/characters and writes it back into the field.
		click(edit);
		Assert.NotEqual("Marlowe", diver.Name);
		Assert.Contains(diver.Name, Resources.Load<TextAsset>("Names/characters").text.Split('\n').Select(n => n.Trim()));
		Assert.Equal(diver.Name, field.text);
	}

	[Fact]
	public void AClickedRentalSubIsTakenWhenTheFundsCoverItsRentElseTheLoadoutSaysSo()
	{
		newGame();
		var objective = GameState.Objectives.First(o => o.Asset.StartPoint == Objective.Start.Home);
		// With zero base credits the objective cannot cover the pirate sub's rent.
		GameState.BaseInventory.Credits = 0;
		var screens = new GameObject("ObjectiveScreens");
		screens.SetActive(false);
		screens.AddComponent<ObjectiveScreensManager>();
		var loadout = loadoutPanel(child(screens, "Loadout"));
		var pages = field<Transform>(loadout, "screenParent");
		// loadoutPanel built a Probe Subs page; DestroyImmediate removes it now, because Destroy
		// would keep it until the frame's end and two pages named Subs would exist.
		Object.DestroyImmediate(pages.Find("Subs").gameObject);
		var subsPage = child(pages.gameObject, "Subs");
		var subs = subsPage.AddComponent<LoadoutSubs>();
		var grid = child(subsPage, "Grid").AddComponent<SubGrid>();
		// The SubButton root is not parented, so the grid only instantiates copies of it.
		var subButton = new GameObject("SubButton");
		subButton.AddComponent<SubButton>();
		Wire(grid, "gridItemPrefab", subButton);
		Wire(subs, "subsGrid", grid.gameObject);
		screens.SetActive(true);
		EngineLoop.Step();
		Events.instance.Raise(new ShowScreenEvent<ObjectiveScreensManager.Screen> { Screen = ObjectiveScreensManager.Screen.Loadout, Objective = objective });
		// Opening the loadout defaults the sub to "standard".
		Assert.Equal("standard", objective.Inventory.Sub.ID);
		var alerts = new List<OpenAlertEvent>();
		Events.instance.AddListener<OpenAlertEvent>(alerts.Add);

		click(field<ButtonUI>(loadout, "subChooseButton"));
		Assert.True(subsPage.activeSelf);
		var buttons = grid.GetComponentsInChildren<SubButton>();
		// The grid makes one button per entry in SubOptions.
		Assert.Equal(GameState.instance.SaveData.SubOptions.Count, buttons.Length);
		var pirate = buttons.Single(b => field<Sub>(b, "sub").ID == "pirate");
		// This precondition makes the first click a refusal.
		Assert.True(objective.SpendLeft < field<Sub>(pirate, "sub").CostRent);
		click(pirate);
		// The refused pick raises exactly one alert and leaves the sub unchanged.
		Assert.Single(alerts);
		Assert.Equal("standard", objective.Inventory.Sub.ID);

		// Adding exactly the rent is enough for the second click to succeed; the subs page then
		// closes and the Loadout page shows.
		objective.AddMoney(field<Sub>(pirate, "sub").CostRent);
		click(pirate);
		Assert.Equal("pirate", objective.Inventory.Sub.ID);
		Assert.False(subsPage.activeSelf);
		Assert.True(pages.Find("Loadout").gameObject.activeSelf);
	}

	[Fact]
	public void TheTeamChooserShowsEachCharacterAsWhatTheyAreLockedHiredOrCrew()
	{
		newGame();
		var go = new GameObject("TeamChooser");
		go.SetActive(false);
		var grid = go.AddComponent<TeamChooserGrid>();
		// Each prefab carries a Probe, so the instance's name shows which prefab the grid chose;
		// "(Clone)" is stripped before comparing.
		GameObject prefab(string name)
		{
			var p = new GameObject(name);
			p.AddComponent<Probe>();
			return p;
		}
		Wire(grid, "gridItemPrefab", prefab("Merc"));
		Wire(grid, "teamMemberPrefab", prefab("Member"));
		Wire(grid, "lockedPrefab", prefab("Locked"));
		go.SetActive(true);
		var crew = GameState.BaseInventory.Team.Take(2).ToList();
		crew[0].IsLocked = true;
		var objective = GameState.Objectives.First();

		grid.SetObjective(objective);
		grid.SetCharacters(crew);
		var items = go.GetComponentsInChildren<Probe>();
		// crew[0] is locked and crew[1] is plain, so the items come out as Locked then Member in
		// crew order, and every item is given the objective.
		Assert.Equal(new[] { "Locked", "Member" }, items.Select(i => i.name.Replace("(Clone)", "")));
		Assert.Equal(crew, items.Select(i => i.Told["SetCharacter"]));
		Assert.All(items, i => Assert.Same(objective, i.Told["SetObjective"]));

		// After IsMerc is set, a grid reset to crew[1] alone must leave only a Merc item once a
		// frame has run.
		crew[1].IsMerc = true;
		grid.SetCharacters(crew.Skip(1).ToList());
		EngineLoop.Step();
		Assert.Equal(new[] { "Merc" }, go.GetComponentsInChildren<Probe>().Select(i => i.name.Replace("(Clone)", "")));
	}
}
