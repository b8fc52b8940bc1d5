/*
 * Provides the icon, color and localized text for an equipment comparison badge, plus static
 * helpers that decide which badge applies. The helpers compute a Comparison from compatibility,
 * tier and, for equal-tier weapons, the character's weapon classes. They then return the first
 * asset in AssetFinder.AllTierCompareAssets with that value, or null if none matches.
 */
using UnityEngine;
using I2.Loc;
using System.Linq;


public class TierCompareAsset : ScriptableObject, IDisplay
{

    public enum Comparison
    {
        None,
        Same,
        Better,
        Worse,
    }

    public Comparison Compare;


    public Sprite Icon;
    public Color Color;
    public string Name;
    public string Description;
    public string NameCode;
    public string DescriptionCode;
    #region IDisplay

    public string NameDisplay
    {
        get
        {
            return LocalizationManager.GetTermTranslation(NameCode);
        }
    }

    public string DescriptionDisplay
    {
        get
        {
            return LocalizationManager.GetTermTranslation(DescriptionCode);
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
            return Color;
        }
    }


    #endregion



    /// <summary>
    /// Compares other against what the character has equipped for the same equipment type. The item
    /// already equipped gets null, and an item the character cannot equip gets the None badge. An
    /// empty slot gets Better; otherwise tier and weapon class decide.
    /// </summary>
    public static TierCompareAsset GetItemCompareAsset(IEquipment other, Character character)
    {
        var current = character.GetEquipment(other.Type);
        if (current != null && current == other)
            return null;

        if (!isCompatible(other, character))
            return AssetFinder.AllTierCompareAssets.Where(t => { return t.Compare == Comparison.None; }).FirstOrDefault();

        if (current == null)
            return AssetFinder.AllTierCompareAssets.Where(t => { return t.Compare == Comparison.Better; }).FirstOrDefault();

        return GetItemCompareAsset(current, other, character);
    }

    public static TierCompareAsset GetItemCompareAsset(IEquipment current, IEquipment other, Character character = null)
    {
        var compare = CompareItems(current, other, character);
        return AssetFinder.AllTierCompareAssets.Where(t => { return t.Compare == compare; }).FirstOrDefault();
    }

    public static TierCompareAsset GetWeaponCompareAsset(Weapon current, Weapon other, Character character = null)
    {
        var compare = CompareWeapons(current, other, character);
        return AssetFinder.AllTierCompareAssets.Where(t => { return t.Compare == compare; }).FirstOrDefault();
    }

    /// <summary>
    /// Incompatibility wins over tier. A higher tier is Better and a lower one Worse; for example,
    /// tier 3 against tier 2 is Better. Equal tiers are refined by weapon class only when both
    /// items are Weapons and a character is given.
    /// </summary>
    public static Comparison CompareItems(IEquipment current, IEquipment other, Character character = null)
    {
        if (!isCompatible(other, character))
            return Comparison.None;

        if (other.Tier > current.Tier)
            return Comparison.Better;

        if (other.Tier < current.Tier)
            return Comparison.Worse;

        if(other is Weapon && current is Weapon && character != null)
            return CompareWeapons((Weapon)current, (Weapon)other, character);


        return Comparison.Same;
    }

    /// <summary>
    /// For equal tiers with a character, a weapon whose class is in the character's WeaponClasses
    /// beats one whose class is not; both or neither gives Same. Other cases fall back to
    /// CompareItems without the character, which skips the compatibility check and cannot call back
    /// here, so there is no recursion loop.
    /// </summary>
    public static Comparison CompareWeapons(Weapon current, Weapon other, Character character = null)
    {
        if(other.Tier == current.Tier && character != null)
        {
            bool curContains = character.WeaponClasses.Contains(current.Class);
            bool otherContains = character.WeaponClasses.Contains(other.Class);

            if (curContains && !otherContains)
                return Comparison.Worse;

            else if (!curContains && otherContains)
                return Comparison.Better;
            else
                return Comparison.Same;
        }

        return CompareItems(current, other);
    }


    static bool isCompatible(IEquipment item, Character character = null)
    {
        // A missing character counts as compatible, so character-free comparisons rank on tier
        // alone.
        return character == null || item.CanEquip(character);
    }

}
