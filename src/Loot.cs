/*
 * Holds a loot drop's rewards, the character it is collected from, and the visual to use.
 * LootAsset picks a drop asset matching the highest-priority reward type, and Prefab prefers an
 * explicitly set prefab over that asset's prefab.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using I2.Loc;

public class Loot
{
    public Character CollectFrom;
    public List<MissionReward> Rewards;

    private LootDropAsset lootAsset;
    private GameObject prefab;

    /// <summary>
    /// Priority is Equipment, then Character, then Fuel, else Credits. For example, Fuel plus
    /// Equipment rewards give Equipment, and an empty list gives Credits.
    /// </summary>
    private MissionReward.RewardType rewardType
    {
        get
        {
            if (Rewards.Where(r => r.Type == MissionReward.RewardType.Equipment).Any())
            {
                return MissionReward.RewardType.Equipment;
            }
            if (Rewards.Where(r => r.Type == MissionReward.RewardType.Character).Any())
            {
                return MissionReward.RewardType.Character;
            }
            if (Rewards.Where(r => r.Type == MissionReward.RewardType.Fuel).Any())
            {
                return MissionReward.RewardType.Fuel;
            }
            return MissionReward.RewardType.Credits;
        }
    }

    public LootDropAsset LootAsset
    {
        get
        {
            if (lootAsset == null)
            {
                // The result is cached after the first lookup, so rewards added later do not
                // change it.
                lootAsset = AssetFinder.AlLootDrops.Where(l => l.LootType == rewardType).FirstOrDefault();
            }
            if (lootAsset == null)
            {
                // With no matching asset, a random drop is used and cached as well.
                lootAsset = AssetFinder.AlLootDrops.GetRandom();
            }
            return lootAsset;
        }
    }

    public GameObject Prefab
    {
        get
        {
            if (prefab != null)
            {
                return prefab;
            }
            // Returns null only when no prefab is set and no drop asset can be found.
            if (LootAsset != null)
            {
                return LootAsset.Prefab;
            }
            return null;
        }
        set
        {
            prefab = value;
        }
    }

    public Loot()
    {
        Rewards = new List<MissionReward>();
    }

    public void AddReward(MissionReward reward)
    {
        Rewards.Add(reward);
    }

}
