/*
 * Runs a mission on one hand-made Tiled map, treated as a single general room. Setup builds that
 * room and yields a frame. If a mission is set, it then spawns the mission's elements, yields
 * again, themes the map, places the objective's sub and lays out rewards. Size, center and bounds
 * all come from the map's tile counts.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class MissionManagerStatic : MissionManager, IMission
{
    [SerializeField] protected Tiled2Unity.TiledMap map;
    protected Room room;

    // A map made by hand is the mission's one room: its set pieces, the theme, the sub and the rewards.
    public override IEnumerator SetupMission()
    {
        room = createRoom(mission, map);
        yield return null;

        if (mission != null)
        {
            spawner.SpawnElements(mission, room);
            yield return null;
            themeMission(mission);
            spawnSub();
            spawnRewards();
        }
    }

    public override void StartMonitoring()
    {
        showMissionStepIntro();
    }

    protected Room createRoom(Mission mission, Tiled2Unity.TiledMap map)
    {
        // The mission argument is not read; the room only wraps the map with empty enemy and
        // connection lists.
        return new Room { Map = map, RoomType = Room.Type.General, Enemies = new List<Character>(), Connections = new List<Room>() };
    }

    // the objective's sub waits by the map's set piece point
    protected virtual void spawnSub()
    {
        if (GameState.CurrentObjective != null && GameState.CurrentObjective.Inventory.Sub != null)
        {
            spawner.SpawnElement(GameState.CurrentObjective.Inventory.Sub.SubPrefab, getSubLocation(false));
        }
    }

    // the mission's rewards, the first one the primary loot, at the loot points farthest from the entry
    protected virtual void spawnRewards()
    {
        if (mission.Rewards == null)
        {
            return;
        }

        // Loot points are ordered farthest first: at squared distances 25, 100 and 4 from the
        // entry, the order is 100, 25, 4, so reward 0 goes to the farthest point.
        var spawns = spawnPoints.Where(s => s.CompareTag("Loot Spawn Point")).OrderByDescending(s => (s.transform.position - entryPoint).sqrMagnitude).ToList();
        // The loop stops when either list runs out, so extra rewards or extra points go unused.
        for (int i = 0; i < mission.Rewards.Count && i < spawns.Count; i++)
        {
            if (primaryLoot == null)
            {
                primaryLoot = mission.Rewards[i];
                lootPoint = spawns[i].transform.position;
            }
            spawner.SpawnLoot(mission.Rewards[i], spawns[i].transform.position, Utils.GetRandom<GameObject>(mission.GetLootPrefabs(Room.Type.Loot)), true);
        }
    }

    protected Character spawnEnemy(CharacterAsset asset, Transform spawnPoint, bool isBoss)
    {
        var enemy = spawner.SpawnEnemy(asset, spawnPoint.position, isBoss);
        if (isBoss)
        {
            boss = enemy;
        }
        // Each enemy joins the arena as its own one-member pod.
        ArenaManager.AddPod(new List<Character> { enemy }, null);
        return enemy;
    }

    protected override void Awake()
    {
        if (map == null)
        {
            // When no map is assigned, the first Tiled map in the scene is used; this happens
            // before the log and base.Awake, which both read map.
            map = FindObjectOfType<Tiled2Unity.TiledMap>();
        }
        Debug.Log(string.Format("{0}: {1}x{2}", map.name, map.NumTilesWide, map.NumTilesHigh));
        base.Awake();
    }

    public override Vector2 MapSize => new Vector2(map.NumTilesWide, map.NumTilesHigh);

    protected override void onEnterSubComplete()
    {
    }

    protected override Vector3 getSubLocation(bool isExit)
    {
        // A random set-piece point under the map is chosen; isExit is ignored, so entry and exit
        // use the same kind of point.
        var exitSpawn = Utils.GetRandom(Utils.FindWithTag(map.gameObject, "Setpiece Spawn"));
        if (exitSpawn != null)
        {
            return exitSpawn.transform.position;
        }
        Debug.LogError("No exit spawnpoint found");
        // When there is no such point, the player's current position is used instead.
        return ArenaManager.CurrentPlayer.Position;
    }

    protected virtual Vector2 mapSize => new Vector2(map.NumTilesWide, map.NumTilesHigh);

    /// <summary>
    /// The y value is negated, so the center lies below the origin: a 40x30 map centers at (20,
    /// -15, 0).
    /// </summary>
    protected virtual Vector3 mapCenter => new Vector3(mapSize.x / 2f, -mapSize.y / 2f, 0f);

    /// <summary>
    /// Level bounds pad the map by 10 tiles in each dimension, 5 per side once centered, while
    /// spawn bounds keep the exact size.
    /// </summary>
    protected virtual Vector2 mapSizeBuffer => new Vector2(mapSize.x + 10f, mapSize.y + 10f);

    public override Bounds LevelBounds => new Bounds(mapCenter, mapSizeBuffer);

    public override Bounds SpawnBounds => new Bounds(mapCenter, mapSize);

    public override int NumberOfRooms => 1;

    public override Vector3 MapCenter => mapCenter;

    public override Vector3 MapOrigin => map.transform.position;

    public override IEnumerable<Transform> RoomObjects => new Transform[] { map.transform };

    public override GameObject LevelParent => levelParent;

    protected override void themeMission(Mission mission)
    {
        themeRoom(map, mission.Theme);
        GameEvents.Events.instance.Raise(new GameEvents.WindowConfigEvent() { Window = mission.Theme.Window });
    }
}
