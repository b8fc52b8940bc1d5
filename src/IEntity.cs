using UnityEngine;

/// <summary>
/// Anything on the board that can attack, be attacked or be talked to: characters, cover, area damage, NPCs.
/// </summary>
public interface IEntity
{
	GameObject Object { get; set; }
	Vector3 Position { get; }
	string Name { get; }
	Sprite Avatar { get; }
	int Attack { get; }
	int Critical { get; }
	int Armor { get; }
	float Range { get; }
	bool IsDefending { get; set; }
	bool IsVisible { get; set; }
	bool IsSelectable { get; }
	bool IsDisplayOnly { get; }
	bool Dead { get; }
	bool ReallyDead { get; }
	bool CanAttack { get; }
	bool CanInteract { get; }
	bool CanReceiveDamage { get; }
	bool IsPlayerCharacter { get; }
	IWeapon Weapon { get; }
	Dialog.DialogTree Dialog { get; }
	StatusEffectStat[] GetAttackEffects();
	int GetEffectDefense(CharacterStatus.Effect effect);
	int GetTotalStatValue(PlayerStat.Type stat);
}
