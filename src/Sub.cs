/*
 * Represents one player sub: the mutable state saved with the game (lock flag, current health and
 * fuel, asset ID) paired with a SubAsset that supplies fixed stats, icons and text. The asset
 * reference itself is not serialized; OnDeserialized looks it up again by the saved ID, and most
 * properties read through it, so the asset must be loaded before use. Damage changes health and
 * raises game events, and the IStats members answer stat queries mostly from the asset's stats.
 */
using System;
using System.Linq;
using FullSerializer;
using UnityEngine;

[Serializable]
[fsObject(Processor = typeof(SerializableProcessor))]
public class Sub : ISerializable, IDamageable, IStats, IDisplay
{
    [SerializeField] private bool locked;
    [SerializeField] private int currentHealth;
    [SerializeField] private int currentFuel;
    /// <summary>
    /// Saved so OnDeserialized can find the asset again.
    /// </summary>
    [SerializeField] private string assetId;
    private SubAsset asset;

    public bool IsRented;

    public SubAsset Asset
    {
        get { return asset;  }
        set
        {
            // A null value is logged and keeps the current asset.
            loadAsset(value);
        }
    }

    public GameObject SubPrefab
    {
        get { return asset.Prefab; }
    }

    public String ID
    {
        get { return asset.ID;}
    }

    public bool Locked
    {
        get { return locked; }
        set { locked = value; }
    }

    public int CostRent
    {
        get { return asset.CostRent; }
    }

    public int UnlockLevel
    {
        get { return asset.UnlockLevel; }
    }

    public int Fuel
    {
        get { return currentFuel; }
        // Clamped at zero: Fuel = -3 stores 0.
        set { currentFuel = Mathf.Max(0, value); }
    }

    public Sprite PlayerIcon
    {
        get { return asset.IconSmall; }
    }

    public enum SpecialAbility
    {
        None,
        Revive
    }

    public SpecialAbility Special
    {
        get { return asset.Special; }
    }

    public void Reset()
    {
        currentFuel = GetStatValue(PlayerStat.Type.Fuel);
        // Health is read from the asset's stats directly because GetStatValue returns
        // currentHealth for Health; fuel has no override, so GetStatValue takes it from the asset.
        currentHealth = asset.Stats.GetStatValue(PlayerStat.Type.Health);
    }

    #region IDisplay
    public string NameDisplay
    {
        get
        {
            // A locked sub shows this fixed text instead of its translated name.
            if (locked) return "Locked";
            return asset.Name;
        }
    }

    public string DescriptionDisplay
    {
        get { return asset.Description; }
    }

    public string HelpDisplay
    {
        get { return ""; }
    }

    public Sprite IconDisplay
    {
        get { return asset.IconSmall; }
    }

    public Sprite IconLargeDisplay {
        get
        {
            if (asset.IconLarge != null)
                return asset.IconLarge;

            return asset.IconSmall;
        }
    }

    public Color ColorDisplay
    {
        get { return Color.white; }
    }
    #endregion

    #region IDamageable
    public int Health
    {
        get { return currentHealth; }
    }

    public int HealthMax
    {
        get { return asset.Stats.Health; }
    }

    public int Damage {
        set {
            // The value is added, so a hit passes a negative number: health 10 of 30 with Damage =
            // -15 clamps to 0 and raises the alert, while Damage = 5 gives 15 and a stats refresh.
            currentHealth = Mathf.Clamp(currentHealth + value, 0, HealthMax);
            if (currentHealth <= 0) {
                // At zero health an alert opens, and only its action, when run, aborts the current
                // objective.
                GameEvents.Events.instance.Raise(new GameEvents.OpenAlertEvent() {
                    Message = I2.Loc.ScriptLocalization.code_sub_damaged,
                    Action = () => {
                        GameEvents.Events.instance.Raise(new GameEvents.ObjectiveCompletedEvent() {
                            Objective = GameState.CurrentObjective,
                            Status = Objective.Status.Aborted
                        });
                    }
                });
            } else {
                GameEvents.Events.instance.Raise(new GameEvents.RefreshStatsEvent());
            }
        }
    }
    #endregion

    #region IStats
    public bool HasSpecial(UsableSpecial special)
    {
        return false;
    }

    public int GetStatValue(PlayerStat.Type stat)
    {
        if (stat == PlayerStat.Type.SubRevive)
            return reviveCount + Balancing.BaseSubReviveCount;

        if (stat == PlayerStat.Type.Health)
            return currentHealth;

        return asset.Stats.GetStatValue(stat);
    }

    private int reviveCount {
        get { return Special == SpecialAbility.Revive ? 1 : 0; }
    }

    public int GetTotalStatValue(PlayerStat.Type stat)
    {
        return GetStatValue(stat);
    }

    public string GetStatDisplayValue(PlayerStat.Type stat)
    {
        return GetStatValue(stat).ToString();
    }

    public string GetTotalStatDisplayValue(PlayerStat.Type stat)
    {
        return GetStatDisplayValue(stat);
    }

    /// <summary>
    /// Subs have no settable stats, effects or specials: this setter ignores its input and the
    /// members below return empty arrays or zero.
    /// </summary>
    public void SetStatValue(PlayerStat.Type stat, int value)
    {
    }

    public StatusEffectStat[] GetAllEffects()
    {
        return new StatusEffectStat[0];
    }

    public StatusEffectStat[] GetAttackEffects()
    {
        return new StatusEffectStat[0];
    }

    public UsableSpecial[] GetAllSpecials()
    {
        return new UsableSpecial[0];
    }

    public int GetEffectDefense(CharacterStatus.Effect effect)
    {
        return 0;
    }
    #endregion

    #region ISerializable
    public void OnSerializing()
    {
    }

    public void OnDeserialized()
    {
        loadAsset(AssetFinder.AllSubs
            .Where((s) => s.ID == assetId)
            .FirstOrDefault());
    }
    #endregion

    private void loadAsset(SubAsset asset)
    {
        if (asset != null)
        {
            this.asset = asset;
            assetId = asset.ID;
        }
        else
        {
            // Logged with the previously stored ID, since assetId changes only when an asset is
            // found.
            Debug.LogError("Unable to find sub asset for " + assetId);
        }
    }
}
