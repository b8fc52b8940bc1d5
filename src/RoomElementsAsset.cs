/*
 * Data for one kind of room decoration or fixture: the prefabs it can place, its element category,
 * and the room type and factions it is tagged with.
 */
using UnityEngine;

public class RoomElementsAsset : ScriptableObject {
    public string ID;
    public string Name;
    public Type ElementType;
    public Room.Type RoomType;
    public GameObject[] Prefabs;
    public Character.Faction[] Factions;
    public bool Random;
    public enum Type { None, Cover, Accents, Explosive, SetPiece, Lighting, CeilingLighting, LootWeapon, Loot, Clutter, Window, WallLighting, Door, DoorVert, SetPieceLarge, WindowLarge }
}
