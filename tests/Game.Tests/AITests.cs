using System.Collections.Generic;
using System.Linq;
using GameEvents;
using UnityEngine;
using Xunit;

// The enemy's side of the battle: EnemyCommander is the input of the enemy's prefab; on its turn it weighs its options
// (AI/: hit chances, walk options, strategies) and raises the move it chose, as the player's input does.
public class AITests : SaveScene
{
	[Fact]
	public void AMissionLaunchedFromTheGameLoadsItsArenaWhereTheBattleStartsAndTheFirstTurnComes()
	{
		var errors = errorsLogged();
		// the start, through the title to a new game at the base
		Player.Boot(saves);
		EngineLoop.StepUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Title", 3000);
		EngineLoop.Step(200);
		Events.instance.Raise(new StartGameEvent { Type = GameManager.GameType.New, SaveSlot = 0 });
		Events.instance.Raise(new SetGameModeEvent { GameMode = GameMode.Easy });
		EngineLoop.StepUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Base", 3000);
		EngineLoop.Step(200);

		// the crew boards the objective's sub and sets out for a pirate encounter
		var objective = GameState.Objectives.First();
		GameState.BaseInventory.Team.ToList().ForEach(objective.Inventory.AddTeamMember);
		objective.Inventory.AddSub(GameState.SubRentals.First());
		Events.instance.Raise(new LaunchObjectiveEvent { Objective = objective });
		var mission = GameState.CurrentMapArea.Missions.First(m => m.MissionType == MissionType.Pirates);
		mission.OnExecuteEncounterOutcome(new MissionEncounter.ScriptOutcome { Outcome = MissionEncounter.Outcome.Eliminate });
		Character turn = null;
		Events.instance.AddListener<StartTurnEvent>(e => turn = e.Character);
		Events.instance.Raise(new LaunchMissionEvent { Mission = mission });

		Assert.True(EngineLoop.StepUntil(() => turn != null, 3000));
		Assert.Equal(mission.SceneName, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.True(BattleManager.InBattle);
		Assert.Contains(turn, objective.Inventory.Team);
		Assert.Equal(objective.Inventory.Team.Count, GameState.Team.Count(c => c.Object != null));
		Assert.NotEmpty(ArenaManager.Enemies);
		// the objective's sub waits at the map's set piece point (its look is art: a blank placeholder)
		Assert.NotNull(GameObject.Find("Sub(Clone)"));
		Assert.Empty(errors);

		// the fog clears around the crew (FogOfWar); the enemies across the map are not seen
		Assert.True(EngineLoop.StepUntil(() => mission.IsVisible(turn.Position), 300));
		Assert.All(ArenaManager.Enemies, e => Assert.False(mission.IsVisible(e.Position)));
	}

	[Fact]
	public void AThingClippedByTheFogWithItsLookOnAChildIsHiddenFromTheStart()
	{
		var thing = new GameObject("crate");
		var look = new GameObject("look");
		look.transform.SetParent(thing.transform);
		var sprite = look.AddComponent<SpriteRenderer>();

		thing.AddComponent<FogClipped>();
		EngineLoop.Step(1);
		Assert.False(sprite.enabled);
	}

	[Fact]
	public void OnItsTurnAnEnemyInRangeOfTheCrewChoosesAndMakesItsMovesThenTheTurnPassesToTheCrew()
	{
		Fight.Arena();
		var pirate = Fight.Spawn("pirate", true, new Vector3(4.5f, 1.5f), Fight.Gun(range: 6));
		var diver = Fight.Spawn("diver", false, new Vector3(1.5f, 1.5f), Fight.Gun());
		var moves = new List<Move>();
		Events.instance.AddListener<MoveReadyEvent>(e => moves.Add(e.Move));
		Character ended = null;
		Events.instance.AddListener<EndTurnEvent>(e => ended = ended ?? e.Character);

		// the crew opens the battle (BattleManager: players first); the diver ends its turn at once, as the end turn button does
		Assert.Same(diver, Fight.Start(pirate, diver));
		Events.instance.Raise(new ChooseEndTurnEvent { Character = diver });
		Assert.True(EngineLoop.StepUntil(() => BattleManager.CurrentAttacker == pirate, 600));
		ended = null;

		Assert.True(EngineLoop.StepUntil(() => BattleManager.CurrentAttacker == diver && Fight.Ready(diver), 3000));
		Assert.Same(pirate, ended);
		Assert.NotEmpty(moves);
		Assert.All(moves, m => Assert.Same(pirate, m.Mover));
		Assert.Equal(0, pirate.MovesLeft);
		Assert.Equal(diver.Moves, diver.MovesLeft);
	}

	[Fact]
	public void AnEnemyWithAnEmptyClipReloadsAndDoesNotShoot()
	{
		Fight.Arena();
		var pirate = Fight.Spawn("pirate", true, new Vector3(4.5f, 1.5f), Fight.Gun(range: 6));
		var diver = Fight.Spawn("diver", false, new Vector3(1.5f, 1.5f), Fight.Gun());
		pirate.Weapon.AmmoLeft = 0;
		var moves = new List<MoveType>();
		Events.instance.AddListener<MoveReadyEvent>(e => moves.Add(e.Move.Type));
		Fight.Start(pirate, diver);
		Events.instance.Raise(new ChooseEndTurnEvent { Character = diver });
		Assert.True(EngineLoop.StepUntil(() => BattleManager.CurrentAttacker == pirate, 600));

		Assert.True(EngineLoop.StepUntil(() => BattleManager.CurrentAttacker == diver, 3000));
		Assert.Contains(MoveType.Reload, moves);
		Assert.DoesNotContain(MoveType.Attack, moves);
		Assert.Equal(pirate.Weapon.AmmoCount, pirate.Weapon.AmmoLeft);
	}

	[Fact]
	public void AnEnemyOnPatrolWithASingleWaypointNearWalksToIt()
	{
		// the title's board, with one patrol waypoint near the enemy (its EnemyCommander gathers those within 5)
		var errors = errorsLogged();
		UnityEngine.SceneManagement.SceneManager.SetActiveSceneByName("Title");
		new GameObject("Mission Manager") { tag = "Mission Manager" };
		var camera = new GameObject("Main Camera") { tag = "MainCamera" };
		camera.AddComponent<Camera>();
		camera.AddComponent<CameraFollow>();
		TestBoard.Build();
		var waypoint = new GameObject("waypoint") { tag = "Patrol Waypoint" };
		waypoint.transform.position = new Vector3(4.5f, 1.5f);
		var guard = Fight.Spawn("guard", true, new Vector3(1.5f, 1.5f), Fight.Gun());
		EngineLoop.Step(10);

		// as TitleManager.StartMonitoring sets its characters patrolling
		guard.Object.SendMessage("SetPatrolling", true);
		Assert.True(EngineLoop.StepUntil(() => guard.Position == waypoint.transform.position, 600));
		Assert.Empty(errors);
	}
}
