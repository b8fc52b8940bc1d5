using UnityEngine;

/// <summary>
/// Experience needed for each character level.
/// </summary>
[CreateAssetMenu(fileName = "LevelUps", menuName = "ScriptableObjects/Character/Level Ups", order = 5)]
public class CharacterLevelUpsAsset : ScriptableObject
{
	/// <summary>
	/// Experience[n] is the experience needed to go from level n to level n + 1
	/// </summary>
	public int[] Experience;
}
