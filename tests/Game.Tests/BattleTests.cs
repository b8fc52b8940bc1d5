using System.Collections.Generic;
using System.Linq;
using GameEvents;
using Pathfinding;
using UnityEngine;
using Xunit;

// The battle as the Arena scene runs it: the BattleManager stepped by its Animator's state machine (Animators/BattleManager),
// characters on the board walked along their moves' paths by CharacterMove.
public class BattleTests : Scene
{
	// a crew member put on the board by ArenaManager from a prefab carrying the character's classes (here its mover)
	static Character OnBoard(string name, Vector3 at, int speed = 0)
	{
		var asset = ScriptableObject.CreateInstance<CharacterAsset>();
		asset.ID = asset.Name = name;
		asset.Class = Character.ClassType.Butcher;
		var character = new CharacterAssembly { Asset = asset }.GetPlayerCharacter();
		// Speed sets who goes first: "quick" with 5 more speed takes the first turn.
		character.Stats.AddStatValue(PlayerStat.Type.Speed, speed);

		var prefabs = new GameObject("Prefabs");
		// The prefab's parent is inactive, so the prefab's own components never start; only the
		// clones ArenaManager makes do.
		prefabs.SetActive(false);
		var prefab = new GameObject("Player") { tag = "Player" };
		prefab.transform.SetParent(prefabs.transform);
		prefab.AddComponent<CharacterMove>();
		ArenaManager.CreateCharacter(character, at, prefab);
		return character;
	}

	[Fact]
	public void ABattleStartedByTheMissionStepsToTheTurnOfTheFirstInTheQueue()
	{
		var manager = new GameObject("BattleManager");
		// The BattleManager's steps are driven by this Animator controller's state machine;
		// without it the battle does not advance.
		manager.AddComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animators/BattleManager");
		manager.AddComponent<BattleManager>();
		var team = new List<Character> { OnBoard("slow", Vector3.zero), OnBoard("quick", Vector3.right, 5) };
		Character turn = null;
		Events.instance.AddListener<StartTurnEvent>(e => turn = e.Character);
		// One step lets the manager start before the battle events are raised.
		EngineLoop.Step();

		// as MissionManager.startBattle raises them
		Events.instance.Raise(new StartBattleEvent());
		Events.instance.Raise(new JoinBattleEvent { Pod = team });
		Events.instance.Raise(new AllJoinedBattleEvent());

		// the quicker goes first (initiative)
		Assert.True(EngineLoop.StepUntil(() => turn != null, 300));
		Assert.Same(team[1], turn);
		Assert.Same(team[1], BattleManager.CurrentAttacker);
		Assert.True(BattleManager.InBattle);
		Assert.True(BattleManager.CanAcceptInput);
	}

	[Fact]
	public void AMoveAlongItsPathReachesTheGoalWaypointByWaypointAndCompletes()
	{
		// The wall spans x 3 to 4 and y 0 to 4, which blocks the straight line at y 1.5 from x 1.5
		// to 5.5, so the path has to bend around it.
		TestBoard.Wall(new Vector2(3.5f, 2f), new Vector2(1f, 4f));
		TestBoard.Build();
		Vector3 start = new Vector3(1.5f, 1.5f), goal = new Vector3(5.5f, 1.5f);
		var walker = OnBoard("walker", start);
		Path path = null;
		// The path is used on the next line, so this relies on the callback having run within
		// StartPath.
		AstarPath.StartPath(ABPath.Construct(start, goal, p => path = p));
		var move = new Move { Mover = walker, Type = MoveType.Walk, Path = path, Target = goal };
		var waypoints = new List<Vector3>();
		Move completed = null;
		Events.instance.AddListener<MoveWaypointReachedEvent>(e => waypoints.Add(e.Waypoint));
		Events.instance.AddListener<MoveCompletedEvent>(e => completed = e.Move);

		// as CharacterBattle raises it for a walk
		Events.instance.Raise(new MoveToEvent { Character = walker, Move = move });
		Assert.True(walker.IsMoving);

		Assert.True(EngineLoop.StepUntil(() => completed != null, 600));
		Assert.Same(move, completed);
		// The path's first point is the start, where the walker already stands, so it raises no
		// waypoint event.
		Assert.Equal(path.vectorPath.Skip(1), waypoints);
		// Assert.Equal goes through Equals, which compares exactly, unlike the approximate == used
		// elsewhere.
		Assert.Equal(goal, walker.Position);
		Assert.False(walker.IsMoving);
	}
}
