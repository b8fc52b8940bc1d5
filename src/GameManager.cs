/*
 * Drives scene loading, game start, pause-deferred actions and per-frame crash metadata from one
 * object that persists across scene loads. Awake keeps the first instance and destroys later
 * copies, and Start begins a connection check and the startup scene load. Scene changes requested
 * here go through loadScene, which records the previous and current names, raises loading and
 * music events, loads the scene asynchronously, updates the saved cutscene, preloads assets by
 * scene kind and then raises SceneWasLoadedEvent. Scene-kind checks are static properties that
 * test the current scene name. Actions registered while paused are queued and run from Update once
 * IsPaused turns false.
 */
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using I2.Loc;
using UnityEngine.CrashReportHandler;
using GameEvents;

public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first GameManager's Awake; IsInitialScene and RegisterUnPauseEvent dereference it
	/// without a null check, so they need Awake to have run.
	/// </summary>
	public static GameManager instance;
	/// <summary>
	/// Reset to false in Awake and later set by the callback that Start passes to the connection
	/// check.
	/// </summary>
	public static bool IsConnected;

	public bool IntroComplete = false;
	public bool StartComplete = false;
	public static bool DebugMode = false;
	public static bool HideGlyphs = false;
	public static bool CanAcceptInput
	{
		get
		{
			// False while any cutscene runs or while IsPaused is true.
			return !CutsceneManager.IsRunning && !IsPaused;
		}
	}

	/// <summary>
	/// Actions deferred while paused, created in Awake and drained in first-in, first-out order by
	/// runPauseQueue.
	/// </summary>
	private Queue<Action> pauseQueue;

	public static bool IsPaused
	{
		get
		{
			// In arena scenes a running cutscene also counts as paused; elsewhere only a cinematic
			// or the open main menu pauses.
			if (IsArenaScene && CutsceneManager.IsRunning)
				return true;

			return CinematicManager.IsRunning || MainMenu.IsOpen;
		}
	}

	public static void RegisterUnPauseEvent(Action action)
	{
		// When not paused the action runs at once; otherwise it waits for the first Update after
		// the pause ends.
		if (IsPaused)
		{
			instance.pauseQueue.Enqueue(action);
		}
		else
		{
			action.Invoke();
		}
	}

	public static bool IsTutorial
	{
		get { return GameState.CurrentMission != null && GameState.CurrentMission.IsTutorial; }
	}

	public ISceneData SceneData
	{
		get
		{
			if (!IsArenaScene)
			{
				// Outside arenas the scene data is matched by name; if several share a name the
				// first is used, and none logs a warning and returns null.
				var sceneData = AssetFinder.AllGameScenes.Where(s => s.SceneName == currentSceneName).FirstOrDefault();

				if (sceneData != null)
				{
					return sceneData;
				}
				else
				{
					Debug.LogWarning("no scene data found for " + currentSceneName);
				}
			}
			else if (GameState.CurrentMission != null)
			{
				// In arenas the current mission serves as the scene data, or null when no mission
				// is set.
				return GameState.CurrentMission;
			}

			return null;
		}
	}

	private Bounds levelBounds;
	/// <summary>
	/// Reset to false by every loadScene call.
	/// </summary>
	private bool levelBoundsSet = false;

	/// <summary>
	/// Stays empty until the second loadScene call; IsInitialScene depends on this.
	/// </summary>
	private string previousSceneName = "";
	private string currentSceneName = "";
	private string currentScenePath = "";
	public static string CurrentSceneName
	{
		get
		{
			// Falls back to Unity's active scene before the instance exists or before the first
			// loadScene. Because loadScene sets the name before loading, this already reports the
			// destination while the load is in progress.
			if (instance == null || string.IsNullOrEmpty(instance.currentSceneName))
			{
				return SceneManager.GetActiveScene().name;
			}
			else
			{
				return instance.currentSceneName;
			}
		}
	}

	public static bool IsInitialScene
	{
		get
		{
			// True only during the first loadScene call: the first call copies the empty current
			// name into previousSceneName, and the next call copies, for example, "Title" into it.
			return string.IsNullOrEmpty(instance.previousSceneName);
		}
	}

	public static bool IsTitleScene
	{
		get
		{
			return CurrentSceneName.Equals("Title");
		}
	}

	public static bool IsBaseScene
	{
		get
		{
			return CurrentSceneName == "Base";
		}
	}

	public static bool IsCutscene
	{
		get
		{
			if (instance == null)
			{
				// Tests the scene path rather than the name, so a scene counts as a cutscene when
				// its asset path contains "Cutscene". The stored path is only updated after a load
				// finishes.
				return SceneManager.GetActiveScene().path.Contains("Cutscene");
			}
			else
			{
				return instance.currentScenePath.Contains("Cutscene");
			}
		}
	}

	public static bool IsDemoScene
	{
		get
		{
			return CurrentSceneName.Contains("Demo");
		}
	}

	public static bool IsTestScene
	{
		get { return CurrentSceneName.Contains("Test"); }
	}

	public static bool IsTutorialScene
	{
		// "Arena_Tutorial" is also an arena scene, because IsArenaScene only needs "Arena" in a
		// name other than "Base".
		get { return CurrentSceneName == "Arena_Tutorial"; }
	}

	public static bool IsArenaScene
	{
		get { return CurrentSceneName != "Base" && CurrentSceneName.Contains("Arena"); }
	}

	public static bool IsConventionScene
	{
		get { return CurrentSceneName.Contains("Convention"); }
	}

	/// <summary>
	/// Last cursor type applied through onUpdateCursor; Update compares against it so the Default
	/// cursor event is not raised every frame.
	/// </summary>
	private CustomCursorAsset.CursorType currentCursorType;

	[SerializeField] private GameObject loadingScreenPrefab;

	private bool sceneHasLoaded = false;

	public enum GameType
	{
		New,
		Continue,
		Balance
	}

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else if (instance != this)
		{
			// A later copy destroys itself and returns early, so the shared setup below runs only
			// in the kept instance.
			Destroy(gameObject);
			return;
		}

		IsConnected = false;

		const int tcapacity = 2000;
		const int mcapacity = 30;
		// Starts DOTween with recycling and safe mode on, logging only errors, with room for 2000
		// tweeners and 30 sequences.
		DOTween.Init(true, true, LogBehaviour.ErrorsOnly).SetCapacity(tcapacity, mcapacity);

		pauseQueue = new Queue<Action>();

		// The loading screen is spawned only when none is ready yet.
		if (!LoadingModal.Ready)
		{
			Instantiate(loadingScreenPrefab);
		}

		Events.instance.Raise(new UpdateCursorEvent() { Type = CustomCursorAsset.CursorType.Default });
	}

	private void Start()
	{
		// Settings are initialized before loadCurrentScene, which reads the language through
		// initializeLanguage. The two coroutines run side by side, so the connection state may
		// arrive after a scene has loaded.
		Settings.Initialize();

		StartCoroutine(WebAPI.Request.CheckConnection(setConnectionState));
		StartCoroutine(loadCurrentScene());
	}

	private void OnEnable()
	{
		// Each subscription here has a matching removal in OnDisable.
		Events.instance.AddListener<StartGameEvent>(onStartGame);
		Events.instance.AddListener<CancelNewGameEvent>(onCancelNewGame);
		Events.instance.AddListener<SceneTransitionEvent>(onSceneTranstion);
		Events.instance.AddListener<LoadSceneEvent>(onLoadScene);
		Events.instance.AddListener<SceneWasLoadedEvent>(onSceneWasLoaded);
		Events.instance.AddListener<QuitEvent>(onQuit);
		Events.instance.AddListener<ExitEvent>(onExit);
		Events.instance.AddListener<UpdateCursorEvent>(onUpdateCursor);
		Events.instance.AddListener<StartBalanceMissionEvent>(onStartBalanceMission);
		Events.instance.AddListener<StartConventionMissionEvent>(onStartConventionMission);
		Events.instance.AddListener<PauseActionEvent>(onCinematicAction);
	}

	private void OnDisable()
	{
		Events.instance.RemoveListener<StartGameEvent>(onStartGame);
		Events.instance.RemoveListener<CancelNewGameEvent>(onCancelNewGame);
		Events.instance.RemoveListener<SceneTransitionEvent>(onSceneTranstion);
		Events.instance.RemoveListener<LoadSceneEvent>(onLoadScene);
		Events.instance.RemoveListener<SceneWasLoadedEvent>(onSceneWasLoaded);
		Events.instance.RemoveListener<QuitEvent>(onQuit);
		Events.instance.RemoveListener<ExitEvent>(onExit);
		Events.instance.RemoveListener<UpdateCursorEvent>(onUpdateCursor);
		Events.instance.RemoveListener<StartBalanceMissionEvent>(onStartBalanceMission);
		Events.instance.RemoveListener<StartConventionMissionEvent>(onStartConventionMission);
		Events.instance.RemoveListener<PauseActionEvent>(onCinematicAction);
	}

	private void Update()
	{
		setCrashMetadata();

		// While the pointer is over UI and the cursor isn't Default, Default is requested;
		// onUpdateCursor then records it, so this fires once and not every frame.
		if (InputUtility.PointIsOverUI(Input.mousePosition) && currentCursorType != CustomCursorAsset.CursorType.Default)
		{
			Events.instance.Raise(new UpdateCursorEvent() { Type = CustomCursorAsset.CursorType.Default });
		}

		if (InputConsolidated.IsButtonDown("Toggle Debug", InputConsolidated.InputLayer.Game) || InputConsolidated.IsButtonDown("Toggle Debug", InputConsolidated.InputLayer.Modal))
		{
			DebugMode = !DebugMode;
		}

		if (DebugMode)
		{
			// The glyph toggle only works in debug mode, but HideGlyphs keeps its value after
			// debug mode is switched off.
			if (InputConsolidated.IsButtonDown("Debug Hide Glyphs", InputConsolidated.InputLayer.Game) || InputConsolidated.IsButtonDown("Debug Hide Glyphs", InputConsolidated.InputLayer.Modal))
			{
				HideGlyphs = !HideGlyphs;
			}
		}

		// Deferred actions run on the first frame that IsPaused is false.
		if (!IsPaused && pauseQueue.Count > 0)
		{
			runPauseQueue();
		}
	}

	/// <summary>
	/// Runs every frame so that a crash report carries the latest scene, memory, language,
	/// objective and mission values.
	/// </summary>
	private void setCrashMetadata()
	{
		CrashReportHandler.SetUserMetadata("Scene Current", currentSceneName);
		CrashReportHandler.SetUserMetadata("Scene Last", previousSceneName);

		System.Diagnostics.Process proc = System.Diagnostics.Process.GetCurrentProcess();
		// Process properties are cached after first read, so Refresh is needed to get the current
		// working set.
		proc.Refresh();
		long mem = proc.WorkingSet64;
		CrashReportHandler.SetUserMetadata("Memory In Use", mem.ToString());
		CrashReportHandler.SetUserMetadata("Current Language", I2.Loc.LocalizationManager.CurrentLanguage);

		if (GameState.CurrentObjective != null)
		{
			CrashReportHandler.SetUserMetadata("Objective", GameState.CurrentObjective.ID);
			CrashReportHandler.SetUserMetadata("Objective Status", GameState.CurrentObjective.ObjectiveStatus.ToString());
			CrashReportHandler.SetUserMetadata("Objective Zone", GameState.CurrentObjective.Zone.ID);
		}

		// Mission keys are only written in arena scenes that have a current mission.
		if (IsArenaScene && GameState.CurrentMission != null)
		{
			CrashReportHandler.SetUserMetadata("Mission Type", GameState.CurrentMission.MissionType.ToString());
			// Concatenating with an empty string turns a null scene name into an empty string.
			CrashReportHandler.SetUserMetadata("Mission Scene", GameState.CurrentMission.SceneName + "");
			CrashReportHandler.SetUserMetadata("Mission Faction", GameState.CurrentMission.Faction.ToString());

			if (GameState.CurrentMission.Facility != null)
			{
				CrashReportHandler.SetUserMetadata("Mission Facility", GameState.CurrentMission.Facility.ID);
			}

			CrashReportHandler.SetUserMetadata("Mission RoomSet", GameState.CurrentMission.RoomSetAsset.ID);

			if (GameState.CurrentMission.EncounterOutcome != null)
			{
				CrashReportHandler.SetUserMetadata("Mission Outcome", GameState.CurrentMission.EncounterOutcome.Outcome.ToString());
				CrashReportHandler.SetUserMetadata("Mission Alert", GameState.CurrentMission.EncounterOutcome.Alert.ToString());
			}

			if (GameState.CurrentMission.Scenario != null)
			{
				CrashReportHandler.SetUserMetadata("Mission Seed", GameState.CurrentMission.Scenario.LevelSeed.ToString());
			}
		}

		CrashReportHandler.SetUserMetadata("Store", Utils.GetStoreType());
	}

	private void runPauseQueue()
	{
		// The loop runs until the queue is empty, so actions queued by an invoked action also run
		// in this call; null entries are skipped.
		while (pauseQueue.Count > 0)
		{
			pauseQueue.Dequeue()?.Invoke();
		}
	}

	private IEnumerator watchConventionActivity()
	{
		// Outside Title, idle time grows each frame without mouse movement and resets when the
		// mouse moves. After 300 idle seconds the counter resets and a load of Title is requested.
		float arena_timeout = 300f; //  5 minutes
		float currentTimeout = 0f;

		while (true)
		{
			if (CurrentSceneName != "Title")
			{
				if (InputConsolidated.HasMouseMoved())
				{
					currentTimeout = 0;
				}
				else
				{
					currentTimeout += Time.deltaTime;
				}

				if (currentTimeout >= arena_timeout)
				{
					currentTimeout = 0;
					Events.instance.Raise(new LoadSceneEvent() { Name = "Title" });
				}
			}

			yield return null;
		}
	}

	private void setConnectionState(bool connected)
	{
		IsConnected = connected;
	}

	private void onCinematicAction(PauseActionEvent e)
	{
		// Actions carried by this event are deferred until nothing is paused.
		RegisterUnPauseEvent(e.Action);
	}

	private void onUpdateCursor(GameEvents.UpdateCursorEvent e)
	{
		// The icon is applied only when the asset has one, but the type is recorded either way.
		if (e.Asset.Icon != null)
		{
			Cursor.SetCursor(e.Asset.Icon, e.Asset.HotSpot, CursorMode.Auto);
		}
		currentCursorType = e.Type;
	}

	// Balance
	private void onStartBalanceMission(StartBalanceMissionEvent e)
	{
		StartCoroutine(StartBalanceMission(e.Objective, e.Mission, e.Team, e.SceneName));
	}

	private void onStartConventionMission(StartConventionMissionEvent e)
	{
		// Convention missions start through the same coroutine as balance missions.
		StartCoroutine(StartBalanceMission(e.Objective, e.Mission, e.Team, e.SceneName));
	}

	private void onStartGame(StartGameEvent e)
	{
		// Started by name so that onCancelNewGame can stop it by name. Stopping it does not stop a
		// loadScene or loadIntro coroutine it has already started.
		StartCoroutine("startGame", e);
	}

	private void onCancelNewGame(CancelNewGameEvent e)
	{
		StopCoroutine("startGame");
	}

	private void onQuit(QuitEvent e)
	{
		Events.instance.Raise(new ShowLoadingEvent());
		// Cleared so that a later intro waits for its own completion.
		IntroComplete = false;
		StartCoroutine(loadScene("Title"));
	}

	private void onExit(ExitEvent e)
	{
		Application.Quit();
	}

	private void onSceneTranstion(SceneTransitionEvent e)
	{
		// The save, carrying the save point, is raised before the load request for the
		// destination.
		Events.instance.Raise(new SaveStateEvent() { SavePointId = e.SavePointId });
		Events.instance.Raise(new LoadSceneEvent() { Name = e.Destination.Name });
	}

	private void onLoadScene(LoadSceneEvent e)
	{
		StartCoroutine(loadScene(e.Name));
	}

	private void onSceneWasLoaded(SceneWasLoadedEvent e)
	{
		sceneHasLoaded = true;
	}

	/// <summary>
	/// Waits one frame, then, if no game mode is set, asks for one and polls each frame until it is
	/// chosen. New games either play the intro or grant the arena_tutorial rewards, save and load
	/// Base. Continued games resume a saved cutscene, launch the tutorial or load Base.
	/// ClearLastSlotEvent is raised at the end.
	/// </summary>
	private IEnumerator startGame(StartGameEvent e)
	{
		yield return null;

		Debug.LogFormat("startGame type {0} tutorial {1} in slot {2}", e.Type, e.Tutorial, e.SaveSlot);

		if (GameState.GameMode == GameState.Mode.Unset)
		{
			Events.instance.Raise(new ChooseGameModeEvent());

			while (GameState.GameMode == GameState.Mode.Unset)
			{
				yield return null;
			}
		}

		Events.instance.Raise(new ShowLoadingEvent());

		yield return null;
		yield return null;

		// Load Intro if starting new game
		if (e.Type == 0)
		{
			GameState.instance.DoTutorial = e.Tutorial;

			Debug.LogFormat("new game tutorial {0} save {1}", e.Tutorial, GameState.instance.SaveData != null);

			if (e.Tutorial)
			{
				// Not yielded, so startGame goes on and raises ClearLastSlotEvent while the intro
				// is still loading.
				StartCoroutine(loadIntro());
			}
			else
			{
				// When the tutorial is skipped, the rewards of the mission with ID arena_tutorial
				// are added to the save; if that mission is not found, none are added.
				MissionAsset reward_mission = AssetFinder.AllMissions.FirstOrDefault(m => m.ID == "arena_tutorial");

				if (reward_mission != null)
				{
					foreach (EquipmentAsset r in reward_mission.Rewards)
					{
						GameState.instance.SaveData.AddNewRewardToObjective(Utils.CreateEquipmentInstance(r));
					}
				}

				yield return null;

				Events.instance.Raise(new SaveStateEvent());
				// Waits 0.2 seconds between the save request and the Base load.
				yield return new WaitForSeconds(0.2f);
				yield return StartCoroutine(loadScene("Base"));
			}
		}
		else
		{
			// load continue
			Debug.LogFormat("load game scene cutscene {0}, tutorial {1}, obj {2}", GameState.instance.SaveData.CurrentCutscene, GameState.instance.DoTutorial, GameState.CurrentObjective != null);

			if (!string.IsNullOrEmpty(GameState.instance.SaveData.CurrentCutscene))
			{
				// The intro resumes through loadIntro, so Prolog still follows it.
				if (GameState.instance.SaveData.CurrentCutscene == "Intro")
				{
					StartCoroutine(loadIntro());
				}
				else
				{
					yield return StartCoroutine(loadScene(GameState.instance.SaveData.CurrentCutscene));
				}
			}
			else
			{
				// load base
				if (GameState.instance.DoTutorial && GameState.CurrentObjective != null)
				{
					// The tutorial resumes after a preload without loading a scene here;
					// LaunchTutorial takes it from there.
					Events.instance.Raise(new ShowLoadingEvent());

					yield return StartCoroutine(preloadAssets());

					GameState.instance.LaunchTutorial(GameState.CurrentObjective);
				}
				else
				{
					yield return StartCoroutine(loadScene("Base"));
				}
			}
		}

		Events.instance.Raise(new ClearLastSlotEvent());
	}

	private IEnumerator loadIntro()
	{
		// Loads Intro, polls each frame until IntroComplete is set, waits for the end of that
		// frame and then loads Prolog.
		yield return StartCoroutine(loadScene("Intro"));

		while (!IntroComplete)
		{
			yield return null;
		}

		yield return new WaitForEndOfFrame();

		yield return StartCoroutine(loadScene("Prolog"));
	}

	// load the current scene on startup.
	// this should only start at Start scene or Title scene
	private IEnumerator loadCurrentScene()
	{
		string scene = SceneManager.GetActiveScene().name;

		// From the Start scene, the scene list loads, the language is applied and the coroutine
		// waits for StartComplete before going to Title. Any other starting scene is reloaded
		// through loadScene so that it gets the same load steps.
		if (scene == "Start")
		{
			yield return StartCoroutine(AssetFinder.LoadScenes());
			initializeLanguage();

			while (!StartComplete)
			{
				yield return null;
			}

			Events.instance.Raise(new ShowLoadingEvent());

			scene = "Title";
		}

		yield return StartCoroutine(loadScene(scene));
	}

	private IEnumerator loadScene(string scene)
	{
		// The names are updated before anything else, so IsBaseScene, IsArenaScene and
		// IsInitialScene below describe the target scene.
		previousSceneName = currentSceneName;
		currentSceneName = scene;

		Events.instance.Raise(new ShowLoadingEvent());
		Events.instance.Raise(new UpdateMusicEvent() { SceneName = scene });

		// Loading Base on the very first load calls EditorLoadSaves; an arena on the first load
		// calls initializeGameInArena, which only logs.
		if (IsBaseScene && IsInitialScene)
		{
			GameState.instance.EditorLoadSaves();
		}
		else if (IsArenaScene && IsInitialScene)
		{
			initializeGameInArena();
		}

		yield return null;

		InputConsolidated.ResetPanels();

		levelBoundsSet = false;

		yield return null;

		// switch to the scene
		yield return SceneManager.LoadSceneAsync(scene);

		yield return null;

		// Read a frame after the load, so IsCutscene now sees the new scene's path.
		currentScenePath = SceneManager.GetActiveScene().path;

		Debug.LogFormat("loadScene {0} path {1}", scene, currentScenePath);

		if (GameState.instance != null && GameState.instance.SaveData != null)
		{
			if (IsCutscene)
			{
				// The cutscene name is saved at once, so continuing a game resumes it through
				// startGame; other scenes clear the name without saving.
				GameState.instance.SaveData.CurrentCutscene = currentSceneName;
				Events.instance.Raise(new SaveStateEvent());
			}
			else
			{
				GameState.instance.SaveData.CurrentCutscene = "";
			}
		}

		// SceneWasLoadedEvent is raised only after preloading finishes.
		yield return StartCoroutine(preloadAssets());

		Events.instance.Raise(new SceneWasLoadedEvent() { Name = scene });
	}

	/// <summary>
	/// Adds the team to the objective's inventory, stores the objective and mission as the balance
	/// pair, clears the display queue and sets the current zone from the objective before loading
	/// the scene. There is a 0.2-second wait before and after this setup.
	/// </summary>
	private IEnumerator StartBalanceMission(Objective objective, Mission mission, List<Character> team, string sceneName)
	{
		Events.instance.Raise(new ShowLoadingEvent());
		yield return new WaitForSeconds(0.2f); // wait a bit before loading missione

		objective.Inventory.AddTeam(team);

		GameState.BalanceObjective = objective;
		GameState.BalanceMission = mission;
		GameState.DisplayQueue.Clear();

		GameState.CurrentZone = objective.Zone;

		yield return new WaitForSeconds(0.2f);
		yield return StartCoroutine(loadScene(sceneName));
	}

	private IEnumerator preloadAssets()
	{
		// Title loads title assets, Base loads base and serialized assets, and every other scene
		// loads serialized and then all assets. Slots and pools follow when their owners exist.
		if (IsTitleScene)
		{
			yield return StartCoroutine(AssetFinder.LoadTitleAssets());
		}
		else if (IsBaseScene)
		{
			yield return StartCoroutine(AssetFinder.LoadBaseAssets());
			yield return StartCoroutine(AssetFinder.LoadSerializedAssets());
		}
		else
		{
			yield return StartCoroutine(AssetFinder.LoadSerializedAssets());
			yield return StartCoroutine(AssetFinder.LoadAllAssets());
		}

		yield return null;

		if (GameState.instance != null)
		{
			yield return StartCoroutine(GameState.instance.LoadSlotsAsync());
		}

		yield return null;

		if (PoolManager.instance != null)
		{
			yield return StartCoroutine(PoolManager.instance.SetupPools());
		}

		yield return null;

		// Forced collection after the asset loads, followed by four idle frames before returning.
		GC.Collect();

		yield return null;
		yield return null;
		yield return null;
		yield return null;
	}

	private void initializeLanguage()
	{
		string languageCode = Settings.Language;
		// The saved language is applied only when it is non-empty; otherwise the localization
		// keeps its current language.
		if (!string.IsNullOrEmpty(languageCode))
		{
			LocalizationManager.CurrentLanguage = languageCode;
		}
	}

	private void makeUnlockEverythingSave()
	{
		// Each zone is unlocked and made current in turn before objectives are added, so the last
		// zone stays current afterwards.
		foreach (var z in GameState.instance.SaveData.WorldMap.Zones)
		{
			z.Locked = false;
			GameState.instance.SaveData.WorldMap.CurrentZone = z;
			GameState.instance.SaveData.WorldMap.AddStoryObjective();
			GameState.instance.SaveData.WorldMap.AddObjectives();
		}

		foreach (var e in AssetFinder.AllEquipment)
		{
			// Adds one instance of every equipment asset with a tier above 0.
			if (e.Tier > 0)
			{
				GameState.instance.SaveData.Inventory.Equipment.Add(Utils.CreateEquipmentInstance(e));
			}
		}

		foreach (var m in GameState.instance.SaveData.Inventory.Mercs)
		{
			m.IsLocked = false;
		}

		// Rents every sub with a positive rent cost and unlock level.
		foreach (var s in AssetFinder.AllSubs.Where(s => s.CostRent > 0 && s.UnlockLevel > 0))
		{
			if (s != null)
			{
				var sub = new Sub { Asset = s, IsRented = true };
				sub.Reset();
				GameState.instance.SaveData.SubRentals.Add(sub);
			}
		}

		// The team is replaced by one character for each class that is unlocked or unlockable. The
		// credits are set to 10000 and a save is raised.
		GameState.instance.SaveData.Inventory.Team.Clear();
		foreach (var c in AssetFinder.AllCharacterClasses)
		{
			if (!c.Locked || c.Unlockable)
			{
				GameState.instance.SaveData.Inventory.Team.Add(CharacterUtils.GetPlayerCharacter(c.Class, 5));
			}
		}

		GameState.instance.SaveData.Inventory.Credits = 10000;

		Events.instance.Raise(new SaveStateEvent());
	}

	private void initializeGameInArena()
	{
		// Only logs the current and previous scene names.
		Debug.LogFormat("initializeGameInArena curent {0} previous {1}", currentSceneName, previousSceneName);
	}
}
