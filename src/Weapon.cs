/*
 * Represents a weapon that exposes its asset's data through IWeapon: class, ranged type, stats,
 * audio clips, prefabs and animation clips all read through to the asset on each access. Its only
 * state of its own is the ammo capacity, the remaining ammo and an attack bonus, all starting at 0
 * and set by callers. The audio helpers choose which asset clip to hand to SoundManager based on
 * the duration and on which clips are assigned.
 */
using System;
using UnityEngine;

public class Weapon : Equipment, IWeapon
{
        /// <summary>
        /// Weapon families; TierCompareAsset checks a character's WeaponClasses against these to
        /// rank equal-tier weapons.
        /// </summary>
        public enum ClassType
    {
        None,
        Sniper,
        SMG,
        Bio,
        Shotgun,
        Launcher,
        Rifle,
        Heavy,
        Whaler,
        Android,
        Turret
    }

    #region IWeapon

    public WeaponType WeaponType
    {
        get
        {
            return asset.WeaponType;
        }
    }

    public UsableSpecial Special
    {
        get
        {
            return asset.Special;
        }
    }

    public EquipmentType EquipmentType
    {
        get
        {
            return asset.Type;
        }
    }

    #region EquipmentType Properties

        /// <summary>
        /// Class comes from the asset here, unlike UsableItem and ExplosiveCover, which always
        /// report None.
        /// </summary>
        public Weapon.ClassType Class                       { get { return asset.Class; } }
        public WeaponRangedType RangedType                  { get { return asset.RangedType; } }

    #endregion

    public StatusEffectStat[] GetAttackEffects()
    {
		return asset.Stats.GetAttackEffects();
    }

    public int GetEffectDefense(CharacterStatus.Effect effect)
    {
        return asset.Stats.GetEffectDefense(effect);
    }

    /// <summary>
    /// Per-instance values not taken from the asset; nothing in this class changes them except
    /// their setters.
    /// </summary>
    int ammoCount = 0;
    int ammoLeft = 0;
    int attackBonus = 0;

    public int AmmoCount
    {
        get
        {
            return ammoCount;
        }

        set
        {
            ammoCount = value;
        }
    }

    public int AmmoLeft
    {
        get
        {
            return ammoLeft;
        }

        set
        {
            ammoLeft = value;
        }
    }

    /// <summary>
    /// Goes through GetStatValue, whereas the numeric members below read asset.Stats directly.
    /// </summary>
    public bool AreaEffect
    {
        get
        {
            return GetStatValue(PlayerStat.Type.Area) > 0;
        }
    }

    /// <summary>
    /// Adds the stored bonus to the asset's Attack: an asset Attack of 12 with a bonus of 2 reads
    /// 14. Assigning replaces the bonus, not the total.
    /// </summary>
    public int Attack
    {
        get
        {
            return attackBonus + asset.Stats.GetStatValue(PlayerStat.Type.Attack);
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
            return asset.Stats.GetStatValue(PlayerStat.Type.Critical);
        
        }
    }

    public int Shots
    {
        get
        {
			return asset.Stats.GetStatValue(PlayerStat.Type.Shots);
        }
    }

    /// <summary>
    /// The int stat widens to float; Range and AreaAttackRange come straight from the asset's Range
    /// and Area stats.
    /// </summary>
    public float Range
    {
        get
        {
			return asset.Stats.GetStatValue(PlayerStat.Type.Range);
        }
    }

    public float AreaAttackRange
    {
        get
        {
			return asset.Stats.GetStatValue(PlayerStat.Type.Area);
        }
    }

    public float MuzzleDuration
    {
        get
        {
            return asset.MuzzleDuration;
        }
    }

    public float AnimSpeed
    {
        get
        {
            return asset.AnimSpeed;
        }
    }

    public float DelayDuration
    {
        get
        {
            return asset.DelayDuration;
        }
    }

    public float ShakeStrength
    {
        get
        {
            return asset.ShakeStrength;
        }
    }

    public float EmissionDuration
    {
        get
        {
            return asset.EmissionDuration;
        }
    }

    /// <summary>
    /// Same value as EmissionDuration.
    /// </summary>
    public float BeamDuration
    {
        get
        {
            return asset.EmissionDuration;
        }
    }
    public bool ScalingDamage
    {

        get 
        {
            return asset.ScalingDamage;
        }
    }

    public AudioClip ReloadClip
    {
        get
        {
			return asset.ReloadClip;
        }
    }

    public AudioClip ExplosionClip
    {
        get
        {
			return asset.ExplosionClip;
        }
    }

    #region Prefab Properties

    public GameObject SpawnPointPrefab
    {
        get
        {
            return asset.SpawnPointPrefab;
        }
    }

    public GameObject AmmoPrefab
    {
        get
        {
			return asset.AmmoPrefab;
        }
    }

    public GameObject MaskPrefab
    {
        get
        {
            return asset.MaskPrefab;
        }
    }


    #endregion

    #endregion

    #region Charge Properties

    public GameObject ChargePrefab
    {
        get
        {
            return asset.ChargePrefab;
        }
    }

    #endregion

    #region Shell Properties

    public GameObject ShellPrefab
    {
        get
        {
            return asset.ShellPrefab;
        }
    }

    #endregion

    #region Collider Properties



    public GameObject ColliderPrefab
    {
        get
        {
            return asset.ColliderPrefab;
        }
    }



    #endregion



    #region Animations

        public AnimationClip FireAnimation      { get { return asset.FireAnimation; } }
        public AnimationClip WarmupAnimation    { get { return asset.WarmupAnimation; } }
        public AnimationClip WrapupAnimation    { get { return asset.WrapupAnimation; } }

    #endregion

    #region Audio Emission

        /// <summary>
        /// Plays nothing unless the length is positive and a WarmClip is assigned; a length of 0
        /// keeps the warmup silent.
        /// </summary>
        public void PlayWarmupClip(float length)
        {
            if(length > 0 && asset.WarmClip != null)
            {
                SoundManager.PlayClipLoop(asset.WarmClip, length);
            }
        }
        /// <summary>
        /// Same guard as the warmup, using CoolClip.
        /// </summary>
        public void PlayCooldownClip(float length)
        {
            if(length > 0 && asset.CoolClip != null)
            {
                SoundManager.PlayClipLoop(asset.CoolClip, length);
            }
        }

        /// <summary>
        /// An assigned EmissionClip takes priority and goes to PlayClipLoop with EmissionDuration.
        /// Otherwise the plain Clip goes to PlayClip, and with neither set nothing plays.
        /// </summary>
        public void PlayFireClip()
        {

            if(asset.EmissionClip != null)
            {
                SoundManager.PlayClipLoop(asset.EmissionClip, asset.EmissionDuration);
            }
            else if(asset.Clip != null)
            {
                SoundManager.PlayClip(asset.Clip);
            }
        }
        #endregion
}   
