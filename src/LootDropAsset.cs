/*
 * Data for how a loot drop looks: the reward type it matches, its sprites and its prefab.
 */
using UnityEngine;
using I2.Loc;

public class LootDropAsset : ScriptableObject
{
    public MissionReward.RewardType LootType;
    public Sprite[] Sprites;
    public GameObject Prefab;

}
