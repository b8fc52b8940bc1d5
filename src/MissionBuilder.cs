/*
 * Gathers optional mission inputs and turns them into a Mission when Mission is read. Each read
 * first calls initialize, which fills only the fields still unset, in a fixed order: difficulty,
 * faction, facility, theme, room set. Faction lookup uses Difficulty, facility choice uses
 * Faction, and the theme falls back to the facility's. Filled values are kept, so later reads
 * reuse them, yet each read still creates a Mission with a new ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MissionBuilder {
    public Zone Zone;
    public List<Character> Team;
    public GameMode GameMode;
    public MapArea MapArea;
    private MapAreaType mapAreaType;
    /// <summary>
    /// Without a MapArea, a random type is picked on the first read and cached. With a MapArea, its
    /// type always wins.
    /// </summary>
    public MapAreaType MapAreaType {
        get {
            if (MapArea == null) {
                if (mapAreaType == MapAreaType.None) {
                    mapAreaType = MissionUtils.GetRandomMapAreaType();
                }
                return mapAreaType;
            } else {
                return MapArea.MapAreaType;
            }
        }
    }
    public MissionEncounter.Outcome EncounterOutcome;
    private Objective objective;
    public Objective Objective {
        get {
            return objective;
        }
        // A null objective is ignored. A non-null one overwrites Faction and Difficulty, replacing
        // any values set earlier.
        set {
            if (value != null) {
                Faction = value.Faction;
                Difficulty = value.Difficulty;
                objective = value;
            }
        }
    }
    MapBuilder.Node node;
    public MapBuilder.Node Node {
        get {
            return node;
        }
        // The value must be non-null, since IsEnd is read at once. Only start and end nodes begin
        // unlocked.
        set {
            node = value;
            Locked = !node.IsEnd && !node.IsStart;
        }
    }
    public bool Locked;
    public List<IEquipment> AreaRewards;
    /// <summary>
    /// Builds a new list on each read: area rewards first, then the global inventory, skipping
    /// either when missing or empty.
    /// </summary>
    private List<IEquipment> inventory {
        get {
            var inventory = new List<IEquipment>();
            if (AreaRewards != null && AreaRewards.Count > 0) {
                inventory.AddRange(AreaRewards);
            }
            if (GameState.instance != null && GameState.instance.Inventory != null && GameState.instance.Inventory.Count > 0) {
                inventory.AddRange(GameState.instance.Inventory);
            }
            return inventory;
        }
    }
    public Character.Faction Faction;
    public Mission.Difficulty Difficulty;
    public RoomSetAsset RoomSet;
    public RoomSetAsset DefaultRoomSet;
    public MissionType MissionType;
    MissionTypeAsset _missionTypeAsset;
    /// <summary>
    /// Cached after the first match. If nothing matches, the field stays null and the lookup
    /// repeats on the next read.
    /// </summary>
    private MissionTypeAsset missionTypeAsset {
        get {
            if (_missionTypeAsset == null) {
                _missionTypeAsset = AssetFinder.AllMissionTypes.Where(t => t.MissionType == MissionType).FirstOrDefault();
            }
            return _missionTypeAsset;
        }
    }
    public MissionAsset Asset;
    public FacilityAsset Facility;
    public ThemeAsset ThemeAsset;
    public bool? IsTrapped;
    public Mission Mission {
        get {
            initialize();
            var mission = new Mission() {
                ID = Guid.NewGuid().ToString(),
                Faction = this.Faction,
                MissionType = MissionType,
                DifficultyLevel = this.Difficulty,
                Facility = this.Facility,
                Theme = Theme.New(this.ThemeAsset),
                CodeName = this.Name,
                Objective = this.Objective,
                Asset = this.Asset,
                RoomSetAsset = RoomSet,
                DefaultRoomSet = DefaultRoomSet
            };
            // Position and GridLocation are copied only when a map node was assigned.
            if (node != null) {
                mission.Position = node.Position;
                mission.GridLocation = node.Location;
            }
            mission.Initialize();
            return mission;
        }
    }
    private void initialize() {
        initializeDifficulty();
        initializeFaction();
        initializeFacility();
        initializeTheme();
        initializeRoomset();
    }
    /// <summary>
    /// Falls back to the global current zone, then picks a random default room set only if none was
    /// given.
    /// </summary>
    private void initializeRoomset() {
        if (Zone == null) {
            if (GameState.CurrentZone != null) {
                Zone = GameState.CurrentZone;
            }
        }
        if (DefaultRoomSet == null) {
            if (Zone != null) DefaultRoomSet = Zone.RoomSetsDefault.GetRandom();
        }
    }
    /// <summary>
    /// Easy counts as not chosen. A non-Easy asset difficulty wins. Otherwise Balancing uses this
    /// builder's zone and team, or the global ones when either is missing or the mode is Explore.
    /// </summary>
    private void initializeDifficulty() {
        if (Difficulty == Mission.Difficulty.Easy) {
            if (Asset != null && Asset.Difficulty != Mission.Difficulty.Easy) {
                Difficulty = Asset.Difficulty;
            } else {
                if (Zone != null && Team != null && GameMode != GameMode.Explore) {
                    Difficulty = Balancing.GetMissionDifficulty(Zone, Team);
                } else {
                    Difficulty = Balancing.GetMissionDifficulty(GameState.CurrentZone, GameState.Team);
                }
            }
        }
    }
    /// <summary>
    /// None counts as unset. The asset's factions come first, otherwise MissionUtils picks from the
    /// map area and the Difficulty set just before.
    /// </summary>
    private void initializeFaction() {
        if (Faction == Character.Faction.None) {
            if (Asset != null && Asset.Factions != null && Asset.Factions.Length > 0) {
                Faction = Asset.Factions.GetRandom();
            } else {
                Faction = MissionUtils.GetFaction(MapArea, Difficulty);
            }
        }
    }
    /// <summary>
    /// Runs after initializeFacility so the facility's own theme can be used. Otherwise a random
    /// theme flagged AssignRandom is chosen.
    /// </summary>
    private void initializeTheme() {
        if (ThemeAsset == null) {
            if (Facility != null && Facility.Theme != null) {
                ThemeAsset = Facility.Theme;
            } else {
                ThemeAsset = AssetFinder.AllThemes.Where(t => t.AssignRandom).GetRandom();
            }
        }
    }
    /// <summary>
    /// Chooses a facility type through fallbacks, each tried only while the type is still None. The
    /// first is an active objective aimed at this map area, then start or exit for flagged nodes.
    /// </summary>
    private void initializeFacility() {
        if (Facility != null) return;
        var facilityType = FacilityAsset.Type.None;
        if (Objective != null && Objective.Active && Objective.GoalMapArea == MapArea && objective.Asset.FacilityType != FacilityAsset.Type.None) {
            facilityType = objective.Asset.FacilityType;
        }
        if (facilityType == FacilityAsset.Type.None) {
            if (node != null) {
                if (node.IsStart) {
                    facilityType = FacilityAsset.Type.Start;
                } else if (node.IsEnd) {
                    facilityType = FacilityAsset.Type.Exit;
                }
            }
        }
        // This step is not gated on None, so a matching room set replaces any type chosen above.
        if (RoomSet != null) {
            // find a facility that uses this roomset
            var facilityByRoomSet = AssetFinder.AllFacilities.FirstOrDefault(f => f.RoomSet == RoomSet);
            // if one is found
            if (facilityByRoomSet != null) {
                // use its facility type
                facilityType = facilityByRoomSet.FacilityType;
            }
        }
        // The next four steps widen the pool in turn: mission-type facilities owned by the
        // faction, then random-assignable ones it owns, then each of those again while also
        // allowing facilities with no faction list.
        if (facilityType == FacilityAsset.Type.None && missionTypeAsset != null) {
            facilityType = AssetFinder.AllFacilities.Where(f => missionTypeAsset.Facilities.Contains(f.FacilityType) && f.Factions != null && f.Factions.Contains(Faction)).Select(f => f.FacilityType).GetRandom();
        }
        // get a random assignable facility belonging to this faction
        if (facilityType == FacilityAsset.Type.None) {
            facilityType = AssetFinder.AllFacilities.Where(f => f.Random).Where(f => f.Factions != null && f.Factions.Contains(this.Faction)).Select(f => f.FacilityType).GetRandom();
        }
        if (facilityType == FacilityAsset.Type.None && missionTypeAsset != null) {
            facilityType = AssetFinder.AllFacilities.Where(f => missionTypeAsset.Facilities.Contains(f.FacilityType) && (f.Factions == null || f.Factions.Length == 0 || f.Factions.Contains(Faction))).Select(f => f.FacilityType).GetRandom();
        }
        // get a random assignable facility that belongs to no particular faction or to this one
        if (facilityType == FacilityAsset.Type.None) {
            facilityType = AssetFinder.AllFacilities.Where(f => f.Random).Where(f => f.Factions == null || f.Factions.Length == 0 || f.Factions.Contains(Faction)).Select(f => f.FacilityType).GetRandom();
        }
        // First throws when no facility has the chosen type.
        Facility = AssetFinder.AllFacilities.First(f => f.FacilityType == facilityType);
    }
    private string name;
    /// <summary>
    /// A read fills an empty name with a random one. The setter writes only while the name is
    /// empty, so reading Name and then assigning a value keeps the generated name.
    /// </summary>
    public string Name {
        get {
            if (String.IsNullOrEmpty(name))
                name = RandomGenerator.GetMissionName();
            return name;
        }
        set {
            if (String.IsNullOrEmpty(name))
                name = value;
        }
    }
}
