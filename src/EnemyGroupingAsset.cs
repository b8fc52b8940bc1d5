using UnityEngine;

/// <summary>
/// The enemies a faction fields at a difficulty: a pod, a large pod (with an alternative) and a boss.
/// </summary>
[CreateAssetMenu(fileName = "Enemies_", menuName = "ScriptableObjects/Character/Enemy Grouping", order = 4)]
public class EnemyGroupingAsset : ScriptableObject
{
	public Mission.Difficulty Difficulty;

	public Character.Faction Faction;

	public CharacterAsset[] Pod;

	public CharacterAsset[] LargePod;

	public CharacterAsset[] LargePodAlt;

	public CharacterAsset Boss;
}
