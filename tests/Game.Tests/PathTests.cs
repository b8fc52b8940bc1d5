using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;
using Xunit;

// A small arena as the Arena scene holds it: the AstarPath grid over the board (cells at x.5, y.5), walls as colliders on the
// WallCollision layer, and the BoardManager set up from them.
static class TestBoard
{
	public const int Width = 7, Height = 5;

	public static GameObject Wall(Vector2 center, Vector2 size)
	{
		var wall = new GameObject("wall") { layer = Layers.WallCollision };
		wall.transform.position = center;
		wall.AddComponent<BoxCollider2D>().size = size;
		return wall;
	}

	// scans the grid (the game's ScanPathfindingEvent, as ArenaManager sets it: uniform edge costs) and sets up the board
	public static BoardManager Build()
	{
		var astar = new GameObject("AstarPath").AddComponent<AstarPath>();
		var grid = (GridGraph)astar.data.AddGraph(typeof(GridGraph));
		// Node size 1, so there is one node for each unit cell.
		grid.SetDimensions(Width, Height, 1f);
		// Centred at (3.5, 2.5), so the grid spans 0..7 by 0..5 and node centres fall at x.5, y.5.
		grid.center = new Vector3(Width / 2f, Height / 2f, 0f);
		// The check covers a quarter-cell radius, so a cell beside a wall does not touch it and
		// stays walkable.
		grid.collision.diameter = 0.5f;
		grid.collision.mask = LayerMask.GetMask("WallCollision", "CeilingCollision", "Water", "DoorCollision", "DoorBlockCollision");
		// Diagonal steps cost the same as straight ones, which the step counts below rely on.
		grid.uniformEdgeCosts = true;

		var board = new GameObject("Board").AddComponent<BoardManager>();
		board.StartCoroutine(board.Setup());
		// Setup is a coroutine and is given frames to finish before the board is read.
		EngineLoop.Step(6);
		return board;
	}
}

public class PathTests : Scene
{
	static readonly Vector3 west = new Vector3(1.5f, 1.5f), east = new Vector3(5.5f, 1.5f), gap = new Vector3(3.5f, 4.5f);

	// a wall down the middle of the board (x 3.5, y 0.5 to 3.5) leaving a gap at the top row
	static BoardManager Walled()
	{
		TestBoard.Wall(new Vector2(3.5f, 2f), new Vector2(1f, 4f));
		return TestBoard.Build();
	}

	static Path FindPath(Vector3 from, Vector3 to)
	{
		Path found = null;
		// found is read straight after StartPath; if the callback has not run by then, it is null.
		AstarPath.StartPath(ABPath.Construct(from, to, p => found = p));
		return found;
	}

	[Fact]
	public void APathAcrossTheBoardGoesAroundTheWallThroughTheGap()
	{
		var board = Walled();
		Assert.False(board.GetNode(new Vector3(3.5f, 1.5f)).Node.Walkable);

		var path = FindPath(west, east);

		Assert.False(path.error);
		Assert.Equal(west, path.vectorPath.First());
		Assert.Equal(east, path.vectorPath.Last());
		// The path goes 3 steps up to (2.5, 4.5), one into the gap, one past it and 3 down: 8
		// steps, which is 9 points.
		Assert.Contains(gap, path.vectorPath);
		Assert.DoesNotContain(path.vectorPath, p => board.GetNode(p).IsWall);
		// up to the gap and down again, 8-neighbour steps of equal cost, no corner cut past the wall's end
		Assert.Equal(9, path.vectorPath.Count);
	}

	[Fact]
	public void TheMoveRangeStopsAtTheWallAndCountsTheStepsAroundIt()
	{
		Walled();
		List<Vector3> reachable = null;

		BoardUtility.ComputeReachable(west, 3, nodes => reachable = nodes.Select(n => (Vector3)n.position).ToList());

		// three steps reach every cell of the west side (x 0.5 to 2.5), none beyond the wall: the gap is four steps away
		Assert.Equal(15, reachable.Count);
		// Three columns by five rows gives the 15 cells counted.
		Assert.All(reachable, p => Assert.True(p.x < 3f, p.ToString()));
		// The far corner of the west side is exactly three steps from the start.
		Assert.Contains(new Vector3(2.5f, 4.5f), reachable);
	}

	[Fact]
	public void AClosedDoorBlocksThePathUntilItIsOpenedThenThePathGoesThroughIt()
	{
		// This wall fills the column from y 1 to 5 and leaves only row 0.5, where the door stands.
		TestBoard.Wall(new Vector2(3.5f, 3f), new Vector2(1f, 4f));
		var door = new GameObject("door") { layer = Layers.DoorBlockCollision };
		door.transform.position = new Vector3(3.5f, 0.5f);
		var block = door.AddComponent<BoxCollider2D>();
		TestBoard.Build();
		// With the door shut the east side cannot be reached, so the path ends short of it.
		Assert.NotEqual(east, FindPath(west, east).vectorPath.Last());

		// as Door opens: its block no longer collides, and the board hears of it
		block.enabled = false;
		GameEvents.Events.instance.Raise(new GameEvents.DoorOpenedEvent { DoorBlock = block });

		var path = FindPath(west, east);
		Assert.Equal(east, path.vectorPath.Last());
		// The door cell is the only way through that column.
		Assert.Contains(new Vector3(3.5f, 0.5f), path.vectorPath);
	}

	[Fact]
	public void AGoalWalledOffGivesThePathToTheNearestReachableCellSoTheAIsWaitForADistanceEnds()
	{
		// The wall fills the whole column, cutting the east side off.
		TestBoard.Wall(new Vector2(3.5f, 2.5f), new Vector2(1f, 5f));
		TestBoard.Build();

		var path = FindPath(west, east);
		int distance = -1;
		// The AI waits on this callback, so it has to be called even when the goal cannot be
		// reached.
		AI.AIUtil.GetPathDistance(west, east, len => distance = len);

		Assert.False(path.error);
		Assert.Equal(new Vector3(2.5f, 1.5f), path.vectorPath.Last());
		Assert.Equal(2, distance);
	}
}
