/*
 * Tests the game's meta screens and services by building small Unity hierarchies by hand, wiring
 * their serialized fields with Wire, and driving them with events, fed input and clicks. The
 * constructor resets the input feed and the recorded application requests, makes
 * InputConsolidated, steps once and clears any loading screen. Each test therefore reads quits and
 * opened links fresh. The builders share one pattern: the root stays inactive while children and
 * components are added and wired, then it is activated and stepped, so components wake with their
 * fields already set. Recorder stands in for displays and keeps what a screen handed them, and
 * newGame gives a GameState with a new save on Easy.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameEvents;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

// The game around the missions: menus and credits, quitting, the codex, achievements, the message of the day, promos,
// the save icon and the cursors.
public class MetaTests : SaveScene
{

	public MetaTests()
	{
		ReInput.Feed.Reset();
		// QuitRequested and OpenedUrls are asserted later, so requests from earlier tests must not
		// remain.
		Application.ResetRequests();
		Make<InputConsolidated>();
		EngineLoop.Step();
		// a loading screen left up by another test's game manager
		Events.instance.Raise(new ClearLoadingEvent());
	}

	static GameObject child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform);
		return go;
	}

	static T ui<T>(GameObject parent, string name) where T : Component => child(parent, name).AddComponent<T>();

	// a prefab: kept under an inactive holder, as an asset is never woken itself; its clones are
	static GameObject prefab(string name, params System.Type[] components)
	{
		var holder = new GameObject("Prefabs");
		holder.SetActive(false);
		var go = child(holder, name);
		foreach (var type in components)
		{
			go.AddComponent(type);
		}
		return go;
	}

	static Equipment item(string id) => (Equipment)Utils.CreateEquipmentInstance(AssetFinder.AllEquipment.First(a => a.ID == id));

	// what the displays of a screen were handed
	class Recorder : MonoBehaviour
	{
		/// <summary>
		/// The tests read these fields to see what a screen passed to its displays; each field is
		/// set only by its Set method below.
		/// </summary>
		public EquipmentAsset Asset;
		public IEquipment Equipment;
		public Character Character;
		public List<Character> Characters;
		void SetDisplayItem(EquipmentAsset asset) => Asset = asset;
		void SetEquipment(IEquipment equipment) => Equipment = equipment;
		void SetCharacter(Character character) => Character = character;
		void SetCharacters(List<Character> characters) => Characters = characters;
	}

	static GameState newGame()
	{
		var state = Make<GameState>();
		// Stepped once after Make so GameState has set up before the start and mode events reach
		// it.
		EngineLoop.Step();
		// A new game in slot 0 comes first, and the Easy game mode follows it.
		Events.instance.Raise(new StartGameEvent { Type = GameManager.GameType.New, SaveSlot = 0 });
		Events.instance.Raise(new SetGameModeEvent { GameMode = GameMode.Easy });
		return state;
	}

	// the main menu as MenuUIModal holds it: navigation buttons named after the screens, the screens, the menu's buttons
	static (GameObject window, MainMenu menu, Dictionary<string, GameObject> screens, Dictionary<string, ButtonUI> nav) mainMenu(params string[] buttons)
	{
		// The root and window start inactive; the root is activated at the end, and the window
		// stays shut until the menu opens it.
		var root = new GameObject("MenuUIModal");
		root.SetActive(false);
		var window = child(root, "Window");
		window.SetActive(false);
		var main = child(window, "MainMenu");
		var screens = child(main, "Screens");
		var navigation = child(main, "Navigation");
		var shown = new Dictionary<string, GameObject>();
		var nav = new Dictionary<string, ButtonUI>();
		// Each MainMenu.Screen name gets one screen with a Recorder and one navigation button,
		// both named after the screen, so tests can index them by that name.
		foreach (var name in System.Enum.GetNames(typeof(MainMenu.Screen)))
		{
			shown[name] = child(screens, name);
			shown[name].AddComponent<Recorder>();
			nav[name] = ui<ButtonUI>(navigation, name);
		}
		var menu = main.AddComponent<MainMenu>();
		Wire(menu, "screenParent", screens.transform);
		Wire(menu, "navigation", navigation.transform);
		foreach (var button in buttons)
		{
			// Each name is a MainMenu field, wired to a new ButtonUI of the same name; that is how
			// tests later Find the button under the menu.
			Wire(menu, button, ui<ButtonUI>(main, button));
		}
		root.AddComponent<MenuUIModal>();
		root.SetActive(true);
		EngineLoop.Step();
		return (window, menu, shown, nav);
	}

	/// <summary>
	/// Names of the screens now active, so an assert can check that one and only one is shown.
	/// </summary>
	static string[] open(Dictionary<string, GameObject> screens) => screens.Where(s => s.Value.activeSelf).Select(s => s.Key).ToArray();

	[Fact]
	public void TheSettingsKeyOpensTheMenuOnSettingsItsTabsSwitchScreensAndTheTitleHasNoMenu()
	{
		SceneManager.SetActiveSceneByName("Base");
		var (window, menu, screens, nav) = mainMenu();

		// Two steps pass after a menu key before the window and screen are checked, as in the
		// other menu tests.
		ReInput.Feed.Press("Open Settings");
		EngineLoop.Step(2);
		Assert.True(window.activeSelf);
		Assert.Equal(new[] { "Settings" }, open(screens));
		Assert.True(nav["Settings"].Selected);

		// Clicking a tab swaps the shown screen and moves the selection to that tab.
		click(nav["Controls"]);
		Assert.Equal(new[] { "Controls" }, open(screens));
		Assert.True(nav["Controls"].Selected);
		Assert.False(nav["Settings"].Selected);

		// The open menu is the current panel, so cancelling it closes the window and all of its
		// screens.
		InputConsolidated.CurrentPanel.OnCancel(null);
		EngineLoop.Step();
		Assert.False(window.activeSelf);
		Assert.False(MainMenu.IsOpen);
		Assert.Empty(open(screens));

		// a character's details open with that character
		var character = CharacterUtils.GetPlayerCharacter(1);
		// A ShowMenuEvent can open a given screen directly and hand it the character, which the
		// screen's Recorder keeps.
		Events.instance.Raise(new ShowMenuEvent { Screen = MainMenu.Screen.CharacterDetails, Character = character });
		Assert.Equal(new[] { "CharacterDetails" }, open(screens));
		Assert.Same(character, screens["CharacterDetails"].GetComponent<Recorder>().Character);
		Events.instance.Raise(new HideMenuEvent());

		// On the Title scene, neither the settings key nor the main menu key opens the window.
		SceneManager.SetActiveSceneByName("Title");
		ReInput.Feed.Press("Open Settings");
		EngineLoop.Step(2);
		ReInput.Feed.Press("Open Main Menu");
		EngineLoop.Step(2);
		Assert.False(window.activeSelf);
	}

	[Fact]
	public void ExitingFromTheMenuQuitsTheApplicationOnceConfirmed()
	{
		SceneManager.SetActiveSceneByName("Base");
		Make<GameManager>();
		var (window, menu, screens, nav) = mainMenu("exitButton");
		bool answer = false;
		// Every confirm is answered with the value answer holds at the click, so the first click
		// is refused and quits nothing.
		listen<OpenConfirmEvent>(e => e.Action(answer));
		Events.instance.Raise(new ShowMenuEvent());
		var exit = menu.transform.Find("exitButton").GetComponent<ButtonUI>();

		click(exit);
		Assert.False(Application.QuitRequested);
		answer = true;
		click(exit);
		Assert.True(Application.QuitRequested);
		// Clears a loading screen left up after the quit, the same step the constructor takes.
		Events.instance.Raise(new ClearLoadingEvent());
	}

	[Fact]
	public void TheMenusCreditsButtonOpensTheCreditsWhoseLinksOpenInTheBrowser()
	{
		// Built first: a credits modal with credits and music tabs, a link grid made from a
		// prefab, and a music track button with its own visit button.
		var root = new GameObject("CreditsModal");
		root.SetActive(false);
		var window = child(root, "Window");
		window.SetActive(false);
		var credits = child(window, "Credits");
		var music = child(window, "Music");
		var modal = root.AddComponent<CreditsModal>();
		var musicButton = ui<ButtonUI>(window, "MusicButton");
		Wire(modal, "credits", credits);
		Wire(modal, "music", music);
		Wire(modal, "musicButton", musicButton);
		Wire(modal, "closeButton", ui<ButtonUI>(window, "Close"));
		var links = ui<LinkGrid>(credits, "Links");
		var link = ScriptableObject.CreateInstance<IconLink>();
		link.Link = "https://example.com/studio";
		Wire(links, "gridItemPrefab", prefab("Link", typeof(OpenLinkButton)));
		Wire(links, "links", new[] { link });
		var track = ScriptableObject.CreateInstance<MusicAsset>();
		track.Name = "Deep";
		track.Link = "https://example.com/deep";
		var trackButton = ui<CreditsLinksButton>(music, "Track");
		var visit = ui<ButtonUI>(trackButton.gameObject, "Visit");
		Wire(trackButton, "visitButton", visit);
		root.SetActive(true);
		SceneManager.SetActiveSceneByName("Base");
		var (menuWindow, menu, _, _) = mainMenu("creditsButton");
		Events.instance.Raise(new ShowMenuEvent());

		// The menu window closes and the credits window opens on the credits tab, taking over as
		// the current panel.
		click(menu.transform.Find("creditsButton"));
		EngineLoop.Step();
		Assert.False(menuWindow.activeSelf);
		Assert.True(window.activeSelf);
		Assert.True(credits.activeSelf);
		Assert.False(music.activeSelf);
		Assert.Same(window, InputConsolidated.CurrentPanel.gameObject);

		click(links.GetComponentInChildren<OpenLinkButton>());
		// Opened links are recorded in order, and after the constructor's ResetRequests the list
		// holds only this test's links.
		Assert.Equal(new[] { link.Link }, Application.OpenedUrls);

		click(musicButton);
		Assert.True(music.activeSelf);
		Assert.False(credits.activeSelf);
		// SetMusic hands the button its track; clicking the button plays the track, and clicking
		// visit opens its link after the earlier one.
		trackButton.SetMusic(track);
		MusicAsset played = null;
		listen<PlayMusicEvent>(e => played = e.Music);
		click(trackButton);
		Assert.Same(track, played);
		click(visit);
		Assert.Equal(new[] { link.Link, track.Link }, Application.OpenedUrls);

		InputConsolidated.CurrentPanel.OnCancel(null);
		Assert.False(window.activeSelf);
	}

	/// <summary>
	/// A cell counts as found when its name begins with the Found prefab's name, so any suffix a
	/// clone adds to its name doesn't matter.
	/// </summary>
	static (EquipmentAsset asset, bool found)[] shownItems(EquipmentAssetGrid grid) =>
		grid.transform.Cast<Transform>().Select(t => (t.GetComponent<Recorder>().Asset, t.name.StartsWith("Found"))).ToArray();

	[Fact]
	public void TheEquipmentDatabaseShowsWhatWasFoundUnlockedTheRestLockedByTypeAndTier()
	{
		var state = newGame();
		// found on the objective under way (the base's store counts when the objective has nothing)
		var sniper = item("weapon_sniper_1");
		// The found item goes to the running objective's inventory if there is one, or else to the
		// base.
		if (GameState.CurrentObjective != null)
		{
			GameState.CurrentObjective.Inventory.AddEquipment(sniper);
		}
		else
		{
			GameState.BaseInventory.Equipment.Add(sniper);
		}
		var root = new GameObject("Database");
		root.SetActive(false);
		var database = root.AddComponent<EquipmentDatabase>();
		var grid = ui<EquipmentAssetGrid>(root, "Items");
		Wire(grid, "parent", grid.transform);
		// Found and locked cells come from separate prefabs, which shownItems tells apart by name.
		Wire(grid, "gridItemPrefab", prefab("Found", typeof(Recorder), typeof(ButtonUI)));
		Wire(grid, "lockedPrefab", prefab("Locked", typeof(Recorder), typeof(ButtonUI)));
		var tiers = child(root, "Tiers");
		var display = child(root, "Display");
		display.AddComponent<Recorder>();
		Wire(database, "itemGrid", grid.gameObject);
		Wire(database, "tierGrid", tiers.transform);
		Wire(database, "typeGrid", child(root, "Types").transform);
		Wire(database, "tierPrefab", prefab("Tier", typeof(EquipmentTierButton)));
		Wire(database, "equipmentDisplay", display);
		Wire(database, "equipmentNoneDisplay", child(root, "None"));
		root.SetActive(true);
		EngineLoop.Step(2);

		var shown = shownItems(grid);
		// Every droppable asset is listed, found or not, ordered by tier and then by name.
		Assert.Equal(EquipmentAsset.AllDroppable.OrderBy(e => e.Tier).ThenBy(e => e.Name), shown.Select(s => s.asset));
		Assert.Contains("weapon_sniper_1", state.SaveData.FoundItems);
		// A cell is unlocked exactly when the save's FoundItems holds its id, and at least one
		// cell is still locked.
		Assert.All(shown, s => Assert.Equal(state.SaveData.FoundItems.Contains(s.asset.ID), s.found));
		Assert.Contains(shown, s => !s.found);
		Assert.False(display.activeSelf);

		// the tier tabs: all, then each tier there is
		var levels = EquipmentAsset.AllDroppable.Select(e => e.Tier).Distinct().OrderBy(t => t).ToList();
		var tabs = tiers.GetComponentsInChildren<EquipmentTierButton>();
		// There is one tab per tier plus a first tab for all tiers, so tier 2's tab sits at its
		// index plus 1; with tiers 1, 2 and 3, it is tabs[2].
		Assert.Equal(levels.Count + 1, tabs.Length);
		click(tabs[levels.IndexOf(2) + 1]);
		Assert.True(tabs[levels.IndexOf(2) + 1].Selected);
		Assert.All(shownItems(grid), s => Assert.Equal(2, s.asset.Tier));

		// a type shows all its tiers again
		Events.instance.Raise(new ShowEquipmentChooserEvent { Type = EquipmentType.Weapon });
		Assert.Equal(EquipmentAsset.AllDroppable.Where(e => e.Type == EquipmentType.Weapon).OrderBy(e => e.Tier).ThenBy(e => e.Name),
			shownItems(grid).Select(s => s.asset));

		var shownSniper = grid.transform.Cast<Transform>().First(t => t.GetComponent<Recorder>().Asset.ID == "weapon_sniper_1");
		// Clicking a cell shows the display with that item's equipment.
		click(shownSniper.GetComponent<ButtonUI>());
		Assert.True(display.activeSelf);
		Assert.Equal("weapon_sniper_1", display.GetComponent<Recorder>().Equipment.ID);
	}

	[Fact]
	public void TheEnemyDatabaseListsTheEnemiesSpottedByFaction()
	{
		var state = newGame();
		var root = new GameObject("Enemies");
		root.SetActive(false);
		var database = root.AddComponent<EnemyDatabaseModal>();
		var grid = child(root, "Grid");
		grid.AddComponent<Recorder>();
		var detail = child(root, "Detail");
		detail.AddComponent<Recorder>();
		var none = child(root, "None");
		var nav = child(root, "Factions");
		Wire(database, "grid", grid);
		Wire(database, "detail", detail);
		Wire(database, "none", none);
		Wire(database, "factionNav", nav);
		Wire(database, "factionGrid", nav.transform);
		Wire(database, "allFactionPrefab", prefab("All"));
		Wire(database, "factionPrefab", prefab("Faction"));
		root.SetActive(true);

		// Startup is called by hand; with nothing spotted, the none panel shows and the grid is
		// hidden.
		database.Startup();
		Assert.True(none.activeSelf);
		Assert.False(grid.activeSelf);

		// pirate_grunt is spotted twice but listed only once.
		foreach (var id in new[] { "pirate_grunt", "raider_grunt", "pirate_grunt" })
		{
			state.SpotEnemy(CharacterUtils.GetEnemyCharacter(AssetFinder.AllCharacters.First(a => a.ID == id)));
		}
		database.Startup();
		Assert.False(none.activeSelf);
		// Three entries appear in the faction nav after two kinds of enemy are spotted.
		Assert.Equal(3, nav.transform.childCount);
		var listed = grid.GetComponent<Recorder>().Characters;
		Assert.Equal(new[] { "pirate_grunt", "raider_grunt" }, listed.Select(c => c.Asset.ID).OrderBy(i => i));
		// The detail shows the first listed enemy only after two steps.
		EngineLoop.Step(2);
		Assert.True(detail.activeSelf);
		Assert.Same(listed.First(), detail.GetComponent<Recorder>().Character);

		Events.instance.Raise(new SelectFactionEvent { Faction = Character.Faction.Raiders });
		// Selecting a faction narrows the grid to that faction, and after two steps the detail
		// follows.
		Assert.Equal(new[] { "raider_grunt" }, grid.GetComponent<Recorder>().Characters.Select(c => c.Asset.ID));
		EngineLoop.Step(2);
		Assert.Equal("raider_grunt", detail.GetComponent<Recorder>().Character.Asset.ID);
	}

	[Fact]
	public void AchievementsAreTriggeredByTheGamesEventsAndStatsTracked()
	{
		var achievements = Make<AchievementsManager>();
		EngineLoop.Step();
		var triggered = new List<string>();
		var stats = new Dictionary<string, int>();
		// The platform calls are replaced by lists, so the test reads what was triggered and
		// tracked.
		achievements.TriggerAchievement = id => triggered.Add(id);
		// A stat starts at 0 through GetValueOrDefault and adds each delta.
		achievements.TrackAchievementStat = (id, delta) => stats[id] = stats.GetValueOrDefault(id) + delta;

		Events.instance.Raise(new MissionSummaryEvent { Win = 1, Kills = 4, HatTricks = 1, Damage = 30, PlayersSurvived = 1, PlayersLost = 0 });
		Events.instance.Raise(new MissionSummaryEvent { Win = 1, Kills = 2, PlayersSurvived = 1, PlayersLost = 2 });
		Events.instance.Raise(new MissionSummaryEvent { Win = 0, Kills = 1, PlayersSurvived = 1, PlayersLost = 3 });
		// The SkipStats summary adds nothing, so kills total 4 + 2 + 1 = 7, casualties 0 + 2 + 3 =
		// 5, wins 2 and losses 1.
		Events.instance.Raise(new MissionSummaryEvent { Win = 1, Kills = 9, SkipStats = true });
		Assert.Equal(new[] { "SOLO_COMMANDO", "LAST_ONE_STANDING" }, triggered);
		Assert.Equal(7, stats["enemy_kills"]);
		Assert.Equal(5, stats["casualties"]);
		Assert.Equal(2, stats["mission_wins"]);
		Assert.Equal(1, stats["mission_losses"]);
		triggered.Clear();

		// freeing a slave (a bought crew member who is no mercenary)
		var merc = CharacterUtils.GetPlayerCharacter(1);
		merc.IsMerc = true;
		Events.instance.Raise(new BuyPurchaseableEvent { Purchaseable = merc });
		Events.instance.Raise(new BuyPurchaseableEvent { Purchaseable = CharacterUtils.GetPlayerCharacter(1) });
		// Only the bought crew member who is not a mercenary triggers the achievement.
		Assert.Equal(new[] { "FREE_SLAVE_X_ONE" }, triggered);
		triggered.Clear();

		// a story objective completed; a failed one counts for nothing
		var story = new Objective { Asset = AssetFinder.AllObjectives.First(o => o.Reward == Objective.RewardType.Story) };
		Events.instance.Raise(new ObjectiveCompletedEvent { Objective = story, Status = Objective.Status.Failed });
		Events.instance.Raise(new ObjectiveCompletedEvent { Objective = story, Status = Objective.Status.Completed });
		// Only the completed story objective counts, named from its zone level; for example, level
		// 2 gives OBJ_2.
		Assert.Equal(new[] { "OBJ_" + story.Asset.ZoneLevel }, triggered);
		triggered.Clear();

		// a level up that takes a class to its top, with a stat at its top
		var soldier = CharacterUtils.GetPlayerCharacter(Character.ClassType.Soldier, 1);
		// Class points and grit are raised to 5 by adding the difference; for example, grit 3 gets
		// 2 added.
		soldier.Stats.AddStatValue(Character.ClassType.Soldier, 5 - soldier.Stats.ClassPoints);
		soldier.Stats.AddStatValue(PlayerStat.Type.Grit, 5 - soldier.Stats.Grit);
		var change = new CharacterStats();
		change.AddStatValue(Character.ClassType.Soldier, 1);
		Events.instance.Raise(new LevelUpEvent { Character = soldier, StatsChange = change, NewClass = true });
		// Nothing is triggered on the event itself; the achievements come after the next step.
		Assert.Empty(triggered);
		EngineLoop.Step();
		Assert.Contains("STAT_MAX_GRIT", triggered);
		Assert.Contains("CLASS_UNLOCK_SOLDIER", triggered);
		Assert.Contains("CLASS_MAX_SOLDIER", triggered);
	}

	[Fact]
	public void OnLoadingAMissionTheAchievementsOfTheSaveAreGrantedAgainAndWithoutASaveNothingIs()
	{
		var achievements = Make<AchievementsManager>();
		EngineLoop.Step();
		var triggered = new List<string>();
		var stats = new Dictionary<string, int>();
		achievements.TriggerAchievement = id => triggered.Add(id);
		achievements.TrackAchievementStat = (id, delta) => stats[id] = stats.GetValueOrDefault(id) + delta;
		Events.instance.Raise(new RepairAchievementsEvent());
		// With no save loaded, the repair grants nothing.
		Assert.Empty(triggered);

		newGame();
		var veteran = GameState.BaseInventory.Team.First();
		veteran.Stats.AddStatValue(PlayerStat.Type.Speed, 5 - veteran.Stats.Speed);
		GameState.BaseInventory.Lost.Add(CharacterUtils.GetPlayerCharacter(1));
		Events.instance.Raise(new RepairAchievementsEvent());
		Assert.Contains("STAT_MAX_SPEED", triggered);
		// The maxed speed stat is granted again, and the one lost character counts as one
		// casualty.
		Assert.Equal(1, stats["casualties"]);
	}

	// the message of the day as the title holds it
	static (GameObject panel, TextMeshProUGUI header, TextMeshProUGUI message) motd()
	{
		var root = new GameObject("MOTD");
		root.SetActive(false);
		var ui = root.AddComponent<MOTDUI>();
		var panel = child(root, "Panel");
		var header = ui<TextMeshProUGUI>(panel, "Header");
		var message = ui<TextMeshProUGUI>(panel, "Message");
		Wire(ui, "MainPanel", panel);
		Wire(ui, "Header", header);
		Wire(ui, "Message", message);
		root.SetActive(true);
		EngineLoop.Step();
		return (panel, header, message);
	}

	static void settingsLoaded(Dictionary<string, string> settings)
	{
		WebAPI.RemoteSettings.Load(settings);
		// A null dictionary reports a failed load.
		Events.instance.Raise(new WebSettingsLoaded { Success = settings != null });
	}

	[Fact]
	public void TheMessageOfTheDayTellsOfANewerVersionElseShowsTheServersMessage()
	{
		// The finally empties the remote settings so later tests don't read these values.
		Make<GameState>();
		try
		{
			var (panel, header, message) = motd();
			Assert.False(panel.activeSelf);
			// 1.0.0 is the running version that the messages below are compared against.
			Assert.Equal("1.0.0", AssetFinder.Version.Revision);

			// A newer latest version shows the update notice, naming both versions.
			settingsLoaded(new Dictionary<string, string> { { "version_latest", "Build 1.2" } });
			Assert.True(panel.activeSelf);
			Assert.Equal("Version Build 1.2 is out", header.text);
			Assert.Equal("You are playing version 1.0.0. Version Build 1.2 is available.", message.text);

			// When the latest version is equal, the server's message shows, with {curr_version}
			// replaced by the running version.
			settingsLoaded(new Dictionary<string, string> { { "version_latest", "1.0.0" }, { "motd_enabled", "1" },
				{ "motd_header", "Tournament" }, { "motd_message", "Sign up for {curr_version}" } });
			Assert.True(panel.activeSelf);
			Assert.Equal("Tournament", header.text);
			Assert.Equal("Sign up for 1.0.0", message.text);

			// An older latest version with the message enabled but no message text leaves the
			// panel hidden.
			settingsLoaded(new Dictionary<string, string> { { "version_latest", "0.9" }, { "motd_enabled", "1" }, { "motd_header", "Tournament" } });
			Assert.False(panel.activeSelf);
			// A newer version shows the panel even when the message is turned off.
			settingsLoaded(new Dictionary<string, string> { { "version_latest", "2" }, { "motd_enabled", "0" } });
			Assert.True(panel.activeSelf);
			// With no latest version and the message turned off, the panel stays hidden.
			settingsLoaded(new Dictionary<string, string> { { "motd_enabled", "0" }, { "motd_header", "Tournament" }, { "motd_message", "x" } });
			Assert.False(panel.activeSelf);
		}
		finally
		{
			WebAPI.RemoteSettings.Load(null);
		}
	}

	static int freePort()
	{
		// Port 0 lets the system pick a free port; the listener is stopped so the test's server
		// can bind that port.
		var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		listener.Start();
		var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	// the sign-up promo: its address field, its button, its error line
	static (SignupPromoUI promo, TMP_InputField email, ButtonUI signUp, TextMeshProUGUI status, ButtonUI never, ButtonUI remind) signupPromo()
	{
		var root = new GameObject("SignupPromo");
		root.SetActive(false);
		var promo = root.AddComponent<SignupPromoUI>();
		promo.Type = PromoUI.PromoType.Signup;
		var email = ui<TMP_InputField>(root, "Email");
		var signUp = ui<ButtonUI>(root, "SignUp");
		var status = ui<TextMeshProUGUI>(root, "Status");
		var never = ui<ButtonUI>(root, "Never");
		var remind = ui<ButtonUI>(root, "Remind");
		Wire(promo, "textInput", email);
		Wire(promo, "signUpButton", signUp);
		Wire(promo, "fileStatus", status);
		Wire(promo, "neverButton", never);
		Wire(promo, "remindButton", remind);
		root.SetActive(true);
		EngineLoop.Step();
		return (promo, email, signUp, status, never, remind);
	}

	[Fact]
	public void TheSignUpPromoSendsAValidAddressAndOnceSignedUpIsNotShownAgain()
	{
		var url = "http://127.0.0.1:" + freePort() + "/";
		// The promo sends to this URL; nothing listens on it until the server starts, and the
		// finally clears the variable.
		System.Environment.SetEnvironmentVariable(AppSettings.ServerUrlVariable, url);
		try
		{
			var state = Make<GameState>();
			EngineLoop.Step();
			var (promo, email, signUp, status, _, _) = signupPromo();
			Assert.True(PromoUI.Open);

			// An incomplete address disables the button and shows the status line; a complete
			// address reverses both.
			email.text = "diver@";
			Assert.False(signUp.Interactable);
			Assert.True(status.gameObject.activeSelf);
			email.text = "diver@example.com";
			Assert.True(signUp.Interactable);
			Assert.False(status.gameObject.activeSelf);

			// no server: the error is shown and the button given back
			click(signUp);
			// The button is disabled while the request runs and given back when the request fails.
			Assert.False(signUp.Interactable);
			waitFor(() => signUp.Interactable);
			Assert.True(signUp.Interactable);
			Assert.Equal("not connected", status.text);
			Assert.True(promo.gameObject.activeSelf);

			using (var server = new GameServer.Server(url, Path.Combine(saves, "settings.json"), Path.Combine(saves, "signups.txt")))
			{
				server.Start();
				string thanks = null;
				listen<OpenAlertEvent>(e => thanks = e.Message);
				click(signUp);
				// On success the promo closes, an alert thanks the player, the server keeps the
				// address and the signup promo is cleared for good.
				waitFor(() => !promo.gameObject.activeSelf);
				Assert.False(promo.gameObject.activeSelf);
				Assert.False(PromoUI.Open);
				Assert.Equal("Thanks for signing up!", thanks);
				Assert.Equal(new[] { "diver@example.com" }, server.SignUps);
				Assert.True(state.IsCleared(PromoUI.PromoType.Signup));
				Assert.False(state.CanShow(PromoUI.PromoType.Signup, 1, 2));

				// an address already signed up counts as signed up
				promo.gameObject.SetActive(true);
				// Emptied first so the same address is entered again as a change.
				email.text = "";
				email.text = "diver@example.com";
				click(signUp);
				waitFor(() => !promo.gameObject.activeSelf);
				Assert.False(promo.gameObject.activeSelf);
			}
		}
		finally
		{
			System.Environment.SetEnvironmentVariable(AppSettings.ServerUrlVariable, null);
		}
	}

	[Fact]
	public void APromoShowsAfterEnoughMissionsOnceASessionAndNeverAgainWhenRefused()
	{
		var state = newGame();
		var (promo, _, _, _, never, remind) = signupPromo();
		// The promo doesn't show before 3 missions; after that it shows once, and not a second
		// time in the same session.
		Assert.False(promo.CanShow());
		state.Stats.Missions = 3;
		Assert.True(promo.CanShow());
		Assert.False(promo.CanShow());

		// Remind closes the promo without clearing it; never clears it.
		click(remind);
		Assert.False(promo.gameObject.activeSelf);
		Assert.False(state.IsCleared(PromoUI.PromoType.Signup));
		promo.gameObject.SetActive(true);
		click(never);
		Assert.False(promo.gameObject.activeSelf);
		Assert.True(state.IsCleared(PromoUI.PromoType.Signup));

		// kept for the next session
		Object.Destroy(state.gameObject);
		EngineLoop.Step();
		Assert.True(Make<GameState>().IsCleared(PromoUI.PromoType.Signup));
	}

	[Fact]
	public void TheSaveIconShowsWhileTheGameSavesAndForTwoSecondsAfter()
	{
		newGame();
		var root = new GameObject("SaveIcon");
		root.SetActive(false);
		var icon = root.AddComponent<SaveIconUI>();
		var parent = child(root, "Icon");
		var image = ui<UnityEngine.UI.Image>(parent, "Image");
		Wire(icon, "parent", parent);
		Wire(icon, "icon", image);
		root.SetActive(true);
		EngineLoop.Step();
		Assert.False(parent.activeSelf);

		// The icon shows at once on save, not on a later step.
		Events.instance.Raise(new SaveStateEvent());
		Assert.True(parent.activeSelf);
		EngineLoop.Step(30);
		// Part way through, the image is scaled away from 1; after 125 steps in all, the icon is
		// hidden and the scale is back at 1.
		Assert.NotEqual(Vector3.one, image.transform.localScale);
		EngineLoop.Step(95);
		Assert.False(parent.activeSelf);
		Assert.Equal(Vector3.one, image.transform.localScale);
	}

	[Fact]
	public void TheCursorTurnsToWhatThePointerIsOverAndBack()
	{
		// With no current mission, the interact and talk cursors come out disabled.
		GameState.CurrentMission = null;
		var cursors = new List<CustomCursorAsset.CursorType>();
		listen<UpdateCursorEvent>(e => cursors.Add(e.Asset.Type));
		var door = Make<ShowCursor>("Door");
		door.Type = CustomCursorAsset.CursorType.Interact;
		var stranger = Make<ShowCursor>("Stranger");
		stranger.Type = CustomCursorAsset.CursorType.Talk;
		var enemy = Make<ShowCursor>("Enemy");
		enemy.Type = CustomCursorAsset.CursorType.Attack;
		EngineLoop.Step();

		// Enter then exit is sent straight to each target: each enter gives that target's cursor
		// and each exit gives Default.
		var pointer = new PointerEventData(EventSystem.current);
		foreach (var target in new[] { door, stranger, enemy })
		{
			ExecuteEvents.Execute(target.gameObject, pointer, ExecuteEvents.pointerEnterHandler);
			ExecuteEvents.Execute(target.gameObject, pointer, ExecuteEvents.pointerExitHandler);
		}
		// nothing to open or talk to here: the door's and the stranger's cursors show they can't be used
		Assert.Equal(new[] {
			CustomCursorAsset.CursorType.InteractDisabled, CustomCursorAsset.CursorType.Default,
			CustomCursorAsset.CursorType.TalkDisabled, CustomCursorAsset.CursorType.Default,
			CustomCursorAsset.CursorType.Attack, CustomCursorAsset.CursorType.Default }, cursors);
	}
}
