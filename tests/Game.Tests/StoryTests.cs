using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameEvents;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The story as the start plays it: a new game with the tutorial runs the intro's lines, the prologue's two cutscene
// scenes and comes to the Base; the cutscene scenes of the story; the cutscenes and cinematics of a mission.
public class StoryTests : Scene
{
	/// <summary>
	/// The name of the scene loaded now, compared against the scene names below.
	/// </summary>
	static string Active => SceneManager.GetActiveScene().name;

	// the start booted and on the title (as BootTests)
	static void BootToTitle(string data)
	{
		Player.Boot(data);
		EngineLoop.Step(120);
		// The press gets past the boot's first screen; the title counts as ready once its
		// CharacterBattles exist.
		Rewired.ReInput.Feed.Press("Confirm");
		EngineLoop.Step();
		Assert.True(EngineLoop.StepUntil(() => Active == "Title" && Object.FindObjectsOfType<CharacterBattle>().Length > 0, 600));
	}

	[Fact]
	public void ANewGameWithTheTutorialPlaysTheIntroLinesAndThePrologueIntoTheBase()
	{
		// Each test boots with its own data folder, so no save carries over to the next; the
		// finally deletes it.
		string data = Path.Combine(Path.GetTempPath(), "story-" + System.Guid.NewGuid().ToString("N"));
		var errors = errorsLogged();
		try
		{
			BootToTitle(data);
			AttackEvent fire = null;
			// Only the first attack is kept, the one the assertions below check.
			Events.instance.AddListener<AttackEvent>(e => fire = fire ?? e);
			// the save menu's new game, prologue chosen; then the game mode chooser's answer
			Events.instance.Raise(new StartGameEvent { Type = GameManager.GameType.New, Tutorial = true, SaveSlot = 0 });
			EngineLoop.Step(10);
			Events.instance.Raise(new SetGameModeEvent { GameMode = GameMode.Normal });

			// the intro crawls its first line in; a click shows it whole, the next click brings the next line
			TMPro.TextMeshProUGUI line = null;
			// More than 3 visible characters means the crawl has started, so the click below lands
			// mid-line.
			Assert.True(EngineLoop.StepUntil(() => Active == "Intro" && (line = GameObject.Find("Line")?.GetComponent<TMPro.TextMeshProUGUI>()) != null && line.text != "" && line.maxVisibleCharacters > 3, 1200));
			Assert.Equal("The surface burned a century ago. What was left of us went down.", line.text);
			// The line is not yet whole, so the first click has something to complete.
			Assert.True(line.maxVisibleCharacters < line.textInfo.characterCount);
			var click = Object.FindObjectOfType<IntroCutsceneClick>();
			click.OnPointerClick(null);
			Assert.Equal(line.textInfo.characterCount, line.maxVisibleCharacters);
			click.OnPointerClick(null);
			Assert.StartsWith("Domes, wrecks and rigs", line.text);
			// the clicked-on line waits out its pause and crawls in; the pause does not skip it
			EngineLoop.Step(240);
			Assert.StartsWith("Domes, wrecks and rigs", line.text);
			Assert.False(GameManager.instance.IntroComplete);

			// the last lines go by themselves; then the prologue, a cutscene scene the save remembers
			Assert.True(EngineLoop.StepUntil(() => Active == "Prolog", 3000));
			Assert.True(GameManager.instance.IntroComplete);
			Assert.True(EngineLoop.StepUntil(() => CutsceneManager.IsRunning, 1200));
			Assert.True(GameManager.IsCutscene);
			Assert.Equal("Prolog", GameState.instance.SaveData.CurrentCutscene);
			// the crew (from the save, twice two), the android behind the door, and the mechs that open fire on it
			var android = Object.FindObjectsOfType<CharacterBattle>().Select(c => c.Character).Single(c => c.Object.CompareTag("Companion"));
			// Four Player-tagged characters: the crew of the save, twice two.
			Assert.Equal(4, Object.FindObjectsOfType<CharacterBattle>().Count(c => c.CompareTag("Player")));
			Assert.True(EngineLoop.StepUntil(() => fire != null, 1800));
			Assert.Same(android, fire.Target);
			Assert.True(fire.Attacker.Object.CompareTag("Enemy"));
			Assert.True(android.Dead);
			Assert.True(GameObject.Find("Door").GetComponent<Animator>().GetBool("open"));

			// its end loads the second part, whose end loads the Base; out of the cutscenes the save forgets them
			Assert.True(EngineLoop.StepUntil(() => Active == "Prolog2", 3000));
			Assert.True(EngineLoop.StepUntil(() => Active == "Base", 3000));
			// The wait may run out; the assertion that follows reports it.
			EngineLoop.StepUntil(() => Object.FindObjectOfType<PanelScreenManager>() != null && GameState.instance.SaveData.CurrentCutscene == "", 600);
			Assert.Equal("", GameState.instance.SaveData.CurrentCutscene);
			Assert.False(CutsceneManager.IsRunning);
			// the prologue's shots counted for its own mission, which ends with its scenes
			Assert.Empty(errors);
			// No mission is left current once the prologue's scenes are done.
			Assert.Null(GameState.CurrentMission);
		}
		finally
		{
			// The loop is reset before the folder is deleted, so no running code writes into it
			// afterwards.
			EngineLoop.Reset();
			Directory.Delete(data, true);
		}
	}

	// the game left in a story cutscene goes on in it (GameManager.startGame: the save's CurrentCutscene)
	static void ContinueIn(string scene)
	{
		// The cutscene is set in the save before Continue, which takes the game to it.
		GameState.instance.SaveData.CurrentCutscene = scene;
		Events.instance.Raise(new StartGameEvent { Type = GameManager.GameType.Continue, SaveSlot = 0 });
		Assert.True(EngineLoop.StepUntil(() => Active == scene && CutsceneManager.IsRunning, 1800));
	}

	[Fact]
	public void AGameLeftInAStoryCutsceneGoesOnThereAndItsEndOrAdvanceTakesTheCrewToTheBase()
	{
		string data = Path.Combine(Path.GetTempPath(), "story-" + System.Guid.NewGuid().ToString("N"));
		var errors = errorsLogged();
		try
		{
			BootToTitle(data);
			Events.instance.Raise(new StartGameEvent { Type = GameManager.GameType.New, Tutorial = false, SaveSlot = 0 });
			EngineLoop.Step(10);
			Events.instance.Raise(new SetGameModeEvent { GameMode = GameMode.Normal });
			string loaded = null;
			Events.instance.AddListener<SceneWasLoadedEvent>(e => loaded = e.Name);
			Assert.True(EngineLoop.StepUntil(() => loaded == "Base", 1200));
			var said = new List<ShowMessageEvent>();
			Events.instance.AddListener<ShowMessageEvent>(e => said.Add(e));

			// the scrambler: two of the crew and the android; the android's line is its own, then the end goes home
			ContinueIn("00_scrambler");
			// The android is the one Companion-tagged character in the scene.
			var android = Object.FindObjectsOfType<CharacterBattle>().Single(c => c.CompareTag("Companion")).Character;
			Assert.Equal(2, Object.FindObjectsOfType<CharacterBattle>().Count(c => c.CompareTag("Player")));
			Assert.True(EngineLoop.StepUntil(() => loaded == "Base", 1800));
			// The first line is a crew member's, the second the android's.
			Assert.Equal(new[] { "There it is: the scrambler.", "Scrambler active. Their sensors are blind." }, said.Select(e => e.Message));
			Assert.Same(android, said[1].Receiver);

			// the key: the skull turret wakes at its line; Advance cuts the rest short
			ContinueIn("04_assemble_key");
			Character skull = null;
			Events.instance.AddListener<TurretActivatedEvent>(e => skull = e.Character);
			Assert.True(EngineLoop.StepUntil(() => skull != null, 1200));
			Assert.True(skull.Activated);
			Assert.True(skull.Object.CompareTag("Enemy"));
			// Advance ends the cutscene early, and the Base loads within 600 steps.
			Rewired.ReInput.Feed.Press("Advance");
			EngineLoop.Step();
			Assert.True(EngineLoop.StepUntil(() => loaded == "Base", 600));

			// the finale: the boss lies beaten on the floor while the last lines play
			ContinueIn("06_finale");
			var boss = Object.FindObjectsOfType<CharacterBattle>().Single(c => c.CompareTag("Enemy"));
			// 270 degrees about z: the boss lies on its side.
			Assert.Equal(270f, boss.transform.eulerAngles.z, 3);
			Assert.True(EngineLoop.StepUntil(() => loaded == "Base", 1800));
			Assert.Empty(errors);
		}
		finally
		{
			EngineLoop.Reset();
			Directory.Delete(data, true);
		}
	}

	// a character on the board, made by ArenaManager from a prefab (as BattleTests)
	static Character OnBoard(string name, string tag, Vector3 at)
	{
		var asset = ScriptableObject.CreateInstance<CharacterAsset>();
		// ID and Name are both the given name, so the test and the cutscene can tell the
		// characters apart.
		asset.ID = asset.Name = name;
		asset.Class = Character.ClassType.Butcher;
		var character = new CharacterAssembly { Asset = asset }.GetPlayerCharacter();
		var prefabs = new GameObject("Prefabs");
		// The prefab's parent is inactive, so the prefab's own CharacterMove never runs; only the
		// copy that CreateCharacter places does.
		prefabs.SetActive(false);
		var prefab = new GameObject(name) { tag = tag };
		prefab.transform.SetParent(prefabs.transform);
		prefab.AddComponent<CharacterMove>();
		ArenaManager.CreateCharacter(character, at, prefab);
		return character;
	}

	[Fact]
	public void ACutsceneGivesEachLineItsTermToItsSpeakerForTheTimeItTakesToReadThenEnds()
	{
		Make<CutsceneManager>();
		var crew = new List<Character> { OnBoard("first", "Player", Vector3.zero), OnBoard("second", "Player", Vector3.up) };
		var skull = OnBoard("skull", "Enemy", new Vector3(6f, 0f));
		var said = new List<(float at, ShowMessageEvent e)>();
		var aims = new List<AimEvent>();
		var animations = new List<string>();
		float? started = null, ended = null;
		Events.instance.AddListener<ShowMessageEvent>(e => said.Add((Time.time, e)));
		Events.instance.AddListener<AimEvent>(e => aims.Add(e));
		Events.instance.AddListener<CutsceneAnimateEvent>(e => animations.Add(e.Value));
		Events.instance.AddListener<CinematicDialogStartEvent>(e => started = Time.time);
		Events.instance.AddListener<CinematicDialogEndEvent>(e => ended = Time.time);
		// One step lets CutsceneManager start listening before the registrations below.
		EngineLoop.Step();
		// as a cutscene scene registers what it spawned
		Events.instance.Raise(new RegisterCutsceneCharactersEvent { Team = Cutscene.Team.Player, Characters = crew });
		Events.instance.Raise(new RegisterCutsceneCharactersEvent { Team = Cutscene.Team.Enemy, Characters = new List<Character> { skull } });
		float t0 = Time.time;

		Events.instance.Raise(new ShowCutsceneEvent { ID = "04_assemble_key" });
		Assert.True(EngineLoop.StepUntil(() => ended != null, 1800));

		// a second's wait, then line 0 to the first of the crew, line 1 to the skull after line 0's reading time
		Assert.Equal(1f, started.Value - t0, 1);
		Assert.Equal(2, said.Count);
		Assert.Same(crew[0], said[0].e.Receiver);
		Assert.Equal("The key is whole. Now we see what it opens.", said[0].e.Message);
		// 43 characters * 0.075 + 1 = 4.225 s of reading time.
		float reading = said[0].e.Message.Length * 0.075f + 1f;
		Assert.Equal(reading, said[0].e.Time, 3);
		Assert.Equal(reading, said[1].at - said[0].at, 1);
		Assert.Same(skull, said[1].e.Receiver);
		Assert.Equal(new[] { "skull" }, animations);
		// the last line has no words: the whole crew aims at the skull, and the scene waits its delay
		Assert.Equal(crew, aims.Select(a => a.Character));
		Assert.All(aims, a => Assert.Equal(skull.Position, a.TargetLocation));
		// The last, wordless line ends the scene one second after the previous line's reading time
		// is up.
		Assert.Equal(1f, ended.Value - said[1].at - (said[1].e.Time), 1);
		Assert.False(CutsceneManager.IsRunning);
	}

	[Fact]
	public void ACutsceneWaitsOutARunningCinematicAndIsNotStartedTwice()
	{
		Make<CutsceneManager>();
		var crew = new List<Character> { OnBoard("first", "Player", Vector3.zero) };
		int lines = 0;
		Events.instance.AddListener<ShowMessageEvent>(e => lines++);
		EngineLoop.Step();
		Events.instance.Raise(new RegisterCutsceneCharactersEvent { Team = Cutscene.Team.Player, Characters = crew });

		// IsRunning is static; set by hand it stands for a cinematic under way, and it is cleared
		// before the test ends.
		CinematicManager.IsRunning = true;
		Events.instance.Raise(new ShowCutsceneEvent { ID = "00_scrambler" });
		EngineLoop.Step(180);
		// While the cinematic runs, the cutscene has not started and has said nothing.
		Assert.False(CutsceneManager.IsRunning);
		Assert.Equal(0, lines);
		CinematicManager.IsRunning = false;
		Assert.True(EngineLoop.StepUntil(() => lines == 1, 120));
		Assert.True(CutsceneManager.IsRunning);
		// the same cutscene asked for again while it runs is not started twice
		Events.instance.Raise(new ShowCutsceneEvent { ID = "00_scrambler" });
		Assert.True(EngineLoop.StepUntil(() => !CutsceneManager.IsRunning, 1200));
		// Still one line: the second request did not start the cutscene over.
		Assert.Equal(1, lines);
	}

	[Fact]
	public void CinematicsQueuedBeforeTheSceneStartsPlayOneAtATimeAndASkippedOneOnlyCompletes()
	{
		Make<CinematicManager>();
		var log = new List<string>();
		// The ?. covers an event that carries no Cinematic.
		Events.instance.AddListener<CinematicShowMessageEvent>(e => log.Add("show " + e.Cinematic?.Message));
		Events.instance.AddListener<CinematicHideMessageEvent>(e => log.Add("hide " + e.Cinematic?.Message));
		Events.instance.AddListener<HideHUDEvent>(e => log.Add("hud " + e.Visible));
		EngineLoop.Step();
		Cinematic Beat(string message, bool skip = false) => new Cinematic
		{
			CinematicType = Cinematic.Type.Step,
			Message = message,
			OnStart = () => log.Add("start " + message),
			OnComplete = () => log.Add("complete " + message),
			Skip = () => skip,
		};
		Events.instance.Raise(new CinematicEvent { Cinematic = Beat("door") });
		Events.instance.Raise(new CinematicEvent { Cinematic = Beat("loot", skip: true) });
		Events.instance.Raise(new CinematicEvent { Cinematic = Beat("alarm") });
		EngineLoop.Step(300);
		// Cinematics raised before the scene starts only wait in the queue.
		Assert.Empty(log);

		Events.instance.Raise(new SceneStartEvent());
		// Nothing plays for 119 steps after the scene starts, and the first one starts within the
		// next 5.
		EngineLoop.Step(119);
		Assert.Empty(log);
		Assert.True(EngineLoop.StepUntil(() => CinematicManager.IsRunning, 5));
		// a Step beat holds for a second
		EngineLoop.Step(30);
		Assert.Equal(new[] { "hud False", "start door", "show door" }, log);
		Assert.True(EngineLoop.StepUntil(() => !CinematicManager.IsRunning, 300));
		// A beat whose Skip is true only completes: it has no start, show or hide.
		Assert.Equal(new[] { "hud False", "start door", "show door", "complete door", "hide door", "complete loot",
			"start alarm", "show alarm", "complete alarm", "hide alarm", "hud True" }, log);
	}

	[Fact]
	public void TheStoryObjectivesMissionOpensWithItsCutsceneWhichHoldsTheArenaTillItEnds()
	{
		string data = Path.Combine(Path.GetTempPath(), "story-" + System.Guid.NewGuid().ToString("N"));
		try
		{
			BootToTitle(data);
			string loaded = null;
			Events.instance.AddListener<SceneWasLoadedEvent>(e => loaded = e.Name);
			Events.instance.Raise(new StartGameEvent { Type = GameManager.GameType.New, Tutorial = false, SaveSlot = 0 });
			EngineLoop.Step(10);
			Events.instance.Raise(new SetGameModeEvent { GameMode = GameMode.Normal });
			Assert.True(EngineLoop.StepUntil(() => loaded == "Base", 1200));

			// the crew goes out on the story objective (its asset names its start cutscene) and takes on its own mission
			var objective = GameState.Objectives.First(o => o.Asset.ID == "story_shallows");
			GameState.BaseInventory.Team.ToList().ForEach(objective.Inventory.AddTeamMember);
			Events.instance.Raise(new LaunchObjectiveEvent { Objective = objective });
			var mission = objective.GoalMapArea.Missions.Single(m => m.Objective == objective);
			// The outcome is set by hand so the mission launches straight into its arena.
			mission.OnExecuteEncounterOutcome(new MissionEncounter.ScriptOutcome { Outcome = MissionEncounter.Outcome.Eliminate });
			var said = new List<ShowMessageEvent>();
			Events.instance.AddListener<ShowMessageEvent>(e => said.Add(e));
			Events.instance.Raise(new LaunchMissionEvent { Mission = mission });

			// a second after the arena starts, the crew's leader speaks first and the arena waits
			Assert.True(EngineLoop.StepUntil(() => CutsceneManager.IsRunning, 3000));
			Assert.True(GameManager.IsArenaScene);
			// The arena is paused for as long as the cutscene runs.
			Assert.True(GameManager.IsPaused);
			Assert.True(EngineLoop.StepUntil(() => said.Count > 0, 60));
			Assert.Equal("Pirate colours on that hull. Weapons ready.", said[0].Message);
			Assert.Contains((Character)said[0].Receiver, GameState.Team);
			Assert.True(EngineLoop.StepUntil(() => !CutsceneManager.IsRunning, 1200));
			Assert.Equal(2, said.Count);
			// The second line is an enemy's; once it ends, the arena runs again.
			Assert.True(said[1].Receiver.Object.CompareTag("Enemy"));
			Assert.False(GameManager.IsPaused);
		}
		finally
		{
			EngineLoop.Reset();
			Directory.Delete(data, true);
		}
	}
}
