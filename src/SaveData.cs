/*
 * Holds a player's whole campaign: world map, base inventory, unlocked classes, rented subs,
 * tutorial and follow-mode flags and found-item IDs, saved and loaded through FullSerializer with
 * SerializableProcessor calling OnDeserialized after each load. A new game calls Initialize, which
 * builds the map and starting roster only while WorldMap is still null. Play then runs through
 * LaunchObjective, ProcessMission and ProcessObjective, each of which reads and changes
 * WorldMap.CurrentObjective. Rewards and companions go to the current objective's inventory when
 * one exists and to the base inventory or SendToBase otherwise. FoundItems collects equipment IDs
 * for the completion percentages.
 */
using System.Collections.Generic;
using System.Linq;
using FullSerializer;
using UnityEngine;

[System.Serializable]
[fsObject(Processor = typeof(SerializableProcessor))]
public class SaveData : ISerializable
{
    /// <summary>
    /// Null marks a save that has not been initialized; Initialize builds the map only in that
    /// case, and most members below dereference it without checking.
    /// </summary>
    public WorldMap WorldMap;
    public Queue<IDisplay> DisplayQueue;
    public BaseInventory Inventory;
    public List<Character.ClassType> ClassesUnlocked;
    public List<string> EnemiesSpotted;
    public List<string> DialogTags;
    public bool RecruitsAdded;

    public List<Sub> SubRentals;
    public bool DoTutorial;
    public List<string> HiddenTutorials;

    public List<string> EncounterIds;
    public List<string> FoundItems;
    public List<MissionReward> QuestItems;

    /// <summary>
    /// Companions that could not join the objective team. The list is created on first use by
    /// AddCompanionToTeam or UpdateCharacters and emptied by UpdateCharacters.
    /// </summary>
    public List<Character> SendToBase;

    public string FollowLeaderId;
    public string FollowTrailerId;
    public bool FollowModeEnabled;
    public bool FollowModeOffensive = true;

    public bool Cleared;
    public string CurrentCutscene;

    /// <summary>
    /// The two constants are the denominators of PercentComplete and PercentEquipment; the
    /// equipment total sums to 119.
    /// </summary>
    const float totalObjectives = 17;
    const float totalEquipment = 52f + 37f + 30f;

    public float PlayTime;

    public GameMode GameMode;

    /// <summary>
    /// The list that AddTag and HasTag use. The constructor creates it and OnDeserialized recreates
    /// it if a loaded save left it null.
    /// </summary>
    [SerializeField]
    private List<string> dialogTags;

    bool initialized;

    /// <summary>
    /// Adds each tag at most once, so calling it again with a tag already present changes nothing.
    /// </summary>
    public void AddTag(string tag)
    {
        if (!dialogTags.Contains(tag))
        {
            dialogTags.Add(tag);
        }
    }

    public bool HasTag(string tag)
    {
        return dialogTags.Contains(tag);
    }

    public Map GetCurrentMap()
    {
        return new Map();
    }

    public Map GetMap(string scene)
    {
        return new Map();
    }

    #region Sub properties

    /// <summary>
    /// Builds a new list on every read: paid, unlocked rentals sorted cheapest first. Free subs
    /// (CostRent 0) never appear.
    /// </summary>
    public List<Sub> SubOptions => SubRentals.Where(s => !s.Locked && s.CostRent > 0).OrderBy(s => s.CostRent).ToList();

    /// <summary>
    /// The cast makes this a float division, so 17 completed objectives gives 1.0 and 8 gives about
    /// 0.47. PercentEquipment works the same way: 26 found IDs over 119 gives about 0.22.
    /// </summary>
    public float PercentComplete => (float) WorldMap.ObjectivesCompleted / totalObjectives;
    public float PercentEquipment => (float) FoundItems.Count / totalEquipment;

    #endregion

    /// <summary>
    /// During an objective only living members count, and the total must stay below both the sub's
    /// TeamSize stat and 24. With a TeamSize of 4, three alive gives true and four gives false.
    /// Without an objective, the base team may grow to 24.
    /// </summary>
    public bool CanAddToTeam
    {
        get
        {
            if (WorldMap.CurrentObjective != null)
            {
                var alive = WorldMap.CurrentObjective.Inventory.Team.Count(c => !c.Dead);
                return alive < MaxObjectiveTeamSize && alive < MaxTeamSize;
            }
            return Inventory.Team.Count < MaxTeamSize;
        }
    }

    /// <summary>
    /// Reads the TeamSize stat of the current objective's sub, and is 0 when no objective is
    /// active.
    /// </summary>
    public int MaxObjectiveTeamSize => WorldMap.CurrentObjective != null
        ? WorldMap.CurrentObjective.Inventory.Sub.GetStatValue(PlayerStat.Type.TeamSize)
        : 0;

    public int MaxTeamSize => 24;

    /// <summary>
    /// Creates only some collections. WorldMap, ClassesUnlocked and QuestItems are filled in by
    /// Initialize, and SendToBase is created when first needed.
    /// </summary>
    public SaveData()
    {
        DisplayQueue = new Queue<IDisplay>();
        dialogTags = new List<string>();
        Inventory = new BaseInventory();
        EnemiesSpotted = new List<string>();
        SubRentals = new List<Sub>();
        HiddenTutorials = new List<string>();
        EncounterIds = new List<string>();
        
        FoundItems = new List<string>();
    }

    /// <summary>
    /// Adds three rookies to the base team, and each one raises an unlock event.
    /// </summary>
    public void InitRandomTeam()
    {
        unlockRookie();
        unlockRookie();
        unlockRookie();
    }

    /// <summary>
    /// Fills the class list from every non-Rookie class that is not locked, but only if the list is
    /// missing or empty. Saboteur is added afterwards in either case. Both Initialize and
    /// OnDeserialized call this, so loaded saves get the same guarantee.
    /// </summary>
    void initializeClasses()
    {
        if (ClassesUnlocked == null || ClassesUnlocked.Count == 0)
        {
            ClassesUnlocked = AssetFinder.AllCharacterClasses.Where(x => x.Class != Character.ClassType.Rookie && !x.Locked).Select(x => x.Class).ToList();
        }

        if (!ClassesUnlocked.Contains(Character.ClassType.Saboteur))
        {
            ClassesUnlocked.Add(Character.ClassType.Saboteur);
        }
    }

    /// <summary>
    /// Runs once per save, because WorldMap stops being null. The order matters: CurrentZone must
    /// be set before AddStoryObjective and unlockMercs read it, and the mercs must exist before
    /// unlockMercs checks them.
    /// </summary>
    public void Initialize()
    {
        if (WorldMap == null)
        {
            WorldMap = new WorldMap();
            WorldMap.CurrentZone = WorldMap.Zones.First();
            WorldMap.AddStoryObjective();

            unlockRookie();
            unlockRookie();
            Inventory.Mercs = CharacterUtils.GetMercs(12);
            unlockMercs();
            unlockSub(0);
            QuestItems = new List<MissionReward>();
            initializeClasses();
            RecruitsAdded = true;

            initialized = true;
        }
    }

    void unlockRookie()
    {
        // Builds the character with knowledge of the current team, adds it, and announces it
        // through an unlock event.
        var c = CharacterUtils.GetPlayerCharacter(0, Inventory.Team);
        Inventory.Team.Add(c);
        GameEvents.Events.instance.Raise(new GameEvents.UnlockNewItemEvent {Item = c});
    }

    /// <summary>
    /// A locked merc unlocks when its Level is at most the zone's UnlockLevel plus one. At
    /// UnlockLevel 2, a level 3 merc unlocks and a level 4 merc stays locked. Nothing here locks a
    /// merc again. The event fires only for mercs that were just unlocked, and only when
    /// UnlockLevel is above 0, so the starting unlocks at level 0 are silent.
    /// </summary>
    void unlockMercs()
    {
        if (WorldMap.CurrentZone != null)
        {
            var current = WorldMap.CurrentZone.UnlockLevel;

            foreach (var character in Inventory.Mercs)
            {
                bool lockWasOn = character.IsLocked;
                if(character.IsLocked)
                    character.IsLocked = character.Level > (current + 1);
                if (current > 0 && lockWasOn && !character.IsLocked)
                {
                    GameEvents.Events.instance.Raise(new GameEvents.UnlockNewItemEvent {Item = character});
                }
            }
        }
    }

    /// <summary>
    /// Adds a rented copy of each paid sub asset whose UnlockLevel equals the given level. Assets
    /// already in SubRentals are skipped, so the repeated unlockSub(0) call in ProcessObjective
    /// never creates duplicates.
    /// </summary>
    void unlockSub(int level)
    {
        foreach (var x in AssetFinder.AllSubs.Where(s => s.CostRent > 0 && s.UnlockLevel == level))
        {
            if (!SubRentals.Any(s=>s.Asset == x))
            {
                var s = new Sub {Asset = x, IsRented = true};
                s.Reset();
                SubRentals.Add(s);
            }
        }
    }

    /// <summary>
    /// Switches the tutorial off for good once the stats show at least one mission; nothing here
    /// switches it back on.
    /// </summary>
    public void CheckTutorialState()
    {
        if (Inventory.Stats.Missions > 0 && DoTutorial)
        {
            DoTutorial = false;
        }
    }

    /// <summary>
    /// The companion joins the objective team when an objective is active and CanAddToTeam allows
    /// it. Otherwise it waits in SendToBase, including whenever no objective is active.
    /// </summary>
    public void AddCompanionToTeam(Character companion)
    {
        if (SendToBase == null)
        {
            SendToBase = new List<Character>();
        }

        Debug.LogFormat("AddCompanionToTeam : has current obj {0}, can add {1}, total cnt {2}", (WorldMap.CurrentObjective != null), CanAddToTeam, Inventory.Team.Count);

        if (WorldMap.CurrentObjective != null && CanAddToTeam)
        {
            WorldMap.CurrentObjective.Inventory.AddTeamMember(companion);
        }
        else
        {
            SendToBase.Add(companion);
        }

        //If we are in the base scene then show the popup if there are pending characters to add to the party
        if (SendToBase.Count > 0 && GameManager.IsBaseScene)
        {
            GameEvents.Events.instance.Raise(new GameEvents.ShowScreenEvent<PanelScreenManager.Screen>{Screen = PanelScreenManager.Screen.TeamChooser});
        }
    }

    /// <summary>
    /// Requires an active objective. The chosen team is added to the objective, each toBase
    /// character moves from the objective inventory to the base inventory, and the pending
    /// SendToBase list is then emptied.
    /// </summary>
    public void UpdateCharacters(List<Character> team, List<Character> toBase)
    {
        WorldMap.CurrentObjective.Inventory.AddTeam(team);
        foreach (var character in toBase)
        {
            WorldMap.CurrentObjective.Inventory.RemoveTeamMember(character);
            Inventory.AddTeamMember(character);
        }

        if (SendToBase != null)
        {
            SendToBase.Clear();
        }
        else
        {
            SendToBase = new List<Character>();
        }
    }

    public void AddQuestItem(MissionReward item)
    {
        if (QuestItems == null)
        {
            QuestItems = new List<MissionReward>();
        }
        QuestItems.Add(item);
    }

    /// <summary>
    /// Works only on an objective that is on the map and not yet active; the other cases only log a
    /// warning.
    /// </summary>
    public void LaunchObjective(Objective objective)
    {
        if (WorldMap.ContainsObjective(objective) && !objective.Active)
        {
            // For a Home start, base characters who are not on the objective team have their
            // inventories cleared. The objective then gets the base equipment, and the credits are
            // settled.
            if (objective.Asset.StartPoint == Objective.Start.Home)
            {
                //Set up team inventory
                foreach (var character in Inventory.Team)
                {
                    if (!objective.Inventory.Team.Contains(character))
                    {
                        character.ClearInventory();
                    }
                }
                
                objective.Inventory.InitiaizeEquipment(Inventory.Equipment);

                calculateCredits(objective);
            }
            else
            {
                // For any other start, a fresh sub is supplied: pirate for a Swashbuckler reward,
                // standard otherwise. First throws if no sub asset has that ID.
                if (objective.Asset.RewardClass == Character.ClassType.Swashbuckler)
                {
                    objective.Inventory.AddSub(new Sub {Asset = AssetFinder.AllSubs.First(s => s.ID == "pirate")});
                }
                else
                {
                    objective.Inventory.AddSub(new Sub {Asset = AssetFinder.AllSubs.First(s => s.ID == "standard")});
                }
                
                // Adds three characters of the reward class. At Difficulty 2 their levels are 3, 1
                // and 1.
                addCharacterOfClass(objective, objective.Asset.RewardClass, 
                    (int) objective.Difficulty + 1);

                addCharacterOfClass(objective, objective.Asset.RewardClass, 
                    (int)objective.Difficulty -1);

                addCharacterOfClass(objective, objective.Asset.RewardClass,
                    (int)objective.Difficulty - 1);
            }

            // Follow state is reset before the objective becomes active.
            setupFollowers(objective);

            WorldMap.SetActiveObjective(objective);
            
        }
        else if(objective.Active)
        {
            Debug.LogWarningFormat("tried to launch {0} objective that is already active", objective.Name);
        }
        else
        {
            Debug.LogWarningFormat("tried to launch {0} objective without being available ({1})", objective.Name,
                objective.Asset.Constraint);
        }

    }

    void addCharacterOfClass(Objective obj, Character.ClassType klass, int level)
    {
        var c = CharacterUtils.GetPlayerCharacter(klass, level);
        obj.Inventory.AddTeamMember(c);
    }

    /// <summary>
    /// Example: StartBonus 100, Spend 30 and objective credits 20 give a deposit of 50 to the base
    /// and leave the objective with 90.
    /// </summary>
    void calculateCredits(Objective objective)
    {
        //StartBonus (assets) - spend - current credit = deposit
        int deposit = objective.StartBonus - objective.Spend - objective.Inventory.Credits;
        //current credit + startbonus - spend
        int current = objective.Inventory.Credits + objective.StartBonus - objective.Spend;

        Inventory.DepositCredits(deposit);
        objective.Inventory.Credits = current;
    }

    #region Follow Mode
    /// <summary>
    /// Clears the leader and turns follow mode off; FollowTrailerId and FollowModeOffensive stay as
    /// they are.
    /// </summary>
    void setupFollowers(Objective objective)
    {
        FollowLeaderId = null;
        FollowModeEnabled = false;
    }
    #endregion

    /// <summary>
    /// Equipment goes to the active objective if there is one, otherwise to base equipment. Both
    /// events are raised even when the reward carries no equipment.
    /// </summary>
    public void AddNewRewardToObjective(MissionReward item)
    {
        if (item.Equipment != null && WorldMap.CurrentObjective != null)
        {
            WorldMap.CurrentObjective.Inventory.AddEquipment(item.Equipment);
        }
        else if(item != null && item.Equipment != null)
        {
            Inventory.Equipment.Add(item.Equipment);
        }

        GameEvents.Events.instance.Raise(new GameEvents.MissionRewardsFoundEvent() { LootFound = new List<MissionReward>{item} });
        GameEvents.Events.instance.Raise(new GameEvents.UnlockNewItemEvent { Item = item });

        if (item.Equipment != null)
        {
            LogEquipment(item.Equipment);
        }
    }

    /// <summary>
    /// The unlock event carries the item only when it also implements IDisplay; otherwise Item is
    /// null.
    /// </summary>
    public void AddNewRewardToObjective(IEquipment item)
    {
        if (item != null && WorldMap.CurrentObjective != null)
        {
            WorldMap.CurrentObjective.Inventory.AddEquipment(item);
        }
        else if (item != null)
        {
            Inventory.Equipment.Add(item);
        }

        GameEvents.Events.instance.Raise(new GameEvents.UnlockNewItemEvent { Item = item as IDisplay });

        if (item != null)
        {
            LogEquipment(item);
        }
    }

    /// <summary>
    /// While an objective holds at least one piece of equipment, that objective's equipment and its
    /// team's default gear are logged. If the objective has none, the base inventory and base team
    /// are logged instead.
    /// </summary>
    public void CheckLog()
    {
        if (WorldMap.CurrentObjective != null && WorldMap.CurrentObjective.Inventory.GetEquipment().Count > 0)
        {
            foreach (var item in WorldMap.CurrentObjective.Inventory.GetEquipment())
            {
                if(item != null)
                    LogEquipment(item);
            }

            foreach (var c in WorldMap.CurrentObjective.Inventory.Team)
            {
                foreach (var item in c.DefaultInventory)
                {
                    LogEquipment(item);
                }
            }
        }
        else if(Inventory.Equipment != null)
        {
            foreach (var item in Inventory.Equipment)
            {
                if (item != null)
                    LogEquipment(item);
            }

            foreach (var c in Inventory.Team)
            {
                foreach (var item in c.DefaultInventory)
                {
                    LogEquipment(item);
                }
            }
        }
    }

    /// <summary>
    /// Only equipment with Tier above 0 counts toward FoundItems, so Tier 0 items are never
    /// recorded.
    /// </summary>
    public void LogEquipment(IEquipment item)
    {
        if (item.Tier > 0)
        {
            LogEquipment(item.ID);
        }
    }

    /// <summary>
    /// Creates the list if needed and records each ID once, so PercentEquipment counts distinct
    /// IDs.
    /// </summary>
    public void LogEquipment(string id)
    {
        if (FoundItems == null)
        {
            FoundItems = new List<string>();
        }

        if (!FoundItems.Contains(id))
        {
            FoundItems.Add(id);
        }
    }

    /// <summary>
    /// When characters are added that go with a class objective the player should immediately gain control of the objective
    /// </summary>
    public void repairClassObjectives()
    {
        // Does nothing with fewer than two objectives. The ToList snapshot makes it possible to
        // remove objectives from WorldMap.Objectives inside the loop. If any class objective is
        // moved to PreviousObjectives, AddObjectives runs once afterwards.
        if (WorldMap == null || WorldMap.Objectives == null || WorldMap.Objectives.Count < 2) return;

        var classObjectives = WorldMap.Objectives.Where(o => o.Reward == Objective.RewardType.Class).ToList();

        var migrateCount = 0;
        foreach (var obj in classObjectives)
        {
            if (Inventory.Team.Any(c => c.Class == obj.Asset.RewardClass))
            {
                Debug.LogFormat("repair {0} status {1} unlocked class {2}", obj.Name, obj.ObjectiveStatus,
                    ClassesUnlocked.Contains(obj.Asset.RewardClass));
                obj.ObjectiveStatus = Objective.Status.Completed;
                if (!ClassesUnlocked.Contains(obj.Asset.RewardClass))
                    ClassesUnlocked.Add(obj.Asset.RewardClass);

                WorldMap.Objectives.Remove(obj);
                WorldMap.PreviousObjectives.Add(obj);

                migrateCount++;
            }
        }

        if (migrateCount > 0)
        {
            WorldMap.AddObjectives();
        }
    }

    /// <summary>
    /// The status is set before Inventory.ProcessObjective reads the objective. The base team is
    /// then topped up with rookies until it has at least two members.
    /// </summary>
    public void ProcessObjective(Objective objective, Objective.Status status)
    {
        Debug.LogFormat("ProcessObjective {0} and status {1}", objective.NameDisplay, status);
        WorldMap.MigrateObjectives();

        objective.ObjectiveStatus = status;
        objective.Active = false;

        Inventory.ProcessObjective(objective);

        while (Inventory.Team.Count < 2)
        {
            unlockRookie();
        }

        // Only Completed grants the reward; CompleteWithFailures and Failed skip this whole block.
        // The reward is handled by the first matching type.
        if (objective.ObjectiveStatus == Objective.Status.Completed)
        {
            Debug.LogFormat("eval obj reward {0} in zone {1}", objective.Reward, objective.Zone.UnlockLevel);
            if (objective.Reward == Objective.RewardType.Sub)
            {
                unlockSub(objective.Zone.UnlockLevel);
            }
            else if (objective.Reward == Objective.RewardType.Class && objective.Asset.RewardClass !=
                                                                       Character.ClassType.Rookie)
            {
                ClassesUnlocked.Add(objective.Asset.RewardClass);
            }
            else if (objective.Reward == Objective.RewardType.Credits)
            {
                Inventory.DepositCredits(objective.CompleteBonus);
                GameEvents.Events.instance.Raise(new GameEvents.UnlockNewItemEvent
                {
                    Item =
                        new MissionReward
                        {
                            Credits = objective.CompleteBonus
                        }
                });
            }
            else if (objective.Reward == Objective.RewardType.Story)
            {

                // For a Story reward, the player moves to the zone whose UnlockLevel matches
                // RewardZoneLevel and that zone's story objective is added. If no such zone
                // exists, the campaign is marked Cleared.
                var zone = WorldMap.Zones.Where(z => z.UnlockLevel == objective.Asset.RewardZoneLevel).FirstOrDefault();
                if (zone != null)
                {
                    WorldMap.CurrentZone = zone;
                    WorldMap.AddStoryObjective();
                }
                else
                {
                    Cleared = true;
                }
            }
            else if (objective.Reward == Objective.RewardType.PlasmaIntel)
            {
                // For a PlasmaIntel reward, a Plasma objective from the same zone level is built
                // and added, if one exists.
                var secObj = AssetFinder.AllObjectives.FirstOrDefault(o => o.ZoneLevel == objective.Zone.UnlockLevel && o.Reward == Objective.RewardType.Plasma);

                if(secObj != null)
                {
                    var builder = new ObjectiveBuilder {Zone = objective.Zone, Asset = secObj, Mode = GameState.GameMode};
                    WorldMap.AddObjective(builder.Objective);
                }
            }
            else if (objective.Asset != null && objective.Asset.RewardItem != null && !Inventory.Equipment.Any(e => e.Asset != null && e.Asset.ID == objective.Asset.RewardItem.ID))
            {
                // Otherwise the reward item is added unless base equipment already holds an item
                // with the same asset ID.
                Inventory.Equipment.Add(Utils.CreateEquipmentInstance(objective.Asset.RewardItem));
            }
        }

        // These steps run for every status: the map update, merc unlocks, level-0 subs, and a
        // Reset of every rented sub.
        WorldMap.ProcessObjective(objective);
        unlockMercs();
        unlockSub(0);

        foreach(var sub in SubRentals)
        {
            sub.Reset();
        }
    }

    public void ProcessMission(Mission mission)
    {
        Debug.LogFormat("ProcessMission {0} and failed {1} and obj {2}", mission.NameDisplay, mission.Failed,
            mission.Objective != null);
        // HasBeenProcessed makes a repeated call do nothing, and nothing happens while no
        // objective is active.
        if (WorldMap.CurrentObjective == null || mission.HasBeenProcessed) return;

        var missionState = Mission.GetState(mission, WorldMap.CurrentObjective.Inventory.Team);

        if (mission.IsTutorial && missionState == Mission.State.Success)
        {
            GameEvents.Events.instance.Raise(new GameEvents.TutorialCompletedEvent());
        }

        // Experience and loot apply only to missions that were not Failed or Aborted. Each reward
        // is handled by its first non-empty kind: equipment, then fuel, then credits, then quest
        // item.
        if (missionState != Mission.State.Failed && missionState != Mission.State.Aborted)
        {
            WorldMap.CurrentObjective.ProcessMissionExperience(mission);
            foreach (var reward in mission.LootPickedUp)
            {
                if (reward.Equipment != null)
                {
                    WorldMap.CurrentObjective.Inventory.AddEquipment(reward.Equipment);
                }
                else if (reward.Fuel > 0)
                {
                    GameEvents.Events.instance.Raise(
                        new GameEvents.ResourceChangedEvent
                        {
                            Resource = Objective.Resource.Fuel,
                            Value = reward.Fuel,
                            ShowNotification = false
                        });
                }
                else if (reward.Credits > 0)
                {
                    GameEvents.Events.instance.Raise(
                        new GameEvents.ResourceChangedEvent
                        {
                            Resource = Objective.Resource.Credits,
                            Value = reward.Credits,
                            ShowNotification = false
                        });
                }
                else if (reward.QuestItem != null)
                {
                    AddQuestItem(reward);
                }

                GameEvents.Events.instance.Raise(new GameEvents.UnlockNewItemEvent { Item = reward });
            }

            GameEvents.Events.instance.Raise(new GameEvents.MissionRewardsFoundEvent() {LootFound = mission.LootPickedUp});

            // A hostage who survived joins the team or waits in SendToBase, as AddCompanionToTeam
            // decides.
            if (mission.Hostage != null && !mission.Hostage.Dead)
            {
                AddCompanionToTeam(mission.Hostage);
            }
        }

        //Remove all characters that are dead
        var deadCharacters = new List<Character>(WorldMap.CurrentObjective.Inventory.Team.Where(c => c.Dead));
        // The dead are collected into a separate list first, so removing them does not change the
        // sequence being looped over.
        foreach (var character in deadCharacters)
        {
            WorldMap.CurrentObjective.Inventory.RemoveDeadTeamMember(character);
        }

        //Process classes and objectives
        if (mission.Objective != null)
        {
            Debug.LogFormat("eval objective active {0} state {1}", mission.Objective.Active, missionState);
        }
        // A failed mission fails the whole current objective. A success ends the objective only
        // when it is the current, active, Home-start objective; if mission.Failed is set, the
        // result is CompleteWithFailures.
        if (missionState == Mission.State.Failed)
        {
            ProcessObjective(WorldMap.CurrentObjective, Objective.Status.Failed);
        }
        else if (missionState == Mission.State.Success && mission.Objective != null &&
                 mission.Objective == WorldMap.CurrentObjective && mission.Objective.Active &&
                 mission.Objective.Asset.StartPoint == Objective.Start.Home)
        {
            var state = mission.Failed ? Objective.Status.CompleteWithFailures : Objective.Status.Completed;
            ProcessObjective(mission.Objective, state);
        }


        // The mission is marked before SaveStateEvent is raised, so the saved state already
        // includes the flag.
        mission.HasBeenProcessed = true;

        GameEvents.Events.instance.Raise(new GameEvents.SaveStateEvent());
    }

    #region Serialization
    public void OnSerializing()
    {

    }

    /// <summary>
    /// Recreates collections that a loaded save may lack, then applies the class and objective
    /// repairs that every load needs.
    /// </summary>
    public void OnDeserialized()
    {
        if (DisplayQueue == null)
        {
            DisplayQueue = new Queue<IDisplay>();
        }

        if (dialogTags == null)
        {
            dialogTags = new List<string>();
        }

        if (EncounterIds == null)
        {
            EncounterIds = new List<string>();
        }

        if (FoundItems == null)
        {
            FoundItems = new List<string>();
        }

        if (EnemiesSpotted == null)
        {
            EnemiesSpotted = new List<string>();
        }

        initializeClasses();
        repairClassObjectives();
    }
    #endregion
}
