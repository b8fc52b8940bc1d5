/*
 * Each test raises events on the game's static hub and steps the engine, then checks how a mission
 * ended. The two campaign tests start a new easy game on slot 0. They launch the first objective
 * with the whole base team aboard and its pirate encounter set to Eliminate, while the first test
 * builds a bare arena with Fight. Lambdas added to Events.instance gather the raised events for
 * the asserts.
 */
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// How a mission ends: the crew's side falls (ArenaManager) or wins, what the mission's fights earn the crew
// (Mission.Experiences -> SaveData.ProcessMission), and an objective given up from the map (AbortObjectiveButton).
public class MissionEndTests : SaveScene
{
	static GameState newGame()
	{
		var state = Make<GameState>();
		// One engine step lets the new GameState run its first frame before the start events reach
		// it.
		EngineLoop.Step();
		Events.instance.Raise(new StartGameEvent { Type = GameManager.GameType.New, SaveSlot = 0 });
		Events.instance.Raise(new SetGameModeEvent { GameMode = GameMode.Easy });
		return state;
	}

	// the objective under way with the whole crew aboard, and a pirate encounter on its map
	static (Objective, Mission) underWay()
	{
		var objective = GameState.Objectives.First();
		// ToList takes a snapshot, so the adds walk a fixed list whatever AddTeamMember does to
		// the base team.
		GameState.BaseInventory.Team.ToList().ForEach(objective.Inventory.AddTeamMember);
		Events.instance.Raise(new LaunchObjectiveEvent { Objective = objective });
		var mission = GameState.CurrentMapArea.Missions.First(m => m.MissionType == MissionType.Pirates);
		mission.OnExecuteEncounterOutcome(new MissionEncounter.ScriptOutcome { Outcome = MissionEncounter.Outcome.Eliminate });
		return (objective, mission);
	}

	[Fact]
	public void WhenTheLastOfTheCrewInBattleFallsTheMissionEndsFailed()
	{
		var mission = Fight.Arena();
		var diver = Fight.Spawn("diver", false, new Vector3(1.5f, 1.5f), Fight.Gun());
		var pirate = Fight.Spawn("pirate", true, new Vector3(4.5f, 1.5f), Fight.Gun());
		Fight.Start(diver, pirate);
		var ended = new List<Mission>();
		// Every completion is collected, so the assert below also proves it was raised once.
		Events.instance.AddListener<TacticalCompletedEvent>(e => ended.Add(e.Mission));

		// killed (by a status effect's damage), its body's death tells of it (AnimationController)
		Events.instance.Raise(new StatusDamageEvent { Character = diver, Damage = diver.Health });
		EngineLoop.Step(60);

		Assert.Equal(new[] { mission }, ended);
		Assert.True(mission.Failed);
	}

	[Fact]
	public void TheHitsAndKillsOfAWonMissionEarnTheShooterExperience()
	{
		newGame();
		var (objective, mission) = underWay();
		var shooter = objective.Inventory.Team.First();
		Fight.Arena(mission: mission);
		Fight.Place(shooter, new Vector3(1.5f, 1.5f));
		var pirate = Fight.Spawn("pirate", true, new Vector3(4.5f, 1.5f), Fight.Gun());
		shooter.ReplaceItem(Utils.CreateEquipmentInstance(Fight.Gun(attack: 40)));
		var others = objective.Inventory.Team.Where(c => c != shooter).ToList();
		// This is read before the fight, so the assert after completion measures only what the
		// mission adds.
		var experience = shooter.GameStats.TotalExperience;
		// Fight.Start returns whose turn comes first, and the attack below needs it to be the
		// shooter's.
		Assert.Same(shooter, Fight.Start(shooter, pirate));

		Events.instance.Raise(new ChooseAttackEvent { Attacker = shooter, Target = pirate, TargetLocation = pirate.Position });
		// This fails if the pirate is still alive after 600 steps; ten more steps let the kill
		// settle before the mission's tally is read.
		Assert.True(EngineLoop.StepUntil(() => pirate.Dead, 600));
		EngineLoop.Step(10);
		var earned = mission.Experiences[shooter];
		Assert.Equal(1, earned.Hits);
		Assert.Equal(new[] { pirate }, earned.Kills);

		// the last enemy down, the mission's goal is met (MissionManager)
		Events.instance.Raise(new TacticalCompletedEvent { Mission = mission });
		// The total rises by exactly the PlayerXP the tally earned, and the kill is counted for
		// the shooter alone.
		Assert.Equal(experience + earned.PlayerXP, shooter.GameStats.TotalExperience);
		Assert.True(earned.PlayerXP > 0);
		Assert.Equal(1, shooter.GameStats.Kills);
		Assert.All(others, c => Assert.Equal(0, c.GameStats.Kills));
	}

	[Fact]
	public void AnObjectiveAbortedFromItsMapAfterConfirmingEndsAbortedAndTheCrewGoesHome()
	{
		newGame();
		var (objective, _) = underWay();
		var scenes = new List<string>();
		Events.instance.AddListener<LoadSceneEvent>(e => scenes.Add(e.Name));
		var button = Make<AbortObjectiveButton>();
		EngineLoop.Step();
		// This is null until a click opens a confirm, and each OpenConfirmEvent replaces it, so
		// the second click's answer goes to a fresh prompt.
		System.Action<bool> confirm = null;
		Events.instance.AddListener<OpenConfirmEvent>(e => confirm = e.Action);

		ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		// called off: nothing changes
		confirm(false);
		Assert.True(objective.Active);
		Assert.Same(objective, GameState.CurrentObjective);

		ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		confirm(true);
		Assert.Equal(Objective.Status.Aborted, objective.ObjectiveStatus);
		Assert.False(objective.Active);
		Assert.Null(GameState.CurrentObjective);
		// Exactly one scene is loaded, Base, and only after the yes.
		Assert.Equal(new[] { "Base" }, scenes);
		// This counts the base team members found in the objective's team, which equals its size
		// when every one of the crew is back home.
		Assert.Equal(objective.Inventory.Team.Count, GameState.BaseInventory.Team.Count(objective.Inventory.Team.Contains));
	}
}
