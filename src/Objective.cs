/*
 * Tracks one campaign goal inside a zone: a path of map areas from start to goal, the sub, team
 * and credits it carries, and its status. The Path getter builds the path through ObjectiveBuilder
 * when it is missing. It also moves Zone.CurrentMapArea back onto the path when the current area
 * is not on it. AdvanceMapArea then steps along the path, and setInitialMission selects each new
 * area's Start mission. Text and rewards come from an ObjectiveAsset, found by the stored assetId
 * and cached. That text is either translated or, in English, generated by RandomGenerator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FullSerializer;
using GameEvents;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Serialized by FullSerializer through SerializableProcessor, using the ISerializable hooks at the
/// end of the class.
/// </summary>
[fsObject(Processor = typeof(SerializableProcessor))]
public class Objective : ISerializable, IDisplay {
    #region Enums
    public enum Constraint {
        None,
        Story,
        Once,
        OncePerZone,
        Procedural
    }

    public enum Resource {
        None,
        Fuel,
        SubHealth,
        Credits
    }

    public enum RewardType {
        None,
        Story,
        Plasma,
        PlasmaIntel,
        Merchant,
        Credits,
        ReduceAggression,
        Class,
        Sub
    }

    public enum Start {
        Home,
        Enemy
    }

    public enum Status {
        None,
        InProgress,
        Completed,
        Aborted,
        Failed,
        CompleteWithFailures
    }

    #endregion

    // do not set these values in constructor because they are not reset via json deserialization
    private string _description;
    /// <summary>
    /// Cache for the English short text; empty means it is rebuilt on the next ShortDesc read, as
    /// _description is for Description.
    /// </summary>
    private string _shortDesc;
    public bool IsNew;

    public string Victim = ""; // crate, ransom value
    public string Villain = ""; // gang, enemy faction

    public Mission.Difficulty Difficulty;
    public Character.Faction Faction;

    public Status ObjectiveStatus;

    public int StartBonus;
    public int CompleteBonus;
    public int Turns; // times played
    public int TurnsToComplete; // time limit

    public Inventory Inventory;

    public Zone Zone;
    public MapArea StartMapArea;
    public MapArea GoalMapArea;
    /// <summary>
    /// Null until built; the Path getter creates it on first read.
    /// </summary>
    [SerializeField]
    private List<MapArea> path;
    [SerializeField]
    private string assetId;
    private ObjectiveAsset _asset;
    public bool Active;


    /// <summary>
    /// Reading Path here may first build or realign the path; the first area whose type is not
    /// Start becomes current.
    /// </summary>
    private void setInitialMapArea() {
        var current = (from p in Path where p.MapAreaType != MapAreaType.Start select p).FirstOrDefault();
        Zone.CurrentMapArea = current;
        setInitialMission();
    }

    /// <summary>
    /// Counts the shortest grid route from StartMapArea to the current area over every map area in
    /// the zone; resetCurrentMapArea uses the count as an index into path.
    /// </summary>
    private int getCurrentPathLength() {
        var nodes = from ma in Zone.MapAreas select ma.GridLocation;
        var pather = new ProcMapPath();
        pather.SetNodes(nodes);
        var shortestPath = pather.GetShortestPath(StartMapArea.GridLocation, Zone.CurrentMapArea.GridLocation);
        return shortestPath.Count;
    }

    // we need to be able to handle old missions without a path.
    private void migrateMapArea() {
        // Rebuilds the path from the saved start and goal areas with the current game mode.
        var builder = new ObjectiveBuilder {Zone = Zone, Mode = GameState.GameMode};
        path = builder.CreatePath(StartMapArea, GoalMapArea);
        // Realigning is needed only when an area is already current; otherwise the path alone is
        // enough.
        if (Zone.CurrentMapArea != null) resetCurrentMapArea();

        Debug.LogFormat("migrateMapArea path count {0} current {1} and is final {2}"
            , path != null ? path.Count : 0
            , Zone.CurrentMapArea != null ? Zone.CurrentMapArea.MapAreaType : MapAreaType.Start
            , Zone.CurrentMapArea != null && Zone.CurrentMapArea.Objective != null
        );
    }
    
    private void resetCurrentMapArea() {
        // Keeps the index inside path, e.g. a route count of 6 on a 4-area path gives index 3.
        var i = Mathf.Clamp(getCurrentPathLength(), 0, path.Count - 1);

        // The zone is reset before the loop, so only the areas before index i end up completed.
        Zone.Reset();
        for (var j = 0; j < i; j++)
            path[j].CompleteNode();

        Zone.CurrentMapArea = path[i];
        setInitialMission();

        Debug.LogFormat("resetCurrentMapArea from {0} out of {1} new current {2} and final {3}", i, path.Count, Zone.CurrentMapArea.MapAreaType, Zone.CurrentMapArea.Objective != null);
    }

    public MapArea AdvanceMapArea(MapArea previous) {
        // Advances only from the current area; any other area logs an error and the unchanged
        // current area is returned.
        if (Zone.CurrentMapArea == previous) {
            // the current map area is the previous map area we are advancing from,
            previous.CompleteNode();
            // Expects previous to have a successor in Path; that next element becomes current.
            var currentIndex = Path.IndexOf(previous);
            currentIndex += 1;
            Zone.CurrentMapArea = Path[currentIndex];

            // Start areas keep their CurrentMission; every other area gets its Start mission
            // selected.
            if (Zone.CurrentMapArea.MapAreaType != MapAreaType.Start) setInitialMission();
        } else {
            Debug.LogErrorFormat("AdvanceMapArea error: {0} not in zone {1}", previous.Name, Zone.NameDisplay);
        }
        return Zone.CurrentMapArea;
    }

    private void setInitialMission() {
        // Skips null missions; if no Start mission exists, CurrentMission is left as it was.
        var initialMission = Zone.CurrentMapArea.Missions.FirstOrDefault(m => m != null && m.MissionType == MissionType.Start);
        if (initialMission != null)
            Zone.CurrentMapArea.CurrentMission = initialMission;
    }

    /// <summary>
    /// Construction is delegated to ObjectiveBuilder, which takes the level and mode from
    /// GameState.
    /// </summary>
    public static Objective New(Zone zone) {
        return new ObjectiveBuilder {
            Zone = zone,
            Level = GameState.Level,
            Mode = GameState.GameMode
        }.Objective;
    }

    public string ID {
        get { return assetId; }
    }

    public string Name {
        get {
            // load the name from translations
            return I2.Loc.LocalizationManager.GetTermTranslation(Asset.Name);
        }
    }

    /// <summary>
    /// English text is generated once from the encounter's description code and cached; other
    /// languages translate the code again on every read.
    /// </summary>
    public string Description {
        get {
            if (Language.IsEnglish) {
                if (string.IsNullOrEmpty(_description) && Language.IsEnglish) {
                    _description = RandomGenerator.GetGoalDescription(ObjectiveEncounter.Description, this);
                }
                return _description;
            } else {
                return I2.Loc.LocalizationManager.GetTermTranslation(ObjectiveEncounter.Description);
            }
        }
    }

    // short description for display on popups etc
    public string ShortDesc {
        get {
            if (Language.IsEnglish) {
                if (string.IsNullOrEmpty(_shortDesc)) {
                    // Falls back to the full description code when the encounter has no short
                    // code; the non-English branch translates Short with no such fallback.
                    var descCode = string.IsNullOrEmpty(ObjectiveEncounter.Short)
                        ? ObjectiveEncounter.Description
                        : ObjectiveEncounter.Short;
                    _shortDesc = RandomGenerator.GetGoalDescription(descCode, this);
                }
                return _shortDesc;
            } else {
                return I2.Loc.LocalizationManager.GetTermTranslation(ObjectiveEncounter.Short);
            }
        }
    }

    /// <summary>
    /// Story rewards sort at 100 even if procedural, procedural ones at 0, others by zone, e.g.
    /// unlock level 3 gives 13.
    /// </summary>
    public int SortOrder {
        get {
            if (Reward == RewardType.Story) return 100;
            if (Asset.Constraint == Constraint.Procedural) return 0;
            return Zone.UnlockLevel + 10;
        }
    }

    public MapArea DisplayMapArea {
        get {
            // Enemy-start objectives are shown at their start area; all others, including a
            // missing asset, at the goal.
            if (Asset != null && Asset.StartPoint == Start.Enemy)
                return StartMapArea;

            return GoalMapArea;
        }
    }

    public List<MapArea> Path {
        get {
            // migrate
            if (path == null) migrateMapArea(); // we have started a mission and returned to the campaign map

            // If the zone's current area has left the path, the progress is rebuilt from the route
            // length; the setter bypasses both checks.
            if (Zone.CurrentMapArea != null && path != null && !path.Contains(Zone.CurrentMapArea)) 
                resetCurrentMapArea();

            return path;
        }
        set { path = value; }
    }

    public void Init() {
        setInitialMapArea();
    }

    #region Advance MapArea

    public bool CanRetryMission {
        // True when any team member is dead.
        get { return Inventory.Team.Any(c => c.Dead); }
    }

    public bool CanSubRevive {
        get { return Inventory.Sub.Special == Sub.SpecialAbility.Revive; }
    }

    public RewardType Reward {
        get { return Asset.Reward; }
    }

    public ObjectiveRewardAsset RewardAsset {
        // Null when no reward asset has this reward type.
        get { return AssetFinder.AllObjectiveRewards.FirstOrDefault(r => r.RewardType == Reward); }
    }

    public ObjectiveAsset Asset {
        get {
            // cache it from resources
            if (_asset == null) _asset = AssetFinder.AllObjectives.Where(o => o.ID == assetId).FirstOrDefault();

            return _asset;
        }

        set {
            // Sets the ID and cache together so they stay in step.
            assetId = value.ID;
            _asset = value;
        }
    }

    public MissionEncounter.Objective ObjectiveEncounter {
        // Encounter text is looked up by the asset ID.
        get { return MissionEncounter.encounters.GetObjective(Asset.ID); }
    }
    #endregion

    public Objective() {
        // Only Inventory is created here; see the note above the fields.
        Inventory = new Inventory();
    }

    #region IMoney Implementation
    public void ResetCredits() {
        Inventory.Credits = 0;
    }

    #endregion

    #region Inventory
    /// <summary>
    /// Credits and fuel are clamped so they never go below zero, e.g. 30 credits with value -50
    /// becomes -30 and no reward. SubHealth assigns Damage directly and rumbles on negative values.
    /// </summary>
    public void AddResource(Resource resource, int value, bool showNotification = true) {
        MissionReward reward = null;

        switch (resource) {
            case Resource.Credits:
                if (value < 0 && Mathf.Abs(value) > Inventory.Credits) value = -Inventory.Credits;
                Inventory.Credits += value;
                if (value > 0) reward = new MissionReward { Credits = value };
                break;

            case Resource.Fuel:
                if (value < 0 && Mathf.Abs(value) > Inventory.Sub.Fuel) value = -Inventory.Sub.Fuel;
                Inventory.Sub.Fuel += value;
                if (value > 0) reward = new MissionReward { Fuel = value };
                break;

            case Resource.SubHealth:
                Inventory.Sub.Damage = value;
                if( value < 0 ) GameEvents.Events.instance.Raise(new FireRumbleEvent { RumbleDuration = 0.25f,  RumbleStrength = 0.25f });
                break;
        }

        // Notifies only for a positive credit or fuel gain, and only when showNotification is
        // true.
        if(reward != null & showNotification) GameEvents.Events.instance.Raise(new UnlockNewItemEvent { Item = reward });
    }

    public void Reset() {
        // Clears team, sub and credits; does nothing when Inventory is null.
        if (this.Inventory != null) {
            Inventory.Team.Clear();
            Inventory.Sub = null;
            ResetCredits();
        }
    }

    #endregion

    #region experience
    public void ProcessMissionExperience(Mission mission) {
        // mission only
        if (mission.IsTactical && mission.ShouldAddExperience && !mission.HasAddedExperience ) {
            foreach (var c in mission.Experiences.Keys) {
                if (!c.Dead) c.AddExperience(mission.Experiences[c]);
            }

            mission.HasAddedExperience = true;
        }

        // encounter only
        else if (!mission.IsTactical && 
                 !mission.HasAddedExperience && 
                 (mission.MissionType != MissionType.OutOfFuel) &&
                 (mission.EncounterOutcome.Outcome != MissionEncounter.Outcome.None) &&
                 (mission.EncounterOutcome.Outcome != MissionEncounter.Outcome.ShowOutOfFuel) &&
                 mission.IsPositiveOutcome) {

            foreach (var c in Inventory.Team) {
                var xp = Mathf.RoundToInt(mission.BaseXPEarned * c.XpMultiplier);
                c.AddExperience(xp);
                GameEvents.Events.instance.Raise(new EarnExperienceEvent { Character = c , Experience = xp});
                GameEvents.Events.instance.Raise(new RefreshStatsEvent { Entity = c });
            }

            mission.HasAddedExperience = true;
        }
    }

    // tutorial
    public void PrePopulate(int money) {
        // With more than two rentals, takes the last sub whose rent is strictly below the credits;
        // with exactly two, the one with ID "standard".
        Inventory.DepositCredits(money);
        if (Inventory.Sub == null && GameState.SubRentals.Count > 2) {
            Debug.Log("add best sub");
            var sub = GameState.SubRentals.Where(s => s.CostRent < Inventory.Credits).LastOrDefault();
            Inventory.AddSub(sub);
        }
        else if (Inventory.Sub == null && GameState.SubRentals.Count == 2) {
            Debug.Log("add standard sub");
            Inventory.AddSub(GameState.SubRentals.FirstOrDefault(s => s.ID == "standard"));
        }

        if (Inventory.Sub == null) return;

        if (Inventory.Sub != null)
            Inventory.AddTeam(GameState.BaseInventory.Team.Where(c => !Inventory.Team.Contains(c)).OrderByDescending(c => c.Level).Take(Inventory.Sub.GetStatValue(PlayerStat.Type.TeamSize) - Inventory.Team.Count));
    }

    public void PrePopulate(bool tutorial = false) {
        Inventory.DepositCredits(GameState.instance.Credits);
        // Picks the "standard" rental in the tutorial when base subs exist, or when there are
        // exactly two rentals.
        if (Inventory.Sub == null & tutorial && GameState.BaseInventory.Subs.Any()) {
            Inventory.AddSub(GameState.SubRentals.FirstOrDefault(s => s.ID == "standard"));
        }
        else if (Inventory.Sub == null && GameState.SubRentals.Count == 2) {
            Inventory.AddSub(GameState.SubRentals.FirstOrDefault(s => s.ID == "standard"));
        }

        if (Inventory.Sub == null) return;
        
        if (Inventory.Sub != null) 
            Inventory.AddTeam(GameState.BaseInventory.Team.Take(Inventory.Sub.GetStatValue(PlayerStat.Type.TeamSize)));
    }

    #endregion

    #region merchant
    public int TotalToSpend {
        // Start bonus plus credits; SpendLeft subtracts Spend, e.g. 100 + 50 − (60 rent + 40 merc)
        // = 50.
        get { return StartBonus + Inventory.Credits; }
    }

    public int SpendLeft {
        get { return TotalToSpend - Spend; }
    }

    public int SpendCanRemove {
        get { return Inventory.Credits; }
    }

    /// <summary>
    /// Only a rented sub and mercenary characters count toward spending.
    /// </summary>
    public int Spend {
        get {
            var retVal = 0;
            if (Inventory.Sub != null && Inventory.Sub.IsRented) retVal += Inventory.Sub.CostRent;

            foreach (var c in Inventory.Team) {
                if (c != null && c.IsMerc)
                    retVal += c.Cost;
            }
            return retVal;
        }
    }

    public void AddMoney(int toAdd) {
        Inventory.Credits += toAdd;
        // Credits never go below zero.
        if (Inventory.Credits < 0 ) Inventory.Credits = 0;
    }

    #endregion

    public bool Failed {
        get { return ObjectiveStatus == Status.Failed; }
    }

    public bool CanAddCharacter(Character character) {
        // Needs a sub, a non-null character not already aboard, and a free seat under the sub's
        // team size.
        if (Inventory.Sub == null || character == null || Inventory.Team.Contains(character) ||
            Inventory.Team.Count >= Inventory.Sub.GetStatValue(PlayerStat.Type.TeamSize))
            return false;

        // Mercenaries must also fit within SpendLeft.
        return !character.IsMerc || (character.IsMerc && character.Cost <= SpendLeft);
    }

    public bool CanRemoveCharacter(Character character) {
        return Inventory.Team.Contains(character);
    }

    public bool CanLaunch {
        get {
            // The tutorial needs exactly three team members; otherwise at least one is enough.
            if (GameState.instance != null && GameState.instance.DoTutorial) {
                return Inventory.Sub != null && Inventory.Team.Count == 3;
            }

            return Inventory.Sub != null && Inventory.Team.Count > 0;
        }
    }

    #region IDisplay Implementation
    public string NameDisplay {
        get { return Name; }
    }

    public string DescriptionDisplay {
        // Status selects success or failure text when the encounter has it; otherwise the plain
        // description is used.
        get {
            var desc = "";
            if (ObjectiveStatus == Status.Completed && !string.IsNullOrEmpty(ObjectiveEncounter.Success)) {
                desc = ObjectiveEncounter.Success;
            }
            else if ((ObjectiveStatus == Status.Failed || ObjectiveStatus == Status.Aborted) &&
                     !string.IsNullOrEmpty(ObjectiveEncounter.Failed)) {
                desc = ObjectiveEncounter.Failed;
            }
            else {
                desc = ObjectiveEncounter.Description;
            }

            // load the name from translations
            if (!Language.IsEnglish) {
                // A non-empty translation wins; otherwise the English text is generated from the
                // code.
                var foreignText = I2.Loc.LocalizationManager.GetTermTranslation(desc);
                if (!string.IsNullOrEmpty(foreignText)) 
                    return foreignText;
            }
            return RandomGenerator.GetGoalDescription(desc, this);
        }
    }

    public string HelpDisplay {
        get { return ""; }
    }

    public Sprite IconDisplay {
        get { return Asset.Icon; }
    }

    public Sprite IconLargeDisplay {
        get { return Asset.Icon; }
    }

    public Color ColorDisplay {
        get { return Color.white; }
    }
    #endregion

    public void OnSerializing() {
    }

    public void OnDeserialized() {
    }
}
