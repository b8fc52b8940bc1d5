using UnityEngine;

/// <summary>
/// Anything that deals an attack: weapons, usable items, exploding cover.
/// </summary>
public interface IWeapon
{
	int Attack { get; set; }
	int Critical { get; }
	int Shots { get; }
	float Range { get; }
	float AreaAttackRange { get; }
	bool AreaEffect { get; }
	int AmmoLeft { get; set; }
	int AmmoCount { get; set; }
	AmmoType AmmoType { get; }
	Weapon.ClassType Class { get; }
	UsableSpecial Special { get; }
	WeaponType WeaponType { get; }
	EquipmentType EquipmentType { get; }
	AudioClip ExplosionClip { get; }
	StatusEffectStat[] GetAttackEffects();
}
