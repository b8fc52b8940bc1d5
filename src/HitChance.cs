/*
 * Computes an attacker's percent chance to hit a defender, plus dodge and critical chances. The
 * hit chance starts at 100, gets overwatch, cover, range, defending, status and equipment
 * modifiers added, and is clamped to 0–100. It is 0 at once when the target is out of range or the
 * view is blocked. Distance, line of sight, obstruction and cover are cached in fields that
 * clearLocationCache empties. When both sides stand by walls and the attacker's own tile is
 * obstructed, each free neighbouring tile is tried as a place to shoot from, and the best one is
 * kept.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class HitChance
{
    public enum ShotQuality
    {
        None, Bad, OK, Good
    }

    public enum Modifier
    {
        None,
        Cover,
        Obstruction,
        Range,
        Overwatch,
        Defending,
        Equipment,
        Status
    }

    public EquipmentType WeaponType { get { return attacker.Weapon != null ? attacker.Weapon.EquipmentType : EquipmentType.None; } }
    /// <summary>
    /// Skips the overwatch penalty and lets cover count even on a reaction overwatch shot.
    /// </summary>
    public bool IgnoreOverwatch = false;

    private IEntity attacker;
    public IStats AttackerStats;
    private BoardNode attackNode;
    /// <summary>
    /// Tile chosen by getHitChance to shoot from instead of the attacker's own; when set,
    /// AttackLocation prefers it.
    /// </summary>
    private BoardNode altAttackNode;

    private IEntity defender;
    public IStats DefenderStats;
    private BoardNode defendNode;

    int chanceToHit;
    /// <summary>
    /// Nothing here clears this flag, so with Cache on, later changes to attacker, defender or
    /// locations leave ChanceToHit as it was.
    /// </summary>
    bool chanceCalculated;
    /// <summary>
    /// ReportRequired decides which of these two collections a calculation fills; each Modifier is
    /// added at most once per calculation, so Add never meets a duplicate key.
    /// </summary>
    public Dictionary<Modifier, int> HitChanceModifiers = new Dictionary<Modifier, int>();
    public List<int> HitChanceValues = new List<int>();

    /// <summary>
    /// Filled on first use and emptied by clearLocationCache; unlike cover they are kept even when
    /// Cache is false.
    /// </summary>
    float? _distance;
    bool? _hasLineOfSight;
    bool? _isViewReallyObstructed;

    public bool Cache = true;
    /// <summary>
    /// The overwatch penalty applies only when this is set.
    /// </summary>
    public bool AsyncAttack;

    Cover cover;
    CoverGrouping coverGroup;

    public bool ReportRequired;

    public IEntity Attacker
    {
        get
        {
            return attacker;
        }
        set
        {
            // A null value is ignored and the previous attacker stays; the node comes from the
            // entity's current position, and AttackerStats changes only when the entity implements
            // IStats.
            if(value != null)
            {
                attacker = value;
                attackNode = BoardManager.instance.GetNode(value.Position);
                if(value is IStats) AttackerStats = (IStats)value;
            }
        }
    }

    Vector3? altAttackLocation { get { return altAttackNode != null ? new Vector3?(altAttackNode.Position) : null; } set { if(value.HasValue) altAttackNode = BoardManager.instance.GetNode(value.Value); else altAttackNode = null; } }

    public Vector3 AttackLocation
    {
        get
        {
            // The alternative tile wins, then the stored node, then the attacker's live position;
            // with none of them the getter throws.
            if(altAttackNode != null)
                return altAttackNode.Position;
            else if(attackNode != null) return attackNode.Position;
            else if(Attacker != null) return Attacker.Position;

            throw new System.NotSupportedException("HitChance object must have an attacker or an attack location.");
        }
        set
        {
            // Replaces attackNode only, so a set altAttackNode still wins and cached distance and
            // sight keep their old values.
            attackNode = BoardManager.instance.GetNode(value);
        }
    }

    public IEntity Defender
    {
        get
        {
            return defender;
        }
        set
        {
            if(value != null)
            {
                // Same rules as the Attacker setter: null is ignored and DefenderStats changes
                // only for IStats entities.
                defendNode = BoardManager.instance.GetNode(value.Position);
                defender = value;
                if(value is IStats) DefenderStats = (IStats)value;
            }
        }
    }

    public Vector3 DefendLocation
    {
        get
        {
            if(defendNode != null) return defendNode.Position;
            else if(Defender != null) return Defender.Position;

            throw new System.NotSupportedException("HitChance object must have a defender or a defend location.");
        }
        set
        {
            defendNode = BoardManager.instance.GetNode(value);
        }
    }

    public int ChanceToHit
    {
        get
        {
            if(Cache)
            {
                if(!chanceCalculated)
                {
                    chanceToHit = getHitChance();
                    chanceCalculated = true;
                }
                return chanceToHit;
            }
            return getHitChance();
        }
    }

    public ShotQuality Quality
    {
        get
        {
            // 0 is None, 1–34 Bad, 35–64 OK and 65 or more Good; e.g. 50 is OK.
            if(ChanceToHit == 0)
                return ShotQuality.None;
            if(ChanceToHit >= 65)
                return ShotQuality.Good;
            if(ChanceToHit <= 34)
                return ShotQuality.Bad;
            return ShotQuality.OK;
        }
    }

    public Color QualityColor
    {
        get
        {
            switch(Quality)
            {
                case ShotQuality.None:
                case ShotQuality.Bad:
                    return GameColors.Red;
                case ShotQuality.OK:
                    return GameColors.Orange;
                case ShotQuality.Good:
                    return GameColors.GreenBright;
            }

            return GameColors.Orange;
        }
    }

    public bool OutOfRange { get { return Distance > Range; } }
    public float Distance { get { if(!_distance.HasValue) _distance = Vector3.Distance(AttackLocation, DefendLocation); return _distance.HasValue ? _distance.Value : 0f; } }
    /// <summary>
    /// Area damage reaches its weapon's area range; every other attacker reaches twice its range,
    /// e.g. range 6 allows 12.
    /// </summary>
    public float Range { get
        {
            if(attacker is AreaDamage)
                return attacker.Weapon.AreaAttackRange;
            else return attacker.Range * 2f;
            
        } }

    public bool IsObstructed(Vector3 temp_target)
    {
        return CoverGroup.IsObstructed(temp_target);
    }

    bool hasLineOfSight
        {
        get
        {
            if(!_hasLineOfSight.HasValue)
            {
               _hasLineOfSight = BoardManager.instance.HasLineOfSight(AttackLocation, DefendLocation);
            }
            return _hasLineOfSight.Value;
        }
    }

    public bool IsViewReallyObstructed()
    {
        if(_isViewReallyObstructed.HasValue)
            return _isViewReallyObstructed.Value;

        if(hasLineOfSight)
        {
            _isViewReallyObstructed = false;
            return false;
        }
        

        if(Cover != null)
        {
            // When the cover lies exactly on the line from attacker to defender, the shot is
            // blocked outright.
            Vector3 coverNormal = (AttackLocation - Cover.Location).normalized;
            Vector3 trajectoryNormal = (AttackLocation - DefendLocation).normalized;
            if(Utils.Approximately(Vector3.Angle(coverNormal, trajectoryNormal), 0))
            {
                _isViewReallyObstructed = true;
                return true;
            }
        }

        // Otherwise the view counts as clear if any free tile next to the attacker sees the
        // defender, or sees any free tile next to the defender. Both nodes are read directly, so
        // both must be set.
        foreach(Vector3 temp in attackNode.SurroundingNodesFree)
        {
            if(BoardManager.instance.HasLineOfSight(temp, DefendLocation))
            {
                _isViewReallyObstructed = false;
                return false;
            }
            foreach(Vector3 s in defendNode.SurroundingNodesFree)
            {
                if(BoardManager.instance.HasLineOfSight(temp, s))
                {
                    _isViewReallyObstructed = false;
                    return false;
                }
                    
            }
        }
        _isViewReallyObstructed = true;
        return true;
    }

    public bool IsOverwatch { get { return Attacker is Character && ((Character)Attacker).Overwatch; } }
    public bool IsAmbushOverwatch { get { return IsOverwatch && BattleManager.IsAllyTurn(((Character)Attacker).Tag); } }

    public bool IsDefending { get { return Defender is Character && ((Character)Defender).IsDefending; } }

    bool canIgnoreCover
    {
        get
        {
            // A blocked view never ignores cover; area-effect launchers do, as do attackers with
            // IgnoreCover or Pierce.
            if(IsViewReallyObstructed()) return false;

            if(Attacker != null)
                if(Attacker.Weapon.AreaEffect && Attacker.Weapon.Class == Weapon.ClassType.Launcher)
                    return true;
            return AttackerStats != null && (AttackerStats.HasSpecial(UsableSpecial.IgnoreCover) || AttackerStats.HasSpecial(UsableSpecial.Pierce));
        }
    }

    bool canUseCover
        {
        get
        {
            if(Defender != null && Defender is Character)
            {
                Character defenseCharacter = (Character)Defender;
                // A stunned or moving character gets no cover.
                return defenseCharacter.CanUseCover && !defenseCharacter.HasStatusEffect(CharacterStatus.Effect.Stunned) && !defenseCharacter.IsMoving;
            }
            return false;
        }
    }

    public Cover Cover
    {
        get
        {
            // Only character defenders get cover; for others the field stays null and
            // getCoverModifier returns 0.
            if(Defender is Character && (!Cache || cover == null))
                cover = CoverGroup.GetSingleCover();
            return cover;
        }
    }

    public CoverGrouping CoverGroup
    {
        get
        {
            if(!Cache || coverGroup == null)
            {
                if(defender is Character)
                    coverGroup = CoverGrouping.New((Character)defender, DefendLocation, AttackLocation);
                else
                    coverGroup = CoverGrouping.New(DefendLocation, AttackLocation);
            }

            return coverGroup;
        }
    }

    bool isDefenderNextToWall { get { return defendNode != null && defendNode.SurroundingNodesWall.Count > 0; } }
    bool isNextToWall { get { return attackNode != null && attackNode.SurroundingNodesWall.Count > 0; } }

    int getStatusPenalty(bool critical = false)
    {
        int penalty = 0;
        if(Attacker != null && Attacker is Character)
        {
            Character character = (Character)Attacker;
            for(int i = 0; i < character.CurrenStatusEffects.Count; i++)
            {
                if(character.CurrenStatusEffects[i] is CharacterStatus)
                {
                    if(critical)
                        penalty += ((CharacterStatus)character.CurrenStatusEffects[i]).Asset.Stats.CriticalChance;
                    else
                        penalty += ((CharacterStatus)character.CurrenStatusEffects[i]).Asset.Stats.HitChance;
                }
            }
        }
        // The clamp keeps only net penalties: effects of -30 and +10 give -20, and a positive
        // total gives 0.
        return Mathf.Clamp(penalty, -100, 0);
    }

    int getDefendingPenalty()
    {
        if(IsDefending) return -40;

        return 0;
    }

    int getOverwatchPenalty()
    {
        if(AttackerStats != null)
        {
            // DoubleTap costs 15 even on a normal shot, and this check comes before the overwatch
            // ones.
            if(AttackerStats.HasSpecial(UsableSpecial.DoubleTap))
                return -15;

            if(!AsyncAttack || !IsOverwatch || IgnoreOverwatch || AttackerStats.HasSpecial(UsableSpecial.NoOverwatchPenalty)) return 0;

            return StatCalculator.GetOverwatchPenalty(attacker);
        }
        return 0;
    }

    void addHitChanceModifier(Modifier modifier, Cover cover)
    {
        if(ReportRequired) HitChanceModifiers.Add(modifier, getCoverModifier(cover));
        else HitChanceValues.Add(getCoverModifier(cover));
    }

    void addHitChanceModifier(Modifier modifier, int amount)
    {
        if(ReportRequired) HitChanceModifiers.Add(modifier, amount);
        else HitChanceValues.Add(amount);
    }

    int getHitChance()
    {
        // Peeking case: both sides stand by walls, the view is not blocked, yet the cover group
        // blocks the attacker's own tile.
        if(isNextToWall && isDefenderNextToWall && !IsViewReallyObstructed() && IsObstructed(AttackLocation))
        {
            Dictionary<Vector3, int> chances = new Dictionary<Vector3, int>();
            foreach(Vector3 temp in attackNode.SurroundingNodesFree)
            {
                // Each tile change must be followed by clearLocationCache, or every candidate
                // would reuse the cached distance, sight and cover of the first.
                altAttackLocation = temp;
                clearLocationCache();
                int hitChance = getTempHitChance();
                chances.Add(temp, hitChance);
            }
            altAttackLocation = null;
            clearLocationCache();
            // With no free tiles, FirstOrDefault yields a Value of 0, so the original tile stays,
            // as it does when the best chance is 0. A chosen tile stays in altAttackNode, so
            // AttackLocation and Distance report it afterwards.
            KeyValuePair<Vector3, int> max = chances.OrderByDescending(h => h.Value).FirstOrDefault();
            if(max.Value > 0)
            {
                altAttackLocation = max.Key;
                clearLocationCache();
            }
        }
        return getTempHitChance();
    }

    private void clearLocationCache()
    {
        _distance = null;
        _hasLineOfSight = null;
        _isViewReallyObstructed = null;
        cover = null;
        coverGroup = null;
    }

    int getTempHitChance()
    {
        if(!Cache)
            cover = null;

        // Cleared because one object is calculated several times, e.g. once per candidate tile.
        HitChanceModifiers.Clear();
        HitChanceValues.Clear();

        if(OutOfRange)
        {
            addHitChanceModifier(Modifier.Range, -100);
            return 0;
        }

        if(IsViewReallyObstructed() && !canIgnoreCover)
        {
            addHitChanceModifier(Modifier.Obstruction, -100);
            return 0;
        }

        int result = 100;

        addHitChanceModifier(Modifier.Overwatch, getOverwatchPenalty());
        // A normal reaction overwatch shot skips the cover modifier; an ambush overwatch shot
        // keeps it.
        if(IsAmbushOverwatch || !IsOverwatch || IgnoreOverwatch) addHitChanceModifier(Modifier.Cover, Cover);

        addHitChanceModifier(Modifier.Range, getRangeHitModifier());
        addHitChanceModifier(Modifier.Defending, getDefendingPenalty());
        addHitChanceModifier(Modifier.Status, getStatusPenalty());
        if(AttackerStats != null)
            addHitChanceModifier(Modifier.Equipment, attacker.GetTotalStatValue(PlayerStat.Type.HitChance));

        if(ReportRequired)
        {
            foreach(int l in HitChanceModifiers.Values) result += l;
        }
        else
        {
            foreach(int l in HitChanceValues) result += l;
        }

        // E.g. modifiers -15, -20, -25, 0, -10 and +5 give 100 - 65 = 35.
        return Mathf.Clamp(result, 0, 100);
    }

    int getCoverModifier(Cover cover)
    {
        // Cover is ignored when it is absent or zero, when there is no defender, when the attacker
        // ignores cover, and when the defender cannot use it.
        if(cover == null || cover.Modifier == 0 || defender == null || canIgnoreCover || !canUseCover) return 0;

        int modifier = cover.Modifier;
        if(defender != null)
            modifier -= StatCalculator.GetCoverEffectiveness(defender);

        return modifier;
    }

    public int GetDodgeChance()
    {
        int result = StatCalculator.GetDodgeChance(Defender);
        // Full dodge applies only when flanked; otherwise a quarter, e.g. 20 becomes 5.
        result = CoverGroup.IsFlanked() ? result : Mathf.RoundToInt(result * 0.25f);
        return result;
    }

    public int GetCriticalChance()
    {
        // Checked in order: NoCrit defenders and overwatch attackers give 0, and a flanked
        // character hit by FlankCrit gives 100.
        if(DefenderStats != null && DefenderStats.HasSpecial(UsableSpecial.NoCrit)) return 0;
        if(attacker is Character && ((Character)attacker).Overwatch) return 0;
        if(Defender is Character && CoverGroup.IsFlanked() && AttackerStats != null && AttackerStats.HasSpecial(UsableSpecial.FlankCrit)) return 100;
        int crit = 0;
        if(AttackerStats != null)
            crit += attacker.GetTotalStatValue(PlayerStat.Type.CriticalChance);
        // E.g. a crit stat of 15 doubles to 30 when flanked, and a status penalty of -10 then
        // leaves 20.
        if(Defender is Character && CoverGroup.IsFlanked()) crit *= 2;
        crit += getStatusPenalty(true);
        return Mathf.Clamp(crit, 0, 100);
    }

    //Range modifier = -100 * (distance - range) / range
    int getRangeHitModifier()
    {
        if(attacker is Character)
        {
            Character character = (Character)attacker;
            if(!OutOfRange)
            {
                if(Distance <= 4.5f 
                    && character.Weapon.Special == UsableSpecial.ShortRangeAccuracyPenalty)
                    return -50;
                // The cast truncates toward zero and the clamp removes bonuses. E.g. range 6 at
                // distance 9 gives -50, and any distance up to 6 gives 0.
                return Mathf.Clamp((int)(-100 * ((Distance - character.Range) / character.Range)), -100, 0);
            }
        }
        else if(attacker is EnvironmentDetails)
        {
            if(!OutOfRange)
                return 100;
        }
        else if(attacker is AreaDamage)
        {
            // The bonus uses the weapon's Range, while OutOfRange uses AreaAttackRange.
            if(Distance <= attacker.Weapon.Range)
                return 100;
        }
        // Also reached for characters beyond range, and for any other attacker type.
        return -100;
    }

    public override string ToString()
    {
        string result = "";
        if(HitChanceModifiers != null && HitChanceModifiers.Count > 0)
        {
            foreach(KeyValuePair<Modifier, int> pair in HitChanceModifiers)
            {
                result += string.Format("{0}: {1}, ", pair.Key, pair.Value);
            }
        }

        if(HitChanceValues != null && HitChanceValues.Count > 0)
        {
            // The summed list, when filled, replaces the per-modifier text; a calculation fills
            // only one of the two.
            result = HitChanceValues.Sum().ToString();
        }
        return result;
    }
}
