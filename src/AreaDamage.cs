/*
 * Acts as an IEntity for area damage: identity, attack effects, effect defense and stat totals are
 * forwarded to the Attacker, attack, critical and range come from the weapon, and everything else
 * returns fixed values. As a result, the entity cannot be selected, interacted with or damaged.
 */
using UnityEngine;

public class AreaDamage : IEntity {
	public IEntity Attacker;

	/// <summary>
	/// An explicitly set weapon takes priority; otherwise the getter falls back to the Attacker's
	/// weapon.
	/// </summary>
	IWeapon weapon;
	public IWeapon Weapon { 
		get {
			if(weapon == null && Attacker != null) {
				return Attacker.Weapon;
			}
			return weapon;
		}
		set {
			weapon = value;
		}
	}

	public bool IsPlayerCharacter { get { return false; } }

	/// <summary>
	/// With no attacker, the result is an empty array rather than null.
	/// </summary>
	public StatusEffectStat[] GetAttackEffects() {
		if(Attacker != null) {
			return Attacker.GetAttackEffects();
		}
		return new StatusEffectStat[]{ };
	}

	/// <summary>
	/// This method, GetTotalStatValue and Name read Attacker without a null check, so Attacker must
	/// be set before they are used.
	/// </summary>
	public int GetEffectDefense(CharacterStatus.Effect effect) {
		return Attacker.GetEffectDefense(effect);
	}
	
	public int GetTotalStatValue(PlayerStat.Type stat) {
		return Attacker.GetTotalStatValue(stat);
	}
	
	public GameObject Object { get; set; }
	public Vector3 Position { get { return Object != null ? Object.transform.position : Vector3.zero; } }
	public Bounds Bounds { get { return new Bounds(); } }
	
	public Dialog.DialogTree Dialog { get { return null; } }

	public string Name { get { return Attacker.Name; } }
	public Sprite Avatar { get { return null; } }

	/// <summary>
	/// These read through the Weapon property, so the fallback to the attacker's weapon applies to
	/// them too.
	/// </summary>
	public int Attack { get { return Weapon.Attack; } }
	public int Critical { get { return Weapon.Critical; } }
	public int Armor { get { return 0; } }
	public int Strength { get { return 0; } }
	public int Dexterity { get { return 0; } }
	public int Agility { get { return 0; } }
	public int Speed { get { return 0; } }
	public float Range { get { return Weapon.AreaAttackRange; } }
	
	public bool IsVisible { get { return true; } set { } }
	public bool IsDefending { get { return false; } set { } }

	public bool Dead { get { return false; } }
	public bool ReallyDead { get { return false; } }
	public bool CanAttack { get { return true; } }
	public bool CanInteract { get { return false; } }
	public bool CanReceiveDamage { get { return false; } }
	public WeaponType WeaponType { get { return WeaponType.Area; } } 
	public bool IsSelectable { get { return false; } }
	public bool IsDisplayOnly { get { return false; } }
}
