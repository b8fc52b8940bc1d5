/*
 * Runtime, serializable state of one environment object that can be damaged, attacked with or
 * talked to. Setting Asset loads the asset's stats into a private Stats and builds a dialog tree
 * from it. After deserialization, OnDeserialized finds the asset again by the stored assetId and
 * reloads it. Most combat members read that Stats object directly; the total-value getters catch a
 * missing one and return zero instead.
 */
using System;
using Dialog;
using FullSerializer;
using UnityEngine;
using I2.Loc;

[fsObject(Processor = typeof(SerializableProcessor))]
[Serializable]
public class EnvironmentDetails : IEntity, ISerializable, IDamageable
{
    private Stats stats = null;

    private EnvironmentAsset asset;

    [SerializeField]
    private string assetId;

    public EnvironmentAsset Asset
    {
        get
        {
            return asset;
        }
        set
        {
            // A null value is ignored and leaves the previous asset in place.
            if (value != null)
            {
                loadAssetData(value);
            }
        }
    }

    [fsIgnore]
    public DialogTree Dialog { get; set; }
    [fsIgnore]
    public GameObject Object { get; set; }

    /// <summary>
    /// An explicitly set position overrides the game object's. If neither exists, a warning is
    /// logged and the zero vector is returned.
    /// </summary>
    private Vector3? position;
    public Vector3 Position
    {
        get
        {
            if (position != null) return (Vector3)position;
            if (Object != null)
            {
                return Object.transform.position;
            }
            Debug.LogWarning("no object defined");
            return new Vector3();
        }
        set
        {
            position = value;
        }
    }

    public Bounds Bounds
    {
        get
        {
            // Object must be set. A missing collider gives an empty default Bounds.
            var coll = Object.GetComponent<Collider2D>();
            if (coll != null)
            {
                return coll.bounds;
            }
            return default(Bounds);
        }
    }

    public bool IsPlayerCharacter
    {
        get
        {
            return false;
        }
    }

    public int HealthMax
    {
        get
        {
            return StatCalculator.GetHealthMax(this);
        }
    }

    public int Damage
    {
        set
        {
            // Damage applies only to objects with positive max health, and a negative value heals.
            // Example: with Health 10, Damage = 4 leaves 6 and plays the damage clip; a further
            // Damage = 6 leaves 0, so Dead is true and the destroy clip plays instead.
            if (HealthMax > 0)
            {
                stats.AddStatValue(PlayerStat.Type.Health, -1 * value);
                if (Dead && asset != null && asset.DestroyClip != null)
                {
                    SoundManager.PlayClip(asset.DestroyClip);
                }
                else if (value > 0 && asset != null && asset.DamageClip != null)
                {
                    SoundManager.PlayClip(asset.DamageClip);
                }
            }
        }
    }

    public int Health
    {
        get
        {
            if (stats != null)
            {
                return stats.GetStatValue(PlayerStat.Type.Health);
            }
            return 0;
        }
    }
    public StatusEffectStat[] GetAllEffects()
    {
        return GetAttackEffects();
    }
    public StatusEffectStat[] GetAttackEffects()
    {
        // Every attack carries one effect: Crippled with an AttackChance of 50.
        var effect = new StatusEffectStat();
        effect.Effect = CharacterStatus.Effect.Crippled;
        effect.AttackChance = 50;
        return new [] {
            effect,
        };
    }
    public int GetEffectDefense(CharacterStatus.Effect effect)
    {
        return 0;
    }
    public string GetTotalStatDisplayValue(PlayerStat.Type stat)
    {
        // A missing Stats surfaces as a NullReferenceException and is shown as "0".
        try
        {
            var value = GetTotalStatValue(stat);
            return value.ToString();
        }
        catch (NullReferenceException)
        {
            return "0";
        }
    }
    public int GetTotalStatValue(PlayerStat.Type stat)
    {
        try
        {
            return stats.GetStatValue(stat);
        }
        catch (NullReferenceException)
        {
            return 0;
        }
    }

    public float Range
    {
        get
        {
            return 0f;
        }
    }

    public int Attack
    {
        get
        {
            return stats.GetStatValue(PlayerStat.Type.Attack);
        }
    }

    public int Critical
    {
        get
        {
            return stats.GetStatValue(PlayerStat.Type.Critical);
        }
    }

    public int Armor
    {
        get
        {
            return stats.GetStatValue(PlayerStat.Type.Armor);
        }
    }

    [fsIgnore]
    public bool IsDefending { get; set; }

    [fsIgnore]
    public bool IsVisible
    {
        get
        {
            return true;
        }
        set
        {

        }
    }

    [fsIgnore]
    public bool IsAlerted { get; set; }

    /// <summary>
    /// Health is 0 when there are no stats, so an object with no loaded asset counts as dead and
    /// cannot receive damage.
    /// </summary>
    public bool Dead
    {
        get
        {
            return Health <= 0;
        }
    }

    public bool ReallyDead
    {
        get
        {
            return Dead;
        }
    }

    public IWeapon Weapon
    {
        get
        {
            // Each read creates a new weapon object, with this entity as the attacker.
            return new ExplosiveCover() { Attacker = this };
        }
    }

    public bool CanAttack
    {
        get
        {
            return !Dead;
        }
    }

    public bool CanInteract
    {
        get
        {
            return Dialog != null;
        }
    }

    public bool CanReceiveDamage
    {
        get
        {
            return Health > 0;
        }
    }

    public WeaponType WeaponType
    {
        get
        {
            // Objects with positive Attack use an area attack; all others have no weapon type.
            return Attack > 0 ? WeaponType.Area : WeaponType.None;
        }
    }

    public float AreaAttackRange
    {
        get
        {
            return stats.GetStatValue(PlayerStat.Type.Area);
        }
    }

    public bool IsSelectable
    {
        get
        {
            return !Dead;
        }
    }

    public bool IsDisplayOnly
    {
        get
        {
            return false;
        }
    }

    public CoverType CoverType
    {
        get
        {
            return asset.Type;
        }
    }

    public bool HasSpecial(UsableSpecial special)
    {
        return false;
    }

    public int GetStatValue(PlayerStat.Type stat)
    {
        return stats.GetStatValue(stat);
    }

    public string GetStatDisplayValue(PlayerStat.Type stat)
    {
        return stats.GetStatDisplayValue(stat);
    }

    public void SetStatValue(PlayerStat.Type stat, int value)
    {
        stats.SetStatValue(stat, value);
    }

    public UsableSpecial[] GetAllSpecials()
    {
        return new UsableSpecial[] { };
    }

    public string Name
    {
        get
        {
            if (asset != null)
            {
                return asset.Name;
            }
            return "";
        }
    }

    public Sprite Avatar
    {
        get
        {
            if (asset != null)
            {
                return asset.Avatar;
            }
            return null;
        }
    }
    /// <summary>
    /// The equipment type is ignored.
    /// </summary>
    public int GetTotalStatValue(PlayerStat.Type stat, EquipmentType type)
    {
        return stats.GetStatValue(stat);
    }

    private void loadAssetData(EnvironmentAsset asset)
    {
        this.assetId = asset.ID;
        this.asset = asset;
        // Stats is replaced on every load, which discards any damage taken before.
        stats = new Stats();
        stats.CopyStats(asset.Stats);
        if (asset.Dialog != null)
        {
            this.Dialog = new DialogTree()
            {
                DialogAsset = asset.Dialog
            };
        }
    }

    /// <summary>
    /// Refills health to HealthMax. It does nothing before an asset has been loaded.
    /// </summary>
    public void ResetHealth()
    {
        if (stats != null)
        {
            SetStatValue(PlayerStat.Type.Health, HealthMax);
        }
    }

    public void OnSerializing()
    {

    }

    public virtual void OnDeserialized()
    {
        // Searches all environment assets for a matching name-based ID. If none is found, it logs
        // an error and leaves the data unloaded, so stat reads that are not guarded will then
        // throw.
        var asset = System.Array.Find(AssetFinder.AllEnvironment, x => x.ID == assetId);
        if (asset != null)
        {
            loadAssetData(asset);
        }
        else
        {
            Debug.LogError("Unable to find asset for ID: " + assetId);
        }
    }

}
