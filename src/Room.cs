/*
 * Wraps one placed room map and its RoomAsset, and manages what fills each of the four wall
 * openings. AddConnection turns the grid offset to a neighbouring room into a side and calls
 * AddDoor. BlockAllDoors fills every still-empty side with a block prefab. Both paths end in
 * createDoor, which instantiates the prefab under a shared Blocks container and records it in the
 * doors dictionary. A side holds at most one object, so whichever of door or block reaches it
 * first stays. Prefab and exterior settings come from the asset first, with per-room values as the
 * fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rnd = UnityEngine.Random;

public class Room {
    public RoomAsset Asset;
    public Tiled2Unity.TiledMap Map;
    public Vector2? MapCoordinate;
    public bool HasEnemies = false;
    public Type RoomType;
    public enum Type { None, General, Entry, Exit, Loot, LootPrimary, Enemy, Boss, Cell, Goal, EntryExit, Node, Unlock, Special, Sub }

    public enum Door { North, South, East, West }

    /// <summary>
    /// World-space centre of the map: the map transform's position plus the fixed local offset
    /// below.
    /// </summary>
    public Vector3 MapCenterWorld { get { return Map.transform.position + MapCenterLocal; } }
    /// <summary>
    /// Fixed offset from the map origin; a Blocks container made by createDoor is placed here, so
    /// door locations are measured from this point.
    /// </summary>
    public Vector3 MapCenterLocal { get { return new Vector3(9.5f, -8.5f, 0f); } }
    /// <summary>
    /// Null when no asset is assigned; the other asset-backed properties below read Asset without
    /// that check.
    /// </summary>
    public RoomElementsAsset[] Elements { get { return Asset != null ? Asset.Elements : null; } }
    public float CoverPercent { get { return Asset.CoverPercent; } }
    public int MaxElements { get { return Asset.MaxElements; } }
    public GameObject[] MapPrefabs { get { return Asset.Prefabs; } }
    public string Name { get { return Map.gameObject.name; } }


    private bool blockExteriorOnly = false;
    /// <summary>
    /// True when either the asset or this room asks for it, so the per-room setter can turn
    /// exterior placement on but cannot turn off an asset's true.
    /// </summary>
    public bool BlockExteriorOnly {
        get { return Asset.BlockExteriorOnly || blockExteriorOnly; }
        set { blockExteriorOnly = value; }
    }



    private GameObject northBlockPrefab;
    /// <summary>
    /// Each of the eight prefab properties uses the asset's prefab when it is set, by Unity object
    /// truthiness, and only otherwise the value stored on this room, so setting one has no visible
    /// effect while the asset supplies that side.
    /// </summary>
    public GameObject NorthBlockPrefab {
        get { return Asset.NorthBlockPrefab ? Asset.NorthBlockPrefab : this.northBlockPrefab; }
        set { this.northBlockPrefab = value; }
    }
    private GameObject eastBlockPrefab;
    public GameObject EastBlockPrefab {
        get { return Asset.EastBlockPrefab ? Asset.EastBlockPrefab : this.eastBlockPrefab; }
        set { this.eastBlockPrefab = value; }
    }
    private GameObject westBlockPrefab;
    public GameObject WestBlockPrefab {
        get { return Asset.WestBlockPrefab ? Asset.WestBlockPrefab : this.westBlockPrefab; }
        set { this.westBlockPrefab = value; }
    }
    private GameObject southBlockPrefab;
    public GameObject SouthBlockPrefab {
        get { return Asset.SouthBlockPrefab ? Asset.SouthBlockPrefab : this.southBlockPrefab; }
        set { this.southBlockPrefab = value; }
    }

    private GameObject northDoorPrefab;
    public GameObject NorthDoorPrefab {
        get { return Asset.NorthDoorPrefab ? Asset.NorthDoorPrefab : this.northDoorPrefab; }
        set { this.northDoorPrefab = value; }
    }
    private GameObject southDoorPrefab;
    public GameObject SouthDoorPrefab {
        get { return Asset.SouthDoorPrefab ? Asset.SouthDoorPrefab : this.southDoorPrefab; }
        set { this.southDoorPrefab = value; }
    }
    private GameObject eastDoorPrefab;
    public GameObject EastDoorPrefab {
        get { return Asset.EastDoorPrefab ? Asset.EastDoorPrefab : this.eastDoorPrefab; }
        set { this.eastDoorPrefab = value; }
    }
    private GameObject westDoorPrefab;
    public GameObject WestDoorPrefab {
        get { return Asset.WestDoorPrefab ? Asset.WestDoorPrefab : this.westDoorPrefab; }
        set { this.westDoorPrefab = value; }
    }

    private Transform parent;
    /// <summary>
    /// Side to placed door or block. This is null until the first createDoor call, so
    /// ExitsAvailable, GetDoor, DoorCount and BlockAllDoors rely on a door or block having been
    /// created first.
    /// </summary>
    private Dictionary<Door, GameObject> doors;
    /// <summary>
    /// Door and block entries both count; for example, one door and one block leave 2.
    /// </summary>
    public int ExitsAvailable { get { return 4 - doors.Count; } }

    public Vector3 GetDoorLocation(Vector2 direction) {
        return GetDoorLocation(getDirection(direction));
    }
    /// <summary>
    /// Offsets are relative to the Blocks container. Exterior placement, chosen by
    /// BlockExteriorOnly or the flag, moves each side further out: North from (0,8) to (0,9), South
    /// from (0,-8) to (0,-10), East from (9,0) to (10,-0.5).
    /// </summary>
    public Vector3 GetDoorLocation(Door door, bool exterior = false) {
        if (this.BlockExteriorOnly || exterior) {
            switch (door) {
                case Door.North: return new Vector3(0f, 9f, 0f);
                case Door.South: return new Vector3(0f, -10f, 0f);
                case Door.East: return new Vector3(10f, -0.5f, 0f);
                case Door.West: return new Vector3(-10f, -0.5f, 0f);
                default: return Vector3.zero;
            }
        }
        switch (door) {
            case Door.North: return new Vector3(0f, 8f, 0f);
            case Door.South: return new Vector3(0f, -8f, 0f);
            case Door.East: return new Vector3(9f, 0f, 0f);
            case Door.West: return new Vector3(-9f, 0f, 0f);
            default: return Vector3.zero;
        }
    }

    /// <summary>
    /// Returns null when that side has nothing recorded; a vector that is not East, West or North
    /// is read as South.
    /// </summary>
    public GameObject GetDoor(Vector2 direction) {
        Door key = getDirection(direction);
        return doors.ContainsKey(key) ? this.doors[key] : null;
    }


    /// <summary>
    /// Counts only entries whose stored object compares equal to null, which under Unity's equality
    /// includes destroyed objects; live doors and blocks are not counted.
    /// </summary>
    public int DoorCount { get { return doors.Where(d => d.Value == null).Count(); } }

    private Vector2 getDirection(Door direction) {
        switch (direction) {
            case Door.East: return new Vector2(1, 0);
            case Door.West: return new Vector2(-1, 0);
            case Door.North: return new Vector2(0, 1);
            case Door.South: default: return new Vector2(0, -1);
        }
    }
    /// <summary>
    /// Uses exact component comparison: any vector other than the three axis units, such as (0,0)
    /// or (1,1), falls through to South.
    /// </summary>
    private Door getDirection(Vector2 direction) {
        if (direction.Equals(new Vector2(1, 0))) return Door.East;
        if (direction.Equals(new Vector2(-1, 0))) return Door.West;
        if (direction.Equals(new Vector2(0, 1))) return Door.North;
        return Door.South;
    }

    /// <summary>
    /// Uses the interior location unless BlockExteriorOnly is set; if the side already holds
    /// something, createDoor returns that instead and nothing new is made.
    /// </summary>
    public void AddDoor(Vector2 directionVector) {
        var prefab = (GameObject)null;
        var direction = getDirection(directionVector);
        switch (direction) {
            case Door.North: prefab = this.NorthDoorPrefab; break;
            case Door.South: prefab = this.SouthDoorPrefab; break;
            case Door.East: prefab = this.EastDoorPrefab; break;
            case Door.West: prefab = this.WestDoorPrefab; break;
        }
        var location = GetDoorLocation(direction);
        createDoor(direction, prefab, location);
    }
    public void BlockAllDoors() {
        // Only sides without a recorded entry get a block; the Door to Vector2 to Door round trip
        // feeds AddDoorBlock's vector parameter.
        foreach (var dir in (Door[])Enum.GetValues(typeof(Door))) {
            if (!this.doors.ContainsKey(dir)) AddDoorBlock(getDirection(dir));
        }
    }



    public List<Character> Enemies;
    public List<Room> Connections;
    /// <summary>
    /// Reads Value on both rooms' MapCoordinate, so either lacking a coordinate throws. The
    /// connection is appended even when that side was already filled, and duplicates are not
    /// checked.
    /// </summary>
    public void AddConnection(Room room) {
        if (Connections == null) Connections = new List<Room>();
        var normalized = Utils.GetNormalizedDirection(room.MapCoordinate.Value - this.MapCoordinate.Value);
        // Negating y means a normalized result of (0,1) becomes (0,-1) and selects a South door,
        // while (0,-1) selects North.
        var dir = new Vector2(normalized.x, -normalized.y);
        AddDoor(dir);
        Connections.Add(room);
    }


    /// <summary>
    /// Same path as AddDoor but with the side's block prefab, which then occupies the opening so no
    /// door can be added there later.
    /// </summary>
    public void AddDoorBlock(Vector2 directionVector) {
        var prefab = (GameObject)null;
        var direction = getDirection(directionVector);
        switch (direction) {
            case Door.North: prefab = this.NorthBlockPrefab; break;
            case Door.South: prefab = this.SouthBlockPrefab; break;
            case Door.East: prefab = this.EastBlockPrefab; break;
            case Door.West: prefab = this.WestBlockPrefab; break;
        }
        var location = GetDoorLocation(direction);
        createDoor(direction, prefab, location);
    }
    public GameObject createDoor(Door direction, GameObject prefab, Vector3 location) {
        // First writer wins: an existing entry is returned untouched, and a null prefab records
        // nothing, leaving the side open for a later door or block.
        if (doors == null) doors = new Dictionary<Door, GameObject>();
        if (doors.ContainsKey(direction)) return this.doors[direction];
        if (prefab == null) return null;
        // Reuses a Blocks transform found under the map, otherwise creates one as a child of the
        // map at MapCenterLocal; the container is cached in parent for later calls.
        if (this.parent == null) this.parent = this.Map.transform.FindTransform("Blocks");
        if (this.parent == null) {
            this.parent = new GameObject("Blocks").transform;
            this.parent.transform.SetParent(this.Map.gameObject.transform);
            this.parent.transform.localPosition = this.MapCenterLocal;
        }
        var door = UIUtils.InstantiatePrefab(prefab, this.parent, location);

        if (prefab != null) this.doors.Add(direction, door);
        return door;
    }
}
