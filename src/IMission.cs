using UnityEngine;

// The scene's mission manager (on the object tagged "Mission Manager"), as the level's parts see it.
public interface IMission
{
	Bounds LevelBounds { get; }
	Bounds SpawnBounds { get; }
	Vector3 MapOrigin { get; }
	GameObject LevelParent { get; }
}
