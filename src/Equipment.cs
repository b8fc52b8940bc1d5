using System.Linq;
using UnityEngine;
using FullSerializer;
using System;

/// <summary>
/// Only id and filename are kept for serialization. The asset itself is NonSerialized and is found
/// again by id in OnDeserialized.
/// </summary>
[fsObject(Processor = typeof(SerializableProcessor))]
[Serializable]
public class Equipment : IEquipment, IStats, IDisplay, IPurchaseable, ISerializable
{
    /// <summary>
    /// This stays null until loadAsset runs, either through the Asset setter or after
    /// deserialization. Members that read it throw while it is unset.
    /// </summary>
    [NonSerialized]
    protected EquipmentAsset asset;

    [SerializeField]
    protected string id;
    [SerializeField]
    protected string filename;
    protected CharacterBody.GenderType gender;

    #region IPurchaseable

    /// <summary>
    /// Gets the color tint of this item.
    /// </summary>
    /// <returns>The color tint.</returns>
    public Color Color
    {
        get
        {
            return Color.white;
        }
    }

    /// <summary>
    /// Gets the cost of this item.
    /// </summary>
    /// <returns>The cost.</returns>
    public int Cost
    {
        get
        {
            return StatCalculator.GetCost(this);
        }
    }

    /// <summary>
    /// Gets the quantity of this item.
    /// </summary>
    /// <returns>The quantity.</returns>
    public int Quantity
    {
        get
        {
            return 1;
        }
    }

    /// <summary>
    /// determine if this item can be bought
    /// </summary>
    /// <returns><c>true</c>, if buy was caned, <c>false</c> otherwise.</returns>
    /// <param name="credits">Credits.</param>
    /// <param name="teamSize">Team size.</param>
    /// <param name="maxTeamSize">Max team size.</param>
    public bool CanBuy(int credits, int teamSize, int maxTeamSize)
    {
        // The item is buyable when credits are equal to or greater than Cost. For example, 100
        // credits buys an item that costs 100.
        return credits >= Cost;
    }

    public override string ToString()
    {
        return NameDisplay;
    }

    #endregion

    #region IDisplay
    public string NameDisplay
    {
        get
        {
            return Asset.Name;
        }
    }

    public string DescriptionDisplay
    {
        get
        {
            return Asset.Description;
        }
    }

    public string HelpDisplay
    {
        get
        {
            return "";
        }
    }

    public Sprite IconDisplay
    {
        get
        {
            return Asset.Icon;
        }
    }

    public Sprite IconLargeDisplay
    {
        get
        {
            return Asset.Icon;
        }
    }

    public Color ColorDisplay
    {
        get
        {
            return Color.white;
        }
    }
    #endregion

    public bool HasSpecial(UsableSpecial special)
    {
        // An asset carries at most one special, so this is a single equality test against it.
        return asset.Special == special;
    }

    public void SetStatValue(PlayerStat.Type stat, int value)
    {
    }

    public int GetTotalStatValue(PlayerStat.Type stat)
    {
        // The total is the asset's own value; equipment adds nothing on top of it.
        return this.GetStatValue(stat);
    }

    /// <summary>
    /// Gets the stat value of this asset
    /// </summary>
    /// <returns>The stat value.</returns>
    /// <param name="stat">Stat.</param>
    public int GetStatValue(PlayerStat.Type stat)
    {
        return asset.Stats.GetStatValue(stat);
    }

    public string GetStatDisplayValue(PlayerStat.Type stat)
    {
       return asset.Stats.GetStatDisplayValue(stat);
    }

    public string GetTotalStatDisplayValue(PlayerStat.Type stat)
    {
        return this.GetStatDisplayValue(stat);
    }

    /// <summary>
    /// Gets all the status effects that are always applied
    /// </summary>
    /// <returns>The all effects.</returns>
    public StatusEffectStat[] GetAllEffects()
    {
        return asset.Stats.StatusEffects;
    }

    /// <summary>
    /// Gets all status effects that are applied on a hit
    /// </summary>
    /// <returns>The attack effects.</returns>
    public StatusEffectStat[] GetAttackEffects()
    {
        return asset.Stats.GetAttackEffects();
    }

    /// <summary>
    /// Gets all specials.
    /// </summary>
    /// <returns>The all specials.</returns>
    public UsableSpecial[] GetAllSpecials()
    {
        // The result is a one-element array when the asset has a special and an empty array
        // otherwise. It is never null.
        if (this.asset.Special != UsableSpecial.None)
        {
            return new UsableSpecial[] { this.asset.Special };
        }
        else
        {
            return new UsableSpecial[0];
        }
    }

    /// <summary>
    /// Gets the defense (sum of multipliers) of this effect.
    /// </summary>
    /// <returns>The effect defense.</returns>
    /// <param name="effect">Effect.</param>
    public int GetEffectDefense(CharacterStatus.Effect effect)
    {
        return this.asset.Stats.GetEffectDefense(effect);
    }

    #region Validators

    /// <summary>
    /// Whether a creature can equip a given piece of equipment
    /// </summary>
    /// <returns><c>true</c>, if equip was caned, <c>false</c> otherwise.</returns>
    /// <param name="character">Character.</param>
    public bool CanEquip(Character character)
    {
        if( character == null)
        {
            return false;
        }
        // An item the character already holds, as judged by Inventory.Contains, can't be equipped
        // a second time.
        if(character.Inventory.Contains(this))
        {
            return false;
        }
        // Weapons return here, so the gender check below never applies to them. Any non-Heavy
        // class passes, while Heavy needs the character to list it in WeaponClasses.
        if(this is Weapon)
        {
            // equip if it is one of the class of weapons a character is usually equipped with.
            return asset.Class != Weapon.ClassType.Heavy || character.WeaponClasses.Contains(asset.Class);
        }
        // Ammo items must match the ammo type of the current weapon. This reads character.Weapon,
        // so the character needs a weapon. Ammo also skips the gender check.
        if(Type == EquipmentType.Item && AmmoType != AmmoType.None)
        {
            // ammo must match the weapon being used.
            return AmmoType == character.Weapon.AmmoType;
        }
        // Everything that is not a weapon or ammo is allowed only if the asset supports the
        // character's gender.
        return Asset.HasGender(character.Gender);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the tier this item.
    /// </summary>
    /// <returns>The tier.</returns>
    public int Tier
    {
        get
        {
            return Asset.Tier;
        }
    }

    /// <summary>
    /// Gets the ammo type of this ammo or weapon asset.
    /// </summary>
    /// <value>The type of the ammo.</value>
    public AmmoType AmmoType
    {
        get
        {
            return Asset.AmmoType;
        }
    }

    /// <summary>
    /// Gets the asset.
    /// </summary>
    /// <value>The asset.</value>
    public EquipmentAsset Asset
    {
        get
        {
            return asset;
        }
        set
        {
            // Setting the asset also overwrites id and filename through loadAsset. Subclasses may
            // override loadAsset. Passing null throws when asset.ID is read.
            loadAsset(value);
        }
    }

    /// <summary>
    /// The gender of this equipment, used to determine appearance
    /// </summary>
    /// <value>The color of the gender.</value>
    public CharacterBody.GenderType Gender
    {
        get
        {
            return gender;
        }
        set
        {
            gender = value;
        }
    }

    /// <summary>
    /// Gets the Unique ID of this item
    /// </summary>
    /// <value>The I.</value>
    public string ID
    {
        get
        {
            return id;
        }
    }

    /// <summary>
    /// Gets the type of this item.
    /// </summary>
    /// <value>The type.</value>
    public EquipmentType Type
    {
        get
        {
            return Asset.Type;
        }
    }

    /// <summary>
    /// Gets the health-like value.
    /// </summary>
    /// <value>The health.</value>
    public int Health
    {
        get
        {
            return GetStatValue(PlayerStat.Type.Health);
        }
    }

    /// <summary>
    /// Gets the sprite ID for this item.
    /// </summary>
    /// <value>The sprite I.</value>
    public string SpriteID
    {
        get
        {
            // The female and android sprite IDs are used only when they are non-empty; otherwise
            // the male ID is the default. Turrets share the android art.
            if (Gender == CharacterBody.GenderType.Female && !string.IsNullOrEmpty(Asset.SpriteIDFemale))
            {
                return this.Asset.SpriteIDFemale;
            }
            else if((Gender == CharacterBody.GenderType.Android || Gender == CharacterBody.GenderType.Turret) && !string.IsNullOrEmpty(Asset.SpriteIDAndroid))
            {
                return this.Asset.SpriteIDAndroid;
            }
            return this.Asset.SpriteIDMale;
        }
    }

    /// <summary>
    /// Gets the avatar sprites.
    /// </summary>
    /// <value>The avatar.</value>
    public Sprite[] Avatar
    {
        get
        {
            // This uses the same fallback as SpriteID, based on array length. An empty female or
            // android array falls back to AvatarMale. The arrays must be non-null.
            if (this.Gender == CharacterBody.GenderType.Female && Asset.AvatarFemale.Length > 0)
            {
                return Asset.AvatarFemale;
            }
            else if((Gender == CharacterBody.GenderType.Android || Gender == CharacterBody.GenderType.Turret) && Asset.AvatarAndroid.Length > 0)
            {
                return Asset.AvatarAndroid;
            }
            return Asset.AvatarMale;
        }
    }

    /// <summary>
    /// Gets the portrait for this item
    /// </summary>
    /// <value>The portrait.</value>
    public Sprite Portrait
    {
        get
        {
            // Unlike the sprite getters, the portrait has no fallback: a null portrait is returned
            // as it is, and any other gender gets null.
            if (Gender == CharacterBody.GenderType.Female)
            {
                return Asset.PortraitFemale;
            }
            else if (Gender == CharacterBody.GenderType.Male)
            {
                return Asset.PortraitMale;
            }
            else if (Gender == CharacterBody.GenderType.Android || Gender == CharacterBody.GenderType.Turret)
            {
                return Asset.PortraitAndroid;
            }
            return null;
        }
    }

    /// <summary>
    /// Gets the sprites for this item, used byt he character inventory panel
    /// </summary>
    /// <value>The sprites.</value>
    public Sprite[] Sprites
    {
        get
        {
            if (Gender == CharacterBody.GenderType.Female && Asset.SpritesFemale.Length > 0)
            {
                return Asset.SpritesFemale;
            }
            else if((Gender == CharacterBody.GenderType.Android || Gender == CharacterBody.GenderType.Turret) && Asset.SpritesAndroid.Length > 0)
            {
                return Asset.SpritesAndroid;
            }
            return Asset.SpritesMale;
        }
    }

    /// <summary>
    /// The in-world prefab needed to display this item
    /// </summary>
    /// <value>The prefab.</value>
    public GameObject Prefab
    {
        get
        {
            return Asset.Prefab;
        }
    }

    public float DropRate
    {
        get
        {
            return Asset.DropRate;
        }
    }

    public bool DropOnly
    {
        get
        {
            return Asset.DropOnly;
        }
    }


    public UsableSpecial Special
    {
        get
        {
            return Asset.Special;
        }
    }
    #endregion

    #region loadAsset
    /// <summary>
    /// Load the specified asset describing this item
    /// </summary>
    /// <param name="item">Asset.</param>
    protected virtual void loadAsset(EquipmentAsset item)
    {
        asset = item;
        // id and filename are copied so they are serialized and let the asset be found again after
        // loading.
        id = asset.ID;
        filename = asset.name;
    }

    public virtual void OnSerializing()
    {
        // do nothing
    }

    public virtual void OnDeserialized()
    {
        // After deserialization only id and filename exist, so the asset reference has to be
        // rebuilt here.
        findAndLoadAsset();
    }

    private void findAndLoadAsset()
    {
        // This is a linear search, and the first asset whose ID matches wins.
        for (int i = 0; i < AssetFinder.AllEquipment.Length; i++)
        {
            if (AssetFinder.AllEquipment[i].ID == id)
            {
                // Going through the setter re-runs loadAsset, which refreshes filename from the
                // asset that was found.
                this.Asset = AssetFinder.AllEquipment[i];
                break;
            }
        }

        // When no ID matches, Asset stays null. The saved filename is logged alongside the id to
        // identify the entry.
        if (Asset == null)
        {
            Debug.LogWarningFormat("Unable to find asset {0}: {1}", filename, id);
        }
    }
    #endregion
}
