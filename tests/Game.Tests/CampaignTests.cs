/*
 * Provides the fixtures for the campaign tests and drives the Base scene's campaign screens
 * through them. Probe stands in for panels whose display is art and records, by message name, the
 * last value it was sent. CampaignScene seeds Random, creates the input component and collects
 * every OpenConfirmEvent, so a test can answer a confirm through its Action. The builders make
 * inactive hierarchies that a test wires and then activates, and field reads private fields by
 * reflection. The tests go from the world map to the objective chooser, the loadout and funding,
 * then the area map, encounters and the mission loadout, each step asserted through probes,
 * GameState or confirms.
 */
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using TMPro;
using UnityEngine;
using Xunit;

// What a screen object was told through SendMessage, for the panels whose own display is art.
public class Probe : MonoBehaviour
{
	/// <summary>
	/// Only the latest value per message is kept, so a second SetMission overwrites the first;
	/// reading a message that was never sent throws KeyNotFoundException.
	/// </summary>
	public readonly Dictionary<string, object> Told = new Dictionary<string, object>();

	/// <summary>
	/// Unity's SendMessage reaches private methods, and the object parameter accepts any argument
	/// type.
	/// </summary>
	void SetMission(object value) => Told["SetMission"] = value;
	void SetObjective(object value) => Told["SetObjective"] = value;
	void SetObjectives(object value) => Told["SetObjectives"] = value;
	void SetCharacters(object value) => Told["SetCharacters"] = value;
	void SetCharacter(object value) => Told["SetCharacter"] = value;
	void PreviewCharacter(object value) => Told["PreviewCharacter"] = value;
	void SetZone(object value) => Told["SetZone"] = value;
	void SetSub(object value) => Told["SetSub"] = value;
	void SetSubs(object value) => Told["SetSubs"] = value;
	void SetEmpty(object value) => Told["SetEmpty"] = value;
	void SetEquipment(object value) => Told["SetEquipment"] = value;
	void SetClasses(object value) => Told["SetClasses"] = value;
	void SetSaveData(object value) => Told["SetSaveData"] = value;
	void AddClass(object value) => Told["AddClass"] = value;
}

// The campaign's screens as the Base scene holds them: world map, objective chooser and loadout, area map, mission loadout.
public abstract class CampaignScene : SaveScene
{
	/// <summary>
	/// Holds every confirm raised since construction, in order; a test answers one by calling its
	/// Action with true or false.
	/// </summary>
	protected readonly List<OpenConfirmEvent> confirms = new List<OpenConfirmEvent>();

	protected CampaignScene()
	{
		// the maps are drawn at random: the same ones each run
		Random.InitState(11);
		// The single frame step lets the input component start before any test runs.
		Make<InputConsolidated>();
		EngineLoop.Step();
		Events.instance.AddListener<OpenConfirmEvent>(confirms.Add);
	}

	protected static GameState newGame()
	{
		// GameState gets a frame to start before the start events are raised.
		var state = Make<GameState>();
		EngineLoop.Step();
		Events.instance.Raise(new StartGameEvent { Type = GameManager.GameType.New, SaveSlot = 0 });
		// Easy mode matters to the outcome draw test, which relies on high-alert outcomes being
		// excluded.
		Events.instance.Raise(new SetGameModeEvent { GameMode = GameMode.Easy });
		return state;
	}

	/// <summary>
	/// The new child is active itself, but under an inactive parent it stays inactive until that
	/// parent is activated.
	/// </summary>
	protected static GameObject child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform);
		return go;
	}

	// A new game out on its first objective, its sub and crew filled in as the loadout does.
	protected static Objective onObjective()
	{
		newGame();
		// First throws if no objective starts at Home.
		var objective = GameState.Objectives.First(o => o.Asset.StartPoint == Objective.Start.Home);
		// PrePopulate fills the sub and crew before the launch, as the loadout's prepopulate
		// would.
		objective.PrePopulate();
		Events.instance.Raise(new LaunchObjectiveEvent { Objective = objective });
		return objective;
	}

	protected static Probe probe(GameObject parent, string name) => child(parent, name).AddComponent<Probe>();

	protected static ButtonUI button(GameObject parent, string name)
	{
		var b = child(parent, name).AddComponent<ButtonUI>();
		// Every button built here gets a Text child holding a TextMeshProUGUI.
		child(b.gameObject, "Text").AddComponent<TextMeshProUGUI>();
		return b;
	}

	// The objective's loadout: its boxes, money buttons and the Team/Subs/Loadout pages.
	protected static ObjectiveLoadoutPanel loadoutPanel(GameObject go)
	{
		var panel = go.AddComponent<ObjectiveLoadoutPanel>();
		// The Team, Subs and Loadout pages are Probes, found by name, until a test replaces one of
		// them.
		var pages = child(go, "Pages");
		Wire(panel, "screenParent", pages.transform);
		child(pages, "Team").AddComponent<Probe>();
		child(pages, "Subs").AddComponent<Probe>();
		child(pages, "Loadout").AddComponent<Probe>();
		var box = child(go, "Box");
		box.AddComponent<Probe>();
		var funding = child(child(child(box, "Funding"), "Row"), "Value").AddComponent<TextMeshProUGUI>();
		Wire(panel, "loadoutBox", box);
		Wire(panel, "fundingDisplay", funding);
		Wire(panel, "totalCreditsDisplay", child(box, "Total").AddComponent<TextMeshProUGUI>());
		// Each button is named after the field it is wired to, all under the box.
		foreach (var name in new[] { "launchButton", "backButton", "addMoneyButton", "removeMoneyButton", "subChooseButton", "prepopulateButton" })
		{
			Wire(panel, name, button(box, name));
		}
		Wire(panel, "subDisplay", probe(box, "Sub").gameObject);
		return panel;
	}

	/// <summary>
	/// The loop climbs to base types because GetField does not return private fields declared on a
	/// base class.
	/// </summary>
	protected static T field<T>(object target, string name)
	{
		for (var t = target.GetType(); t != null; t = t.BaseType)
		{
			var info = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
			if (info != null)
			{
				return (T)info.GetValue(target);
			}
		}
		// An unknown name gives default(T), which is null for references, rather than throwing; a
		// wrong T throws InvalidCastException.
		return default(T);
	}
}

public class CampaignTests : CampaignScene
{
	[Fact]
	public void ClickingAZoneOnTheWorldMapListsItsObjectivesAndTheLoadoutButtonOpensTheChosenOnesLoadout()
	{
		newGame();
		var world = new GameObject("World");
		world.SetActive(false);
		var worldScreen = world.AddComponent<MapWorldScreenUI>();
		var zonePrefab = new GameObject("ZoneNode");
		zonePrefab.AddComponent<MapNodeDisplay>();
		Wire(worldScreen, "zoneDisplayPrefab", zonePrefab);
		Wire(worldScreen, "parent", child(world, "Zones").transform);

		var screens = new GameObject("ObjectiveScreens");
		screens.SetActive(false);
		screens.AddComponent<ObjectiveScreensManager>();
		var chooserObject = child(screens, "Chooser");
		var chooser = chooserObject.AddComponent<MapObjectiveChooser>();
		var details = probe(chooserObject, "Details");
		var loadoutButton = button(chooserObject, "Loadout");
		Wire(chooser, "objectiveDetails", details.gameObject);
		Wire(chooser, "loadoutButton", loadoutButton);
		var loadout = loadoutPanel(child(screens, "Loadout"));
		world.SetActive(true);
		screens.SetActive(true);
		EngineLoop.Step();

		var zones = GameState.instance.SaveData.WorldMap.Zones;
		// SetZones makes one MapNodeDisplay per zone.
		worldScreen.SetZones(zones);
		EngineLoop.Step();
		var zoneButtons = world.GetComponentsInChildren<MapNodeDisplay>();
		Assert.Equal(zones.Length, zoneButtons.Length);

		// Clicking a zone shows the chooser while the loadout stays hidden.
		click(zoneButtons[0]);
		Assert.True(chooserObject.activeSelf);
		Assert.False(loadout.gameObject.activeSelf);
		// The details probe is read only after 70 frames.
		EngineLoop.Step(70);
		var objective = (Objective)details.Told["SetObjective"];
		Assert.Same(zones[0], objective.Zone);
		Assert.Contains(objective, GameState.Objectives);

		click(loadoutButton);
		Assert.True(loadout.gameObject.activeSelf);
		Assert.False(chooserObject.activeSelf);
		// The loadout's private objective field must be the very objective the chooser sent.
		Assert.Same(objective, field<Objective>(loadout, "objective"));
	}

	// The loadout of the objective as the chooser opens it (ShowScreenEvent Loadout).
	ObjectiveLoadoutPanel openLoadout(Objective objective)
	{
		var screens = new GameObject("ObjectiveScreens");
		screens.SetActive(false);
		screens.AddComponent<ObjectiveScreensManager>();
		var loadout = loadoutPanel(child(screens, "Loadout"));
		screens.SetActive(true);
		EngineLoop.Step();
		// This raises the same event the chooser's loadout button does.
		Events.instance.Raise(new ShowScreenEvent<ObjectiveScreensManager.Screen> { Screen = ObjectiveScreensManager.Screen.Loadout, Objective = objective });
		return loadout;
	}

	[Fact]
	public void TheObjectiveLoadoutFillsTheSubAndCrewAndItsConfirmedLaunchSendsThemOut()
	{
		newGame();
		var objective = GameState.Objectives.First(o => o.Asset.StartPoint == Objective.Start.Home);
		var loadout = openLoadout(objective);
		Assert.NotNull(objective.Inventory.Sub);
		// The crew is the first N of the base team, where N is the sub's TeamSize stat; for
		// example, TeamSize 3 takes Team[0] to Team[2].
		Assert.Equal(GameState.BaseInventory.Team.Take(objective.Inventory.Sub.GetStatValue(PlayerStat.Type.TeamSize)), objective.Inventory.Team);
		var launch = field<ButtonUI>(loadout, "launchButton");
		Assert.True(launch.Interactable);

		click(launch);
		// A second click while the confirm is open raises no second confirm, and nothing is
		// launched until it is accepted.
		click(launch);
		Assert.Single(confirms);
		Assert.Null(GameState.CurrentObjective);
		confirms[0].Action(true);
		Assert.Same(objective, GameState.CurrentObjective);
		Assert.True(objective.Active);
		// Accepting makes the area's Start mission the current one.
		Assert.Equal(MissionType.Start, GameState.CurrentMapArea.CurrentMission.MissionType);
	}

	[Fact]
	public void FundingMovesTheBasesCreditsInStepsThatShrinkWithWhatIsLeftAndBackingOutAsksFirst()
	{
		newGame();
		var objective = GameState.Objectives.First(o => o.Asset.StartPoint == Objective.Start.Home);
		GameState.BaseInventory.Credits = 120;
		var loadout = openLoadout(objective);
		var add = field<ButtonUI>(loadout, "addMoneyButton");
		var remove = field<ButtonUI>(loadout, "removeMoneyButton");
		// This is the objective's funding before any click, so the later sums can be measured from
		// it.
		var funded = objective.Inventory.Credits;

		// 120 left: 25; 95: 10 ... down to what is left under 10, then nothing
		var steps = new List<int>();
		// Twelve clicks add 25, then nine tens, then 5, which makes 120 in all; the twelfth click
		// has nothing left to move, so add turns off.
		for (int i = 0; i < 12; i++)
		{
			var before = objective.Inventory.Credits;
			click(add);
			steps.Add(objective.Inventory.Credits - before);
		}
		Assert.Equal(new[] { 25, 10, 10, 10, 10, 10, 10, 10, 10, 10, 5, 0 }, steps);
		Assert.False(add.Interactable);
		// The funding display shows SpendLeft with N0 grouping.
		Assert.Equal(objective.SpendLeft.ToString("N0"), field<TextMeshProUGUI>(loadout, "fundingDisplay").text);

		click(remove);
		// A single remove returns 25 to the base, not the 5 added last: funded + 120 - 25.
		Assert.Equal(funded + 120 - 25, objective.Inventory.Credits);
		Assert.True(add.Interactable);

		var chooser = new List<ShowScreenEvent<ObjectiveScreensManager.Screen>>();
		Events.instance.AddListener<ShowScreenEvent<ObjectiveScreensManager.Screen>>(chooser.Add);
		// Cancelling the private panel first asks for a confirm; the chooser for the objective's
		// zone opens only after the confirm is accepted.
		field<UIPanel>(loadout, "panel").OnCancelEvent(null);
		Assert.Empty(chooser);
		confirms.Last().Action(true);
		Assert.Equal(ObjectiveScreensManager.Screen.Chooser, chooser.Single().Screen);
		Assert.Same(objective.Zone, chooser.Single().Zone);
	}

	// The area map of the launched objective, with the base's panels (mission loadout) beside it.
	ShowEncounterEvent shown;

	(MapArea area, Probe missionLoadout) openAreaMap()
	{
		onObjective();
		// The listener is added before the map opens, so it catches the Start node's encounter
		// that shows at once.
		Events.instance.AddListener<ShowEncounterEvent>(e => shown = e);
		var panels = new GameObject("Panels");
		panels.SetActive(false);
		panels.AddComponent<PanelScreenManager>();
		var missionLoadout = probe(panels, "LoadoutMission");
		// The mission loadout starts hidden, so a test can tell when the panels open it.
		missionLoadout.gameObject.SetActive(false);
		panels.SetActive(true);
		var screen = Make<MapAreaScreenUI>();
		Wire(screen, "nodePrefab", new GameObject("Node"));
		screen.SetMapArea(GameState.CurrentMapArea);
		// Two frames let the area map screen build before it is used.
		EngineLoop.Step(2);
		return (GameState.CurrentMapArea, missionLoadout);
	}

	[Fact]
	public void ReachingAMissionNodeShowsItsEncounterAndChoosingToAttackOpensTheMissionsLoadout()
	{
		var (area, missionLoadout) = openAreaMap();
		var pirates = area.Missions.First(m => m.MissionType == MissionType.Pirates);

		// Arriving at a node makes it the current mission and shows its encounter, but the loadout
		// stays closed until an option is chosen.
		Events.instance.Raise(new PlayerNodeMoveCompleteEvent { Node = pirates });
		Assert.Same(pirates, GameState.CurrentMission);
		Assert.Same(pirates, shown.Mission);
		Assert.False(missionLoadout.gameObject.activeSelf);

		// First throws if the pirates' current script offers no Attack option.
		var attack = shown.Encounter.CurrentScript.Options.First(o => o.Category == MissionEncounter.ScriptOption.OptionCategory.Attack);
		shown.Encounter.ChooseOption(attack.ID);
		// An Eliminate outcome opens the mission loadout on that mission.
		Assert.Equal(MissionEncounter.Outcome.Eliminate, pirates.EncounterOutcome.Outcome);
		Assert.True(missionLoadout.gameObject.activeSelf);
		Assert.Same(pirates, missionLoadout.Told["SetMission"]);

		// back to the campaign map: the panels close
		click(child(new GameObject("Hud"), "Campaign").AddComponent<StartCampaignButton>());
		Assert.False(missionLoadout.gameObject.activeSelf);
	}

	[Fact]
	public void TheMissionLoadoutShowsTheCrewAndItsConfirmedLaunchTakesThemToTheMissionsScene()
	{
		var (area, _) = openAreaMap();
		var mission = area.Missions.First(m => m.MissionType == MissionType.Pirates);
		// This sets the Eliminate outcome directly, as choosing the encounter's attack option
		// would.
		mission.OnExecuteEncounterOutcome(new MissionEncounter.ScriptOutcome { Outcome = MissionEncounter.Outcome.Eliminate });
		var go = new GameObject("LoadoutMission");
		go.SetActive(false);
		var panel = go.AddComponent<MissionLoadoutPanel>();
		var launch = button(go, "Launch");
		Wire(panel, "launchButton", launch);
		var parts = new Dictionary<string, Probe>();
		foreach (var name in new[] { "characterGrid", "characterCurrentGo", "characterLevelUp", "characterInventory", "missionDisplay", "objectiveDisplay" })
		{
			parts[name] = probe(go, name);
			Wire(panel, name, parts[name].gameObject);
		}
		go.SetActive(true);
		panel.SetMission(mission);
		EngineLoop.Step(2);
		Assert.Same(mission, parts["missionDisplay"].Told["SetMission"]);
		// Same is checked, not Equal: the grid is given the GameState.Team list itself.
		Assert.Same(GameState.Team, parts["characterGrid"].Told["SetCharacters"]);
		Assert.Same(GameState.Team[0], parts["characterCurrentGo"].Told["SetCharacter"]);

		var scenes = new List<string>();
		Events.instance.AddListener<LoadSceneEvent>(e => scenes.Add(e.Name));
		click(launch);
		click(launch);
		Assert.Single(confirms);
		// A declined confirm loads nothing; the next click raises a new confirm, and only the
		// accepted one loads the mission's scene, once.
		confirms[0].Action(false);
		click(launch);
		confirms[1].Action(true);
		Assert.Same(mission, GameState.CurrentMission);
		Assert.Equal(new[] { mission.SceneName }, scenes);
	}

	[Fact]
	public void AnEncountersOutcomeOffTheBattlefieldIsRewardedAtOnceAndCompletesItsNode()
	{
		var (area, missionLoadout) = openAreaMap();
		// the Start node's encounter shows as the map opens; leaving completes it
		var start = area.Missions.Single(m => m.MissionType == MissionType.Start);
		Assert.Same(start, shown.Mission);
		// The Start encounter has a single option.
		shown.Encounter.ChooseOption(shown.Encounter.CurrentScript.Options.Single().ID);
		Assert.True(start.Completed);

		var friendly = area.Missions.First(m => m.MissionType == MissionType.Friendly);
		// The credits are recorded before the friendly node is reached.
		var credits = GameState.instance.Credits;
		Events.instance.Raise(new PlayerNodeMoveCompleteEvent { Node = friendly });
		var help = shown.Encounter.CurrentScript.Options.First(o => o.Category == MissionEncounter.ScriptOption.OptionCategory.Help);
		// The Help outcome pays credits at once, and with no battle the mission loadout stays
		// closed.
		shown.Encounter.ChooseOption(help.ID);
		Assert.True(GameState.instance.Credits > credits);
		Assert.False(missionLoadout.gameObject.activeSelf);
	}

	[Fact]
	public void AnOptionsOutcomeIsDrawnByItsChanceAmongThoseTheCrewTheModeAndTheSubAllow()
	{
		onObjective();
		// These preconditions make the excluded outcomes in the list below impossible.
		Assert.DoesNotContain(GameState.Team, c => c.Class == Character.ClassType.Deadeye);
		var sub = GameState.CurrentObjective.Inventory.Sub;
		Assert.Equal(sub.HealthMax, sub.Health);
		var mission = GameState.CurrentMapArea.Missions.First(m => m.MissionType == MissionType.Pirates);
		var encounter = MissionEncounter.New(mission, GameState.CurrentZone);
		// Only fuel (Chance 75) and credits (no chance set) can be drawn from this option.
		var draw = new MissionEncounter.ScriptOption { Outcomes = new[]
		{
			new MissionEncounter.ScriptOutcome { Outcome = MissionEncounter.Outcome.PositiveFuel, Chance = 75 },
			new MissionEncounter.ScriptOutcome { Outcome = MissionEncounter.Outcome.PositiveCredits },
			// no deadeye aboard, high alert in easy mode, repairs for a sound sub: never drawn
			new MissionEncounter.ScriptOutcome { Outcome = MissionEncounter.Outcome.PositiveRecruit, Class = Character.ClassType.Deadeye },
			new MissionEncounter.ScriptOutcome { Outcome = MissionEncounter.Outcome.Eliminate, Alert = MissionEncounter.Alert.High },
			new MissionEncounter.ScriptOutcome { Outcome = MissionEncounter.Outcome.PositiveHealth },
		} };
		// Keeps only the three outcomes that are never drawn.
		var nothingLeft = new MissionEncounter.ScriptOption { Outcomes = draw.Outcomes.Skip(2).ToArray() };
		// This option requires a Deadeye, whom the crew lacks.
		var deadeyesOnly = new MissionEncounter.ScriptOption { Class = Character.ClassType.Deadeye, Outcomes = draw.Outcomes.Take(1).ToArray() };
		encounter.CurrentScript = new MissionEncounter.Script { Body = "test", Options = new[] { draw, nothingLeft, deadeyesOnly } };

		var drawn = new List<MissionEncounter.Outcome>();
		for (int i = 0; i < 400; i++)
		{
			// The outcome is cleared before each choice, so the value read back comes from that
			// choice.
			encounter.FinalScriptOutcome = null;
			encounter.ChooseOption(draw.ID);
			drawn.Add(encounter.FinalScriptOutcome.Outcome);
		}
		Assert.Equal(new[] { MissionEncounter.Outcome.PositiveCredits, MissionEncounter.Outcome.PositiveFuel }.OrderBy(o => o), drawn.Distinct().OrderBy(o => o));
		// 260 to 340 of 400 draws is 65% to 85%, a band around the 75 chance given to fuel.
		Assert.InRange(drawn.Count(o => o == MissionEncounter.Outcome.PositiveFuel), 260, 340);

		encounter.FinalScriptOutcome = null;
		encounter.ChooseOption(nothingLeft.ID);
		// When every outcome is excluded, the choice still yields an outcome, None.
		Assert.Equal(MissionEncounter.Outcome.None, encounter.FinalScriptOutcome.Outcome);
		Assert.True(deadeyesOnly.Locked);
		Assert.False(draw.Locked);
	}
}
