// The start: plays the Unity player's part. It sets the data folders, makes "Start" the active scene, creates what each scene
// holds (the game's own classes, from the table below: scenes themselves are not written), runs the player loop, and reads
// standard input as the player's keyboard: an action name presses that Rewired action for one frame, `wait N` runs N frames,
// `quit` (or the end of input) ends. `--kiosk` starts the kiosk (convention) build.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Player
{
	/// <summary>What each scene holds: the game's classes, one GameObject each, or several classes on one GameObject
	/// written "A+B" (scene names as the game's code names them).</summary>
	public static readonly Dictionary<string, string[]> Scenes = new Dictionary<string, string[]>
	{
		// the managers that Loader instantiates, the game state, and the splash (the kiosk build's Loader adds ConventionManager)
		{ "Start", new[] { "LoadingModal", "GameManager", "GameState", "SoundManager", "InputConsolidated", "PoolManager", "ScreenResolutionManager", "AchievementsManager", "StartUI" } },
		{ "Title", new[] { "AstarPath", "TitleManager+SpawnManager" } },
		{ "Intro", new[] { "AstarPath", "IntroManager+SpawnManager", "ArenaManager", "IntroCutsceneClick" } },
		{ "Prolog", new[] { "AstarPath", "PrologManager+SpawnManager", "ArenaManager", "CutsceneManager" } },
		{ "Prolog2", new[] { "AstarPath", "PrologTwoManager+SpawnManager", "ArenaManager", "CutsceneManager" } },
		// the story's cutscene scenes (named after their cutscenes), loaded again on continue while the save is in one
		{ "00_scrambler", new[] { "AstarPath", "ScramblerStartManager+SpawnManager", "ArenaManager", "CutsceneManager" } },
		{ "04_assemble_key", new[] { "AstarPath", "AssembleKeyManager+SpawnManager", "ArenaManager", "CutsceneManager" } },
		{ "06_finale", new[] { "AstarPath", "FinaleManager+SpawnManager", "ArenaManager", "CutsceneManager" } },
		{ "Base", new[] { "PanelScreenManager", "ObjectiveScreensManager", "CharacterScreensManager" } },
		// the kiosk build's scene, where ConventionManager sends an idle player
		{ "Convention", new[] { "ConventionLauncherUI", "ScoreboardUI" } },
		// a hand-made arena (the sub-to-sub "Arena_Floating"); the procedural arena's manager is not in the tree
		{ "Arena", new[] { "AstarPath", "SubBattleManager+SpawnManager", "BattleManager", "ArenaManager", "ArenaInput", "CinematicManager", "CutsceneManager", "AlertLevelManager", "FogOfWar" } },
		{ "Arena_Tutorial", new[] { "AstarPath", "TutorialMissionMgr+SpawnManager", "BattleManager", "ArenaManager", "ArenaInput", "CinematicManager", "CutsceneManager", "AlertLevelManager", "TutorialManager" } },
	};

	/// <summary>What a scene's objects take from the scene file besides their classes: serialized references, and the few
	/// objects the code looks for (a map's size, spawn points, a character prefab). Tiles, art and layout are not written.</summary>
	static readonly Dictionary<string, Action<Dictionary<string, GameObject>>> Wiring = new Dictionary<string, Action<Dictionary<string, GameObject>>>
	{
		{ "Title", WireTitle },
		{ "Intro", WireIntro },
		{ "Prolog", made => WireCutscene(made, "sealed_lab", new[] { "companion_doc" }, new[] { "raider_boss" }, new[] { "raider_grunt" }) },
		{ "Prolog2", made => WireCutscene(made, "gray_green_walls", new string[0], new[] { "raider_boss" }, new string[0]) },
		{ "00_scrambler", made => WireCutscene(made, "gray_green_walls", new[] { "companion_doc" }, new string[0], new string[0]) },
		{ "04_assemble_key", made => WireCutscene(made, "sealed_lab", new string[0], new string[0], new[] { "turret_basic" }) },
		{ "06_finale", made => WireCutscene(made, "rust_hull", new string[0], new[] { "raider_boss" }, new string[0]) },
		{ "Arena", WireArena },
		{ "Arena_Tutorial", made => { WireArena(made); WireTutorial(made); } },
	};

	/// <summary>Sets the folders, opens the "Start" scene and creates its objects; the kiosk (convention) build's also holds
	/// ConventionManager, whose idle timer sends a player left alone to the Convention scene.</summary>
	public static void Boot(string persistentDataPath, bool kiosk = false)
	{
		Resources.Root = Path.Combine(AppContext.BaseDirectory, "Resources");
		Directory.CreateDirectory(persistentDataPath);
		Application.SetPersistentDataPath(persistentDataPath);
		SceneManager.SceneContents = scene => Populate(scene.name);
		// the story's scenes lie in the Cutscenes folder (GameManager.IsCutscene reads the path)
		foreach (string cutscene in new[] { "Intro", "Prolog", "Prolog2", "00_scrambler", "04_assemble_key", "06_finale" })
			SceneManager.Paths[cutscene] = "Assets/Scenes/Cutscenes/" + cutscene + ".unity";
		SceneManager.SetActiveSceneByName("Start");
		Populate("Start", kiosk ? "ConventionManager" : null);
	}

	/// <summary>Adds the objects the named scene holds (and the extra class, when one is given); a scene not in the table holds
	/// what its kind holds. As a scene file does, all objects are made and wired first and woken (Awake, OnEnable) after, in the
	/// table's order.</summary>
	public static void Populate(string scene, string extra = null)
	{
		string key = Scenes.ContainsKey(scene) ? scene : scene.Contains("Arena") ? "Arena" : null;
		if (key == null)
		{
			Debug.LogWarning("Player: scene " + scene + " holds nothing known here");
			return;
		}
		var made = new Dictionary<string, GameObject>();
		GameObject camera = Inactive("Main Camera", made);
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		Inactive("EventSystem", made).AddComponent<UnityEngine.EventSystems.EventSystem>();
		var classes = new List<GameObject>();
		foreach (string entry in extra == null ? Scenes[key] : Scenes[key].Append(extra))
		{
			string[] names = entry.Split('+');
			GameObject go = Inactive(names[0], made);
			classes.Add(go);
			foreach (string name in names)
			{
				Type type = Find(name);
				if (type == null)
				{
					Debug.LogWarning("Player: " + name + " is not in the build");
					continue;
				}
				go.AddComponent(type);
				// its phases are the states of its Animator, which runs the scene's controller asset (here data)
				if (type == typeof(BattleManager))
					go.AddComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animators/BattleManager");
				if (typeof(MissionManager).IsAssignableFrom(type))
					go.tag = "Mission Manager";
			}
		}
		if (Wiring.TryGetValue(key, out var wire))
			wire(made);
		// the scene's layout first (the managers look for it when they wake), then the managers in the table's order
		foreach (GameObject go in made.Values)
			if (!classes.Contains(go) && go.name != "Prefabs")
				go.SetActive(true);
		foreach (GameObject go in classes)
			go.SetActive(true);
	}

	static GameObject Inactive(string name, Dictionary<string, GameObject> made)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		made[name] = go;
		return go;
	}

	/// <summary>Sets a serialized field, as the scene file would.</summary>
	static void Set(Component target, string field, object value)
	{
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			var info = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
			if (info != null)
			{
				info.SetValue(target, value);
				return;
			}
		}
		throw new MissingFieldException(target.GetType().Name, field);
	}

	/// <summary>A map of this size in tiles (its tiles are art, not written), lying from the origin to the right and down,
	/// with player spawn points, and an A* grid over it.</summary>
	static Tiled2Unity.TiledMap Map(Dictionary<string, GameObject> made, int wide, int high, params (string tag, Vector2 at)[] spawns)
	{
		GameObject go = Inactive("Map", made);
		var map = go.AddComponent<Tiled2Unity.TiledMap>();
		map.NumTilesWide = wide;
		map.NumTilesHigh = high;
		map.TileWidth = 1;
		map.TileHeight = 1;
		foreach (var (tag, at) in spawns)
		{
			var point = new GameObject(tag) { tag = tag };
			point.transform.SetParent(go.transform);
			point.transform.position = at;
			point.AddComponent<ArenaSpawnPoint>();
		}
		if (made.TryGetValue("AstarPath", out GameObject astarObject))
		{
			var grid = (Pathfinding.GridGraph)astarObject.GetComponent<AstarPath>().data.AddGraph(typeof(Pathfinding.GridGraph));
			grid.SetDimensions(wide, high, 1f);
			grid.center = new Vector3(wide / 2f, -high / 2f, 0f);
			grid.collision.diameter = 0.5f;
			grid.collision.mask = LayerMask.GetMask("WallCollision", "CeilingCollision", "Water", "DoorCollision", "DoorBlockCollision");
		}
		return map;
	}

	/// <summary>A character prefab: the game's character classes on an object kept under an inactive holder, as a prefab
	/// asset is never woken itself; its clones are. Its body layers are art and are not written.</summary>
	static GameObject CharacterPrefab(Dictionary<string, GameObject> made, string name, string tag, params Type[] input)
	{
		if (!made.TryGetValue("Prefabs", out GameObject holder))
			holder = Inactive("Prefabs", made);
		var go = new GameObject(name) { tag = tag };
		go.transform.SetParent(holder.transform);
		go.AddComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animators/CharacterBattle");
		go.AddComponent<BoxCollider2D>();
		// its drawn parts: CharacterLayers makes a layer of this prefab for each (the body part at least); the layers' animators run
		// the body's controller, whose states AnimationController follows (a death among them tells of it); the frames are art
		var body = new GameObject(name + " Layer");
		body.transform.SetParent(holder.transform);
		body.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
		body.AddComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animators/CharacterBody");
		body.AddComponent<ChangeAnimation>();
		Set(go.AddComponent<CharacterLayers>(), "animatorPrefab", body);
		go.AddComponent<AnimationController>();
		go.AddComponent<CharacterBattle>();
		go.AddComponent<CharacterMove>();
		// it takes damage and fires (its shot's projectile is art)
		go.AddComponent<CharacterApply>();
		go.AddComponent<WeaponController>();
		foreach (Type t in input)
			go.AddComponent(t);
		return go;
	}

	/// <summary>The prefabs the assets name: what a dead enemy drops (SpawnManager.SpawnLoot), the container the loot drop
	/// assets name (its look is art); and the subs', whose look is art too, so a blank placeholder stands at the map's
	/// set-piece point for the objective's sub.</summary>
	static void AssetPrefabs(Dictionary<string, GameObject> made)
	{
		var drop = new GameObject("Loot Drop");
		drop.transform.SetParent(made["Prefabs"].transform);
		drop.AddComponent<LootDrop>();
		foreach (LootDropAsset asset in AssetFinder.AlLootDrops)
			asset.Prefab = drop;
		var sub = new GameObject("Sub");
		sub.transform.SetParent(made["Prefabs"].transform);
		foreach (SubAsset asset in AssetFinder.AllSubs)
			asset.Prefab = sub;
	}

	// The title: the mission manager's map (its size only), the spots the crew stands on, the runner that wanders
	// between them, and the crew's prefab. Its theme (ThemeAsset: art) is not written, so the room stays unthemed.
	static void WireTitle(Dictionary<string, GameObject> made)
	{
		const string player = "PlayerSpawnPoint";
		var map = Map(made, 24, 14, (player, new Vector2(4.5f, -4.5f)), (player, new Vector2(10.5f, -9.5f)), (player, new Vector2(16.5f, -4.5f)), (player, new Vector2(20.5f, -10.5f)));
		GameObject runner = Inactive("Runner", made);
		runner.transform.position = new Vector3(2.5f, -2.5f, 0f);
		var title = made["TitleManager"].GetComponent<TitleManager>();
		Set(title, "map", map);
		Set(title, "runner", runner.transform);
		Set(title, "playerPrefab", CharacterPrefab(made, "Player", "Player", typeof(PlayerInput)));
		made["Main Camera"].AddComponent<CameraFollow>();
		Debug.Log("Player: Title holds a 24x14 map without tiles, 4 player spawn points, the runner and the crew's prefab; no theme (art), so the room stays unthemed");
	}

	// The intro: the sub sinks from the start camera point to the stop point while the lines show one by one in the
	// line display; the bounds collider gives the map's size. The sub's body, the tiles and the backdrop are art.
	static void WireIntro(Dictionary<string, GameObject> made)
	{
		var map = Map(made, 24, 14, ("PlayerSpawnPoint", new Vector2(12.5f, -7.5f)), ("Enemy Spawn Point", new Vector2(20.5f, -10.5f)));
		var intro = made["IntroManager"].GetComponent<IntroManager>();
		var bounds = map.gameObject.AddComponent<BoxCollider2D>();
		bounds.size = new Vector2(24f, 14f);
		bounds.offset = new Vector2(12f, -7f);
		Set(intro, "boundsCollider", bounds);
		Set(intro, "parent", Inactive("Level", made).transform);
		Set(intro, "missionAsset", Resources.Load<MissionAsset>("Missions/MissionAssets/cutscene_intro"));
		GameObject start = Inactive("Start Camera", made), stop = Inactive("Stop Camera", made), sub = Inactive("Sub", made);
		start.transform.position = new Vector3(12f, 4f, 0f);
		stop.transform.position = new Vector3(12f, -7f, 0f);
		Set(intro, "startCam", start.transform);
		Set(intro, "stopCam", stop.transform);
		Set(intro, "sub", sub.transform);
		Set(intro, "lineDisplay", Inactive("Line", made).AddComponent<TMPro.TextMeshProUGUI>());
		var arena = made["ArenaManager"].GetComponent<ArenaManager>();
		Set(arena, "playerPrefab", CharacterPrefab(made, "Player", "Player"));
		Set(arena, "enemyPrefab", CharacterPrefab(made, "Enemy", "Enemy"));
		made["Main Camera"].AddComponent<CameraFollow>();
	}

	// A cutscene scene: its map with a spawn point for each team (the crew comes from the save), the assets of the
	// characters it shows (Characters/Companions or Characters/Assets) and their prefabs, its theme; for the prologue also
	// the door and the points the characters move to. The lights, the tiles and the props are art.
	static void WireCutscene(Dictionary<string, GameObject> made, string theme, string[] npc, string[] bosses, string[] enemies)
	{
		var map = Map(made, 24, 14, ("PlayerSpawnPoint", new Vector2(4.5f, -7.5f)), ("PlayerSpawnPoint", new Vector2(4.5f, -9.5f)));
		var manager = made.Values.Select(go => go.GetComponent<CutsceneMissionManager>()).First(m => m != null);
		GameObject[] points(string name, Vector2 at, int count) => Enumerable.Range(0, count).Select(i =>
		{
			var point = new GameObject(name);
			point.transform.SetParent(map.transform);
			point.transform.position = at + new Vector2(0f, -2f * i);
			return point;
		}).ToArray();
		CharacterAsset[] assets(string[] ids) => ids.Select(id => Resources.Load<CharacterAsset>("Characters/Companions/" + id) ?? Resources.Load<CharacterAsset>("Characters/Assets/" + id)).ToArray();
		Set(manager, "playerSpawnPoints", map.GetComponentsInChildren<ArenaSpawnPoint>(true).Select(p => p.gameObject).ToArray());
		Set(manager, "npcSpawnPoints", points("NPC Spawn", new Vector2(12.5f, -5.5f), npc.Length));
		Set(manager, "bossSpawnPoints", points("Boss Spawn", new Vector2(19.5f, -5.5f), bosses.Length));
		Set(manager, "enemySpawnPoints", points("Enemy Spawn", new Vector2(17.5f, -9.5f), enemies.Length));
		Set(manager, "npcAssets", assets(npc));
		Set(manager, "bossAssets", assets(bosses));
		Set(manager, "enemyAssets", assets(enemies));
		Set(manager, "npcPrefab", CharacterPrefab(made, "NPC", "Companion"));
		Set(manager, "bossPrefab", CharacterPrefab(made, "Boss", "Enemy"));
		Set(manager, "enemyPrefab", CharacterPrefab(made, "Enemy", "Enemy"));
		Set(manager, manager is PrologManager ? "theme" : "themeAsset", Resources.Load<ThemeAsset>("Themes/Assets/" + theme));
		Set(made["ArenaManager"].GetComponent<ArenaManager>(), "playerPrefab", CharacterPrefab(made, "Player", "Player"));
		AssetPrefabs(made);
		if (manager is PrologManager)
		{
			var door = Inactive("Door", made);
			door.transform.position = new Vector3(10f, -7f, 0f);
			Set(manager, "door", door.AddComponent<Animator>());
			foreach (var (field, at) in new[] { ("leaderMovePoint", new Vector2(9.5f, -7.5f)), ("gruntOneMovePoint", new Vector2(8.5f, -8.5f)), ("gruntTwoMovePoint", new Vector2(8.5f, -6.5f)),
				("androidMovePoint", new Vector2(11.5f, -7.5f)), ("mechMovePoint", new Vector2(14.5f, -7.5f)), ("retreatMovePoint", new Vector2(2.5f, -7.5f)) })
				Set(manager, field, points(field, at, 1)[0]);
		}
		made["Main Camera"].AddComponent<CameraFollow>();
	}

	// An arena: the mission manager's map with the spawn points its code looks for by tag (crew, enemies, the sub's set
	// piece, loot), the character prefabs ArenaManager spawns, and the camera's follower. The goal and exit prefabs,
	// the tiles and the room's theme are not written.
	static void WireArena(Dictionary<string, GameObject> made)
	{
		const string player = "PlayerSpawnPoint", enemy = "Enemy Spawn Point";
		var map = Map(made, 20, 14,
			(player, new Vector2(2.5f, -10.5f)), (player, new Vector2(3.5f, -11.5f)), (player, new Vector2(4.5f, -10.5f)), (player, new Vector2(3.5f, -12.5f)),
			(enemy, new Vector2(15.5f, -3.5f)), (enemy, new Vector2(16.5f, -6.5f)), (enemy, new Vector2(12.5f, -2.5f)),
			("Setpiece Spawn", new Vector2(1.5f, -12.5f)), ("Loot Spawn Point", new Vector2(17.5f, -2.5f)), ("Boss Spawn Point", new Vector2(17.5f, -4.5f)));
		var manager = made.Values.Select(go => go.GetComponent<MissionManagerStatic>()).First(m => m != null);
		Set(manager, "map", map);
		var arena = made["ArenaManager"].GetComponent<ArenaManager>();
		Set(arena, "playerPrefab", CharacterPrefab(made, "Player", "Player", typeof(PlayerInput), typeof(FollowCommander)));
		Set(arena, "enemyPrefab", CharacterPrefab(made, "Enemy", "Enemy", typeof(EnemyCommander)));
		Set(arena, "turretPrefab", CharacterPrefab(made, "Turret", "Turret", typeof(EnemyCommander)));
		AssetPrefabs(made);
		made["Main Camera"].AddComponent<CameraFollow>();
		Debug.Log("Player: " + SceneManager.GetActiveScene().name + " holds a 20x14 map without tiles, its spawn points, the character prefabs, the loot drop and the sub; no goal or exit prefab, no theme (art)");
	}

	// The tutorial arena: its enemies come in pods, one a group of enemy spawn points (the first two, then the rest).
	// Its doors, their locks and the markers that point the way are level art and are not written.
	static void WireTutorial(Dictionary<string, GameObject> made)
	{
		var manager = made["TutorialMissionMgr"].GetComponent<TutorialMissionMgr>();
		var field = typeof(TutorialMissionMgr).GetField("podSpawnPoints", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		Type podType = field.FieldType.GetGenericArguments()[0];
		var pods = (System.Collections.IList)Activator.CreateInstance(field.FieldType);
		var enemySpawns = made["Map"].GetComponentsInChildren<ArenaSpawnPoint>(true).Where(p => p.CompareTag("Enemy Spawn Point")).ToList();
		foreach (var group in new[] { enemySpawns.Take(2), enemySpawns.Skip(2) })
		{
			object pod = Activator.CreateInstance(podType, true);
			podType.GetField("SpawnPoints").SetValue(pod, group.ToList());
			pods.Add(pod);
		}
		Set(manager, "podSpawnPoints", pods);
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
		bool kiosk = args.Contains("--kiosk");
		args = args.Where(a => a != "--kiosk").ToArray();
		string data = args.Length > 0 ? args[0] : Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".subgame");
		Boot(data, kiosk);
		Run(Console.In);
		Console.WriteLine("Player: stopped at frame " + Time.frameCount + " in scene " + SceneManager.GetActiveScene().name);
		return 0;
	}
}
