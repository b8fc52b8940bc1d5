/*
 * Keeps the runtime state of one map zone on top of a ZoneAsset, which it finds again by ID after
 * loading. Most properties forward to that asset, and the difficulty bounds come from the easy or
 * hard set depending on game mode. Map areas are generated lazily on first access: a MapBuilder
 * grid gives one start area plus randomly typed areas for the other nodes, linked by their grid
 * connections. The zone also tracks the player's current and previous map area, which the
 * screen-map interfaces read and set through CurrentNode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FullSerializer;
using UnityEngine;

[fsObject(Processor = typeof(SerializableProcessor))]
public class Zone : ISerializable, IDisplay, IScreenMap, IScreenNode
{
    #region Properties
    private ZoneAsset _asset;
    [SerializeField] private List<MapArea> mapAreas;
    public List<Objective> Objectives;
    [SerializeField] private string id;
    [SerializeField] private bool locked;
    [SerializeField]
    private MapArea currentMapArea;
    [SerializeField]
    private MapArea previousMapArea;

    // Returns a new Zone for the given asset.
    public static Zone New(ZoneAsset asset)
    {
        return new Zone {Asset = asset};
    }

    public static Zone[] GetZones()
    {
        // Load all zones, locking those with an unlock level above zero.
        List<Zone> zones = new List<Zone>();

        foreach (var asset in AssetFinder.AllZones)
        {
            // Only zones with unlock level zero start unlocked.
            zones.Add(new Zone {Asset = asset, Locked = asset.UnlockLevel > 0});
        }

        return zones.ToArray();
    }

    public Zone()
    {
        Objectives = new List<Objective>();
    }

    /// <summary>
    /// The getter resolves the asset from the saved id when the reference is missing and yields
    /// null if no asset matches; the setter ignores null, so the id is never cleared.
    /// </summary>
    public ZoneAsset Asset
    {
        private
            get
        {
            if (_asset == null)
            {
                _asset =
                    AssetFinder.AllZones.Where(z => z.ID == id).FirstOrDefault();
            }

            return _asset;
        }
        set
        {
            if (value != null)
            {
                id = value.ID;
                _asset = value;
            }
        }
    }

    public string ID { get { return Asset.ID; } }
    public RoomSetAsset[] RoomSetsDefault { get { return Asset.RoomSetsDefault;} }
    public Vector2 FlagPosition { get { return Asset.FlagPosition; } }
    public Vector2 HoverSize { get { return Asset.HoverSize; } }
    /// <summary>
    /// Any mode other than Easy uses the HC bounds.
    /// </summary>
    public Mission.Difficulty MinDifficulty { get {
        if (GameState.GameMode == GameMode.Easy) return Asset.MinDifficulty;
        return Asset.MinDifficultyHC;
    } }
    public Mission.Difficulty MaxDifficulty { get {
        if (GameState.GameMode == GameMode.Easy) return Asset.MaxDifficulty;
        return Asset.MaxDifficultyHC;
    } }
    public Sprite HoverBackground { get { return Asset.HoverBackground; } }
    public Sprite Background { get { return Asset.Background; } }
    public int UnlockLevel { get { return Asset.UnlockLevel; } }
    
    /// <summary>
    /// Built on first read when the list is null; later reads return the same list until it is
    /// replaced.
    /// </summary>
    public List<MapArea> MapAreas
    {
        get
        {
            if (mapAreas == null)
            {
                initMapAreas();
            }
            return mapAreas;
        }
    }

    public FactionAsset FactionAsset
    {
        get { return AssetFinder.AllFactions.Where(f => f.Faction == Asset.Faction).FirstOrDefault(); }
    }

    public global::Character.Faction Faction { get { return Asset.Faction; } }

    public global::Character.Faction SecondaryFaction { get { return Asset.SecondaryFaction; } }

    public MapArea CurrentMapArea
    {
        // Falls back to the previous area when the current one is null, and stores that fallback
        // as current.
        get
        {
            if (currentMapArea == null) currentMapArea = previousMapArea;
            return currentMapArea;
        }
        set
        {
            // When the area changes, or no previous area is held yet, the old current becomes
            // previous. If that previous area is non-null, the new area's Direction becomes the
            // unit vector from it: moving from (0,0) to (3,4) gives (0.6,0.8). Setting null clears
            // both areas.
            if (value != null)
            {
                if (previousMapArea == null || currentMapArea != value)
                {
                    previousMapArea = currentMapArea;
                    if (previousMapArea != null)
                    {
                        value.Direction = (value.Position - previousMapArea.Position).normalized;
                    }
                }
            }
            currentMapArea = value;
            if (value == null)
                previousMapArea = null;
        }
    }

    /// <summary>
    /// Resets every map area, generating them first if needed, and forgets both current and
    /// previous area, so the next read of CurrentMapArea returns null.
    /// </summary>
    public void Reset()
    {
        foreach (var area in MapAreas)
        {
            area.Reset();
        }
        currentMapArea = null;
        previousMapArea = null;
    }

    public string NodeName { get { return id; } }

    public string[] NodeConnections { get { return new string[0]; } }
    
    public Vector2 Position { get { return Asset.HoverPosition; } }

    public Vector2 GridLocation { get { return Vector2.zero; } }

    public bool Locked { get { return locked; } set { locked = value; } }

    public Vector2 Direction { get { return Vector2.zero; } set { } }

    public bool Completed { get { return false; } }

    public Objective Objective { get { return null; } }

    public GameObject Object { get; set; }

    public void CompleteNode()
    {
    }

    public IScreenNode StartNode
    {
        get { return MapAreas.First(m => m.MapAreaType == MapAreaType.Start); }
    }

    public List<IScreenNode> Nodes
    {
        get { return MapAreas.Cast<IScreenNode>().ToList();}
    }

    public IScreenNode CurrentNode
    {
        get { return CurrentMapArea; }
        set
        {
            CurrentMapArea = value as MapArea;
        }
    }

    /// <summary>
    /// Grid size plus one spacing margin per axis: Nodes (4,3) with spacing 100 gives (500,400).
    /// </summary>
    public Vector2 GridArea
    {
        get
        {
            return new Vector2((Asset.Nodes.x + 1) * Asset.NodeSpacing, (Asset.Nodes.y + 1) * Asset.NodeSpacing);
        }
    }

    public string NameDisplay { get { return Asset.Name; } }
    public string DescriptionDisplay { get { return Asset.Description; } }
    public string HelpDisplay { get { return ""; } }
    public Sprite IconDisplay { get { return Asset.Icon; } }
    public Sprite IconLargeDisplay { get { return Asset.Icon; } }
    public Color ColorDisplay { get { return GameColors.BlueBright; } }
    #endregion

    #region Serialization
    public void OnSerializing() { }

    /// <summary>
    /// Rebinds the asset by saved id and points every loaded map area back at this zone, so each
    /// area's Zone reference is this instance after loading.
    /// </summary>
    public void OnDeserialized()
    {
        var asset = AssetFinder.AllZones.Where(z => z.ID == id).FirstOrDefault();
        if (asset != null)
        {
            Asset = asset;
        }

        if (mapAreas != null)
        {
            foreach (var area in mapAreas)
            {
                area.Zone = this;
            }
        }
    }
    #endregion

    #region Private

    private void initMapAreas()
    {
        mapAreas = new List<MapArea>();
        var connections = new Dictionary<MapArea, Vector2[]>();

        var builder = new MapBuilder(new MapBuilder.Settings()
        {
            Dimensions = Asset.Nodes,
            Spacing = Asset.NodeSpacing,
            DefineStart = true,
            DefineEnd = false,
            Start = Asset.Start,
            Diagonals = MapBuilder.Settings.NodeDiagConnections.All
        });
        List<MapBuilder.Node> map = builder.Map;

        int count = map.Count;

        // Start area
        var startNode = map.Where(n => n.IsStart).FirstOrDefault();
        MapArea startArea = new MapArea()
        {
            ID = Guid.NewGuid().ToString(),
            Position = startNode.Position,
            GridLocation = startNode.Location,
            MapAreaType = MapAreaType.Start
        };

        mapAreas.Add(startArea);
        connections.Add(startArea, startNode.Connections.Select(n => n.Location).ToArray());

        // Other areas
        map = map.Where(n => n != startNode).ToList();

        List<MapAreaType> types = new List<MapAreaType>();
        // Per-type quotas use integer division before scaling. With 20 other nodes and 3 main
        // types, 20/3 = 6, times 0.6 = 3.6, which rounds to 4 of each; 2 lesser types give 10
        // times 0.3 = 3 of each.
        int count1 = Mathf.RoundToInt(map.Count / Asset.MapAreaTypes.Length * 0.6f);
        int count2 = Mathf.RoundToInt(map.Count / Asset.MapAreaTypesLess.Length * 0.3f);

        foreach (var type in Asset.MapAreaTypes)
        {
            types.AddRange(getTypes(type, count1));
        }

        foreach (var type in Asset.MapAreaTypesLess)
        {
            types.AddRange(getTypes(type, count2));
        }

        // Random removals, or additions drawn from the main types, leave the pool with exactly one
        // type per remaining node.
        while (types.Count > map.Count)
        {
            types.PopRandom();
        }

        while (types.Count < map.Count)
        {
            types.Add(Asset.MapAreaTypes.GetRandom());
        }

        // count includes the start area, so this loop uses up every remaining node and pairs each
        // one with a random type from the pool.
        while (mapAreas.Count < count)
        {
            var node = map.PopRandom();
            var areaType = types.PopRandom();
            MapArea area = new MapArea()
            {
                ID = Guid.NewGuid().ToString(),
                Position = node.Position,
                GridLocation = node.Location,
                MapAreaType = areaType,
                Name = RandomGenerator.GetLocationName(),
                Faction = Faction
            };

            connections.Add(area, node.Connections.Select(n => n.Location).ToArray());
            mapAreas.Add(area);
        }

        // Connections were stored as grid locations; here they become the node names of the areas
        // at those locations, and each area is linked back to this zone.
        foreach (var ma in mapAreas)
        {
            ma.NodeConnections =
                mapAreas.Where(m => connections[ma].Contains(m.GridLocation))
                    .Select(m => m.NodeName)
                    .ToArray();
            ma.Zone = this;
        }
    }

    /// <summary>
    /// Returns count copies of type; zero or a negative count gives an empty list.
    /// </summary>
    private List<MapAreaType> getTypes(MapAreaType type, int count)
    {
        var list = new List<MapAreaType>();

        while (list.Count < count)
        {
            list.Add(type);
        }
        return list;
    }
    #endregion
}
