using System.Collections.Generic;
using UnityEngine;

public abstract class MissionManagerStatic : MissionManager, IMission
{
    [SerializeField] protected Tiled2Unity.TiledMap map;

    protected override void Awake()
    {
        if (map == null)
        {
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
        var exitSpawn = Utils.GetRandom(Utils.FindWithTag(map.gameObject, "Setpiece Spawn"));
        if (exitSpawn != null)
        {
            return exitSpawn.transform.position;
        }
        Debug.LogError("No exit spawnpoint found");
        return ArenaManager.CurrentPlayer.Position;
    }

    protected virtual Vector2 mapSize => new Vector2(map.NumTilesWide, map.NumTilesHigh);

    protected virtual Vector3 mapCenter => new Vector3(mapSize.x / 2f, -mapSize.y / 2f, 0f);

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
