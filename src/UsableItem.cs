/*
 * Wraps a usable equipment item that can also act as a weapon. Presentation, type and audio come
 * from the asset, and numeric values come from GetStatValue. The per-use counters live in a
 * UsableManager built in loadAsset from the Cooldown, Turns and Uses stats. Use, CanUse, Increment
 * and Reset delegate to that manager, and members that read it throw a NullReferenceException
 * until loadAsset has run.
 */
using System;using System.Linq;
using UnityEngine;

public class UsableItem : Equipment, IUsable, IWeapon
{

    /// <summary>
    /// Created fresh on each loadAsset call; holds the Uses, TurnsLeft and Cooldown counters, and
    /// its Uses also feeds AmmoLeft.
    /// </summary>
    UsableManager mgr;

    #region IUsable

    public AudioClip UseClip
    {
        get
        {
            return asset.Clip;
        }
    }

    public string ID
    {
        get
        {
            // Uses the Unity object name of the asset, not its ID field.
            return asset.name;
        }
    }

    public void Extend(IUsable item)
    {
        
    }
    #endregion

    #region IWeapon

    public AudioClip ExplosionClip
    {
        get
        {
            return asset.ExplosionClip;
        }
    }

    public StatusEffectStat[] GetAttackEffects()
    {
        return asset.Stats.GetAttackEffects();
    }

    public int GetEffectDefense(CharacterStatus.Effect effect)
    {
        return asset.Stats.GetEffectDefense(effect);
    }

    public UsableSpecial Special
    {
        get
        {
            return asset.Special;
        }
    }

    #region AI

    public AI.AIDecision AIDecision
    {
        get
        {
            return Asset.AIDecision;
        }
    }

    #endregion

    public WeaponType WeaponType
    {
        get
        {
            return asset.WeaponType;
        }
    }

    public WeaponRangedType RangedType
    {
        get
        {
            return asset.RangedType;
        }
    }

    public EquipmentType EquipmentType
    {
        get
        {
            return asset.Type;
        }
    }

    private int attackBonus = 0;   
    /// <summary>
    /// The setter stores a bonus rather than the total: with an Attack stat of 10, assigning 3
    /// makes this read 13.
    /// </summary>
    public int Attack
    {
        get
        {            
            return attackBonus + GetStatValue(PlayerStat.Type.Attack);
        }
        set
        {
            attackBonus = value;
        }
    }
    public int Critical
    {
        get
        {
            return GetStatValue(PlayerStat.Type.Critical);
        }
    }
    public int Shots
    {
        get
        {
            return 1;
        }
    }

    public float AreaAttackRange
    {
        get
        {
            return GetStatValue(PlayerStat.Type.Area);
        }
    }

    public float Range
    {
        get
        {
            return GetStatValue(PlayerStat.Type.Range);
        }
    }

    /// <summary>
    /// Ammo maps onto uses: AmmoLeft is the manager's Uses and AmmoCount is the Uses stat, so a
    /// three-use item reads 3 of 3 right after loading.
    /// </summary>
    public int AmmoLeft
    {
        get
        {
            return mgr.Uses;
        }

        set
        {
            
        }
    }

    public int AmmoCount
    {
        get
        {
            return MaxUses;
        }

        set
        {
            
        }
    }

    public Weapon.ClassType Class
    {
        get
        {
            return Weapon.ClassType.None;
        }
    }

    /// <summary>
    /// Counts as an area item whenever its Area stat is above zero.
    /// </summary>
    public bool AreaEffect
    {
        get
        {
            return GetStatValue(PlayerStat.Type.Area) > 0;
        }
    }

    public AudioClip SoundEffect
    {
        get
        {
            return Asset.SoundEffect;
        }
    }

    #endregion

    #region IUsable

    public bool CanUse()
    {
        return mgr.CanUse();
    }

    public void Use()
    {
        mgr.Use();
    }

    public void Increment()
    {
        mgr.Increment();
    }

    public void Reset()
    {
        mgr.Reset();
    }

    public bool All
    {
        get
        {
            return false;
        }
    }

    public bool Self
    {
        get
        {
            return asset.Self;
        }
    }
    public bool RequireLocation
    {
        get
        {
            return asset.RequireLocation;
        }
    }

    /// <summary>
    /// Reading gives the Uses stat, but assigning overwrites the manager's Uses. Setting 5 makes
    /// UsesLeft read 5 while MaxUses still reports the stat.
    /// </summary>
    public int MaxUses
    { 
        get
        {
            return GetStatValue(PlayerStat.Type.Uses);
        }
        set
        { 
            mgr.Uses = value;
        } 
    }

    public int UsesLeft
    { 
        get { return mgr.Uses; } 
    }

    public int TurnsLeft
    { 
        get { return mgr.TurnsLeft; }
    }

    public int CooldownLeft
    { 
        get { return mgr.Cooldown; } 
    }

    public int Cooldown
    {
        get
        {
            return 0;
        }
    }

    public bool IsWeaponType
    {
        get
        {
            return asset.WeaponType != WeaponType.None;
        }
    }

    public GameObject SpawnPointPrefab
    {
        get
        {
            return asset.SpawnPointPrefab;
        }
    }
    #endregion

    /// <summary>
    /// Runs the base load first, then seeds a new manager from the stats; loading again therefore
    /// discards the previous counters.
    /// </summary>
    protected override void loadAsset(EquipmentAsset item)
    {
        base.loadAsset(item);
        mgr = new UsableManager
        {
            Cooldown = GetStatValue(PlayerStat.Type.Cooldown),
            TurnsLeft = GetStatValue(PlayerStat.Type.Turns),
            Uses = GetStatValue (PlayerStat.Type.Uses)
        };
    }
}
