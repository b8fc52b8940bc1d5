/*
 * Each test starts a game through events, drives GameState by raising more of them, and checks
 * what it saves, loads or changes. SaveScene gives every test class instance its own empty save
 * folder, so slots and files never carry over between tests. Several tests save, destroy the
 * GameState and make a fresh one, so what they check must have come back from the save file and
 * not from the old object. The last test points the web client at a local port, first with nothing
 * listening and then with a GameServer.Server there.
 */
using System.IO;
using System.Linq;
using GameEvents;
using UnityEngine;
using Xunit;

// A scene whose saves go to a folder of its own, removed afterwards.
public abstract class SaveScene : Scene
{
	/// <summary>
	/// A new GUID in "N" format gives each instance a folder name no other instance shares.
	/// </summary>
	protected readonly string saves = Path.Combine(Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid().ToString("N"));

	/// <summary>
	/// The folder exists before the persistent data path points at it, so the first save has
	/// somewhere to go.
	/// </summary>
	protected SaveScene()
	{
		Directory.CreateDirectory(saves);
		Application.SetPersistentDataPath(saves);
	}

	/// <summary>
	/// The base scene is disposed first, then the folder is deleted recursively with every save
	/// file written in it.
	/// </summary>
	public override void Dispose()
	{
		base.Dispose();
		Directory.Delete(saves, true);
	}
}

public class GameStateTests : SaveScene
{

	/// <summary>
	/// One step runs before the events are raised. The game mode comes from a separate event after
	/// the start event; a New start alone leaves the mode Unset, as a later test shows.
	/// </summary>
	static GameState newGame(int slot, GameMode mode)
	{
		var state = Make<GameState>();
		EngineLoop.Step();
		Events.instance.Raise(new StartGameEvent { Type = GameManager.GameType.New, SaveSlot = slot });
		Events.instance.Raise(new SetGameModeEvent { GameMode = mode });
		return state;
	}

	[Fact]
	public void ANewGameIsSavedInItsSlotListedAndLoadedBack()
	{
		var state = newGame(1, GameMode.Normal);
		var team = state.SaveData.Inventory.Team.Select(c => c.ID).ToList();
		Events.instance.Raise(new SaveStateEvent());
		// Unity destroys objects at the end of a frame, so the step below is needed before a
		// second GameState is made.
		Object.Destroy(state.gameObject);
		EngineLoop.Step();

		var next = Make<GameState>();
		// Listing slots is a coroutine; SlotCount + 1 frames are given for it to finish.
		next.StartCoroutine(next.LoadSlotsAsync());
		EngineLoop.Step(GameState.SlotCount + 1);
		// Only slot 1 has a file. Listing the slots alone does not set a game mode.
		Assert.Equal(new[] { false, true, false }, next.SaveSlots.Select(s => s != null));
		Assert.Equal(GameState.Mode.Unset, GameState.GameMode);

		Events.instance.Raise(new StartGameEvent { Type = GameManager.GameType.Continue, SaveSlot = 1 });
		Assert.Equal(GameMode.Normal, GameState.GameMode);
		Assert.Equal(team, next.SaveData.Inventory.Team.Select(c => c.ID));
		Assert.Equal(1, GameState.Objectives.Count(o => o.Asset != null));
	}

	[Fact]
	public void AGameSavedOutOnAnObjectiveComesBackWhereItWas()
	{
		var state = newGame(0, GameMode.Easy);
		var objective = GameState.Objectives.First();
		Events.instance.Raise(new LaunchObjectiveEvent { Objective = objective });
		var area = GameState.CurrentMapArea;
		// A mission other than the start one, so the check below shows the saved mission and not
		// one picked by default.
		area.CurrentMission = area.Missions.First(m => m.MissionType != MissionType.Start);
		var credits = state.Credits;
		Events.instance.Raise(new SaveStateEvent());
		Object.Destroy(state.gameObject);
		EngineLoop.Step();

		var next = Make<GameState>();
		Events.instance.Raise(new StartGameEvent { Type = GameManager.GameType.Continue, SaveSlot = 0 });
		Assert.Equal(objective.ID, GameState.CurrentObjective.ID);
		Assert.True(GameState.CurrentObjective.Active);
		Assert.Equal(area.ID, GameState.CurrentMapArea.ID);
		Assert.Equal(area.CurrentMission.ID, GameState.CurrentMapArea.CurrentMission.ID);
		Assert.Equal(area.Missions.Select(m => m.ID), GameState.CurrentMapArea.Missions.Select(m => m.ID));
		Assert.Equal(credits, next.Credits);
	}

	[Fact]
	public void TheTitlesPreviewOfTheLastSlotIsNeitherPlayedNorSavedUntilTheGameGoesOn()
	{
		var state = newGame(2, GameMode.Easy);
		Events.instance.Raise(new SaveStateEvent());
		// The slot 2 file as written now, to compare with after the preview below.
		var saved = File.ReadAllText(Path.Combine(saves, "DOE_SaveData005_2.dat"));
		Object.Destroy(state.gameObject);
		EngineLoop.Step();

		var next = Make<GameState>();
		Events.instance.Raise(new LoadTempSaveEvent());
		Assert.Equal(GameMode.Easy, GameState.GameMode);
		// After 60 frames of the preview, saving must leave the file byte for byte as it was.
		EngineLoop.Step(60);
		Events.instance.Raise(new SaveStateEvent());
		Assert.Equal(saved, File.ReadAllText(Path.Combine(saves, "DOE_SaveData005_2.dat")));

		var time = next.SaveData.PlayTime;
		Events.instance.Raise(new ClearLastSlotEvent());
		EngineLoop.Step(60);
		// Once the last slot is cleared the game goes on: 60 frames are expected to add 1000 to
		// PlayTime, compared to one decimal place.
		Assert.Equal(time + 1000, next.SaveData.PlayTime, 1);
	}

	[Fact]
	public void DeletingTheSlotInPlayRemovesItsFileAndEndsTheGame()
	{
		var state = newGame(2, GameMode.Easy);
		Events.instance.Raise(new SaveStateEvent());
		Assert.True(GameState.CanLoad(2));

		Events.instance.Raise(new DeleteSaveEvent { SaveSlot = 2 });
		Assert.False(GameState.CanLoad(2));
		// Both the file and the listed slot are gone, and the mode falls back to Unset.
		Assert.Null(state.SaveSlots[2]);
		Assert.Equal(GameState.Mode.Unset, GameState.GameMode);
	}

	[Fact]
	public void ANewGameCalledOffLeavesTheSlotAsItWas()
	{
		var state = newGame(0, GameMode.Easy);
		Events.instance.Raise(new SaveStateEvent());
		var first = state.SaveData;

		// A New start on the slot already in use resets the mode until the new game is confirmed;
		// cancelling restores the very same SaveData object and its mode.
		Events.instance.Raise(new StartGameEvent { Type = GameManager.GameType.New, SaveSlot = 0 });
		Assert.Equal(GameState.Mode.Unset, GameState.GameMode);
		Events.instance.Raise(new CancelNewGameEvent());
		Assert.Same(first, state.SaveData);
		Assert.Equal(GameMode.Easy, GameState.GameMode);
	}

	[Fact]
	public void AMissionLaunchedAndCompletedReturnsToBaseWithItsRewards()
	{
		var state = newGame(0, GameMode.Easy);
		var objective = GameState.Objectives.First();
		Events.instance.Raise(new LaunchObjectiveEvent { Objective = objective });
		Assert.Same(objective, GameState.CurrentObjective);

		var scenes = new System.Collections.Generic.List<string>();
		Events.instance.AddListener<LoadSceneEvent>(e => scenes.Add(e.Name));
		var mission = GameState.CurrentMapArea.Missions.First(m => m.MissionType == MissionType.Pirates);
		// With an Eliminate outcome set, launching the mission loads exactly its scene.
		mission.OnExecuteEncounterOutcome(new MissionEncounter.ScriptOutcome { Outcome = MissionEncounter.Outcome.Eliminate });
		Events.instance.Raise(new LaunchMissionEvent { Mission = mission });
		Assert.Same(mission, GameState.CurrentMission);
		Assert.Equal(new[] { mission.SceneName }, scenes);

		var credits = state.Credits;
		mission.AddLoot(new MissionReward { Credits = 75 });
		// Completion is raised twice on purpose: the reward must count once, so 75 added to, say,
		// 200 credits gives 275, not 350.
		Events.instance.Raise(new TacticalCompletedEvent { Mission = mission });
		Events.instance.Raise(new TacticalCompletedEvent { Mission = mission });
		Assert.Equal(credits + 75, state.Credits);
		Assert.True(objective.Active);

		// The result is not asserted; the next line checks that the last scene asked for is the
		// Base.
		EngineLoop.StepUntil(() => scenes.Count > 1, 300);
		Assert.Equal("Base", scenes.Last());
		Events.instance.Raise(new SceneWasLoadedEvent { Name = "Base" });
		Assert.True(mission.TacticalCompleted);
	}

	[Fact]
	public void WinningTheObjectivesOwnMissionCompletesItAndBringsItsCrewAndCreditsHome()
	{
		var state = newGame(0, GameMode.Easy);
		var objective = GameState.Objectives.First();
		var crew = GameState.BaseInventory.Team.ToList();
		crew.ForEach(objective.Inventory.AddTeamMember);
		Events.instance.Raise(new LaunchObjectiveEvent { Objective = objective });
		var final = objective.GoalMapArea.Missions.Single(m => m.Objective == objective);
		final.OnExecuteEncounterOutcome(new MissionEncounter.ScriptOutcome { Outcome = MissionEncounter.Outcome.Eliminate });
		Events.instance.Raise(new LaunchMissionEvent { Mission = final });
		// Credits carried by the objective plus those at the base. If the reward type is credits,
		// CompleteBonus is added on top; otherwise the total stays as it was.
		var credits = objective.Inventory.Credits + GameState.BaseInventory.Credits;

		Events.instance.Raise(new TacticalCompletedEvent { Mission = final });
		Assert.Equal(Objective.Status.Completed, objective.ObjectiveStatus);
		Assert.Null(GameState.CurrentObjective);
		Assert.Equal(crew, GameState.BaseInventory.Team);
		var bonus = objective.Reward == Objective.RewardType.Credits ? objective.CompleteBonus : 0;
		Assert.Equal(credits + bonus, state.Credits);
	}

	[Fact]
	public void AMissionWhereTheWholeTeamFellFailsTheObjectiveAndTheFallenAreLost()
	{
		newGame(0, GameMode.Easy);
		var objective = GameState.Objectives.First();
		var fallen = GameState.BaseInventory.Team.ToList();
		fallen.ForEach(objective.Inventory.AddTeamMember);
		Events.instance.Raise(new LaunchObjectiveEvent { Objective = objective });
		var mission = GameState.CurrentMapArea.Missions.First(m => m.MissionType == MissionType.Pirates);
		mission.OnExecuteEncounterOutcome(new MissionEncounter.ScriptOutcome { Outcome = MissionEncounter.Outcome.Eliminate });
		Events.instance.Raise(new LaunchMissionEvent { Mission = mission });

		// Damage equal to health fells every crew member sent.
		fallen.ForEach(c => c.Damage = c.Health);
		mission.Failed = true;
		Events.instance.Raise(new TacticalCompletedEvent { Mission = mission });
		Assert.Equal(Objective.Status.Failed, objective.ObjectiveStatus);
		Assert.False(objective.Active);
		Assert.Equal(fallen, GameState.BaseInventory.Lost);
		Assert.Equal(2, GameState.BaseInventory.Team.Count(c => !fallen.Contains(c)));
	}

	[Fact]
	public void ADialogsLaunchNamingNoMissionLaunchesTheCurrentOne()
	{
		newGame(0, GameMode.Easy);
		var mission = Mission.New(AssetFinder.AllMissions.First(m => m.ID == "arena"));
		GameState.CurrentMission = mission;
		var scenes = new System.Collections.Generic.List<string>();
		Events.instance.AddListener<LoadSceneEvent>(e => scenes.Add(e.Name));

		// The event names no mission, so the current one is launched and its "Arena" scene loaded.
		Events.instance.Raise(new LaunchMissionEvent());
		Assert.Equal(new[] { "Arena" }, scenes);
		Assert.Same(mission, GameState.CurrentMission);
	}

	static int freePort()
	{
		// Port 0 lets the system pick a free port; the listener is stopped at once, so nothing
		// answers there until the server below starts on it.
		var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		listener.Start();
		var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	/// <summary>
	/// Null means the check has not answered yet; waitFor runs until the callback sets true or
	/// false.
	/// </summary>
	static bool? connect(GameState state)
	{
		bool? connected = null;
		state.StartCoroutine(WebAPI.Request.CheckConnection(ok => connected = ok));
		waitFor(() => connected.HasValue);
		return connected;
	}

	[Fact]
	public void TheWebClientFallsBackToDefaultsWithoutItsServerAndUsesItWhenThere()
	{
		var url = "http://127.0.0.1:" + freePort() + "/";
		// The variable is set before RemoteSettings.Load; in finally it is cleared and Load runs
		// again, so later tests don't keep this url.
		System.Environment.SetEnvironmentVariable(AppSettings.ServerUrlVariable, url);
		try
		{
			WebAPI.RemoteSettings.Load(null);
			var state = Make<GameState>();
			Assert.False(connect(state));
			// Without a server the default passed in comes back.
			Assert.Equal("none", state.GetSetting("motd", "none"));

			// The server keeps its settings and sign-ups in the test's folder and is disposed,
			// stopping it, when the using block ends.
			using (var server = new GameServer.Server(url, Path.Combine(saves, "settings.json"), Path.Combine(saves, "signups.txt")))
			{
				server.SetSetting("motd", "Welcome back");
				server.Start();
				Assert.True(connect(state));
				Assert.Equal("Welcome back", state.GetSetting("motd", "none"));
				Assert.Equal("none", state.GetSetting("other", "none"));

				string[] errors = null;
				state.SubmitEmail("diver@example.com", (ok, e) => errors = e);
				waitFor(() => errors != null);
				Assert.Empty(errors);
				Assert.Equal(new[] { "diver@example.com" }, server.SignUps);
				// Reset so the wait below waits for the second answer and not the first.
				errors = null;
				state.SubmitEmail("diver@example.com", (ok, e) => errors = e);
				waitFor(() => errors != null);
				// The same address a second time is refused with the server's AlreadyAdded error.
				Assert.Equal(new[] { GameServer.Server.AlreadyAdded }, errors);
			}
		}
		finally
		{
			System.Environment.SetEnvironmentVariable(AppSettings.ServerUrlVariable, null);
			WebAPI.RemoteSettings.Load(null);
		}
	}
}
