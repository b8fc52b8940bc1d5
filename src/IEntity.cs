using UnityEngine;

/// <summary>
/// Anything on the board that can attack, be attacked or be talked to: characters, cover, area damage, NPCs.
/// </summary>
public interface IEntity
{
	GameObject Object { get; set; }
	Vector3 Position { get; }
	string Name { get; }
	int Attack { get; }
	int Critical { get; }
	float Range { get; }
	bool Dead { get; }
	bool ReallyDead { get; }
	bool IsPlayerCharacter { get; }
	IWeapon Weapon { get; }
	Dialog.DialogTree Dialog { get; }
	StatusEffectStat[] GetAttackEffects();
	int GetEffectDefense(CharacterStatus.Effect effect);
	int GetTotalStatValue(PlayerStat.Type stat);
}
