/*
 * Describes one reward or shop offer: a piece of equipment, a character, an amount of fuel or
 * credits, or a quest item. It exposes that offer through display, purchase and serialization
 * interfaces. Type works out which kind is active by checking the fields in a fixed order, and
 * most display members switch on its result. The quest item is kept as both an ID string and an
 * asset reference, so the asset can be found again through AssetFinder when the reference is null
 * but the ID is set. The stat asset for fuel or credits is looked up lazily in a similar way.
 */
using FullSerializer;
using System;
using System.Linq;
using UnityEngine;

[fsObject(Processor = typeof(SerializableProcessor))]
public class MissionReward : IDisplay, ISerializable, IPurchaseable
{
    [SerializeField]
    private string questItemId;
    [SerializeField]
    private QuestItemAsset questItem;

    public QuestItemAsset QuestItem
    {
        get
        {
            // Looks up the asset by ID on first read and caches it. If no quest item matches,
            // FirstOrDefault yields null and the lookup repeats on the next read.
            if (questItem == null)
            {
                questItem = AssetFinder.AllQuestItems.FirstOrDefault(q => q.ID == questItemId);
            }
            return questItem;
        }
        set
        {
            questItem = value;
            // Keeps the ID in step with the reference so the getter can restore the asset from the
            // ID alone.
            questItemId = value.ID;
        }
    }

    public IEquipment Equipment;
    public Character Character;
    public int Fuel;
    public int Credits;
    private PlayerStat _statAsset;

    private PlayerStat statAsset
    {
        get
        {
            if (!_statAsset)
            {
                // Credits are checked before fuel, so a reward holding both uses the credits stat.
                // With neither, nothing is cached and null is returned. First throws if no stat of
                // the wanted type exists.
                if (Credits > 0)
                {
                    _statAsset = AssetFinder.AllStats.Where(s => s.StatType == PlayerStat.Type.Credits).First();
                }
                else if (Fuel > 0)
                {
                    _statAsset = AssetFinder.AllStats.Where(s => s.StatType == PlayerStat.Type.Fuel).First();
                }
            }
            return _statAsset;
        }
    }

    public enum RewardType
    {
        None,
        Character,
        Equipment,
        Fuel,
        Credits,
        QuestItem
    }

    public RewardType Type
    {
        get
        {
            // The checks run in a fixed priority: a reward with both Equipment and Fuel set
            // reports Equipment. A reward with nothing set logs an error and reports None.
            if (Equipment != null)
            {
                return RewardType.Equipment;
            }
            if (Character != null)
            {
                return RewardType.Character;
            }
            if (Fuel > 0)
            {
                return RewardType.Fuel;
            }
            if (Credits > 0)
            {
                return RewardType.Credits;
            }
            if (QuestItem != null)
            {
                return RewardType.QuestItem;
            }
            Debug.LogError("unregnized reward!");
            return RewardType.None;
        }
    }

    public string Category
    {
        get
        {
            switch (Type)
            {
                case RewardType.Equipment:
                    // Equipment rewards report the equipment's own Type name rather than the
                    // reward kind.
                    return Equipment.Type.ToString();
                default:
                    return Type.ToString();
            }
        }
    }

    public override string ToString()
    {
        switch (Type)
        {
            case RewardType.Equipment:
                return Equipment.Asset.Name;
            case RewardType.Character:
                return Character.Name;
            case RewardType.Fuel:
                // Fuel and credits show as the amount followed by the stat name. For example,
                // Credits 15 gives "15 " followed by the credits stat's Name.
                return string.Format("{0} {1}", Fuel, statAsset.Name);
            case RewardType.Credits:
                return string.Format("{0} {1}", Credits, statAsset.Name);
            case RewardType.QuestItem:
                return QuestItem.Name;
            default:
                return "None";
        }
    }

    public string NameDisplay
    {
        get
        {
            return ToString();
        }
    }

    public string DescriptionDisplay
    {
        get
        {
            if (Type == RewardType.Equipment)
            {
                return Equipment.Asset.Description;
            }
            // A reward holding only a character reaches none of these branches and gets the empty
            // string.
            if (Fuel > 0 || Credits > 0)
            {
                return statAsset.Description;
            }
            if (QuestItem != null)
            {
                return QuestItem.Description;
            }
            return "";
        }
    }

    public string HelpDisplay
    {
        get { return ""; }
    }

    public Sprite IconDisplay
    {
        get
        {
            if (Type == RewardType.Equipment)
            {
                return Equipment.Asset.Icon;
            }
            // A reward holding only a character falls through to a null icon.
            if (Fuel > 0 || Credits > 0)
            {
                return statAsset.Icon;
            }
            if (QuestItem != null)
            {
                return QuestItem.Icon;
            }
            return null;
        }
    }

    public Sprite IconLargeDisplay
    {
        get
        {
            return IconDisplay;
        }
    }

    public Color ColorDisplay
    {
        get
        {
            switch (Type)
            {
                case RewardType.Fuel:
                    return GameColors.FuelRed;
                case RewardType.Credits:
                    return GameColors.CreditsGreen;
                default:
                    return Color.white;
            }
        }
    }

    public int Cost
    {
        get
        {
            return StatCalculator.GetCost(this);
        }
    }

    public int Quantity
    {
        get
        {
            // Only fuel reports a count; every other kind reports 1. For example, Fuel 4 gives 4
            // and Credits 15 gives 1.
            if (Fuel > 0)
            {
                return Fuel;
            }
            return 1;
        }
    }

    public bool CanBuy(int credits, int teamSize, int maxTeamSize)
    {
        // Characters use their own buying rule with the team size limits. Every other kind only
        // compares the credits held against Cost.
        if (Character != null)
        {
            return Character.CanBuy(credits, teamSize, maxTeamSize);
        }
        return credits >= Cost;
    }

    /// <summary>
    /// Compares only the first kind that both rewards hold, so rewards sharing no kind are never
    /// the same. Equipment matches by asset name, characters by asset, quest items by ID, and fuel
    /// or credits by exact amount, so Fuel 2 and Fuel 4 differ.
    /// </summary>
    public bool IsSameAs(MissionReward other)
    {
        if (Equipment != null && other.Equipment != null)
        {
            return other.Equipment.Asset.name == Equipment.Asset.name;
        }
        if (Character != null && other.Character != null)
        {
            return Character.Asset == other.Character.Asset;
        }
        if (Fuel > 0 && other.Fuel > 0)
        {
            return Fuel == other.Fuel;
        }
        if (Credits > 0 && other.Credits > 0)
        {
            return Credits == other.Credits;
        }
        if (QuestItem != null && other.QuestItem != null)
        {
            return QuestItem.ID == other.QuestItem.ID;
        }
        return false;
    }

    public void OnSerializing()
    {

    }

    public void OnDeserialized()
    {

    }
}
