using System.Collections.Generic;
using System.Linq;
using GameEvents;
using TMPro;
using UnityEngine;
using Xunit;

// An NPC's dialog as DialogDisplayUI plays it over the speaker's DialogTree (a YAML text asset): lines, options, the tags
// the save keeps and what the chosen actions do; the tutorial's boxes; the debug toggle.
public class DialogTests : SaveScene
{
	/// <summary>
	/// Nothing ever adds "trusted", so the third option stays hidden. "hire" needs "met_doc", which
	/// only the first option adds.
	/// </summary>
	const string doc = @"
- id: intro
  dialog:
  - line: Who goes there?
  - line: State your business.
    options:
    - text: We need a mechanic.
      id: hire
      add: met_doc
    - text: Just passing through.
      action: close
    - text: The captain sent us.
      required: trusted
- id: hire
  required: met_doc
  dialog:
  - line: I can keep your sub running.
    options:
    - text: Come with us.
      action: join
";

	static Dialog.DialogTree Tree(string yaml) => new Dialog.DialogTree { DialogAsset = new TextAsset(yaml) };

	static void NewGame()
	{
		// tips show the English written in their text assets
		I2.Loc.LocalizationManager.CurrentLanguage = "English";
		// The input feed is reset so key presses from an earlier test don't carry over.
		Rewired.ReInput.Feed.Reset();
		Make<GameState>();
		Make<InputConsolidated>();
		// One step lets GameState and InputConsolidated start before the game is started.
		EngineLoop.Step();
		Events.instance.Raise(new StartGameEvent { Type = GameManager.GameType.New, SaveSlot = 0 });
		Events.instance.Raise(new SetGameModeEvent { GameMode = GameMode.Normal });
	}

	// the dialog panel as its scene holds it: the modal with the line, the options' grid and its button prefab
	static DialogDisplayUI Panel()
	{
		var go = new GameObject("Dialog");
		// The panel stays inactive until its fields are wired, as in the scene.
		go.SetActive(false);
		var ui = go.AddComponent<DialogDisplayUI>();
		GameObject child(string name)
		{
			var c = new GameObject(name);
			c.transform.SetParent(go.transform);
			return c;
		}
		var prefab = new GameObject("Option");
		prefab.SetActive(false);
		prefab.AddComponent<ButtonUI>();
		prefab.AddComponent<TextMeshProUGUI>();
		Wire(ui, "gridItemPrefab", prefab);
		Wire(ui, "parent", child("Options").transform);
		Wire(ui, "modal", child("Modal"));
		Wire(ui, "conversation", child("Conversation").AddComponent<RectTransform>());
		Wire(ui, "conversationLine", child("Line").AddComponent<TextMeshProUGUI>());
		Wire(ui, "defaultButton", child("Default").AddComponent<ButtonUI>());
		go.SetActive(true);
		return ui;
	}

	static string[] Options(DialogDisplayUI ui) =>
		ui.transform.Find("Options").GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray();

	/// <summary>
	/// Single fails the test if no option, or more than one, carries that text.
	/// </summary>
	static void Choose(DialogDisplayUI ui, string text) =>
		ui.transform.Find("Options").GetComponentsInChildren<ButtonUI>().Single(b => b.GetComponent<TextMeshProUGUI>().text == text).OnPointerClick(null);

	[Fact]
	public void ADialogShowsItsLinesOptionsByTagAndTheJoinActionAddsTheSpeakerAsCompanion()
	{
		NewGame();
		var ui = Panel();
		// the dialog waits for the battle's first turn
		var manager = new GameObject("BattleManager");
		manager.AddComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animators/BattleManager");
		manager.AddComponent<BattleManager>();
		var speaker = GameState.Team.First();
		speaker.Dialog = Tree(doc);
		var line = ui.transform.Find("Line").GetComponent<TextMeshProUGUI>();
		Character joined = null;
		Events.instance.AddListener<AddCompanionEvent>(e => joined = e.Character);
		EngineLoop.Step();

		Events.instance.Raise(new StartDialogEvent { Speaker = speaker, Tag = "intro" });
		// With no battle turn yet, 120 steps pass without a line.
		EngineLoop.Step(120);
		Assert.Equal("", line.text);
		Events.instance.Raise(new StartBattleEvent());
		Events.instance.Raise(new JoinBattleEvent { Pod = new List<Character> { speaker } });
		Events.instance.Raise(new AllJoinedBattleEvent());
		// Once all have joined, the first line must appear within 300 steps.
		Assert.True(EngineLoop.StepUntil(() => line.text != "", 300));

		// the branch named by the tag, whose tag the save now has; a line with more to come has the default "next"
		Assert.Equal("Who goes there?", line.text);
		Assert.True(GameState.instance.HasTag("intro"));
		Assert.True(DialogDisplayUI.Open);
		Assert.True(ui.transform.Find("Modal").gameObject.activeSelf);
		// The Advance press takes effect on the next step.
		Rewired.ReInput.Feed.Press("Advance");
		EngineLoop.Step();
		// the option needing a tag the save hasn't got is not offered
		Assert.Equal("State your business.", line.text);
		Assert.Equal(new[] { "We need a mechanic.", "Just passing through." }, Options(ui));

		// the option adds its tag, which opens the branch it leads to; joining ends the dialog
		Choose(ui, "We need a mechanic.");
		Assert.True(GameState.instance.HasTag("met_doc"));
		Assert.Equal("I can keep your sub running.", line.text);
		Choose(ui, "Come with us.");
		Assert.Same(speaker, joined);
		Assert.False(DialogDisplayUI.Open);
		Assert.False(ui.transform.Find("Modal").gameObject.activeSelf);
		Assert.Equal("", line.text);
	}

	[Fact]
	public void ATreeOpensTheFirstBranchItsTagsAllowAndEndsEachBranchWithRepeatOrClose()
	{
		NewGame();
		var tree = Tree(doc);
		// asked for a branch the save has no tag for, it opens the first it may
		var first = tree.GetNextLine("hire");
		Assert.Equal("Who goes there?", first.Line);
		Assert.Equal(new[] { "next" }, first.DisplayOptions.Select(o => o.Action));
		Assert.True(first.DisplayOptions[0].Default);

		Events.instance.Raise(new AddDialogTagEvent { Tag = "met_doc" });
		var hire = tree.GetNextLine("hire");
		Assert.Equal("I can keep your sub running.", hire.Line);
		Assert.Equal(new[] { "Come with us." }, hire.DisplayOptions.Select(o => o.Text));

		// a last line without options offers to go over the branch again or to close it
		var last = Tree("- id: bye\n  dialog:\n  - line: Safe travels.\n").GetNextLine();
		Assert.Equal(new[] { "Close", "Repeat" }, last.DisplayOptions.Select(o => o.Text));
		Assert.Equal("close", last.DisplayOptions[0].Action);
		// Repeat carries the branch's id, so choosing it starts "bye" over.
		Assert.Equal("bye", last.DisplayOptions[1].Id);
		// a speaker with nothing to say it may say
		var locked = Tree("- id: secret\n  required: trusted\n  dialog:\n  - line: Psst.\n").GetNextLine();
		Assert.Equal("...", locked.Line);
		Assert.Equal("close", locked.DisplayOptions.Single().Action);
	}

	// the tutorial box as the HUD holds it: the box, the lines' parent and prefab, the glyph and the close button
	static TutorialDisplayUI TutorialPanel()
	{
		var go = new GameObject("Tutorial");
		go.SetActive(false);
		var ui = go.AddComponent<TutorialDisplayUI>();
		GameObject child(string name, Transform parent)
		{
			var c = new GameObject(name);
			c.transform.SetParent(parent);
			return c;
		}
		var box = child("Box", go.transform);
		box.AddComponent<RectTransform>();
		var lines = child("Lines", box.transform);
		lines.AddComponent<RectTransform>();
		var prefab = new GameObject("Line");
		prefab.SetActive(false);
		prefab.AddComponent<TextMeshProUGUI>();
		var glyph = child("Glyph", box.transform);
		glyph.AddComponent<ShowJoystickGlyph>();
		Wire(ui, "box", box);
		Wire(ui, "parent", lines.transform);
		Wire(ui, "prefab", prefab);
		Wire(ui, "glyphDisplay", glyph);
		Wire(ui, "closeButton", child("Close", box.transform).AddComponent<EffectButton>());
		go.SetActive(true);
		return ui;
	}

	static string[] Shown(TutorialDisplayUI ui)
	{
		var box = ui.transform.Find("Box");
		// A hidden box counts as showing nothing. Any child named Glyph is left out of the lines.
		return box.gameObject.activeSelf ? box.Find("Lines").GetComponentsInChildren<TextMeshProUGUI>().Where(t => t.name != "Glyph").Select(t => t.text).ToArray() : new string[0];
	}

	[Fact]
	public void ATipShowsItsLinesUntilClosedAndIsNotShownAgainInThatSave()
	{
		NewGame();
		var ui = TutorialPanel();
		EngineLoop.Step();

		Events.instance.Raise(new ShowTutorialBoxEvent { Key = "AbortMission" });
		// 60 steps give the box time to fill.
		EngineLoop.Step(60);
		Assert.Equal(new[] { "Things going badly? Abort the mission to bring the survivors home.", "You lose what you found on the way." }, Shown(ui));
		var close = ui.transform.Find("Box/Close").GetComponent<EffectButton>();
		Assert.True(close.gameObject.activeSelf);

		// closing hides it for good in this save; another tip still shows
		close.OnPointerClick(null);
		Assert.Empty(Shown(ui));
		// Hidden tips are kept in the save data, so they stay hidden for that save only.
		Assert.Contains("AbortMission", GameState.instance.SaveData.HiddenTutorials);
		Events.instance.Raise(new ShowTutorialBoxEvent { Key = "AbortMission" });
		EngineLoop.Step(60);
		Assert.Empty(Shown(ui));
		Events.instance.Raise(new ShowTutorialBoxEvent { Key = "CharacterSwitching" });
		EngineLoop.Step(60);
		Assert.Equal(new[] { "Switch to another crew member to act with them first." }, Shown(ui));
		// a tip with no text asset shows nothing
		Events.instance.Raise(new HideTutorialBoxEvent());
		Events.instance.Raise(new ShowTutorialBoxEvent { Key = "NoSuchTip" });
		EngineLoop.Step(60);
		Assert.Empty(Shown(ui));
	}

	[Fact]
	public void TheTutorialMissionWalksThePlayerThroughTheMapTipsOnItsTurnWithoutAWayToCloseThem()
	{
		NewGame();
		GameState.CurrentMission = Mission.New(AssetFinder.AllMissions.First(m => m.ID == "arena_tutorial"), MissionType.Tutorial);
		var ui = TutorialPanel();
		Make<TutorialManager>();
		var manager = new GameObject("BattleManager");
		manager.AddComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animators/BattleManager");
		manager.AddComponent<BattleManager>();
		var prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		// The parent is inactive, so the prefab never runs as a live character. The tag marks it
		// as the player's.
		var prefab = new GameObject("Player") { tag = "Player" };
		prefab.transform.SetParent(prefabs.transform);
		prefab.AddComponent<CharacterMove>();
		var crew = GameState.Team.First();
		ArenaManager.CreateCharacter(crew, Vector3.zero, prefab);
		EngineLoop.Step();
		Events.instance.Raise(new StartBattleEvent());
		Events.instance.Raise(new JoinBattleEvent { Pod = new List<Character> { crew } });
		Events.instance.Raise(new AllJoinedBattleEvent());
		Assert.True(EngineLoop.StepUntil(() => BattleManager.IsAllyTurn(), 300));

		// the first move asks for the map; a tip once closed in the save still shows in the tutorial, with no close button
		Events.instance.Raise(new HideTutorialBoxEvent { Key = "MiniMapOpen" });
		Events.instance.Raise(new StartMoveEvent { Character = crew });
		EngineLoop.Step(60);
		Assert.Equal("The map shows the rooms you have seen and where the exit lies.", Shown(ui).First());
		Assert.False(ui.transform.Find("Box/Close").gameObject.activeSelf);
		// opening the map asks to close it (once the tip before has stood its two seconds), closing it points to the loot
		Events.instance.Raise(new ShowMapEvent());
		EngineLoop.Step(60);
		Assert.StartsWith("The map shows", Shown(ui).First());
		// 60 + 90 = 150 steps, or 2.5 s, puts the first tip past its two seconds before the map is
		// opened again.
		EngineLoop.Step(90);
		Events.instance.Raise(new ShowMapEvent());
		EngineLoop.Step(60);
		Assert.Equal(new[] { "Close the map to get back to your crew." }, Shown(ui));
		EngineLoop.Step(120);
		Events.instance.Raise(new HideMapEvent());
		EngineLoop.Step(60);
		Assert.StartsWith("Supplies lie around the wreck.", Shown(ui).Single());
	}

	[Fact]
	public void ToggleDebugTurnsTheCheatsOnAndOffAndHidingGlyphsIsACheat()
	{
		try
		{
			// The finally block resets both static flags, so later tests start with debug and
			// glyph hiding off.
			Player.Boot(saves);
			EngineLoop.Step(60);
			void press(string action)
			{
				Rewired.ReInput.Feed.Press(action);
				EngineLoop.Step();
			}
			press("Debug Hide Glyphs");
			// Outside debug mode the glyph key does nothing.
			Assert.False(GameManager.HideGlyphs);
			press("Toggle Debug");
			Assert.True(GameManager.DebugMode);
			press("Debug Hide Glyphs");
			Assert.True(GameManager.HideGlyphs);
			press("Toggle Debug");
			Assert.False(GameManager.DebugMode);
			press("Debug Hide Glyphs");
			// Turning debug off leaves HideGlyphs as it was.
			Assert.True(GameManager.HideGlyphs);
		}
		finally
		{
			GameManager.DebugMode = false;
			GameManager.HideGlyphs = false;
		}
	}

	[Fact]
	public void DebugKillFellsTheFirstOfTheCrewOnlyInDebugMode()
	{
		NewGame();
		var map = new GameObject("Map").AddComponent<Tiled2Unity.TiledMap>();
		// SubBattleManager gets an 8 by 8 map.
		map.NumTilesWide = map.NumTilesHigh = 8;
		Make<SubBattleManager>();
		var dead = new List<Character>();
		Events.instance.AddListener<DeathEvent>(e => dead.Add(e.Character));
		var crew = GameState.Team;
		EngineLoop.Step();
		// the scene has started: its loading is cleared
		Events.instance.Raise(new ClearLoadingEvent());
		try
		{
			Rewired.ReInput.Feed.Press("Debug Kill");
			// Two steps of the kill key outside debug mode must fell no one.
			EngineLoop.Step(2);
			Assert.Empty(dead);

			GameManager.DebugMode = true;
			Rewired.ReInput.Feed.Press("Debug Kill");
			EngineLoop.Step();
			// (Stats.HasSpecial answers false for every special, so a revive item spares no one)
			Assert.Equal(new[] { crew[0] }, dead);
			Assert.True(crew[0].Dead);
			Assert.False(crew[1].Dead);
		}
		finally
		{
			GameManager.DebugMode = false;
		}
	}

	[Fact]
	public void TheTutorialArenaSpawnsItsEnemiesInPodsAndAsksForTheMapOnTheCrewsFirstMove()
	{
		Player.Boot(saves);
		EngineLoop.Step(120);
		// Confirm moves on from the splash to Title.
		Rewired.ReInput.Feed.Press("Confirm");
		EngineLoop.Step();
		Assert.True(EngineLoop.StepUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Title", 600));
		string loaded = null;
		Events.instance.AddListener<SceneWasLoadedEvent>(e => loaded = e.Name);
		Events.instance.Raise(new StartGameEvent { Type = GameManager.GameType.New, Tutorial = true, SaveSlot = 0 });
		EngineLoop.Step(10);
		Events.instance.Raise(new SetGameModeEvent { GameMode = GameMode.Normal });
		// past the intro and the prologue (StoryTests) to the Base
		Assert.True(EngineLoop.StepUntil(() => loaded == "Base", 12000));
		var pods = new List<List<Character>>();
		var tips = new List<string>();
		Events.instance.AddListener<EnemyPodSpawnedEvent>(e => pods.Add(e.Pod));
		Events.instance.AddListener<ShowTutorialBoxEvent>(e => tips.Add(e.Key));

		// the crew is sent on the story objective; a game going on there while still in the tutorial launches it
		var objective = GameState.Objectives.First();
		// The loop goes over a copy from ToList, so it holds even if adding a member changes
		// BaseInventory.Team.
		GameState.BaseInventory.Team.ToList().ForEach(objective.Inventory.AddTeamMember);
		Events.instance.Raise(new LaunchObjectiveEvent { Objective = objective });
		Events.instance.Raise(new StartGameEvent { Type = GameManager.GameType.Continue, SaveSlot = 0 });
		Assert.True(EngineLoop.StepUntil(() => loaded == "Arena_Tutorial", 1200));
		Assert.True(GameManager.IsTutorial);
		Assert.True(EngineLoop.StepUntil(() => BattleManager.IsAllyTurn(), 1200));
		// The tutorial arena spawns two enemy pods, none of them empty.
		Assert.Equal(2, pods.Count);
		Assert.All(pods, p => Assert.NotEmpty(p));

		// the leader's first steps ask for the map; opening it, to close it again
		Assert.True(BattleManager.CurrentAttacker.IsPlayerCharacter);
		Events.instance.Raise(new StartMoveEvent { Character = BattleManager.CurrentAttacker });
		Assert.Equal("MiniMapOpen", tips.Last());
		// 150 steps wait out the map tip's two seconds, so opening the map counts.
		EngineLoop.Step(150);
		Events.instance.Raise(new ShowMapEvent());
		Assert.Equal("MiniMapClose", tips.Last());
	}
}
