using UnityEngine;
using Xunit;

// The board reads the scene's colliders through Physics2D (BoardManager.Setup): what they make of a cell is what sight and cover rest on.
public class PhysicsTests : Scene
{
	// a wall down the middle of the board (x 3.5, y 0.5 to 3.5) leaving a gap at the top row
	static BoardManager Walled()
	{
		TestBoard.Wall(new Vector2(3.5f, 2f), new Vector2(1f, 4f));
		return TestBoard.Build();
	}

	[Fact]
	public void AWallColliderBlocksSightAcrossTheBoardButNotAlongTheOpenRow()
	{
		Walled();

		// The row at y 1.5 crosses the wall's cell.
		Assert.False(BoardUtility.CanSee(new Vector3(1.5f, 1.5f), new Vector3(5.5f, 1.5f)));
		// The top row runs through the gap.
		Assert.True(BoardUtility.CanSee(new Vector3(1.5f, 4.5f), new Vector3(5.5f, 4.5f)));
	}

	[Fact]
	public void ACellBesideAWallHasHeavyCoverTowardsItAndAnOpenCellNone()
	{
		var board = Walled();

		// This cell is next to the wall cell at (3.5, 1.5), so it has one heavy cover facing +x.
		var cover = board.GetSurroundingCover(new Vector3(2.5f, 1.5f));

		Assert.Equal(CoverType.Heavy, Assert.Single(cover).Type);
		Assert.Equal(Vector3.right, cover[0].Direction);
		// This cell has no wall beside it.
		Assert.False(board.DoesLocationHaveCover(new Vector3(1.5f, 1.5f)));
	}
}
