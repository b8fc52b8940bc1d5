using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using UnityEngine;

// The session: the save slots and the save in play, what the player is doing now (zone, objective, mission,
// team, follow mode) and the app's own settings. It handles the session's events: new game and continue,
// save, create and delete slots, game mode, launching objectives and missions, and coming back from a battle.
// One lives through the whole run (made with the managers of the first scene).
public class GameState : MonoBehaviour
{
	public const int SlotCount = 3;
	const string slotFilename = "DOE_SaveData005_{0}";
	const float returnToBaseDelay = 3f;

	public static GameState instance;

	// GameManager waits while the mode is unset: the player hasn't chosen one yet
	public static class Mode
	{
		public const GameMode Unset = GameMode.None;
	}

	private SerializedFile<SaveData> file;
	private bool playing;
	private SerializedFile<AppSettings> settingsFile;
	private List<SaveData> saveSlots;
	private int currentSlot = -1;
	private bool isTempSave;

	// kept while a new game waits for its mode, to come back to on cancel
	private bool newGamePending;
	private SaveData previousSaveData;
	private SerializedFile<SaveData> previousFile;
	private int previousSlot = -1;

	// the mission that ended in the arena, finished off once back in Base
	private Mission returningMission;

	// the encounter shown on the area map, waiting for the player's choice
	private ShowEncounterEvent shownEncounter;

	private Dictionary<PromoUI.PromoType, int> promosShown = new Dictionary<PromoUI.PromoType, int>();
	private Dictionary<PromoUI.PromoType, int> promosShownAtMission = new Dictionary<PromoUI.PromoType, int>();

	private List<Character> enemiesSpotted = new List<Character>();

	// without a save (demo, test and balance scenes) the session keeps these itself
	private static Objective sessionObjective;
	private static Zone sessionZone;
	private static Mission currentMission;
	private static Queue<IDisplay> sessionDisplayQueue = new Queue<IDisplay>();
	private static Character followLeader;
	private static Character followTrailer;
	private static bool sessionFollowEnabled;
	private static bool sessionFollowOffensive = true;
	private static readonly GameStats noStats = new GameStats();

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else if (instance != this)
		{
			Destroy(gameObject);
			return;
		}

		saveSlots = Enumerable.Repeat<SaveData>(null, SlotCount).ToList();
		// the server's address is among the app settings: known before GameManager checks the connection
		WebAPI.Request.Server = appSettings.Server;
	}

	// the play time counts while a game is under way
	private void Update()
	{
		if (playing && SaveData != null)
		{
			SaveData.PlayTime += Time.unscaledDeltaTime * 1000f;
		}
	}

	private void OnEnable()
	{
		Events.instance.AddListener<StartGameEvent>(onStartGame);
		Events.instance.AddListener<SetGameModeEvent>(onSetGameMode);
		Events.instance.AddListener<CancelNewGameEvent>(onCancelNewGame);
		Events.instance.AddListener<SaveStateEvent>(onSaveState);
		Events.instance.AddListener<CreateSaveEvent>(onCreateSave);
		Events.instance.AddListener<DeleteSaveEvent>(onDeleteSave);
		Events.instance.AddListener<LoadTempSaveEvent>(onLoadTempSave);
		Events.instance.AddListener<ClearLastSlotEvent>(onClearLastSlot);
		Events.instance.AddListener<QuitEvent>(onQuit);
		Events.instance.AddListener<LaunchObjectiveEvent>(onLaunchObjective);
		Events.instance.AddListener<LaunchMissionEvent>(onLaunchMission);
		Events.instance.AddListener<TacticalCompletedEvent>(onTacticalCompleted);
		Events.instance.AddListener<ObjectiveCompletedEvent>(onObjectiveCompleted);
		Events.instance.AddListener<SceneWasLoadedEvent>(onSceneWasLoaded);
		Events.instance.AddListener<MissionCompletedEvent>(onMissionCompleted);
		Events.instance.AddListener<ExecuteAfterMissionEvent>(onExecuteAfterMission);
		Events.instance.AddListener<CompleteNodeEvent>(onCompleteNode);
		Events.instance.AddListener<ExitMapAreaEvent>(onExitMapArea);
		Events.instance.AddListener<ResourceChangedEvent>(onResourceChanged);
		Events.instance.AddListener<UnlockNewItemEvent>(onUnlockNewItem);
		Events.instance.AddListener<AddDialogTagEvent>(onAddDialogTag);
		Events.instance.AddListener<TutorialCompletedEvent>(onTutorialCompleted);
		Events.instance.AddListener<ClearPromoModalEvent>(onClearPromoModal);
		Events.instance.AddListener<AddConventionScoreEvent>(onAddConventionScore);
		Events.instance.AddListener<CompleteTransactionEvent>(onCompleteTransaction);
		Events.instance.AddListener<BuyPurchaseableEvent>(onBuyPurchaseable);
		Events.instance.AddListener<RemoveCharacterEvent>(onRemoveCharacter);
		Events.instance.AddListener<AddNewRewardEvent>(onAddNewReward);
		Events.instance.AddListener<SetCurrentMissionNodeEvent>(onSetCurrentMissionNode);
		Events.instance.AddListener<StartEncounterEvent>(onStartEncounter);
		Events.instance.AddListener<ShowEncounterEvent>(onShowEncounter);
		Events.instance.AddListener<ChooseEncounterOptionEvent>(onChooseEncounterOption);
		Events.instance.AddListener<ExecuteEncounterOutcomeEvent>(onExecuteEncounterOutcome);
	}

	private void OnDisable()
	{
		Events.instance.RemoveListener<StartGameEvent>(onStartGame);
		Events.instance.RemoveListener<SetGameModeEvent>(onSetGameMode);
		Events.instance.RemoveListener<CancelNewGameEvent>(onCancelNewGame);
		Events.instance.RemoveListener<SaveStateEvent>(onSaveState);
		Events.instance.RemoveListener<CreateSaveEvent>(onCreateSave);
		Events.instance.RemoveListener<DeleteSaveEvent>(onDeleteSave);
		Events.instance.RemoveListener<LoadTempSaveEvent>(onLoadTempSave);
		Events.instance.RemoveListener<ClearLastSlotEvent>(onClearLastSlot);
		Events.instance.RemoveListener<QuitEvent>(onQuit);
		Events.instance.RemoveListener<LaunchObjectiveEvent>(onLaunchObjective);
		Events.instance.RemoveListener<LaunchMissionEvent>(onLaunchMission);
		Events.instance.RemoveListener<TacticalCompletedEvent>(onTacticalCompleted);
		Events.instance.RemoveListener<ObjectiveCompletedEvent>(onObjectiveCompleted);
		Events.instance.RemoveListener<SceneWasLoadedEvent>(onSceneWasLoaded);
		Events.instance.RemoveListener<MissionCompletedEvent>(onMissionCompleted);
		Events.instance.RemoveListener<ExecuteAfterMissionEvent>(onExecuteAfterMission);
		Events.instance.RemoveListener<CompleteNodeEvent>(onCompleteNode);
		Events.instance.RemoveListener<ExitMapAreaEvent>(onExitMapArea);
		Events.instance.RemoveListener<ResourceChangedEvent>(onResourceChanged);
		Events.instance.RemoveListener<UnlockNewItemEvent>(onUnlockNewItem);
		Events.instance.RemoveListener<AddDialogTagEvent>(onAddDialogTag);
		Events.instance.RemoveListener<TutorialCompletedEvent>(onTutorialCompleted);
		Events.instance.RemoveListener<ClearPromoModalEvent>(onClearPromoModal);
		Events.instance.RemoveListener<AddConventionScoreEvent>(onAddConventionScore);
		Events.instance.RemoveListener<CompleteTransactionEvent>(onCompleteTransaction);
		Events.instance.RemoveListener<BuyPurchaseableEvent>(onBuyPurchaseable);
		Events.instance.RemoveListener<RemoveCharacterEvent>(onRemoveCharacter);
		Events.instance.RemoveListener<AddNewRewardEvent>(onAddNewReward);
		Events.instance.RemoveListener<SetCurrentMissionNodeEvent>(onSetCurrentMissionNode);
		Events.instance.RemoveListener<StartEncounterEvent>(onStartEncounter);
		Events.instance.RemoveListener<ShowEncounterEvent>(onShowEncounter);
		Events.instance.RemoveListener<ChooseEncounterOptionEvent>(onChooseEncounterOption);
		Events.instance.RemoveListener<ExecuteEncounterOutcomeEvent>(onExecuteEncounterOutcome);
	}

	#region Save data

	public SaveData SaveData { get; private set; }

	public List<SaveData> SaveSlots
	{
		get { return saveSlots; }
	}

	public string SaveFilename
	{
		get { return file != null ? file.Filename : string.Format(slotFilename, 0); }
	}

	public string SaveFilePath
	{
		get { return file != null ? file.FilePath : slotFile(0).FilePath; }
	}

	private AppSettings appSettings
	{
		get
		{
			if (settingsFile == null)
			{
				settingsFile = new SerializedFile<AppSettings>();
				try
				{
					settingsFile.Load();
				}
				catch (Exception ex)
				{
					Debug.LogWarningFormat("settings file unreadable, using defaults: {0}", ex.Message);
					settingsFile.New();
				}
			}
			return settingsFile.Data;
		}
	}

	private static SerializedFile<SaveData> slotFile(int slot)
	{
		return new SerializedFile<SaveData> { Filename = string.Format(slotFilename, slot) };
	}

	public static bool CanLoad(int slot)
	{
		return slot >= 0 && slot < SlotCount && slotFile(slot).CanLoad;
	}

	// a save by name (e.g. the e-mail a convention visitor saved under)
	public static bool CanLoad(string filename)
	{
		return !string.IsNullOrEmpty(filename) && new SerializedFile<SaveData> { Filename = filename }.CanLoad;
	}

	private static SaveData load(SerializedFile<SaveData> saveFile)
	{
		try
		{
			saveFile.Load();
			return saveFile.Data;
		}
		catch (Exception ex)
		{
			Debug.LogErrorFormat("can't read save {0}: {1}", saveFile.FilePath, ex.Message);
			return null;
		}
	}

	// reads every slot (the one in play stays the same object)
	public IEnumerator LoadSlotsAsync()
	{
		for (int slot = 0; slot < SlotCount; slot++)
		{
			if (slot == currentSlot && SaveData != null && !isTempSave)
			{
				saveSlots[slot] = SaveData;
			}
			else
			{
				saveSlots[slot] = CanLoad(slot) ? load(slotFile(slot)) : null;
			}
			yield return null;
		}
	}

	// the game started straight in Base (from the editor): play the last slot, or a new game
	public void EditorLoadSaves()
	{
		var enumerator = LoadSlotsAsync();
		while (enumerator.MoveNext())
		{
		}

		var slot = appSettings.LastSlot >= 0 && saveSlots[appSettings.LastSlot] != null
			? appSettings.LastSlot
			: saveSlots.FindIndex(s => s != null);

		if (slot >= 0)
		{
			play(slotFile(slot), saveSlots[slot], slot);
		}
		else
		{
			play(slotFile(0), new SaveData { GameMode = GameMode.Easy }, 0);
		}
		SaveData.Initialize();
		playing = true;
	}

	private void play(SerializedFile<SaveData> saveFile, SaveData data, int slot)
	{
		file = saveFile;
		SaveData = data;
		currentSlot = slot;
		isTempSave = false;
		playing = false;
		enemiesSpotted.Clear();
		followLeader = null;
		followTrailer = null;
		if (slot >= 0)
		{
			saveSlots[slot] = data;
			appSettings.LastSlot = slot;
			settingsFile.Save(false);
		}
	}

	private void save(SerializedFile<SaveData> saveFile)
	{
		Events.instance.Raise(new SaveStartEvent());

		saveFile.MakeCopy(SaveData);
		Debug.LogFormat("saved {0}", saveFile.FilePath);

		Events.instance.Raise(new SaveEndEvent());
	}

	private void onStartGame(StartGameEvent e)
	{
		BalanceObjective = null;
		BalanceMission = null;
		currentMission = null;
		returningMission = null;

		var named = !string.IsNullOrEmpty(e.SaveFile);
		var saveFile = named ? new SerializedFile<SaveData> { Filename = e.SaveFile } : slotFile(e.SaveSlot);
		var slot = named ? -1 : e.SaveSlot;

		if (e.Type == GameManager.GameType.New)
		{
			previousSaveData = SaveData;
			previousFile = file;
			previousSlot = currentSlot;
			play(saveFile, new SaveData(), slot);
			newGamePending = true;
		}
		else if (e.Type == GameManager.GameType.Continue)
		{
			var data = !named && saveSlots[slot] != null ? saveSlots[slot] : load(saveFile);
			if (data == null)
			{
				Debug.LogErrorFormat("no save to continue in {0}", saveFile.FilePath);
				return;
			}
			play(saveFile, data, slot);
			if (data.GameMode != Mode.Unset)
			{
				data.Initialize();
			}
			data.CheckTutorialState();
		}
	}

	private void onSetGameMode(SetGameModeEvent e)
	{
		if (SaveData == null)
		{
			play(slotFile(0), new SaveData(), 0);
		}
		SaveData.GameMode = e.GameMode;
		SaveData.Initialize();
		newGamePending = false;
		previousSaveData = null;
		previousFile = null;
	}

	// the new game is called off before it began: its slot keeps what it had, the game before comes back
	private void onCancelNewGame(CancelNewGameEvent e)
	{
		if (!newGamePending)
		{
			return;
		}

		if (currentSlot >= 0)
		{
			saveSlots[currentSlot] = CanLoad(currentSlot) ? load(slotFile(currentSlot)) : null;
		}
		file = previousFile;
		SaveData = previousSaveData;
		currentSlot = previousSlot;
		if (currentSlot >= 0 && SaveData != null)
		{
			saveSlots[currentSlot] = SaveData;
		}
		newGamePending = false;
		previousSaveData = null;
		previousFile = null;
	}

	private void onSaveState(SaveStateEvent e)
	{
		if (SaveData == null || isTempSave)
		{
			return;
		}

		if (!string.IsNullOrEmpty(e.SaveFile))
		{
			file = new SerializedFile<SaveData> { Filename = e.SaveFile };
			currentSlot = -1;
		}
		save(file);
	}

	// "save here": the game in play goes to an empty slot, and goes on from there
	private void onCreateSave(CreateSaveEvent e)
	{
		if (SaveData == null || CanLoad(e.SaveSlot))
		{
			return;
		}

		if (currentSlot >= 0 && saveSlots[currentSlot] == SaveData)
		{
			saveSlots[currentSlot] = CanLoad(currentSlot) ? load(slotFile(currentSlot)) : null;
		}
		file = slotFile(e.SaveSlot);
		currentSlot = e.SaveSlot;
		saveSlots[e.SaveSlot] = SaveData;
		isTempSave = false;
		save(file);
		appSettings.LastSlot = e.SaveSlot;
		settingsFile.Save(false);
	}

	private void onDeleteSave(DeleteSaveEvent e)
	{
		slotFile(e.SaveSlot).Delete();
		if (saveSlots[e.SaveSlot] == SaveData)
		{
			SaveData = null;
			file = null;
			currentSlot = -1;
		}
		saveSlots[e.SaveSlot] = null;
		if (appSettings.LastSlot == e.SaveSlot)
		{
			appSettings.LastSlot = -1;
			settingsFile.Save(false);
		}
	}

	// the title screen shows the team of the slot played last, without starting it
	private void onLoadTempSave(LoadTempSaveEvent e)
	{
		if (SaveData != null)
		{
			return;
		}

		var slot = appSettings.LastSlot;
		if (slot >= 0 && slot < SlotCount)
		{
			var data = saveSlots[slot] ?? (CanLoad(slot) ? load(slotFile(slot)) : null);
			if (data != null)
			{
				SaveData = data;
				currentSlot = slot;
				isTempSave = true;
			}
		}
	}

	// the start is done and the game under way: the play time counts from now (not from the loading)
	private void onClearLastSlot(ClearLastSlotEvent e)
	{
		isTempSave = false;
		playing = SaveData != null;
	}

	private void onQuit(QuitEvent e)
	{
		playing = false;
		BalanceObjective = null;
		BalanceMission = null;
	}

	#endregion

	#region Campaign flow

	private void onLaunchObjective(LaunchObjectiveEvent e)
	{
		SaveData.LaunchObjective(e.Objective);
		Events.instance.Raise(new SaveStateEvent());
	}

	// the objective's tutorial mission (the arena tutorial) starts at once
	public void LaunchTutorial(Objective objective)
	{
		Mission mission = null;
		if (objective.Zone != null && objective.Zone.CurrentMapArea != null)
		{
			mission = objective.Zone.CurrentMapArea.Missions.FirstOrDefault(m => m != null && m.IsTutorial);
		}
		if (mission == null)
		{
			var asset = AssetFinder.AllMissions.FirstOrDefault(m => m.ID == "arena_tutorial");
			mission = Mission.New(asset, MissionType.Tutorial);
		}
		mission.Objective = objective;

		Events.instance.Raise(new LaunchMissionEvent { Mission = mission });
	}

	// a dialog's "launch" names no mission: the current one
	private void onLaunchMission(LaunchMissionEvent e)
	{
		var mission = e.Mission ?? CurrentMission;
		CurrentMission = mission;
		returningMission = null;

		Events.instance.Raise(new SaveStateEvent());

		if (string.IsNullOrEmpty(mission.SceneName))
		{
			Debug.LogErrorFormat("mission {0} has no scene", mission.NameDisplay);
			return;
		}
		Events.instance.Raise(new LoadSceneEvent { Name = mission.SceneName });
	}

	// the battle is over: the save takes in what happened, then the team goes home to Base
	private void onTacticalCompleted(TacticalCompletedEvent e)
	{
		var mission = e.Mission ?? CurrentMission;
		// balance and demo missions play outside the campaign; a second report of the same end changes nothing
		if (mission == null || BalanceMission != null || SaveData == null || isTempSave || GameManager.IsDemoScene || returningMission == mission)
		{
			return;
		}

		// the battle is over: its state (success, failed, aborted) counts from now
		mission.TacticalCompleted = true;
		SaveData.ProcessMission(mission);
		returningMission = mission;

		StartCoroutine(returnToBase());
	}

	// an objective given up (AbortObjectiveButton) or lost with its sub (Sub): it ends with that status, and the crew goes home
	private void onObjectiveCompleted(ObjectiveCompletedEvent e)
	{
		SaveData.ProcessObjective(e.Objective, e.Status);
		Events.instance.Raise(new SaveStateEvent());
		Events.instance.Raise(new LoadSceneEvent { Name = "Base" });
	}

	private IEnumerator returnToBase()
	{
		yield return new WaitForSeconds(returnToBaseDelay);
		Events.instance.Raise(new LoadSceneEvent { Name = "Base" });
	}

	// back in Base, the mission's encounter finishes: its after-text and reward, then its map node
	private void onSceneWasLoaded(SceneWasLoadedEvent e)
	{
		if (e.Name == "Base" && returningMission != null)
		{
			var mission = returningMission;
			returningMission = null;
			Events.instance.Raise(new MissionCompletedEvent { Mission = mission });
		}
	}

	private void onMissionCompleted(MissionCompletedEvent e)
	{
		e.Mission.TacticalCompleted = true;
		Events.instance.Raise(new ExecuteAfterMissionEvent { Mission = e.Mission });
	}

	private void onExecuteAfterMission(ExecuteAfterMissionEvent e)
	{
		e.Mission.OnExecuteEncounterAfter();
	}

	private void onCompleteNode(CompleteNodeEvent e)
	{
		if (e.Node is Mission)
		{
			((Mission)e.Node).CompleteNode();
		}
		else if (e.Node is MapArea)
		{
			((MapArea)e.Node).CompleteNode();
		}
		Events.instance.Raise(new SaveStateEvent());
	}

	// the area map's node the team stands on is the current mission, and its encounter starts there (as TestAreaMap
	// plays it; the map also starts the encounter of the node it opens on)
	private void onSetCurrentMissionNode(SetCurrentMissionNodeEvent e)
	{
		CurrentMission = e.Mission;
	}

	private void onStartEncounter(StartEncounterEvent e)
	{
		CurrentMission = e.Mission;
		e.Mission.OnStartEncounter();
	}

	// the encounter on show: the option chosen in it (MissionEncounter.ChooseOption) plays out its outcome
	private void onShowEncounter(ShowEncounterEvent e)
	{
		shownEncounter = e;
	}

	private void onChooseEncounterOption(ChooseEncounterOptionEvent e)
	{
		if (shownEncounter != null)
		{
			var shown = shownEncounter;
			shownEncounter = null;
			Events.instance.Raise(new ExecuteEncounterOutcomeEvent { Mission = shown.Mission, Encounter = shown.Encounter });
		}
	}

	private void onExecuteEncounterOutcome(ExecuteEncounterOutcomeEvent e)
	{
		e.Mission.OnExecuteEncounterOutcome(e.Encounter.FinalScriptOutcome);
	}

	// leaving a map area by its exit: on to the next area of the objective's path
	private void onExitMapArea(ExitMapAreaEvent e)
	{
		var objective = CurrentObjective;
		if (objective == null || e.MapArea == null)
		{
			return;
		}

		var index = objective.Path.IndexOf(e.MapArea);
		if (index >= 0 && index < objective.Path.Count - 1)
		{
			objective.AdvanceMapArea(e.MapArea);
			Events.instance.Raise(new SaveStateEvent());
		}
	}

	private void onResourceChanged(ResourceChangedEvent e)
	{
		if (CurrentObjective != null)
		{
			CurrentObjective.AddResource(e.Resource, e.Value, e.ShowNotification);
		}
	}

	private void onUnlockNewItem(UnlockNewItemEvent e)
	{
		if (e.Item != null)
		{
			DisplayQueue.Enqueue(e.Item);
		}
	}

	private void onAddDialogTag(AddDialogTagEvent e)
	{
		if (SaveData != null && !string.IsNullOrEmpty(e.Tag))
		{
			SaveData.AddTag(e.Tag);
		}
	}

	private void onTutorialCompleted(TutorialCompletedEvent e)
	{
		DoTutorial = false;
	}

	// an encounter's item reward goes to the objective's inventory
	private void onAddNewReward(AddNewRewardEvent e)
	{
		if (SaveData != null && e.Reward != null)
		{
			SaveData.AddNewRewardToObjective(e.Reward);
		}
	}

	#endregion

	#region Merchant

	// the deal is closed: the balance is paid (sales have a negative cost), then each item changes hands
	private void onCompleteTransaction(CompleteTransactionEvent e)
	{
		var total = e.Purchases.Sum(p => p.Cost);
		if (CurrentObjective != null)
		{
			Events.instance.Raise(new ResourceChangedEvent { Resource = Objective.Resource.Credits, Value = -total, ShowNotification = false });
		}
		else if (BaseInventory != null)
		{
			BaseInventory.DepositCredits(-total);
		}

		foreach (var purchase in e.Purchases)
		{
			Events.instance.Raise(new BuyPurchaseableEvent { Purchaseable = purchase });
		}

		if (SaveData != null)
		{
			SaveData.RecruitsAdded = true;
		}
		Events.instance.Raise(new SaveStateEvent());
	}

	// what the player owns goes to the merchant, the rest comes to the player
	private void onBuyPurchaseable(BuyPurchaseableEvent e)
	{
		var purchase = e.Purchaseable;
		var reward = purchase as MissionReward;

		if (purchase is IEquipment && Inventory != null && Inventory.Contains((IEquipment)purchase))
		{
			sell((IEquipment)purchase);
		}
		else if (purchase is IEquipment || (reward != null && reward.Equipment != null))
		{
			receive(purchase is IEquipment ? (IEquipment)purchase : reward.Equipment);
		}
		else if (purchase is Character || (reward != null && reward.Character != null))
		{
			recruit(purchase is Character ? (Character)purchase : reward.Character);
		}
		else if (reward != null && reward.Fuel > 0)
		{
			Events.instance.Raise(new ResourceChangedEvent { Resource = Objective.Resource.Fuel, Value = reward.Fuel, ShowNotification = false });
		}
	}

	private void sell(IEquipment item)
	{
		if (CurrentObjective != null)
		{
			CurrentObjective.Inventory.SellEquipment((Equipment)item);
		}
		else
		{
			var holder = BaseInventory.Team.FirstOrDefault(c => c.HasEquipment(item));
			if (holder != null)
			{
				holder.RemoveItem((Equipment)item);
			}
			BaseInventory.Equipment.Remove(item);
		}
	}

	private void receive(IEquipment item)
	{
		if (CurrentObjective != null)
		{
			CurrentObjective.Inventory.AddEquipment(item);
		}
		else if (BaseInventory != null)
		{
			BaseInventory.Equipment.Add(item);
		}
		if (SaveData != null)
		{
			SaveData.LogEquipment(item);
		}
	}

	private void recruit(Character character)
	{
		if (SaveData == null)
		{
			return;
		}
		if (CurrentObjective != null)
		{
			SaveData.AddCompanionToTeam(character);
		}
		else
		{
			BaseInventory.AddTeamMember(character);
		}
	}

	// a crew member left the team (volunteered for fuel when out of it)
	private void onRemoveCharacter(RemoveCharacterEvent e)
	{
		if (CurrentObjective != null)
		{
			CurrentObjective.Inventory.RemoveTeamMember(e.Character);
		}
		else if (BaseInventory != null)
		{
			BaseInventory.Team.Remove(e.Character);
		}
	}

	#endregion

	#region Current state (static)

	public static GameMode GameMode
	{
		get { return saveData != null ? saveData.GameMode : Mode.Unset; }
	}

	private static SaveData saveData
	{
		get { return instance != null ? instance.SaveData : null; }
	}

	private static WorldMap worldMap
	{
		get { return saveData != null ? saveData.WorldMap : null; }
	}

	// a balance (or convention) mission plays outside the campaign
	public static Objective BalanceObjective { get; set; }
	public static Mission BalanceMission { get; set; }

	public static Objective CurrentObjective
	{
		get
		{
			if (BalanceObjective != null)
			{
				return BalanceObjective;
			}
			return worldMap != null ? worldMap.CurrentObjective : sessionObjective;
		}
		set
		{
			if (worldMap != null)
			{
				worldMap.CurrentObjective = value;
			}
			else
			{
				sessionObjective = value;
			}
		}
	}

	public static Mission CurrentMission
	{
		get { return BalanceMission ?? currentMission; }
		set { currentMission = value; }
	}

	public static Zone CurrentZone
	{
		get { return worldMap != null && BalanceObjective == null ? worldMap.CurrentZone : sessionZone; }
		set
		{
			if (worldMap != null && BalanceObjective == null)
			{
				worldMap.CurrentZone = value;
			}
			else
			{
				sessionZone = value;
			}
		}
	}

	public static MapArea CurrentMapArea
	{
		get { return CurrentZone != null ? CurrentZone.CurrentMapArea : null; }
	}

	public static Objective CompletedObjective
	{
		get { return worldMap != null ? worldMap.CompletedObjective : null; }
	}

	public static List<Objective> Objectives
	{
		get { return worldMap != null ? worldMap.Objectives : new List<Objective>(); }
	}

	public static BaseInventory BaseInventory
	{
		get { return saveData != null ? saveData.Inventory : null; }
	}

	// the team out on the current objective, else the team at the base
	public static List<Character> Team
	{
		get
		{
			if (CurrentObjective != null)
			{
				return CurrentObjective.Inventory.Team;
			}
			return BaseInventory != null ? BaseInventory.Team : null;
		}
	}

	// who could be traded for fuel when the sub runs dry
	public static IEnumerable<Character> PotentialSlaves
	{
		get { return Team != null ? Team.Where(c => !c.Dead && c != FollowLeader) : Enumerable.Empty<Character>(); }
	}

	public static List<Sub> SubRentals
	{
		get { return saveData != null ? saveData.SubRentals : new List<Sub>(); }
	}

	// items waiting to be announced (notification grid)
	public static Queue<IDisplay> DisplayQueue
	{
		get { return saveData != null ? saveData.DisplayQueue : sessionDisplayQueue; }
	}

	public static int Level
	{
		get { return instance != null ? instance.Stats.Level : 0; }
	}

	public static bool IsEquipmentUnlocked(string id)
	{
		return saveData != null && saveData.FoundItems.Contains(id);
	}

	// classes a character could take on (null: any character)
	public static List<CharacterClass> GetAvailableClasses(Character character)
	{
		var unlocked = saveData != null ? saveData.ClassesUnlocked : null;
		return AssetFinder.AllCharacterClasses
			.Where(c => c.Class != Character.ClassType.None && c.Class != Character.ClassType.Rookie)
			.Where(c => unlocked != null ? unlocked.Contains(c.Class) : !c.Locked)
			.Where(c => character == null || c.Class != character.Class)
			.ToList();
	}

	#endregion

	#region Follow mode

	public static Character FollowLeader
	{
		get
		{
			if (followLeader == null && saveData != null)
			{
				followLeader = findTeamMember(saveData.FollowLeaderId);
			}
			return followLeader;
		}
		set
		{
			followLeader = value;
			if (saveData != null)
			{
				saveData.FollowLeaderId = value != null ? value.ID : null;
			}
		}
	}

	public static Character FollowTrailer
	{
		get
		{
			if (followTrailer == null && saveData != null)
			{
				followTrailer = findTeamMember(saveData.FollowTrailerId);
			}
			return followTrailer;
		}
		set
		{
			followTrailer = value;
			if (saveData != null)
			{
				saveData.FollowTrailerId = value != null ? value.ID : null;
			}
		}
	}

	public static bool FollowModeEnabled
	{
		get { return saveData != null ? saveData.FollowModeEnabled : sessionFollowEnabled; }
		set
		{
			sessionFollowEnabled = value;
			if (saveData != null)
			{
				saveData.FollowModeEnabled = value;
			}
		}
	}

	public static bool FollowModeOffensive
	{
		get { return saveData != null ? saveData.FollowModeOffensive : sessionFollowOffensive; }
		set
		{
			sessionFollowOffensive = value;
			if (saveData != null)
			{
				saveData.FollowModeOffensive = value;
			}
		}
	}

	private static Character findTeamMember(string id)
	{
		if (string.IsNullOrEmpty(id) || Team == null)
		{
			return null;
		}
		return Team.FirstOrDefault(c => c.ID == id);
	}

	#endregion

	#region Player's resources

	public bool DoTutorial
	{
		get { return SaveData != null && SaveData.DoTutorial; }
		set
		{
			if (SaveData != null)
			{
				SaveData.DoTutorial = value;
			}
		}
	}

	public bool CanSkipTutorial
	{
		get { return saveSlots.Any(s => s != null && (!s.DoTutorial || s.Inventory.Stats.Missions > 0)); }
	}

	public bool RecruitsAdded
	{
		get { return SaveData != null && SaveData.RecruitsAdded; }
	}

	public int MaxTeamSize
	{
		get
		{
			if (SaveData == null)
			{
				return 0;
			}
			return CurrentObjective != null ? SaveData.MaxObjectiveTeamSize : SaveData.MaxTeamSize;
		}
	}

	public GameStats Stats
	{
		get { return SaveData != null ? SaveData.Inventory.Stats : noStats; }
	}

	// the equipment at hand: the objective's, else the base's
	public List<IEquipment> Inventory
	{
		get
		{
			if (CurrentObjective != null)
			{
				return CurrentObjective.Inventory.GetEquipment();
			}
			return SaveData != null ? SaveData.Inventory.Equipment : null;
		}
	}

	public int Credits
	{
		get
		{
			if (CurrentObjective != null)
			{
				return CurrentObjective.Inventory.Credits;
			}
			return BaseInventory != null ? BaseInventory.Credits : 0;
		}
	}

	public int Fuel
	{
		get
		{
			return CurrentObjective != null && CurrentObjective.Inventory.Sub != null ? CurrentObjective.Inventory.Sub.Fuel : 0;
		}
	}

	// what a character could put in a slot: its own defaults and what nobody else wears
	public List<IEquipment> GetAvailableInventory(EquipmentType type, Character character)
	{
		if (CurrentObjective != null)
		{
			return CurrentObjective.Inventory.GetAvailableEquipment(type, character);
		}

		var available = character.DefaultInventory.Where(i => i.Type == type).ToList();
		if (BaseInventory != null)
		{
			available.AddRange(BaseInventory.Equipment.Where(e => e != null && e.Asset != null && e.Type == type
				&& (character.Inventory.Contains(e) || !BaseInventory.Team.Any(c => c.Inventory.Contains(e)))));
		}
		return available;
	}

	// who wears the item, if anyone
	public Character HasItem(IEquipment item)
	{
		var everyone = (Team ?? new List<Character>()).AsEnumerable();
		if (BaseInventory != null)
		{
			everyone = everyone.Concat(BaseInventory.Team);
		}
		return everyone.FirstOrDefault(c => c.HasEquipment(item));
	}

	public bool IsItemEquipped(IEquipment item)
	{
		return HasItem(item) != null;
	}

	public IEnumerable<CharacterClass> GetAllClasses()
	{
		return AssetFinder.AllCharacterClasses.Where(c => c.Class != Character.ClassType.None && c.Class != Character.ClassType.Rookie);
	}

	public IEnumerable<Weapon.ClassType> GetAvailableWeaponClasses()
	{
		return GetAvailableClasses(null).SelectMany(c => c.Weapons).Distinct();
	}

	public bool HasTag(string tag)
	{
		return SaveData != null && SaveData.HasTag(tag);
	}

	#endregion

	#region Enemies seen

	// every kind of enemy met in this campaign, one character each (enemy database)
	public List<Character> EnemiesSpotted
	{
		get
		{
			if (SaveData == null)
			{
				return null;
			}
			if (enemiesSpotted.Count != SaveData.EnemiesSpotted.Count)
			{
				enemiesSpotted = SaveData.EnemiesSpotted
					.Select(id => AssetFinder.AllCharacters.FirstOrDefault(a => a.ID == id))
					.Where(a => a != null)
					.Select(a => CharacterUtils.GetEnemyCharacter(a))
					.ToList();
			}
			return enemiesSpotted;
		}
	}

	public bool IsNewEnemy(Character character)
	{
		return SaveData != null && character.Asset != null && !SaveData.EnemiesSpotted.Contains(character.Asset.ID);
	}

	public void SpotEnemy(Character character)
	{
		if (IsNewEnemy(character))
		{
			SaveData.EnemiesSpotted.Add(character.Asset.ID);
		}
	}

	#endregion

	#region Online: settings, promos, sign-up

	public string GetSetting(string key, string defaultValue)
	{
		return WebAPI.RemoteSettings.Get(key, defaultValue);
	}

	public void SubmitEmail(string email, Action<bool, string[]> callback)
	{
		StartCoroutine(WebAPI.Request.SubmitEmail(email, callback));
	}

	public bool IsCleared(PromoUI.PromoType type)
	{
		return appSettings.ClearedPromos.Contains(type);
	}

	// a promo shows at most timesPerSession times a session, and again only missionsBetween missions later
	public bool CanShow(PromoUI.PromoType type, int timesPerSession, int missionsBetween)
	{
		int shown;
		promosShown.TryGetValue(type, out shown);
		int atMission;
		var missions = Stats.Missions;
		if (IsCleared(type) || shown >= timesPerSession
			|| (promosShownAtMission.TryGetValue(type, out atMission) && missions - atMission < missionsBetween))
		{
			return false;
		}

		promosShown[type] = shown + 1;
		promosShownAtMission[type] = missions;
		return true;
	}

	private void onClearPromoModal(ClearPromoModalEvent e)
	{
		if (!appSettings.ClearedPromos.Contains(e.Type))
		{
			appSettings.ClearedPromos.Add(e.Type);
			settingsFile.Save(false);
		}
	}

	// convention: the visitor's score goes on the local scoreboard and the address to the sign-ups
	private void onAddConventionScore(AddConventionScoreEvent e)
	{
		var scores = new SerializedFile<Scoreboard>();
		scores.Load();
		scores.Data.AddScore(string.IsNullOrEmpty(e.Name) ? e.Email : e.Name, e.Score);
		scores.Save();
		Events.instance.Raise(new RefreshScoreboardEvent());

		if (!string.IsNullOrEmpty(e.Email))
		{
			SubmitEmail(e.Email, (success, errors) =>
			{
				if (!success)
				{
					Debug.LogWarningFormat("sign-up of {0}: {1}", e.Email, string.Join(", ", errors));
				}
			});
		}
	}

	#endregion
}
