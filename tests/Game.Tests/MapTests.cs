/*
 * Tests the world map, area maps and generated mission maps for the links that movement rests on.
 * reach is a breadth-first search used over missions and over room coordinates. For missions,
 * connected resolves a mission's NodeConnections names to missions of its area. The movement tests
 * make GameState, start an Easy game, launch an objective and build a MapAreaScreenUI over its
 * current area. They then raise hover, select and move-complete events and check fuel, the current
 * mission and the current area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using UnityEngine;
using Xunit;

public class MapTests : SaveScene
{
	// The nodes reachable from the first one along the connections.
	static HashSet<T> reach<T>(T from, Func<T, IEnumerable<T>> next)
	{
		// seen starts with the first node, so the result always includes it. Where(seen.Add) both
		// marks and filters, so each node is queued once even where connections loop; for example,
		// A to B to A gives {A, B}.
		var seen = new HashSet<T> { from };
		var open = new Queue<T>(seen);
		while (open.Count > 0)
		{
			foreach (var n in next(open.Dequeue()).Where(seen.Add))
			{
				open.Enqueue(n);
			}
		}
		return seen;
	}

	/// <summary>
	/// First throws if a connection names no mission of the area, which fails the test.
	/// </summary>
	static IEnumerable<Mission> connected(MapArea area, Mission m) => m.NodeConnections.Select(id => area.Missions.First(o => o.NodeName == id));

	[Fact]
	public void AnObjectivesMapRunsFromItsStartAreaToItsGoalAndEachAreaFromStartToExit()
	{
		var zone = new WorldMap().Zones.First();
		var objective = new ObjectiveBuilder { Zone = zone, Mode = GameMode.Easy, Asset = AssetFinder.AllObjectives.First(o => o.Constraint != Objective.Constraint.Story) }.Objective;

		Assert.Same(objective.StartMapArea, objective.Path.First());
		Assert.Same(objective.GoalMapArea, objective.Path.Last());
		for (int i = 1; i < objective.Path.Count; i++)
		{
			// A distance of exactly 1 means side by side on the grid; a diagonal step would be
			// about 1.414.
			Assert.Equal(1f, Vector2.Distance(objective.Path[i - 1].GridLocation, objective.Path[i].GridLocation));
		}

		var area = objective.StartMapArea;
		area.Objective = objective;
		var start = area.Missions.Single(m => m.MissionType == MissionType.Start);
		Assert.Single(area.Missions, m => m.MissionType == MissionType.Exit || m.MissionType == MissionType.Final);
		// Every mission of the area is reachable from the start.
		Assert.Equal(area.Missions.Count, reach(start, m => connected(area, m)).Count);
		// Connections run both ways: each neighbour lists the mission back.
		Assert.All(area.Missions, m => Assert.All(connected(area, m), n => Assert.Contains(m.NodeName, n.NodeConnections)));
	}

	[Fact]
	public void MovingToAConnectedNodeSpendsFuelAndAnEmptyTankStopsTheMove()
	{
		var state = Make<GameState>();
		EngineLoop.Step();
		Events.instance.Raise(new SetGameModeEvent { GameMode = GameMode.Easy });
		var objective = GameState.Objectives.First();
		var sub = new Sub { Asset = AssetFinder.AllSubs.First(s => s.ID == "standard") };
		sub.Reset();
		objective.Inventory.AddSub(sub);
		Events.instance.Raise(new LaunchObjectiveEvent { Objective = objective });
		var area = GameState.CurrentMapArea;
		var screen = Make<MapAreaScreenUI>();
		Wire(screen, "nodePrefab", new GameObject("Node"));
		var outOfFuel = 0;
		Events.instance.AddListener<ShowOutOfFuelEncounterEvent>(e => outOfFuel++);
		screen.SetMapArea(area);
		EngineLoop.Step(2);

		var start = area.CurrentMission;
		// A neighbour that needs fuel, so the move has a cost to check; far is a mission not
		// connected to the start.
		var next = connected(area, start).First(m => m.FuelRequired > 0);
		var far = area.Missions.First(m => m != start && !start.NodeConnections.Contains(m.NodeName));
		// hovering a node draws the way there; moving off it takes that away and leaves the map's connection lines
		var lines = screen.transform.Cast<Transform>().Count(t => t.name == "Line");
		Assert.True(lines > 0);
		Events.instance.Raise(new HoverMapNodeEvent { Node = far });
		Events.instance.Raise(new HoverMapNodeEvent { Node = null });
		// Hovering adds lines for the way and unhovering removes them, leaving the count as it was
		// before.
		Assert.Equal(lines, screen.transform.Cast<Transform>().Count(t => t.name == "Line"));
		var fuel = state.Fuel;
		Assert.True(fuel > 0);
		Events.instance.Raise(new SelectMapNodeEvent { Node = far });
		Assert.Equal(fuel, state.Fuel);
		Events.instance.Raise(new SelectMapNodeEvent { Node = next });
		// Fuel is spent on selecting, before the move is stepped; for example, 10 fuel with
		// FuelRequired 2 leaves 8.
		Assert.Equal(fuel - next.FuelRequired, state.Fuel);
		// The 60 steps let the move finish before CurrentMission is checked.
		EngineLoop.Step(60);
		Assert.Same(next, area.CurrentMission);

		GameState.CurrentObjective.Inventory.Sub.Fuel = 0;
		// With the tank empty, selecting a fuelled node onward, not the way back to the start,
		// raises one out-of-fuel event and leaves the team at next.
		var onward = connected(area, next).First(m => m != start && m.FuelRequired > 0);
		Events.instance.Raise(new SelectMapNodeEvent { Node = onward });
		EngineLoop.Step(60);
		Assert.Equal(1, outOfFuel);
		Assert.Same(next, area.CurrentMission);
	}

	[Fact]
	public void ConfirmingTheExitNodeTakesTheTeamToTheNextAreaOnTheObjectivesWay()
	{
		Make<GameState>();
		EngineLoop.Step();
		Events.instance.Raise(new SetGameModeEvent { GameMode = GameMode.Easy });
		var objective = GameState.Objectives.First();
		Events.instance.Raise(new LaunchObjectiveEvent { Objective = objective });
		var area = GameState.CurrentMapArea;
		// The area after the current one on the objective's path; this needs the start not to be
		// the last area on the path.
		var next = objective.Path[objective.Path.IndexOf(area) + 1];
		var screen = Make<MapAreaScreenUI>();
		Wire(screen, "nodePrefab", new GameObject("Node"));
		screen.SetMapArea(area);
		EngineLoop.Step(2);
		OpenConfirmEvent confirm = null;
		Events.instance.AddListener<OpenConfirmEvent>(e => confirm = e);

		// Arriving at the exit only opens a confirm; the area changes once its Action is answered
		// true.
		Events.instance.Raise(new PlayerNodeMoveCompleteEvent { Node = area.Missions.Single(m => m.MissionType == MissionType.Exit) });
		Assert.Same(area, GameState.CurrentMapArea);
		confirm.Action(true);
		Assert.True(area.Completed);
		Assert.Same(next, GameState.CurrentMapArea);
		Assert.Equal(MissionType.Start, GameState.CurrentMapArea.CurrentMission.MissionType);
	}

	[Fact]
	public void AGeneratedMissionMapJoinsItsEntryExitAndEveryRoom()
	{
		foreach (var outcome in new[] { MissionEncounter.Outcome.Eliminate, MissionEncounter.Outcome.Hostage, MissionEncounter.Outcome.ShipToShip })
		{
			var mission = Mission.New(AssetFinder.AllMissions.First(m => m.ID == "arena"), MissionType.Pirates);
			mission.EncounterOutcome = new MissionEncounter.ScriptOutcome { Outcome = outcome };
			var map = ProceduralMap.New(mission);
			map.Initialize();

			var entry = map.GetRoom(Room.Type.Entry);
			Assert.NotNull(map.GetRoom(Room.Type.Exit));
			Assert.True(map.Rooms.Count() > 2);
			var steps = new[] { Vector2.up, Vector2.down, Vector2.left, Vector2.right };
			// Four-way steps over coordinates that exist join the map; every room's coordinate
			// must lie in that set.
			var joined = reach(entry.MapCoordinate.Value, c => steps.Select(s => c + s).Where(map.LocationExists));
			Assert.All(map.Rooms, r => Assert.Contains(r.MapCoordinate.Value, joined));
		}
	}
}
