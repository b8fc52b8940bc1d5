/*
 * Holds one flat, serializable set of integer stats plus a list of status-effect entries, and maps
 * the PlayerStat.Type enum onto those fields. GetStatValue and SetStatValue are the single switch
 * points. The add, subtract, merge, copy and display helpers all go through them, so a subclass
 * that overrides those two virtuals changes every helper. Status-effect queries filter the
 * StatusEffects array with LINQ and build new results on each call. Serialization is routed
 * through FullSerializer with SerializableProcessor and two empty hooks.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

#region Stats
[System.Serializable]
[FullSerializer.fsObjectAttribute(Processor = typeof(SerializableProcessor))]
public class Stats : ISerializable, IStats
{
    #region Defaults

    // Defaults always come from the Character or Class Inspector
    // Modifiers always are derived from items or effects

    #region Member Variables

	[SerializeField]
	public int Health;
	[SerializeField]
	public int Constitution;
    [SerializeField]
    public int Awareness;
	[SerializeField]
	public int Reaction;
    [SerializeField]
    public int Speed;
    [SerializeField]
    public int Grit;
    [SerializeField]
    public int Attack;
	[SerializeField]
	public int Critical;
    [SerializeField]
    public int CriticalChance;
    [SerializeField]
    public int HitChance;
    [SerializeField]
    public int Armor;
    [SerializeField]
    public int MinHits;
    [SerializeField]
    public int MaxHits;
	[SerializeField]
	public int Shots;
	[SerializeField]
	public int Ammo;
    [SerializeField]
    public int Uses;
    [SerializeField]
    public int Turns;
    [SerializeField]
    public int Cooldown;
    [SerializeField]
    public int Range;
    [SerializeField]
    public int Area;
	[SerializeField]
	public int AreaOfAffect;
	[SerializeField]
	public int Dodge;
	[SerializeField]
	public int Moves;
	[SerializeField]
	public int HealthAdditional;
	[SerializeField]
	public int CoverEffectiveness;
    /// <summary>
    /// Each entry pairs an effect with attack and defend chances; several entries may name the same
    /// effect, and their defend chances are summed. The effect queries below need this array to be
    /// non-null, because LINQ's Where throws on a null source.
    /// </summary>
    [SerializeField]
    public StatusEffectStat[] StatusEffects;



    #endregion

    #region Private Variables

    private static Dictionary<int, string> lookupStat;

    private string getStatName(PlayerStat.Type stat)
    {
        if (lookupStat == null)
            lookupStat = new Dictionary<int, string>();
        int key = (int)stat;
        if (!lookupStat.ContainsKey(key))
        {
            lookupStat.Add(key, stat.ToString());
        }
        return lookupStat[key];
    }
    #endregion

    #endregion

    #region Funcs

    public bool HasSpecial(UsableSpecial special)
    {
        return false;
    }

    public bool HasAttackEffect(CharacterStatus.Effect effect)
    {
        // True when at least one entry for the effect has AttackChance above zero; entries with
        // AttackChance 0 are ignored here.
        return GetAttackEffects().Where(s => { return s.Effect == effect && s.AttackChance > 0; }).Any();
    }

    /// <summary>
    /// Enum values without a field, such as MovesLeft, fall to the default branch and the write is
    /// silently dropped.
    /// </summary>
    public virtual void SetStatValue(PlayerStat.Type stat, int value)
    {
        switch(stat)
        {
            case PlayerStat.Type.Health:                
                Health = value;
                break;
            case PlayerStat.Type.Constitution:
                Constitution = value;
                    break;
            case PlayerStat.Type.Awareness:
                Awareness = value;
                break;
            case PlayerStat.Type.Reaction:
                Reaction = value;
                break;
            case PlayerStat.Type.Speed:
                Speed = value;
                    break;
            case PlayerStat.Type.Grit:
                Grit = value;
                    break;
            case PlayerStat.Type.Attack:
                Attack = value;
                    break;
            case PlayerStat.Type.Critical:
                Critical = value;
                    break;
        case PlayerStat.Type.CriticalChance:
            CriticalChance = value;
            break;
        case PlayerStat.Type.HitChance:
            HitChance = value;
            break;
            case PlayerStat.Type.Armor:
                Armor = value;
                    break;
            case PlayerStat.Type.MinHits:
                MinHits = value;
                    break;
            case PlayerStat.Type.MaxHits:
                MaxHits = value;
                    break;
            case PlayerStat.Type.Shots:
                Shots = value;
                    break;
            case PlayerStat.Type.Ammo:
                Ammo = value;
                    break;
        case PlayerStat.Type.Uses:
            Uses = value;
            break;
        case PlayerStat.Type.Turns:
            Turns = value;
            break;
        case PlayerStat.Type.Cooldown:
            Cooldown = value;
            break;
        case PlayerStat.Type.Range:
            Range = value;
            break;
        case PlayerStat.Type.Area:
            Area = value;
            break;
        case PlayerStat.Type.AreaOfAffect:
            AreaOfAffect = value;
            break;
        case PlayerStat.Type.Dodge:
            Dodge = value;
            break;
        case PlayerStat.Type.Moves:
            Moves = value;
            break;
        case PlayerStat.Type.HealthAdditional:
            HealthAdditional = value;
            break;
        case PlayerStat.Type.CoverEffectiveness:
            CoverEffectiveness = value;
            break;

        default: break;
        }
    }

    /// <summary>
    /// In this class the total is just the stored value; overriding GetStatValue changes both.
    /// </summary>
    public int GetTotalStatValue(PlayerStat.Type stat)
    {
        return GetStatValue(stat);
    }

    public virtual int GetStatValue(PlayerStat.Type stat)
    {
        switch (stat)
        {
            case PlayerStat.Type.Health:
                return Health;
            case PlayerStat.Type.Constitution:
                return Constitution;
            case PlayerStat.Type.Awareness:
                return Awareness;
            case PlayerStat.Type.Reaction:
                return Reaction;
            case PlayerStat.Type.Speed:
                return Speed;
            case PlayerStat.Type.Grit:
                return Grit;
            case PlayerStat.Type.Attack:
                return Attack;
            case PlayerStat.Type.Critical:
                return Critical;
            case PlayerStat.Type.CriticalChance:
                return CriticalChance;
            case PlayerStat.Type.HitChance:
                return HitChance;
            case PlayerStat.Type.Armor:
                return Armor;
            case PlayerStat.Type.MinHits:
                return MinHits;
            case PlayerStat.Type.MaxHits:
                return MaxHits;
            case PlayerStat.Type.Shots:
                return Shots;
            case PlayerStat.Type.Ammo:
                return Ammo;
            case PlayerStat.Type.Uses:
                return Uses;
            case PlayerStat.Type.Turns:
                return Turns;
            case PlayerStat.Type.Cooldown:
                return Cooldown;
            case PlayerStat.Type.Range:
                return Range;
            case PlayerStat.Type.Area:
                return Area;
            case PlayerStat.Type.AreaOfAffect:
                return AreaOfAffect;
            case PlayerStat.Type.Dodge:
                return Dodge;
            case PlayerStat.Type.Moves:
                return Moves;
            case PlayerStat.Type.HealthAdditional:
                return HealthAdditional;
            case PlayerStat.Type.CoverEffectiveness:
                return CoverEffectiveness;
            // Stat types with no backing field read as 0, which leaves them unchanged by AddStats
            // and CopyStats.
            default: return 0;
        }
    }

    /// <summary>
    /// Attack and Critical are shown together as a range when Critical is positive. Attack 5 with
    /// Critical 8 displays as "5-8" under Attack and as an empty string under Critical, so the pair
    /// is not shown twice. With Critical 0, Attack shows "5"; with Attack 0, Critical shows its own
    /// number.
    /// </summary>
    public virtual string GetStatDisplayValue(PlayerStat.Type stat)
    {
        switch(stat)
        {
            case PlayerStat.Type.Attack:
                    if(GetStatValue(PlayerStat.Type.Critical) > 0)
                    {
                        return string.Format("{0}-{1}", GetStatValue(stat), GetStatValue(PlayerStat.Type.Critical));
                }
                else
                {
                    return GetStatValue(stat).ToString();
                }
            case PlayerStat.Type.Critical:
                if(GetStatValue(PlayerStat.Type.Attack) > 0)
                {
                    return "";
                }
                else
                {
                    return GetStatValue(PlayerStat.Type.Critical).ToString();
                }
            default:
                return GetStatValue(stat).ToString();
        }
    }

    public string GetTotalStatDisplayValue(PlayerStat.Type stat)
    {
        return GetStatDisplayValue(stat);
    }

    /// <summary>
    /// Read-modify-write through the virtual getter and setter. For a type with no field the read
    /// is 0 and the write is ignored, so nothing changes. SubtractStatValue below works the same
    /// way with the sign flipped.
    /// </summary>
    public virtual void AddStatValue(PlayerStat.Type type, int value)
    {
        int val = GetStatValue(type) + value;
        SetStatValue(type, val);
    }

    public virtual void SubtractStatValue(PlayerStat.Type type, int value)
    {
        int val = GetStatValue(type) - value;

        SetStatValue(type, val);
    }
    #region Stats

    /// <summary>
    /// Adds every stat of update onto this one; for example, Attack 3 plus an update with Attack 2
    /// becomes 5. Moves and MovesLeft are skipped, so merging never changes movement. StatusEffects
    /// are not merged.
    /// </summary>
    public virtual void AddStats(Stats update)
    {
        foreach(PlayerStat.Type stat in System.Enum.GetValues(typeof(PlayerStat.Type)))
        {
            if (stat == PlayerStat.Type.Moves || stat == PlayerStat.Type.MovesLeft)
                continue;
            AddStatValue(stat, update.GetStatValue(stat));
        }
    }

    /// <summary>
    /// Each stat becomes the larger of this object's value and origin's value. Armor 4 here and 2
    /// in origin stays 4, while 2 here and 4 in origin becomes 4. Stats with no field read 0 on
    /// both sides and are unaffected, and StatusEffects are left alone.
    /// </summary>
    public virtual void CopyStats(Stats origin)
    {
        foreach (PlayerStat.Type stat in System.Enum.GetValues(typeof(PlayerStat.Type)))
        {
            var val = Mathf.Max(origin.GetStatValue(stat), GetStatValue(stat));
            SetStatValue(stat, val);
        }
    }

    public StatusEffectStat[] GetAllEffects()
    {
        // Returns the stored array itself, so changes made through the result alter this object.
        return StatusEffects;
    }

    public StatusEffectStat[] GetAttackEffects()
    {
		// Builds a new array of only the entries with a positive AttackChance on every call.
		return StatusEffects.Where(s => { return s.AttackChance > 0; }).ToArray();
    }

    public int GetEffectDefense(CharacterStatus.Effect effect)
    {
		// Sums DefendChance over all entries for the effect: entries of 10 and 15 give 25, and no
		// entry gives 0.
		var found = StatusEffects.Where(s => { return s.Effect == effect; });
        if (found.Count() == 0)
            return 0;
        return found.Select(s => { return s.DefendChance; }).Sum();
    }


    #endregion


    #region Specials

    public UsableSpecial[] GetAllSpecials()
    {
        return new UsableSpecial[0];
    }

    #endregion

    #region ISerializable

    /// <summary>
    /// Empty virtual hooks around serialization that subclasses can override.
    /// </summary>
    public virtual void OnSerializing()
    {
    }

    public virtual void OnDeserialized()
    {
    }

    #endregion

    #endregion
}
#endregion
