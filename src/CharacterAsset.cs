using UnityEngine;

/// <summary>
/// A kind of character (an enemy, a turret, a boss or a companion): who it is, what it carries and how its AI plays.
/// Built into a Character by CharacterAssembly.
/// </summary>
[CreateAssetMenu(fileName = "Character_", menuName = "ScriptableObjects/Character/Character", order = 0)]
public class CharacterAsset : ScriptableObject
{
	/// <summary>
	/// Key of the asset, kept in saves
	/// </summary>
	public string ID;

	/// <summary>
	/// Name shown; empty for a random name
	/// </summary>
	public string Name;

	public Character.Faction Faction;

	public Character.ClassType Class;

	public int Level = 1;

	/// <summary>
	/// Null for a random gender
	/// </summary>
	public CharacterBody.GenderType Gender = CharacterBody.GenderType.Null;

	public VoicePack Voice;

	/// <summary>
	/// Base stats: Health, Attack, Armor, Moves, ...
	/// </summary>
	public Stats Stats;

	/// <summary>
	/// Equipment always carried (weapon, armor, usables) and body parts
	/// </summary>
	public EquipmentAsset[] Inventory;

	/// <summary>
	/// Body parts picked at random, one of each type
	/// </summary>
	public EquipmentAsset[] InventoryRand;

	/// <summary>
	/// Experience a character earns for killing this one
	/// </summary>
	public int XpEarned;

	public Vector3 SpriteScale = Vector3.one;

	public GameObject HitEffectPrefab;

	public GameObject DeathEffectPrefab;

	public Strategy AIPositioning;

	public Strategy AIOffense;

	public Strategy AIDefense;

	public StrategyType AIPriority;

	public StrategyType AIPriority2;
}
