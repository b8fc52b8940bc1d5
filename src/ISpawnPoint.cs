using UnityEngine;

/// <summary>
/// A place in a room where an asset (character, NPC, environment piece) is spawned.
/// </summary>
public interface ISpawnPoint
{
	string SpawnTag { set; }
	string ActivateTag { get; set; }
	string ID { get; }
	ScriptableObject SpawnAsset { get; }
	Vector3 GetSpawnPoint();
}
