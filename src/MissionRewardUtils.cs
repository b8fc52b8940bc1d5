/*
 * Builds MissionReward values for missions: loot from defeated characters and levels, primary and
 * extra mission rewards, and merchant stock. It also works out the immediate resource changes of
 * an encounter outcome and raises them as game events. Most instance methods dereference the
 * Mission property, which together with RewardLevel sets the equipment tier through
 * missionRewardTier. Equipment picks pass through one fallback chain and are recorded in
 * rewardAssets. Once that list exists, it replaces the player inventory as the current assets
 * handed to AssetFinder, so later picks on the same instance see the earlier ones. Amounts come
 * from Unity's Random.Range, whose integer form excludes the upper bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MissionRewardUtils
{
    /// <summary>
    /// Static override for the inventory, shared by all instances. When it is null, the getter
    /// falls back to the game state's inventory. With no game state it returns a fresh empty list
    /// that is not stored, so changes to that list are lost.
    /// </summary>
    private static List<IEquipment> inventory;
    public static List<IEquipment> Inventory
    {
        get
        {
            if (inventory != null)
            {
                return inventory;
            }
            if (GameState.instance != null)
            {
                return GameState.instance.Inventory;
            }
            return new List<IEquipment>();
        }
        set { inventory = value; }
    }
    /// <summary>
    /// Nullable so an explicitly set reward level can be told apart from the fallbacks in
    /// RewardLevel.
    /// </summary>
    private MissionEncounter.Reward? _rewardLevel;
    /// <summary>
    /// Holds the store picks from the latest GetStoreItems call. They are used to reject duplicates
    /// and to count mercenaries, and the list is reset at the start of each call.
    /// </summary>
    private List<MissionReward> currentRewards;

    public static Loot GetCharacterDrops(Character character)
    {
        Loot loot = new Loot();
        loot.CollectFrom = character;
        // Credits are 3 to 5 times Level minus 1, clamped to 1..3. For example, level 1 gives 3 to
        // 5 credits and level 5 gives 9 to 15.
        loot.AddReward(new MissionReward() { Credits = UnityEngine.Random.Range(3, 6) * Mathf.Clamp(character.Level - 1, 1, 3) });
        // Only items whose asset Tier is above 0 can drop.
        foreach (IEquipment equipment in character.Inventory.Where(i => i.Asset.Tier > 0))
        {
            // Bosses drop every such item. Otherwise an item drops when its rate is about 1, or
            // when a roll in 0..1 falls at or below the rate, so a rate of 0.25 drops about a
            // quarter of the time.
            if (character.IsBoss || Utils.Approximately(equipment.DropRate, 1f) || UnityEngine.Random.Range(0f, 1f) <= equipment.DropRate)
            {
                loot.AddReward(new MissionReward()
                {
                    Equipment = equipment
                });
            }
        }
        return loot;
    }

    public static Loot GetLevelDrop()
    {
        Loot loot = new Loot();
        // Range(0, 3) yields 0, 1 or 2. So one level in three gives 1 fuel, and the rest give 3 to
        // 5 credits.
        if (UnityEngine.Random.Range(0, 3) == 0)
        {
            loot.AddReward(new MissionReward() { Fuel = 1 });
        }
        else
        {
            loot.AddReward(new MissionReward() { Credits = UnityEngine.Random.Range(3, 6) });
        }
        return loot;
    }

    public Mission Mission { get; set; }
    /// <summary>
    /// These are the assets passed to AssetFinder as the current equipment. Once addReward has run,
    /// they are the recorded picks; before that, they are the assets of the non-null inventory
    /// items.
    /// </summary>
    private IEnumerable<EquipmentAsset> inventoryAssets
    {
        get
        {
            if (rewardAssets != null)
            {
                return rewardAssets;
            }
            if (Inventory == null)
            {
                return new List<EquipmentAsset>();
            }
            return Inventory.Where(i => i != null).Select(i => i.Asset);
        }
    }

    private List<EquipmentAsset> rewardAssets;

    private int missionRewardTier
    {
        get
        {
            // Final missions and High reward levels go one tier above the difficulty. For example,
            // difficulty 2 with a High reward gives tier 3.
            if (Mission.IsFinalMission || RewardLevel == MissionEncounter.Reward.High)
            {
                return (int)Mission.DifficultyLevel + 1;
            }
            return (int)Mission.DifficultyLevel;
        }
    }

    public MissionEncounter.Reward RewardLevel
    {
        get
        {
            // An explicitly set level wins, then the encounter outcome's reward, then Medium.
            if (_rewardLevel != null)
            {
                return _rewardLevel.Value;
            }
            if (Mission != null && Mission.EncounterOutcome != null)
            {
                return Mission.EncounterOutcome.Reward;
            }
            return MissionEncounter.Reward.Medium;
        }
        set { _rewardLevel = value; }
    }

    public List<MissionReward> GetRewards()
    {
        List<MissionReward> rewards = new List<MissionReward>();
        // The primary reward appears only when the scenario has a loot room, while the extra
        // reward is always added. The list therefore holds one or two entries, and an entry is
        // null when no equipment was found.
        if (Mission.Scenario.LootRoomLocation != ProceduralMap.RoomLocation.None)
        {
            rewards.Add(getPrimaryReward());
        }
        rewards.Add(getExtraReward());
        return rewards;
    }

    public MissionReward GetOutcomeItemReward()
    {
        return getPrimaryReward();
    }

    public List<MissionReward> GetExtraRewards(int count = 1)
    {
        List<MissionReward> list = new List<MissionReward>();
        // Loops until count entries exist, null entries included; a count of 0 or less returns an
        // empty list.
        while (list.Count < count)
        {
            list.Add(getExtraReward());
        }
        return list;
    }

    enum OutcomeSign
    {
        Positive,
        Negative
    }

    /// <summary>
    /// Each listed outcome raises one event, and outcomes with no case do nothing. Resource events
    /// carry a signed change, which is negative for the Negative outcomes.
    /// </summary>
    public void EvaluateOutcome(MissionEncounter.Outcome outcome)
    {
        switch (outcome)
        {
            case MissionEncounter.Outcome.PositiveFuel:
                GameEvents.Events.instance.Raise(new GameEvents.ResourceChangedEvent()
                {
                    Resource = Objective.Resource.Fuel,
                    Value = getFuelImmediate(OutcomeSign.Positive)
                });
                break;
            case MissionEncounter.Outcome.NegativeFuel:
                GameEvents.Events.instance.Raise(new GameEvents.ResourceChangedEvent()
                {
                    Resource = Objective.Resource.Fuel,
                    Value = getFuelImmediate(OutcomeSign.Negative)
                });
                break;
            case MissionEncounter.Outcome.PositiveCredits:
                GameEvents.Events.instance.Raise(new GameEvents.ResourceChangedEvent()
                {
                    Resource = Objective.Resource.Credits,
                    Value = getCreditsImmediate(OutcomeSign.Positive)
                });
                break;
            case MissionEncounter.Outcome.NegativeCredits:
                GameEvents.Events.instance.Raise(new GameEvents.ResourceChangedEvent()
                {
                    Resource = Objective.Resource.Credits,
                    Value = getCreditsImmediate(OutcomeSign.Negative)
                });
                break;
            case MissionEncounter.Outcome.PositiveHealth:
                GameEvents.Events.instance.Raise(new GameEvents.ResourceChangedEvent()
                {
                    Resource = Objective.Resource.SubHealth,
                    Value = getHealthImmediate(OutcomeSign.Positive)
                });
                break;
            case MissionEncounter.Outcome.NegativeHealth:
                GameEvents.Events.instance.Raise(new GameEvents.ResourceChangedEvent()
                {
                    Resource = Objective.Resource.SubHealth,
                    Value = getHealthImmediate(OutcomeSign.Negative)
                });
                break;
            case MissionEncounter.Outcome.PositiveRecruit:
                GameEvents.Events.instance.Raise(new GameEvents.AddCharacterEvent()
                {
                    Character = CharacterUtils.GetDialogRecruit()
                });
                break;
            case MissionEncounter.Outcome.PositiveItem:
                // The item uses missionRewardTier and is null when no equipment is found at any
                // fallback tier.
                GameEvents.Events.instance.Raise(new GameEvents.AddNewRewardEvent()
                {
                    Reward = getEquipmentReward(missionRewardTier)
                });
                break;
            case MissionEncounter.Outcome.ShowMerchant:
                GameEvents.Events.instance.Raise(new GameEvents.ShowMerchantEvent());
                break;
            case MissionEncounter.Outcome.ShowOutOfFuel:
                GameEvents.Events.instance.Raise(new GameEvents.ShowOutOfFuelEvent() { Outcome = Mission.EncounterOutcome.Outcome });
                break;
            case MissionEncounter.Outcome.ReactorFail:
                Debug.LogWarning("Reactor Fail outcome not implemented");
                break;
        }
    }

    /// <summary>
    /// Low gives 1, Medium 2 or 3, and High 4 or 5; any other level leaves 0. The sign then negates
    /// the amount for losses.
    /// </summary>
    private int getFuelImmediate(OutcomeSign sign)
    {
        int amount = 0;
        switch (RewardLevel)
        {
            case MissionEncounter.Reward.Low:
                amount = 1;
                break;
            case MissionEncounter.Reward.Medium:
                amount = UnityEngine.Random.Range(2, 4);
                break;
            case MissionEncounter.Reward.High:
                amount = UnityEngine.Random.Range(4, 6);
                break;
        }
        return amount * (sign == OutcomeSign.Negative ? -1 : 1);
    }

    /// <summary>
    /// Low gives 1, Medium 2, and High 3 or 4, negated for losses; other levels give 0.
    /// </summary>
    private int getHealthImmediate(OutcomeSign sign)
    {
        int amount = 0;
        switch (RewardLevel)
        {
            case MissionEncounter.Reward.Low:
                amount = 1;
                break;
            case MissionEncounter.Reward.Medium:
                amount = 2;
                break;
            case MissionEncounter.Reward.High:
                amount = UnityEngine.Random.Range(3, 5);
                break;
        }
        return amount * (sign == OutcomeSign.Negative ? -1 : 1);
    }

    private int getCreditsImmediate(OutcomeSign sign)
    {
        int amount = 0;
        // Losses are a share of the credits held, scaled by difficulty and capped at the balance.
        // Gains are flat ranges, scaled by difficulty only at the return.
        if (sign == OutcomeSign.Negative)
        {
            switch (RewardLevel)
            {
                case MissionEncounter.Reward.Low:
                    // For example, Medium with 200 credits takes 5% to 9%, which is 10 to 18
                    // credits, and difficulty 2 then doubles that to 20 to 36.
                    amount = Mathf.RoundToInt(GameState.CurrentObjective.Inventory.Credits * UnityEngine.Random.Range(0.02f, .04f));
                    break;
                case MissionEncounter.Reward.Medium:
                    amount = Mathf.RoundToInt(GameState.CurrentObjective.Inventory.Credits * UnityEngine.Random.Range(0.05f, 0.09f));
                    break;
                case MissionEncounter.Reward.High:
                    // High losses are held between 20 and 999 before the difficulty multiplier, so
                    // even a small balance starts at a 20 loss before the cap below.
                    amount = Mathf.Clamp(Mathf.RoundToInt(GameState.CurrentObjective.Inventory.Credits * UnityEngine.Random.Range(0.09f, 0.11f)), 20, 999);
                    break;
            }
            amount *= (int)Mission.DifficultyLevel;
            if (GameState.CurrentObjective != null)
            {
                // Caps the loss at the current balance so it can't exceed what is held.
                amount = Mathf.Clamp(amount, 0, GameState.CurrentObjective.Inventory.Credits);
            }
        }
        else
        {
            switch (RewardLevel)
            {
                case MissionEncounter.Reward.Low:
                    // Low gives 10 to 20, Medium 22 to 34, and High 36 to 49.
                    amount = UnityEngine.Random.Range(10, 21);
                    break;
                case MissionEncounter.Reward.Medium:
                    amount = UnityEngine.Random.Range(22, 35);
                    break;
                case MissionEncounter.Reward.High:
                    amount = UnityEngine.Random.Range(36, 50);
                    break;
            }
        }
        // Losses were already scaled above and are only negated here; gains are multiplied here.
        // For example, a Medium gain of 30 at difficulty 3 returns 90.
        return sign == OutcomeSign.Negative ? -amount : amount * (int)Mission.DifficultyLevel;
    }

    public List<IPurchaseable> GetStoreItems()
    {
        // Caps the number of entries filled by the mixed loop.
        const int itemLimit = 8;
        if (Mission != null)
        {
            UnityEngine.Random.Range(2, 4);
        }
        List<IPurchaseable> items = new List<IPurchaseable>();
        currentRewards = new List<MissionReward>();
        // Slaver missions sell 3 to 6 recruits, and fuel depots sell the three fixed fuel packs.
        // Every other mission type is filled by the mixed loop below.
        if (Mission.MissionType == MissionType.Slavers)
        {
            items.AddRange(CharacterUtils.GetRecruits(UnityEngine.Random.Range(3, 7)).Cast<IPurchaseable>().ToList());
        }
        else if (Mission.MissionType == MissionType.FuelDepot)
        {

            items.AddRange(getStoreFuel());
        }
        else
        {
            // Bounds the attempts, since null picks and rejected duplicates add no entry.
            const int failsafe = 25;
            int counter = 0;
            while (items.Count < itemLimit && counter < failsafe)
            {
                ++counter;
                MissionReward nextReward = null;
                var rand = UnityEngine.Random.Range(0, 100);
                // Rolls 0..99. Under 20 gives a mercenary while fewer than two are offered.
                // Otherwise the roll gives armor below 40, a weapon below 60, fuel below 75, an
                // item below 90, and a usable at 90 or above. Once two mercenaries exist, rolls
                // under 20 fall through to armor.
                if (rand < 20 && currentRewards.Where(r => r.Character != null).Count() < 2)
                {
                    // Passes 1 or 2, together with the mercenaries already offered, to GetMerc.
                    nextReward = new MissionReward() { Character = CharacterUtils.GetMerc(UnityEngine.Random.Range(1, 3), currentRewards.Where(r => r.Character != null).Select(r => r.Character).ToList()) };
                }
                else if (rand < 40)
                {
                    nextReward = getEquipmentReward(MissionType.ArmorLoot);
                }
                else if (rand < 60)
                {
                    nextReward = getEquipmentReward(MissionType.WeaponLoot);
                }
                else if (rand < 75)
                {
                    nextReward = getFuelReward(missionRewardTier);
                }
                else if (rand < 90)
                {
                    nextReward = getEquipmentReward(EquipmentType.Item);
                }
                else
                {
                    nextReward = getEquipmentReward(EquipmentType.Usable);
                }
                // Skips null picks and any reward IsSameAs an earlier one, so two fuel offers only
                // both appear with different amounts.
                if (nextReward != null && !currentRewards.Where(r => r.IsSameAs(nextReward)).Any())
                {
                    currentRewards.Add(nextReward);
                    items.Add(nextReward);
                }
            }
            if (counter == failsafe)
            {
                Debug.LogWarningFormat("had to break merchant loop! max {0} items {1}", itemLimit, items.Count);
            }
        }
        // Drops any null entries before returning.
        return items.Where(s => s != null).ToList();
    }

    /// <summary>
    /// Uses the first rule that applies: the objective's quest item, then a character for a hostage
    /// scenario, then the asset's first listed reward. Next come equipment for the final mission,
    /// fuel for a fuel-related encounter outcome, a reward chosen by mission type, and finally an
    /// extra reward.
    /// </summary>
    private MissionReward getPrimaryReward()
    {
        if (Mission.Objective != null && Mission.Objective.Asset.QuestItem != null)
        {
            return new MissionReward() { QuestItem = Mission.Objective.Asset.QuestItem };
        }
        if (Mission.Scenario.IsHostage)
        {
            return getCharacterReward(missionRewardTier);
        }
        if (Mission.Asset.Rewards != null && Mission.Asset.Rewards.Count() > 0)
        {
            return new MissionReward() { Equipment = Utils.CreateEquipmentInstance(Mission.Asset.Rewards.First()) };
        }
        if (Mission.IsFinalMission)
        {
            return getEquipmentReward(missionRewardTier);
        }
        // Fuel outcomes make the primary reward fuel even on armor or weapon loot missions.
        switch (Mission.EncounterOutcome.Outcome)
        {
            case MissionEncounter.Outcome.PositiveFuel:
            case MissionEncounter.Outcome.NegativeFuel:
            case MissionEncounter.Outcome.ShowOutOfFuel:
                return getFuelReward(missionRewardTier);
        }
        switch (Mission.MissionType)
        {
            case MissionType.ArmorLoot:
                return getEquipmentReward(missionRewardTier, EquipmentType.Armor);
            case MissionType.WeaponLoot:
                return getEquipmentReward(missionRewardTier, EquipmentType.Weapon);
            case MissionType.FuelDepot:
                return getFuelReward(missionRewardTier);
            case MissionType.Friendly:
                return getCreditsReward(missionRewardTier);
        }
        return getExtraReward();
    }

    private MissionReward getExtraReward(MissionType type = MissionType.None)
    {
        // With two or more listed rewards, the last one serves as the extra reward, next to the
        // first one used by getPrimaryReward.
        if (Mission.Asset.Rewards != null && Mission.Asset.Rewards.Count() > 1)
        {
            return new MissionReward() { Equipment = Utils.CreateEquipmentInstance(Mission.Asset.Rewards.Last()) };
        }
        if (Mission.MissionType == MissionType.FuelDepot)
        {
            // Range(1, 4) gives 1 to 3, so credits, an item or fuel each come up a third of the
            // time.
            switch (UnityEngine.Random.Range(1, 4))
            {
                case 1:
                    return getCreditsReward(missionRewardTier);
                case 2:
                    return getEquipmentReward(missionRewardTier, EquipmentType.Item);
                default:
                    return getFuelReward(missionRewardTier);
            }
        }
        // Range(1, 5) gives 1 to 4: credits a quarter of the time, a usable a quarter, and an item
        // half.
        switch (UnityEngine.Random.Range(1, 5))
        {
            case 1:
                return getCreditsReward(missionRewardTier);
            case 2:
                return getEquipmentReward(missionRewardTier, EquipmentType.Usable);
            default:
                return getEquipmentReward(missionRewardTier, EquipmentType.Item);
        }
    }

    private MissionReward[] getStoreFuel()
    {
        // The distinct amounts keep the three packs apart under IsSameAs.
        return new MissionReward[] { new MissionReward() { Fuel = 2 }, new MissionReward() { Fuel = 4 }, new MissionReward() { Fuel = 6 } };
    }

    private MissionReward getFuelReward(Mission.Difficulty diff)
    {
        return getFuelReward((int)diff);
    }

    private MissionReward getFuelReward(int tier)
    {
        // Gives 2 or 3 fuel per tier, capped at 8. Tier 2 gives 4 or 6, and tier 3 gives 6, or 8
        // after the cap on 9.
        return new MissionReward() { Fuel = Mathf.Min(UnityEngine.Random.Range(2, 4) * tier, 8) };
    }

    private MissionReward getCreditsReward(Mission.Difficulty diff)
    {
        return getCreditsReward((int)diff);
    }

    private MissionReward getCreditsReward(int tier)
    {
        // Gives 10 to 19 credits per tier; for example, tier 2 gives 20 to 38.
        return new MissionReward() { Credits = UnityEngine.Random.Range(10, 20) * tier };
    }

    /// <summary>
    /// Only armor and weapon loot types map to an equipment type. Others pass None, which the next
    /// overload may still resolve from the current mission.
    /// </summary>
    private MissionReward getEquipmentReward(MissionType missionType)
    {
        switch (missionType)
        {
            case MissionType.ArmorLoot:
                return getEquipmentReward(missionRewardTier, EquipmentType.Armor);
            case MissionType.WeaponLoot:
                return getEquipmentReward(missionRewardTier, EquipmentType.Weapon);
            default:
                return getEquipmentReward(missionRewardTier, EquipmentType.None);
        }
    }

    private MissionReward getEquipmentReward(EquipmentType type = EquipmentType.None)
    {
        return getEquipmentReward(missionRewardTier, type);
    }

    private MissionReward getEquipmentReward(int tier, EquipmentType type = EquipmentType.None)
    {
        // An unspecified type is taken from the mission when it is an armor or weapon loot
        // mission.
        if (type == EquipmentType.None && Mission != null)
        {
            if (Mission.MissionType == MissionType.ArmorLoot)
            {
                type = EquipmentType.Armor;
            }
            else if (Mission.MissionType == MissionType.WeaponLoot)
            {
                type = EquipmentType.Weapon;
            }
        }
        return getEquipmentReward(tier, inventoryAssets, type);
    }

    private MissionReward getEquipmentReward(int tier, IEnumerable<EquipmentAsset> current, EquipmentType type = EquipmentType.None)
    {
        // Tries the requested tier and type first, then one tier lower when the tier is above 1.
        // Next it tries the tier, then one below, then two below, each with an empty current list
        // and no type. It returns null when every try is empty.
        var options = AssetFinder.GetEquipment(tier, current, type);
        if (options.Count() == 0 && tier > 1)
        {
            //try again one tier lower
            options = AssetFinder.GetEquipment(tier - 1, current, type);
        }
        if (options.Count() == 0)
        {
            options = AssetFinder.GetEquipment(tier, new List<EquipmentAsset>());
        }
        if (options.Count() == 0)
        {
            options = AssetFinder.GetEquipment(tier - 1, new List<EquipmentAsset>());
        }
        if (options.Count() == 0)
        {
            options = AssetFinder.GetEquipment(tier - 2, new List<EquipmentAsset>());
        }
        if (options.Count() > 0)
        {
            // addReward records the pick, so later calls pass it as a current asset.
            return new MissionReward() { Equipment = Utils.CreateEquipmentInstance(addReward(options)) };
        }
        return null;
    }

    private MissionReward getCharacterReward(int tier)
    {
        var character = CharacterUtils.GetPlayerCharacter(0);
        return new MissionReward() { Character = character };
    }

    /// <summary>
    /// Chooses at random and appends the choice to rewardAssets, creating that list on first use.
    /// From then on, inventoryAssets returns this list instead of the inventory.
    /// </summary>
    private EquipmentAsset addReward(IEnumerable<EquipmentAsset> options)
    {
        var choice = Utils.GetRandom(options);
        if (rewardAssets == null)
        {
            rewardAssets = new List<EquipmentAsset>();
        }
        rewardAssets.Add(choice);
        return choice;
    }
}
