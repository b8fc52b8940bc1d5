/*
 * Holds a collection of room layouts and picks from them by room type. GetRoom narrows RoomAssets
 * to the requested type, then falls back to a related type and finally to General rooms.
 * GetLootRoom builds on GetRoom, while GetEnemyRoom filters the same list by its own type set; the
 * final choice is left to Utils.GetRandom.
 */
using System.Linq;
using UnityEngine;

public class RoomSetAsset : ScriptableObject {
    public new string Name;
    public RoomAsset[] RoomAssets;
    public string[] LightColors;
    public bool BlockExteriorOnly = false;
    public bool Random;
    public GameObject NorthBlockPrefab;
    public GameObject SouthBlockPrefab;
    public GameObject EastBlockPrefab;
    public GameObject WestBlockPrefab;
    public GameObject NorthDoorPrefab;
    public GameObject SouthDoorPrefab;
    public GameObject EastDoorPrefab;
    public GameObject WestDoorPrefab;
    public RoomElementsAsset[] Elements;
    public Character.Faction[] Factions;


    /// <summary>
    /// The asset object's name, not the Name field.
    /// </summary>
    public string ID { get { return this.name; } }
    public RoomAsset GetRoom(Room.Type type) {
        var rooms = RoomAssets.Where(r => r.RoomType == type);

        // When the set contains any Exit room, an Entry request draws from General rooms even if
        // Entry rooms exist; with no General rooms the remap maps Entry to itself, so Entry rooms
        // are used after all.
        if (type == Room.Type.Entry && RoomAssets.Any(r => r.RoomType == Room.Type.Exit)) {
            rooms = RoomAssets.Where(r => r.RoomType == Room.Type.General);
        }

        // For example, a Goal request with no Goal rooms tries Special rooms, then General.
        if (rooms.Count() == 0) rooms = RoomAssets.Where(r => r.RoomType == remapRoomType(type));
        if (rooms.Count() == 0) rooms = RoomAssets.Where(r => r.RoomType == Room.Type.General);
        return Utils.GetRandom(rooms);
    }

    /// <summary>
    /// Layouts eligible for GetEnemyRoom, which applies no further fallback.
    /// </summary>
    static readonly Room.Type[] enemyRoomTypes = new Room.Type[] { Room.Type.General, Room.Type.Loot, Room.Type.Enemy, Room.Type.Boss };
    public RoomAsset GetEnemyRoom() { return Utils.GetRandom(RoomAssets.Where(r => enemyRoomTypes.Contains(r.RoomType))); }

    public RoomAsset GetLootRoom(MissionReward reward) {
        if (reward.Type == MissionReward.RewardType.Character) {
            // Cell rooms serve character rewards only when the set has at least one; otherwise,
            // and for every other reward type, a Loot room is requested, which falls back to
            // General if needed.
            if (RoomAssets.Where(r => r.RoomType == Room.Type.Cell).Count() > 0) return this.GetRoom(Room.Type.Cell);
        }
        return this.GetRoom(Room.Type.Loot);
    }

    /// <summary>
    /// Maps a type to a related one for the fallback lookup; unlisted types map to themselves,
    /// making that step a repeat of the first lookup.
    /// </summary>
    Room.Type remapRoomType(Room.Type roomType) {
        switch (roomType) {
            case Room.Type.LootPrimary: return Room.Type.Loot;
            case Room.Type.Exit:
            case Room.Type.EntryExit:
            case Room.Type.Sub: return Room.Type.Entry;
            case Room.Type.Goal:
            case Room.Type.Node:
            case Room.Type.Unlock: return Room.Type.Special;
            default: return roomType;
        }
    }
}
