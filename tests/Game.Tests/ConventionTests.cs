/*
 * Tests of the kiosk (convention) mode and of balance missions. Most build the UI objects a scene
 * would hold, wire their serialized fields with Wire, raise events or click buttons, and step the
 * engine loop. The managers helper sets the active scene, makes GameState, GameManager and
 * ConventionManager, and waits for the scene-loaded event. Tests that rely on
 * ConventionManager.instance or on a scene load call it first. Some tests reset the static state
 * they set before they end: the balance objective and mission, the current mission, and the server
 * URL variable.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameEvents;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

// The kiosk (convention) mode: pick a difficulty and three recruits, play, score, sign the scoreboard; and balance missions.
public class ConventionTests : SaveScene
{

	/// <summary>
	/// Makes an empty object as a child of the parent, named so that lookups such as Find can reach
	/// it.
	/// </summary>
	static GameObject child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform);
		return go;
	}

	// the managers the Start scene made, in a scene that stays the active one until the game loads another
	GameState managers(string scene)
	{
		SceneManager.SetActiveSceneByName(scene);
		var state = Make<GameState>();
		Make<GameManager>();
		Make<ConventionManager>();
		bool loaded = false;
		listen<SceneWasLoadedEvent>(e => loaded = true);
		// Waits up to 600 frames; the result is not checked.
		EngineLoop.StepUntil(() => loaded, 600);
		return state;
	}

	[Fact]
	public void TheKioskStartsAMissionWithTheThreeChosenRecruitsAndAFreshScore()
	{
		managers("Convention");
		var root = new GameObject("Launcher");
		// The root stays inactive until all fields are wired, so the launcher wakes with its
		// references set.
		root.SetActive(false);
		var launcher = root.AddComponent<ConventionLauncherUI>();
		var start = child(root, "Start").AddComponent<ButtonUI>();
		Wire(launcher, "parent", child(root, "Difficulties").transform);
		Wire(launcher, "characterGrid", child(root, "Characters"));
		Wire(launcher, "gridItemPrefab", new GameObject("Difficulty"));
		Wire(launcher, "startButton", start);
		root.SetActive(true);
		root.SendMessage("StartScreen");
		// Three difficulty entries are made, one for each difficulty.
		Assert.Equal(3, root.transform.Find("Difficulties").childCount);
		Assert.False(start.Interactable);

		Events.instance.Raise(new SelectDifficultyEvent { Difficulty = Mission.Difficulty.Easy });
		// Four unlocked classes are picked. With four selected the start button stays disabled,
		// and it enables only when one is unselected, leaving three.
		var classes = AssetFinder.AllCharacterClasses.Where(c => !c.Locked).Select(c => c.Class).Take(4).ToList();
		foreach (var c in classes)
		{
			Events.instance.Raise(new SelectClassEvent { Class = c, Selected = true });
		}
		Assert.False(start.Interactable);
		Events.instance.Raise(new SelectClassEvent { Class = classes[3], Selected = false });
		Assert.True(start.Interactable);

		StartConventionMissionEvent started = null;
		listen<StartConventionMissionEvent>(e => started = e);
		click(start);
		Assert.Equal(Character.Faction.Pirates, started.Faction);
		Assert.True(started.Mission.IsConventionMission);
		Assert.NotNull(ConventionManager.instance.CurrentScore);
		// Starting a mission resets the score to an empty one.
		Assert.Empty(ConventionManager.instance.CurrentScore.ScoringLineItems);

		EngineLoop.StepUntil(() => SceneManager.GetActiveScene().name == started.SceneName, 600);
		Assert.Equal(started.SceneName, SceneManager.GetActiveScene().name);
		Assert.Same(started.Mission, GameState.CurrentMission);
		// The team takes the first three picked classes, in the order they were picked.
		Assert.Equal(classes.Take(3), GameState.BalanceObjective.Inventory.Team.Select(c => c.Class));
		Assert.Same(GameState.BalanceObjective.Zone, GameState.CurrentZone);
		// Cleared so the balance state does not carry into later tests.
		GameState.BalanceObjective = null;
		GameState.BalanceMission = null;
	}

	[Fact]
	public void TheScoreCountsHitsKillsLootTheFallenAndTheMissionsOutcome()
	{
		managers("Convention");
		var mission = Mission.New(AssetFinder.AllMissions.First(m => m.ID == "arena"));
		GameState.CurrentMission = mission;
		var score = ConventionManager.instance.CurrentScore = new ConventionScore();

		var gunner = CharacterUtils.GetPlayerCharacter(1);
		var fallen = CharacterUtils.GetPlayerCharacter(2);
		// Damage equal to its health fells it, so it counts as fallen.
		fallen.Damage = fallen.Health;
		var enemy = CharacterUtils.GetEnemyCharacter(AssetFinder.AllCharacters.First(a => a.ID != null));
		mission.Experiences.Add(gunner, new Mission.Experience { Character = gunner, Hits = 3, Kills = new List<Character> { enemy } });
		mission.Experiences.Add(fallen, new Mission.Experience { Character = fallen, Hits = 1 });
		Events.instance.Raise(new AddMissionExperienceEvent { Mission = mission });
		Events.instance.Raise(new MissionRewardsFoundEvent { LootFound = new List<MissionReward> { new MissionReward { Credits = 40 } } });
		Events.instance.Raise(new MissionFinalizedEvent { Mission = mission });

		// 4 hits at 5 each, the enemy's XpEarned for the kill, minus 25 for each level of the
		// fallen, 40 credits of loot, and 75 for each difficulty level of a mission won.
		int expected = 4 * 5 + enemy.XpEarned - 25 * fallen.Level + 40 + 75 * (int)mission.DifficultyLevel;
		Assert.Equal(expected, score.Score);
		Assert.True(score.Succeeded);

		// a failed mission costs points; a reset clears the score
		var lost = Mission.New(AssetFinder.AllMissions.First(m => m.ID == "arena"));
		lost.Failed = true;
		var failed = new ConventionScore();
		failed.AddScoreItem(lost);
		// A failed mission scores -50 for each difficulty level.
		Assert.Equal(-50 * (int)lost.DifficultyLevel, failed.Score);
		Assert.False(failed.Succeeded);
		Events.instance.Raise(new ResetConventionGameEvent());
		Assert.Null(ConventionManager.instance.CurrentScore);
		GameState.CurrentMission = null;
	}

	static int freePort()
	{
		// Port 0 lets the operating system pick a free port, and stopping the listener frees it
		// for the server.
		var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		listener.Start();
		var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	[Fact]
	public void AVisitorsEmailSignsTheScoreboardWhichKeepsEachPlayersBestScore()
	{
		var url = "http://127.0.0.1:" + freePort() + "/";
		// The game reads the server address from this variable, so it talks to the local server
		// started below.
		System.Environment.SetEnvironmentVariable(AppSettings.ServerUrlVariable, url);
		try
		{
			// The server keeps its settings and sign-ups in files under the saves folder.
			using (var server = new GameServer.Server(url, Path.Combine(saves, "settings.json"), Path.Combine(saves, "signups.txt")))
			{
				server.Start();
				managers("Convention");
				ConventionManager.instance.CurrentScore = new ConventionScore();
				ConventionManager.instance.CurrentScore.AddScoreItem(120);

				var root = new GameObject("Scoring");
				root.SetActive(false);
				var scoring = root.AddComponent<ConventionScoringUI>();
				var signUp = child(root, "SignUp").AddComponent<ButtonUI>();
				var email = child(root, "Email").AddComponent<TMP_InputField>();
				var scoreText = child(root, "Score").AddComponent<TextMeshProUGUI>();
				var form = child(root, "Form");
				var thanks = child(root, "Thanks");
				Wire(scoring, "signUpButton", signUp);
				Wire(scoring, "textInput", email);
				Wire(scoring, "fileStatus", child(root, "Status").AddComponent<TextMeshProUGUI>());
				Wire(scoring, "scoreDisplay", scoreText);
				Wire(scoring, "signupForm", form);
				Wire(scoring, "successMessage", thanks);
				root.SetActive(true);
				root.SendMessage("StartScreen");
				// The score shows as the 120 points added above.
				Assert.Equal("120 pts Earned", scoreText.text);

				// The sign-up button enables only for text that passes as an email address.
				email.text = "not an address";
				Assert.False(signUp.Interactable);
				email.text = "visitor@example.com";
				Assert.True(signUp.Interactable);
				click(signUp);
				// Waits until the thanks message is shown before checking the form and the file.
				waitFor(() => thanks.activeSelf);
				Assert.True(thanks.activeSelf);
				Assert.False(form.activeSelf);

				var file = new SerializedFile<Scoreboard>();
				file.Load();
				// The visitor's score is saved to the scoreboard file under the email.
				Assert.Equal(120, file.Data.Entries["visitor@example.com"]);
				Assert.Contains("visitor@example.com", server.SignUps);
			}
		}
		finally
		{
			// Cleared even if the test fails, so later tests do not reach for this server.
			System.Environment.SetEnvironmentVariable(AppSettings.ServerUrlVariable, null);
		}

		var board = new Scoreboard();
		board.AddScore("a", 50);
		board.AddScore("b", 80);
		// A lower score for the same player keeps its best, 50.
		board.AddScore("a", 30);
		Assert.Equal(50, board.Entries["a"]);
		// With 50 against b's 80, a is second; at 90 it rises to first. A name not on the board
		// gets place 0.
		Assert.Equal(2, board.GetPlace("a"));
		board.AddScore("a", 90);
		Assert.Equal(1, board.GetPlace("a"));
		Assert.Equal(0, board.GetPlace("nobody"));
	}

	[Fact]
	public void TheMenusScoreboardButtonShowsOnlyInTheConventionSceneAndOpensTheBoard()
	{
		SceneManager.SetActiveSceneByName("Convention");
		var prefab = new GameObject("ScoreboardModal");
		prefab.SetActive(false);
		var boardObject = new GameObject("Scoreboard");
		boardObject.SetActive(false);
		var board = boardObject.AddComponent<ScoreboardUI>();
		Wire(board, "modalPrefab", prefab);
		// Active now that its modal prefab is wired.
		board.gameObject.SetActive(true);
		var menu = new GameObject("MainMenu");
		menu.SetActive(false);
		var button = child(menu, "Scoreboard").AddComponent<ButtonUI>();
		var main = menu.AddComponent<MainMenu>();
		Wire(main, "screenParent", child(menu, "Screens").transform);
		Wire(main, "scoreboardButton", button);
		menu.SetActive(true);
		EngineLoop.Step();
		// The board's first child is the modal it made, hidden until it is opened.
		var modal = board.transform.GetChild(0).gameObject;
		Assert.False(modal.activeSelf);

		Assert.True(button.gameObject.activeSelf);
		click(button);
		Assert.True(modal.activeSelf);

		// Activating the menu again in another scene re-checks the button, which is now hidden.
		menu.SetActive(false);
		SceneManager.SetActiveSceneByName("Base");
		menu.SetActive(true);
		Assert.False(button.gameObject.activeSelf);
	}

	[Fact]
	public void ABalanceMissionLoadsItsArenaWithRecruitsOfTheAskedClassesAndQuittingEndsIt()
	{
		managers("Title");
		// Two classes on Hard: the team is as large as the difficulty's value, at most 3.
		var classes = new List<Character.ClassType> { Character.ClassType.Soldier, Character.ClassType.Deadeye };
		var e = new StartBalanceMissionEvent { Difficulty = Mission.Difficulty.Hard, Faction = Character.Faction.Pirates, Classes = classes };
		Events.instance.Raise(e);
		EngineLoop.StepUntil(() => GameState.BalanceMission != null && SceneManager.GetActiveScene().name == "Arena", 600);

		Assert.Equal("Arena", SceneManager.GetActiveScene().name);
		var mission = GameState.CurrentMission;
		Assert.True(mission.IsBalanceMission);
		Assert.Equal(Character.Faction.Pirates, mission.Faction);
		var team = GameState.BalanceObjective.Inventory.Team;
		// the asked classes, and a player character to make up a team of the difficulty's size (at most 3)
		Assert.Equal(classes, team.Take(2).Select(c => c.Class));
		Assert.Equal(Mathf.Min((int)Mission.Difficulty.Hard, 3), team.Count);

		Events.instance.Raise(new QuitEvent());
		// Quitting clears the balance mission at once; the return to the title scene takes more
		// frames.
		Assert.Null(GameState.BalanceMission);
		EngineLoop.StepUntil(() => SceneManager.GetActiveScene().name == "Title", 600);
		Assert.Equal("Title", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void TheKioskStartLeftIdleGoesToTheKioskSceneWhereItsVideoPlaysTillTheMouseMoves()
	{
		var videos = new List<bool>();
		var scenes = new List<string>();
		listen<ConventionVideoEvent>(e => videos.Add(e.Show));
		listen<LoadSceneEvent>(e => scenes.Add(e.Name));
		// the kiosk start: its splash goes on to the title; 150 s without the mouse, the kiosk's scene is loaded
		Player.Boot(saves, kiosk: true);
		// 149 s at 60 frames a second, just short of the 150 s idle limit.
		EngineLoop.Step(149 * 60);
		Assert.Equal("Title", SceneManager.GetActiveScene().name);
		Assert.DoesNotContain("Convention", scenes);
		EngineLoop.Step(2 * 60);
		Assert.Equal("Convention", scenes.Last());
		Assert.True(EngineLoop.StepUntil(() => SceneManager.GetActiveScene().name == "Convention", 600));

		// there, still idle, the video plays; the mouse stops it, and 30 s more idle plays it again
		Assert.True(videos.Last());
		// The mouse moves for a single frame and then stops.
		Rewired.ReInput.Feed.SetAxis("Mouse Horizontal", 1f);
		EngineLoop.Step();
		Rewired.ReInput.Feed.SetAxis("Mouse Horizontal", 0f);
		Assert.False(videos.Last());
		// 29 s idle is not yet enough to play the video again; 2 s more passes the 30 s limit.
		EngineLoop.Step(29 * 60);
		Assert.False(videos.Last());
		EngineLoop.Step(2 * 60);
		Assert.True(videos.Last());
	}
}
