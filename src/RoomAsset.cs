/*
 * Designer-editable data for one room layout, read by Room: its type, cover and element limits,
 * element sets and factions, plus per-side door and block prefabs that take priority over any set
 * on the Room itself.
 */
using UnityEngine;

public class RoomAsset : ScriptableObject {
    public string Name;
    public Room.Type RoomType;
    public float CoverPercent;
    public GameObject[] Prefabs;
    public int MaxElements;
    public RoomElementsAsset[] Elements;
    public Character.Faction[] Factions;
    public string RoomId;
    public bool BlockExteriorOnly = false;
    public GameObject NorthBlockPrefab;
    public GameObject SouthBlockPrefab;
    public GameObject EastBlockPrefab;
    public GameObject WestBlockPrefab;
    public GameObject NorthDoorPrefab;
    public GameObject SouthDoorPrefab;
    public GameObject EastDoorPrefab;
    public GameObject WestDoorPrefab;
}
