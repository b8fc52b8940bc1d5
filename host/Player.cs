// The start: plays the Unity player's part. It sets the data folders, makes "Start" the active scene, creates what each scene
// holds (the game's own classes, from the table below: scenes themselves are not written), runs the player loop, and reads
// standard input as the player's keyboard: an action name presses that Rewired action for one frame, `wait N` runs N frames,
// `quit` (or the end of input) ends.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Player
{
	/// <summary>What each scene holds: the game's classes, one GameObject each (scene names as the game's code names them).</summary>
	public static readonly Dictionary<string, string[]> Scenes = new Dictionary<string, string[]>
	{
		// the managers that Loader instantiates, and the splash
		{ "Start", new[] { "GameState", "LoadingModal", "GameManager", "SoundManager", "InputConsolidated", "PoolManager", "ScreenResolutionManager", "ConventionManager", "AchievementsManager", "StartUI" } },
		{ "Title", new[] { "AstarPath", "TitleManager" } },
		{ "Intro", new[] { "IntroManager" } },
		{ "Prolog", new[] { "CutsceneManager", "PrologManager" } },
		{ "Prolog2", new[] { "CutsceneManager", "PrologTwoManager" } },
		{ "Base", new[] { "PanelScreenManager", "ObjectiveScreensManager", "CharacterScreensManager" } },
		{ "Arena", new[] { "AstarPath", "MissionManagerStatic", "BattleManager", "ArenaManager", "ArenaInput", "CinematicManager", "CutsceneManager", "AlertLevelManager" } },
		{ "Arena_Tutorial", new[] { "AstarPath", "TutorialMissionMgr", "BattleManager", "ArenaManager", "ArenaInput", "CinematicManager", "CutsceneManager", "AlertLevelManager" } },
	};

	/// <summary>Sets the folders, opens the "Start" scene and creates its objects.</summary>
	public static void Boot(string persistentDataPath)
	{
		Resources.Root = Path.Combine(AppContext.BaseDirectory, "Resources");
		Directory.CreateDirectory(persistentDataPath);
		Application.SetPersistentDataPath(persistentDataPath);
		SceneManager.SceneContents = scene => Populate(scene.name);
		SceneManager.SetActiveSceneByName("Start");
		Populate("Start");
	}

	/// <summary>Adds the objects the named scene holds; a scene not in the table holds what its kind holds.</summary>
	public static void Populate(string scene)
	{
		string key = Scenes.ContainsKey(scene) ? scene : scene.Contains("Arena") ? "Arena" : null;
		if (key == null)
		{
			Debug.LogWarning("Player: scene " + scene + " holds nothing known here");
			return;
		}
		new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		foreach (string name in Scenes[key])
		{
			Type type = Find(name);
			if (type == null)
			{
				Debug.LogWarning("Player: " + name + " is not in the build");
				continue;
			}
			new GameObject(name).AddComponent(type);
		}
	}

	static Type Find(string name) => typeof(GameManager).Assembly.GetType(name) ?? typeof(Camera).Assembly.GetType(name);

	/// <summary>Reads the player's lines and runs the loop; returns when told to quit or the input ends.</summary>
	public static void Run(TextReader input)
	{
		string line;
		while ((line = input.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0)
				continue;
			if (line == "quit")
				break;
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words[0] == "wait" && words.Length == 2 && int.TryParse(words[1], out int frames))
				EngineLoop.Step(frames);
			else if (Rewired.ReInput.Feed.IsKnown(line))
			{
				Rewired.ReInput.Feed.Press(line);
				EngineLoop.Step();
			}
			else
				Console.WriteLine("Player: unknown action '" + line + "', ignored");
			if (Application.QuitRequested)
				break;
		}
	}

	public static int Main(string[] args)
	{
		string data = args.Length > 0 ? args[0] : Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".subgame");
		Boot(data);
		Run(Console.In);
		Console.WriteLine("Player: stopped at frame " + Time.frameCount + " in scene " + SceneManager.GetActiveScene().name);
		return 0;
	}
}
