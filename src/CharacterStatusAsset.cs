using UnityEngine;

/// <summary>
/// A status effect (stunned, burning, ...): the effect shown on the character and its stats
/// (Health: health change each turn, Turns: how long it lasts, CriticalChance: penalty to hit).
/// </summary>
[CreateAssetMenu(fileName = "Status_", menuName = "ScriptableObjects/Character/Status", order = 2)]
public class CharacterStatusAsset : ScriptableObject
{
	public CharacterStatus.Effect Status;

	public GameObject Prefab;

	public Sprite IconSmall;

	public Stats Stats;
}
