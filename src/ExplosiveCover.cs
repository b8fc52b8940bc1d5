/*
 * Adapts an attacking entity into an IWeapon for an area blast. Attack, critical, range and
 * status-effect values are read live from the Attacker's totals, while shots, ammo, class and type
 * are fixed constants. Attacker must be assigned before any stat-derived member is read, since
 * each one dereferences it.
 */
using UnityEngine;

public class ExplosiveCover : IWeapon
{
 
    /// <summary>
    /// Source of every variable value here; stats are fetched on each read, so changes to the
    /// entity's stats show up without rebuilding this object.
    /// </summary>
    public IEntity Attacker;

    public AudioClip ExplosionClip
    {
        get
        {
            return null;
        }
    }

    public float Range
    {
        get
        {
            return Attacker.GetTotalStatValue(PlayerStat.Type.Area);
        }
    }

    public float AreaAttackRange
    {
        get
        {
            return Attacker.GetTotalStatValue(PlayerStat.Type.Area);
        }
    }

    public int Attack
    {
        get
        {
			return Attacker.GetTotalStatValue(PlayerStat.Type.Attack);
        }
        set
        {

        }
    }

    public int Shots
    {
        get
        {
            // Always a single shot; AmmoLeft and AmmoCount likewise always read 1.
            return 1;
        }
    }
    public int Critical
    {
        get
        {
			return Attacker.GetTotalStatValue(PlayerStat.Type.Critical);
        }
    }

    public AmmoType AmmoType
    {
        get
        {
            return AmmoType.None;
        }
    }

    public int AmmoLeft
    {
        get
        {
			return 1;
        }

        set
        {
			
        }
    }
    public int AmmoCount
    {
        get
        {
            return 1;
        }

        set
        {
			
        }
    }


    public bool AreaEffect
    {
        get
        {
			return true;
        }
    }

    public StatusEffectStat[] GetAttackEffects()
    {
        return Attacker.GetAttackEffects();
    }

    public int GetEffectDefense(CharacterStatus.Effect effect)
    {
        return Attacker.GetEffectDefense(effect);
    }


    public Weapon.ClassType Class
    {
        get
        {
            return Weapon.ClassType.None;
        }
    }

    public UsableSpecial Special
    {
        get
        {
            return UsableSpecial.None;
        }
    }

    public WeaponType WeaponType
    {
        get
        {
            // Reported as an Area weapon with AreaEffect true, but with no equipment type, class
            // or special.
            return global::WeaponType.Area;
        }
    }

    public WeaponRangedType RangedType
    {
        get
        {
            return WeaponRangedType.None;
        }
    }

    public EquipmentType EquipmentType
    {
        get
        {
            return EquipmentType.None;
        }
    }


}
