using UnityEngine;

/// <summary>
/// Gives the prefabs a room of a mission is furnished with (cover, clutter, lights, windows, doors, set pieces), by room type.
/// </summary>
public interface IRoomElements
{
	GameObject[] GetElements(RoomElementsAsset.Type type, Room.Type roomType);
	GameObject[] GetCoverPrefabs(Room.Type roomType);
	GameObject[] GetClutterPrefabs(Room.Type roomType);
	GameObject[] GetExplosivePrefabs(Room.Type roomType);
	GameObject[] GetSetPiecePrefabs(Room.Type roomType);
	GameObject[] GetCeilingLightingPrefabs(Room.Type roomType);
	GameObject[] GetFloorLightingPrefabs(Room.Type roomType);
	GameObject[] GetWallLightingPrefabs(Room.Type roomType);
	GameObject[] GetWindowPrefabs(Room.Type roomType);
	GameObject[] GetWindowLargePrefabs(Room.Type roomType);
	GameObject[] GetDoorPrefabs(Room.Type roomType);
	GameObject[] GetDoorVertPrefabs(Room.Type roomType);
}
