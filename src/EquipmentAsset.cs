/*
 * Defines an editor-authored equipment record that runtime equipment reads: localization codes,
 * drop rules, tier, per-body sprites, stats, audio, prefabs and animation clips. Display text is
 * looked up from the stored codes through the I2 localization manager each time it is read. The
 * IDisplay members map onto those lookups and the single Icon. Two static members filter the full
 * AssetFinder equipment list with the same drop rule, one counting the matches and one yielding
 * them. HasGender uses the three sprite ID strings to decide whether the item has art for a given
 * body type.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AI;

public class EquipmentAsset : ScriptableObject, IDisplay, ILocalized
{
    #region Localization

    /// <summary>
    /// Thin wrapper over the serialized _nameCode field; Name translates whatever code it holds, so
    /// changing it changes the displayed name on the next read.
    /// </summary>
    public string NameCode
    {
        get
        {
            return _nameCode;
        }

        set
        {
            _nameCode = value;
        }
    }

    public string DescCode
    {
        get
        {
            return _descCode;
        }

        set
        {
            _descCode = value;
        }
    }

    public string Name 
    {
        get
        {
            // The code is translated on every read; nothing is cached here.
            return I2.Loc.LocalizationManager.GetTranslation(NameCode);
        }
    }

    public string Description
    {
        get
        {
            return I2.Loc.LocalizationManager.GetTranslation(DescCode);
        }
    }

    #endregion

    #region IDisplay

    public string NameDisplay
    {
        get
        {
            return Name;
        }
    }

    public string DescriptionDisplay
    {
        get
        {
            return Description;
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
            return Icon;
        }
    }

    public Sprite IconLargeDisplay
    {
        get
        {
            return Icon;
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

    //	Unique string by which to identify asset
    public string ID;
    public bool Default;
    public bool DropOnly;
    public float DropRate;
    public EquipmentType Type;
    public Sprite Icon;

    /// <summary>
    /// Counts items with Tier of at least 1 that are either not drop-only or have a positive
    /// DropRate. For example, Tier 2 with DropOnly true and DropRate 0 is excluded, while Tier 1
    /// with DropOnly false is counted. Keep this filter in step with AllDroppable so the count
    /// matches the sequence.
    /// </summary>
    public static int AllDroppableCount
    {
        get
        {
            int ret = 0;
            var allEquip = AssetFinder.AllEquipment;
            for(int i = 0; i < allEquip.Length; i++)
            {
                var item = allEquip[i];
                if(item.Tier >= 1)
                {
                    if(!item.DropOnly || item.DropRate > 0)
                    {
                        ret++;
                    }
                }
            }

            return ret;
        }
    }

    public static IEnumerable<EquipmentAsset> AllDroppable
    {
        get 
        {
            // The Where query is lazy, so AssetFinder.AllEquipment is filtered again on every
            // enumeration.
            return AssetFinder.AllEquipment.Where(e => { return e.Tier >= 1 && (!e.DropOnly || e.DropRate > 0); });
        }
    }

    public int Tier = 1;
    //	Body sprites
    public string SpriteIDMale;
    public Sprite[] AvatarMale;
    public Sprite[] SpritesMale;
    public Sprite PortraitMale;
    public string SpriteIDFemale;
    public Sprite[] AvatarFemale;
    public Sprite[] SpritesFemale;
    public Sprite PortraitFemale;
    public string SpriteIDAndroid;
    public Sprite[] AvatarAndroid;
    public Sprite[] SpritesAndroid;
    public Sprite PortraitAndroid;

    /// <summary>
    /// An item with no sprite ID at all fits every body type. Otherwise the body's own ID must be
    /// non-empty, and Turret shares the Android ID. An item with only SpriteIDAndroid set therefore
    /// returns true for Android and Turret and false for Male and Female. Any other gender value
    /// returns false.
    /// </summary>
    public bool HasGender(CharacterBody.GenderType Gender)
    {
        if (string.IsNullOrEmpty(SpriteIDMale) && string.IsNullOrEmpty(SpriteIDFemale) && string.IsNullOrEmpty(SpriteIDAndroid))
            return true;
        if(Gender == CharacterBody.GenderType.Male)
        {
            if (!string.IsNullOrEmpty(SpriteIDMale))
                return true;
        }
        else if (Gender == CharacterBody.GenderType.Female)
        {
            if (!string.IsNullOrEmpty(SpriteIDFemale))
                return true;
        }
        else if (Gender == CharacterBody.GenderType.Android || Gender == CharacterBody.GenderType.Turret)
        {
            if (!string.IsNullOrEmpty(SpriteIDAndroid))
                return true;
        }
        return false;
    }

    //	Should a hat use this to disable showing hair
    public bool HideHair;
    //	Can the player hold it, or is it a passive item like armor
    public bool Self;
    public bool RequireLocation;
    public UsableSpecial Special;
    //  Special AI
    public AIDecision AIDecision;
    public GameObject Prefab;
    public Stats Stats;

    public AudioClip Clip,WarmClip,CoolClip;
    public Character.ClassType CharacterClass;
    public WeaponType WeaponType;
    public WeaponRangedType RangedType;
    public Weapon.ClassType Class;
    public AmmoType AmmoType;
    public float AnimSpeed;
    public float MuzzleDuration;
    public float EmissionDuration;
    public float DelayDuration;
    public float ShakeStrength;
    public bool ScalingDamage;

    public AudioClip EmissionClip;
    public AudioClip ReloadClip;
    public AudioClip ExplosionClip;
    public GameObject ChargePrefab;
    public GameObject AmmoPrefab;
    public GameObject MaskPrefab;
    public GameObject ColliderPrefab;
    public GameObject SpawnPointPrefab;
    public GameObject ShellPrefab;

    public AnimationClip WarmupAnimation, FireAnimation, WrapupAnimation;


    public GameObject MuzzlePrefab;
    public AudioClip SoundEffect;

    public string _nameCode;
    public string _descCode;

}
