using UnityEngine;

// The physics layers of the project (Tags and Layers settings) and the masks built from them.
public static class Layers
{
	public static readonly int Door = LayerMask.NameToLayer("Door");
	public static readonly int DoorCollision = LayerMask.NameToLayer("DoorCollision");
	public static readonly int DoorBlockCollision = LayerMask.NameToLayer("DoorBlockCollision");
	public static readonly int WallCollision = LayerMask.NameToLayer("WallCollision");
	public static readonly int CeilingCollision = LayerMask.NameToLayer("CeilingCollision");
	public static readonly int MinimapBlip = LayerMask.NameToLayer("MinimapBlip");
	public static readonly int Cover = LayerMask.NameToLayer("Cover");
	public static readonly int Water = LayerMask.NameToLayer("Water");
	public static readonly int Character = LayerMask.NameToLayer("Character");

	// cover objects, and walls and ceilings (BoardManager makes these heavy cover where no cover object stands)
	public static bool IsCover(int layer)
	{
		return layer == Cover || layer == WallCollision || layer == CeilingCollision;
	}

	// walls a character can't see or walk through
	public static int GetWallLayers()
	{
		return 1 << WallCollision | 1 << CeilingCollision;
	}

	// what blocks line of sight
	public static int GetObstructionLayers()
	{
		return GetWallLayers() | 1 << DoorCollision | 1 << DoorBlockCollision;
	}

	// what blocks sound: solid walls only, doors let it through
	public static int GetAudibleObstructionLayers()
	{
		return GetWallLayers();
	}

	public static int GetCoverNonSpawnableLayers()
	{
		return GetObstructionLayers() | 1 << Cover | 1 << Water | 1 << Character;
	}

	public static int GetCharacterNonSpawnableLayers()
	{
		return GetObstructionLayers() | 1 << Cover | 1 << Water;
	}
}
