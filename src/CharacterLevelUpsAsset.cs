using UnityEngine;

/// <summary>
/// Experience needed for each character level.
/// </summary>
[CreateAssetMenu(fileName = "LevelUps", menuName = "ScriptableObjects/Character/Level Ups", order = 5)]
public class CharacterLevelUpsAsset : ScriptableObject
{
}
