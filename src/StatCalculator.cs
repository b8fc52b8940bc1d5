/*
 * Computes combat, economy and character-derived values from entity stats, classes, specials and
 * status effects. Damage starts from the attacker's Attack or Critical value and is adjusted in
 * order by range, stun, flat bonus, sneak attack, cover and area bonuses. Prices come from fixed
 * base amounts scaled by level or tier. A sale of equipment gives a negative price, and the map
 * area's buy or sell multiplier is then applied. Most derived stats sum capped parts from
 * getSkillAddition, which scales a stat linearly so that a value of 5 reaches the part's maximum.
 */
using UnityEngine;
using UnityEngine.Assertions;

public static class StatCalculator {

    #region ACTIONS

    /// <summary>
    /// The radius grows as the hit chance falls. The difficulty is 100 minus the chance, clamped to
    /// 1–100, and it scales the maximum of 5; RoundToInt rounds halves to even, and the result is
    /// clamped to 2–5. For example, 70% gives 30, 1.5 and then 2, while 10% gives 90, 4.5 and then
    /// 4.
    /// </summary>
    public static int GetGrenadeMissRadius(IEntity attacker, int percentChance) {

        int min = 2;
        int max = 5;
        int bonusPercent = 0;

        int difficulty = Mathf.Clamp(100 - percentChance - bonusPercent, 1, 100);
        return Mathf.Clamp(Mathf.RoundToInt(max * (difficulty / 100f)), min, max);
    }

    /// <summary>
    /// A BulletSpread weapon hits as many times as its MaxHits stat, and any other weapon uses the
    /// attacker's total Shots. With no weapon, the multiplier stays 1.
    /// </summary>
    public static int GetShotDamageMultiplier(Weapon weapon, IEntity attacker ) {

        int shotMultiplier = 1;

        if (weapon != null && weapon.Special == UsableSpecial.BulletSpread) {
            shotMultiplier = weapon.GetStatValue(PlayerStat.Type.MaxHits);
        } else if (weapon != null) {
            shotMultiplier = attacker.GetTotalStatValue(PlayerStat.Type.Shots);
        }

        return shotMultiplier;
    }

    /// <summary>
    /// A null distance is measured between the two positions. A null sneak flag becomes true when
    /// the defender is not in battle. The running total starts at Critical for a critical hit and
    /// at Attack otherwise.
    /// </summary>
    public static int GetDamage(IEntity attacker, IEntity defender, float? distance, bool? isSneakAttack, bool isCritical = false) {

        int defense = 0;

        if (!distance.HasValue) {
            distance = Vector3.Distance(attacker.Position, defender.Position);
        }

        if (isCritical) {
            defense = attacker.Critical;
        } else {
            defense = attacker.Attack;
        }

        if (!isSneakAttack.HasValue) {
            isSneakAttack = !BattleManager.IsInBattle(defender);
        }

        // Range scaling runs before stun halving, and both run before the flat DamageBonus, so
        // that bonus is never scaled or halved.
        if (attacker is Character) {
            var character = attacker as Character;

            defense = getRangeScalingDamage(character, defense, distance.Value);
            defense = getStunScaledDamage(character, defense);
            defense += character.DamageBonus;

            // A sneak attack adds ClassPoints plus one; for example, 3 class points add 4 damage.
            if (isSneakAttack.HasValue && isSneakAttack.Value &&
                character.HasSpecial(UsableSpecial.SneakAttack)) {
                defense += character.Stats.ClassPoints + 1;
            }
        }

        // Against an object tagged Cover, a Wrecker adds its Wrecker class stat value.
        if (attacker is Character && defender != null && defender.Object != null && defender.Object.CompareTag("Cover")) {
            var chr = attacker as Character;
            if (chr.Class == Character.ClassType.Wrecker) {
                defense += chr.Stats.GetStatValue(chr.Class);
            }
        }

        // Area damage gains 1 when its owning Character has AreaDamageBonus and wields a usable
        // weapon with a positive area range.
        if (attacker is AreaDamage) {
            Character owner = (attacker as AreaDamage).Attacker as Character;
            if (owner != null) {
                if (owner.HasSpecial(UsableSpecial.AreaDamageBonus) &&
                    owner.Weapon.EquipmentType == EquipmentType.Usable &&
                    owner.Weapon.AreaAttackRange > 0) {
                    defense += 1;
                }
            }
        }

        return defense;
    }

    /// <summary>
    /// Stun halves the damage and floors it; for example, 5 becomes 2.
    /// </summary>
    static int getStunScaledDamage(Character character, int damage) {
        if (character.HasSpecial(UsableSpecial.Stun)) {
            damage = Mathf.FloorToInt(damage/ 2f);
        }

        return damage;
    }

    /// <summary>
    /// With the penalty, damage is interpolated from damage / Range at the far end up to full
    /// damage at distance 1. Lerp clamps the modifier to 0–1, and the result is clamped between
    /// floored half damage and full damage. For example, damage 10, Range 5 and distance 3 give a
    /// modifier of 0.6, and Lerp(2, 10, 0.6) = 6.8, which rounds to 7.
    /// </summary>
    static int getRangeScalingDamage(Character character, int damage, float distance) {
        if (character.HasSpecial(UsableSpecial.LongRangeDamagePenalty)) {

            int min = Mathf.FloorToInt(damage / 2f);

            float modifier = 1 - ((distance - 1) / character.Range);

            int calculatedDamage = Mathf.RoundToInt(Mathf.Lerp(damage / character.Range, damage, modifier));
            return Mathf.Clamp(calculatedDamage, min, damage);

        } else {
            return damage;
        }
    }

    /// <summary>
    /// When out of fuel, each unit costs 15 instead of 10.
    /// </summary>
    public static int GetFuelUnitCost(bool outOfFuel = false) {

        return outOfFuel ? 15 : 10;
    }

    public static int GetCost(IPurchaseable purchaseable) {

        return GetCost(purchaseable, GameState.CurrentMapArea);
    }

    /// <summary>
    /// Rewards and characters get positive prices. Equipment sold directly gets minus a quarter of
    /// its base price, rounded up before the sign flips, so 85 becomes -22. Reward types not
    /// listed, and any other purchaseable, stay at 0 before the area multiplier is applied.
    /// </summary>
    public static int GetCost(IPurchaseable purchaseable, MapArea mapArea) {

        int cost = 0;

        if (purchaseable is MissionReward) {
            MissionReward reward = purchaseable as MissionReward;
            switch (reward.Type) {
            case MissionReward.RewardType.Character:
                cost = getCharacterCost(reward.Character);
                break;
            case MissionReward.RewardType.Equipment:
                cost = getEquipmentCost(reward.Equipment);
                break;
            case MissionReward.RewardType.Fuel:
                cost = getFuelCost(reward.Fuel);
                break;
            }
        } else if (purchaseable is Character) {
            cost = getCharacterCost(purchaseable as Character);
        } else if (purchaseable is IEquipment) {
            cost = -1 * Mathf.CeilToInt(getEquipmentCost((Equipment)purchaseable) * 0.25f);
        }

        cost = calculateAreaCost(mapArea, cost);

        return cost;
    }

    /// <summary>
    /// A negative amount uses SellMult and a positive one uses BuyMult, each only when the
    /// multiplier is above zero. A ceiling on a negative amount rounds toward zero: -22 × 1.1 =
    /// -24.2 gives -24, and 100 × 1.05 gives 105.
    /// </summary>
    private static int calculateAreaCost(MapArea mapArea, int amount) {

        if (mapArea != null) {
            if (amount < 0 && mapArea.SellMult > 0f) {
                amount = Mathf.CeilToInt(amount * mapArea.SellMult);
            } else if (amount > 0 && mapArea.BuyMult > 0f) {
                amount = Mathf.CeilToInt(amount * mapArea.BuyMult);
            }
        }

        return amount;
    }

    private static int getFuelCost(int units) {
        return GetFuelUnitCost() * units;
    }

    /// <summary>
    /// Levels 0–1 cost 50, levels 2–3 cost 50 times (level + 1), levels 4–5 cost 75 times (level +
    /// 1), and higher levels cost 100 times (level + 1). For example, level 3 costs 200, level 5
    /// costs 450 and level 6 costs 700.
    /// </summary>
    private static int getCharacterCost(Character character) {

        switch (character.Level) {
        case 0:
        case 1:
            return 50;
        case 2:
        case 3:
            return 50 * (character.Level + 1);
        case 4:
        case 5:
            return 75 * (character.Level + 1);
        default:
            return 100 * (character.Level + 1);
        }
    }

    /// <summary>
    /// The base price is set by type, and any other type is 0. Tier 2 multiplies the price by 2,
    /// and tiers above 2 multiply it by twice the tier; for example, a tier 3 armor costs 85 × 6 =
    /// 510.
    /// </summary>
    private static int getEquipmentCost(IEquipment item) {

        int cost = 0;

        if (item.Type == EquipmentType.Armor) {
            cost = 85;
        } else if (item.Type == EquipmentType.Weapon) {
            cost = 60;
        } else if (item.Type == EquipmentType.Usable || item.Type == EquipmentType.Item) {
            cost = 30;
        }

        if (item.Tier > 2) {
            cost *= (item.Tier * 2);
        } else if (item.Tier > 1) {
            cost *= item.Tier;
        }

        return cost;
    }

    public static Bounds GetAreaAttackBounds(Vector3 position, IStats stats) {
        return GetAreaAttackBounds(position, stats.GetStatValue(PlayerStat.Type.Area));
    }

    public static Bounds GetAreaAttackBounds(Vector3 position, IEntity attacker) {
        return GetAreaAttackBounds(position, attacker.GetTotalStatValue(PlayerStat.Type.Area));
    }

    /// <summary>
    /// The box has zero depth and is centred on the position, with each side 0.1 less than the
    /// value; for example, 3 gives a 2.9 by 2.9 box.
    /// </summary>
    private static Bounds GetAreaAttackBounds(Vector3 position, float circumference) {
        return new Bounds(position, new Vector3(circumference - 0.1f, circumference - 0.1f));
    }

    #endregion
    #region CALCULATED_ADDITIONS

    /// <summary>
    /// The parts cap at 20, 20, 10, 20, 25 and 25, so the chance can reach 120, and a null entity
    /// gets 0.
    /// </summary>
    public static int GetStatusDefenseChance(IEntity character) {

        int percent = 0;

        if (character != null) {
            percent += getSkillAddition(character, PlayerStat.Type.Constitution, 20);
            percent += getSkillAddition(character, PlayerStat.Type.Grit, 20);
            percent += getSkillAddition(character, Character.ClassType.Soldier, 10);
            percent += getSkillAddition(character, Character.ClassType.Scourge, 20);
            percent += getSkillAddition(character, Character.ClassType.AnnihilatorMech, 25);
            percent += getSkillAddition(character, Character.ClassType.AnnihilatorCyborg, 25);
        }

        return percent;
    }

    /// <summary>
    /// For a Character, the CoverEffectiveness stats of its inventory items are summed with no cap,
    /// and the skill parts then add up to 25 more.
    /// </summary>
    public static int GetCoverEffectiveness(IEntity character) {

        int percent = 0;

        if (character != null) {
            if (character is Character) {
                foreach (IEquipment item in ((Character)character).Inventory) {
                    percent += ((Equipment)item).GetStatValue(PlayerStat.Type.CoverEffectiveness);
                }
            }

            percent += getSkillAddition(character, PlayerStat.Type.Awareness, 10);
            percent += getSkillAddition(character, Character.ClassType.Warden, 10);
            percent += getSkillAddition(character, Character.ClassType.Deadeye, 5);
        }

        return percent;
    }

    /// <summary>
    /// The base is 5, and a null entity gets no additions because getBossHealthAdjustment also
    /// returns 0 for it.
    /// </summary>
    public static int GetHealthMax(IEntity character) {

        int health = 5;
        if (character != null) {

            health += character.GetTotalStatValue(PlayerStat.Type.HealthAdditional);

            health += getSkillAddition(character, PlayerStat.Type.Constitution, 15);

            health += getSkillAddition(character, PlayerStat.Type.Grit, 5);

            health += getSkillAddition(character, Character.ClassType.Butcher, 5);
            health += getSkillAddition(character, Character.ClassType.ButcherSniper, 5);
            health += getSkillAddition(character, Character.ClassType.ButcherJunkie, 5);
        }
        health += getBossHealthAdjustment(character);

        return health;
    }

    /// <summary>
    /// A player gets the player bonus, while a boss or a boosted character gets the boss bonus; a
    /// character never gets both.
    /// </summary>
    private static int getBossHealthAdjustment(IEntity character) {

        int healthAdjustment = 0;
        if (character is Character) {
            var chr = character as Character;
            if (chr.IsPlayer) {
                healthAdjustment = Balancing.PlayerHealthBonus;
            } else if (chr.IsBoss || chr.GetsBossHealthBoost) {
                healthAdjustment = Balancing.BossHealthBonus;
            }
        }

        return healthAdjustment;
    }

    /// <summary>
    /// Starts at 5 meters, and the capped parts add up to 16 more, so the range can reach 21.
    /// </summary>
    public static int GetAudibleRange(Character character) {

        int meters = 5;

        if (character != null) {
            meters += getSkillAddition(character, PlayerStat.Type.Awareness, 3);

            meters += getSkillAddition(character, Character.ClassType.Hazard, 1);
            meters += getSkillAddition(character, Character.ClassType.Scourge, 2);
            meters += getSkillAddition(character, Character.ClassType.ScourgeSniper, 2);

            meters += getSkillAddition(character, Character.ClassType.Annihilator, 2);
            meters += getSkillAddition(character, Character.ClassType.AnnihilatorMech, 2);
            meters += getSkillAddition(character, Character.ClassType.AnnihilatorHealer, 2);
            meters += getSkillAddition(character, Character.ClassType.AnnihilatorCyborg, 2);
        }

        return meters;
    }

    /// <summary>
    /// Starts at 10 meters, and the capped parts add up to 28 more, so the range can reach 38.
    /// </summary>
    public static int GetVisibleRange(Character character) {

        int meters = 10;

        if (character != null) {
            meters += getSkillAddition(character, PlayerStat.Type.Awareness, 5);

            meters += getSkillAddition(character, Character.ClassType.Deadeye, 3);
            meters += getSkillAddition(character, Character.ClassType.ScourgeSniper, 3);
            meters += getSkillAddition(character, Character.ClassType.ButcherSniper, 3);
            meters += getSkillAddition(character, Character.ClassType.Saboteur, 5);
            meters += getSkillAddition(character, Character.ClassType.AnnihilatorMech, 3);
            meters += getSkillAddition(character, Character.ClassType.AnnihilatorHealer, 3);
            meters += getSkillAddition(character, Character.ClassType.AnnihilatorCyborg, 3);
        }

        return meters;
    }

    /// <summary>
    /// A turret gets 0 squares. Other characters get a base of 4 plus up to 9 from Speed, Reaction
    /// and Swashbuckler, scaled by the adjustment and rounded up; for example, 6 squares while
    /// Crippled gives 3.
    /// </summary>
    public static int GetSquaresPerAction(Character character) {

        if (character.Gender == CharacterBody.GenderType.Turret) {
            return 0;
        }

        int moveActions = 4;

        if (character != null) {
            moveActions += getSkillAddition(character, PlayerStat.Type.Speed, 5);
            moveActions += getSkillAddition(character, PlayerStat.Type.Reaction, 2);

            moveActions += getSkillAddition(character, Character.ClassType.Swashbuckler, 2);
        }
        if (character != null) {
            return Mathf.CeilToInt(moveActions * squaresPerActionAdjustment(character));
        } else {
            return moveActions;
        }
    }

    /// <summary>
    /// The factors multiply together. Crippled halves the value, and Bleeding or Poisoned gives
    /// 0.75, only once even when both apply. A Player-tagged character in battle gets 2 at Low
    /// alert or 1.5 at Medium, and Sprint gives 1.5. For example, Crippled and Poisoned at Low
    /// alert give 0.5 × 0.75 × 2 = 0.75.
    /// </summary>
    static float squaresPerActionAdjustment(Character character) {

        float multiplier = 1;

        if (character.HasStatusEffect(CharacterStatus.Effect.Crippled)) {
            multiplier *= 0.5f;
        }

        if (character.HasStatusEffect(CharacterStatus.Effect.Bleeding) ||
            character.HasStatusEffect(CharacterStatus.Effect.Poisoned)) {
            multiplier *= 0.75f;
        }

        if (BattleManager.InBattle && character.CompareTag("Player")) {
            switch (BattleManager.AlertLevel) {
            case AlertLevel.Low:
                multiplier *= 2f;
                break;
            case AlertLevel.Medium:
                multiplier *= 1.5f;
                break;
            }
        }

        if (character.HasSpecial(UsableSpecial.Sprint)) {
            multiplier *= 1.5f;
        }

        return multiplier;
    }

    /// <summary>
    /// The parts cap at 10, 5, 5 and 5, so the chance can reach 25.
    /// </summary>
    public static int GetDodgeChance(IEntity character) {

        int percent = 0;

        if (character != null) {
            percent += getSkillAddition(character, PlayerStat.Type.Reaction, 10);
            percent += getSkillAddition(character, PlayerStat.Type.Awareness, 5);
            percent += getSkillAddition(character, PlayerStat.Type.Grit, 5);
            percent += getSkillAddition(character, Character.ClassType.Soldier, 5);
        }

        return percent;
    }

    /// <summary>
    /// The parts cap at 10, 20 and 10, so initiative can reach 40.
    /// </summary>
    public static int GetInitiative(IEntity character) {

        int percent = 0;

        if (character != null) {
            percent += getSkillAddition(character, PlayerStat.Type.Awareness, 10);
            percent += getSkillAddition(character, PlayerStat.Type.Speed, 20);
            percent += getSkillAddition(character, PlayerStat.Type.Reaction, 10);
        }

        return percent;
    }

    /// <summary>
    /// Starts at a 15-point penalty that Reaction can offset fully, so the result lies between -15
    /// and 0.
    /// </summary>
    public static int GetOverwatchPenalty(IEntity character) {

        int percent = -15;

        if (character != null) {
            percent += getSkillAddition(character, PlayerStat.Type.Reaction, 15);
        }

        return percent;
    }

    static int getSkillAddition(IEntity character, PlayerStat.Type stat, int max) {

        return getSkillAddition(character, character.GetTotalStatValue(stat), max);
    }

    /// <summary>
    /// Only a Character has class values; any other entity gets 0.
    /// </summary>
    static int getSkillAddition(IEntity character, Character.ClassType klass, int max) {

        if (character is Character) {
            return getSkillAddition(character, ((Character)character).GetStatValue(klass), max);
        } else {
            return 0;
        }
    }

    /// <summary>
    /// Scales the value by max / 5, floors it and clamps it between 0 and max. For example, with
    /// max 20, a value of 2 gives 8, a value of 7 gives 28 capped to 20, and a negative value gives
    /// 0. A negative max clamps into the range from max to 0 instead.
    /// </summary>
    static int getSkillAddition(IEntity character, int stat, int max) {
        if (max > 0) {
            return Mathf.Clamp(Mathf.FloorToInt((stat / 5f) * max), 0, max);
        } else {
            return Mathf.Clamp(Mathf.FloorToInt((stat / 5f) * max), max, 0);
        }
    }
    #endregion
}
