/*
 * Models one map node and its encounter, and runs that encounter from start to completion.
 * OnStartEncounter either raises ShowEncounterEvent or skips straight to OnAfterCompleted. The
 * player's choice returns through OnExecuteEncounterOutcome. Setting EncounterOutcome rebuilds the
 * scenario, faction, difficulty, rewards and store items. The choice then goes to loadout, the
 * merchant, or an immediate reward evaluation, then through OnExecuteEncounterAfter to
 * OnAfterCompleted. Most assets (mission, room set, theme, facility, groupings, music) are
 * resolved lazily from AssetFinder and cached. During tactical play, Experiences tallies XP per
 * character until Reset clears the run state.
 */
using UnityEngine;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using DG.Tweening;
using I2.Loc;
using System.Linq;

[FullSerializer.fsObject(Processor = typeof(SerializableProcessor))]
public class Mission : ISerializable, IDisplay, IScreenNode, IRoomElements, ISceneData
{
    /// <summary>
    /// Created on first read. On the first read after TacticalCompleted is set, BaseXPEarned is
    /// stamped onto every entry present at that moment, and applyBaseXp stops it from repeating.
    /// Characters added after that point keep a Base of 0.
    /// </summary>
    public Dictionary<Character, Experience> Experiences 
    {
        get 
        {
            if (_experiences == null)
            {
                _experiences = new Dictionary<Character, Experience>();
            }

            if (!applyBaseXp && TacticalCompleted)
            {
                foreach (var key in _experiences)
                {
                    key.Value.Base = BaseXPEarned;
                }

                applyBaseXp = true;
            }

            return _experiences;
        }
    }

    /// <summary>
    /// One-shot guard for the base XP stamp in Experiences; Reset clears it so a replayed mission
    /// stamps again.
    /// </summary>
    private bool applyBaseXp = false;
    private Dictionary<Character, Experience> _experiences;
    /// <summary>
    /// Backing list for LootPickedUp; it can be null until the property is first read or after
    /// Reset.
    /// </summary>
    public List<MissionReward> _lootPickedUp;
    [SerializeField]
    private string encounterId;
    private MissionEncounter encounter;
    [SerializeField]
    private Scenario scenario;
    [SerializeField]
    private MissionEncounter.ScriptOutcome _encounterOutcome;
    public bool OutcomeCompleted;
    /// <summary>
    /// Null means the result is not decided yet. The Failed setter writes only while this is null,
    /// so the first verdict sticks until Reset.
    /// </summary>
    public bool? _failed;
    private Map arenaMap;
    [SerializeField]
    private string _missionAssetId;
    private MissionAsset _asset;
    public bool HasAddedExperience;
    public bool IsBalanceMission;
    public bool IsConventionMission;
    public List<IPurchaseable> ItemsToBuy;
    [FullSerializer.fsIgnore]
    public bool HasBeenProcessed;
    public string ID;
    public List<MissionReward> Rewards;
    private FacilityAsset _facility;
    [SerializeField]
    private Objective objective;
    [SerializeField]
    private Vector2 position;
    [SerializeField]
    private Vector2 gridLocation;
    [SerializeField]
    private string[] nodeConnections;
    [SerializeField]
    private bool locked;
    [SerializeField]
    private bool completed;
    public bool TacticalCompleted;
    [SerializeField]
    private Theme theme;
    [SerializeField]
    private string defaultRoomSetId;
    private RoomSetAsset roomSetAsset;
    private EnemyGroupingAsset _enemyGrouping;
    private EnemyGroupingAsset _turretGrouping;
    private List<CharacterAsset> _enemyRoomAssets;
    private List<CharacterAsset> _secondaryRoomAssets;
    private List<CharacterAsset> _turretRoomAssets;
    private MissionTypeAsset _missionTypeAsset;
    [SerializeField]
    private string id;
    [SerializeField]
    private string name;
    [SerializeField]
    private Difficulty difficulty;
    [SerializeField]
    private string roomSetId;
    [SerializeField]
    private SceneState scene;
    [SerializeField]
    private Character.Faction _faction;
    [SerializeField]
    private string desc;
    [SerializeField]
    private MissionType missionType;
    [SerializeField]
    private FacilityAsset.Type facilityType;
    /// <summary>
    /// Not serialized, so Initialize runs once per instance, including each instance created by
    /// deserialization.
    /// </summary>
    private bool isInitialized;
    private MusicAsset _musicLow;
    private MusicAsset _musicHigh;
    public AlertLevel AlertLevel;
    private Color? lightColor;

    /// <summary>
    /// Per-character combat tally for one mission. The XP and PlayerXP properties turn it into
    /// experience figures.
    /// </summary>
    public class Experience
    {
        public Character Character;
        public int Turns;
        public int Hits;
        public List<Character> Kills;
        private int baseXp;
        public int Damage;

        public Experience()
        {
            Kills = new List<Character>();
            Hits = 0;
            Damage = 0;
        }

        /// <summary>
        /// Stored raw and scaled on every read. For example, raw 100 with an XpMultiplier of 1.25
        /// reads as 125.
        /// </summary>
        public int Base
        {
            get
            {
                return Mathf.RoundToInt(baseXp * Character.XpMultiplier);
            }

            set
            {
                this.baseXp = value;
            }
        }

        /// <summary>
        /// Hits earn 2 each with a multi-shot weapon and 5 each otherwise; kill XP is added
        /// unscaled and a death penalty is subtracted. Example: Base 100, 4 single-shot hits, kills
        /// worth 30, dead at level 2 gives 100 + 20 + 30 - 100 = 50. The result can go below zero.
        /// </summary>
        public int PlayerXP
        {
            get
            {
                if (Character.Weapon.Shots > 1)
                {
                    return Base + (Hits * 2) + getKillXP() - getDeadModifier();
                }
                else
                {
                    return Base + (Hits * 5) + getKillXP() - getDeadModifier();
                }
            }
        }

        /// <summary>
        /// Unlike PlayerXP, hits always count 5, hits and kills are both scaled by XpMultiplier,
        /// and there is no death penalty. Example: raw base 100 at multiplier 1.5 gives 150; 3 hits
        /// give RoundToInt(22.5) = 22, since Unity rounds halves to even; 10 kill XP gives 15; the
        /// total is 187.
        /// </summary>
        public int XP
        {
            get
            {
                return Base + Mathf.RoundToInt(Hits * 5 * Character.XpMultiplier) + Mathf.RoundToInt(getKillXP() * Character.XpMultiplier);
            }
        }

        private int getKillXP()
        {
            var total = 0;

            // Each entry counts, so a character listed twice in Kills adds its XpEarned twice.
            foreach (var kill in Kills)
            {
                total += kill.XpEarned;
            }

            return total;
        }

        private int getDeadModifier()
        {
            // The penalty grows with level: a dead level 3 character loses 150.
            return Character.Dead ? 50 * Character.Level : 0;
        }
    }

    public enum State
    {
        None,
        Success,
        Failed,
        Aborted,
    }

    /// <summary>
    /// Returns None until the tactical phase ends. A failed mission with at least one living team
    /// member counts as Aborted, and a failure with everyone dead counts as Failed.
    /// </summary>
    public static State GetState(Mission mission, List<Character> team)
    {
        if (mission.TacticalCompleted)
        {
            if (mission.Failed && team.Any(c => !c.Dead))
            {
                return State.Aborted;
            }
            if (mission.Failed)
            {
                return State.Failed;
            }
            else
            {
                return State.Success;
            }
        }

        return State.None;
    }

    /// <summary>
    /// Each New overload fills a MissionBuilder with whatever is given and returns the mission it
    /// builds.
    /// </summary>
    public static Mission New()
    {
        var builder = new MissionBuilder();

        return builder.Mission;
    }

    public static Mission New(MissionAsset asset, MissionType missionType = MissionType.None, Character.Faction faction = Character.Faction.None)
    {
        var builder = new MissionBuilder
        {
            Asset = asset,
            MissionType = missionType,
            Faction = faction,
        };

        return builder.Mission;
    }

    public static Mission New(MapArea mapArea, MissionType missionType = MissionType.None)
    {
        var builder = new MissionBuilder
        {
            MapArea = mapArea,
            MissionType = missionType,
        };

        return builder.Mission;
    }

    /// <summary>
    /// Created on first read so AddLoot can append without a null check.
    /// </summary>
    public List<MissionReward> LootPickedUp
    {
        get
        {
            if (_lootPickedUp == null)
            {
                _lootPickedUp = new List<MissionReward>();
            }

            return _lootPickedUp;
        }
    }

    /// <summary>
    /// Reads through Experiences, so this can also trigger the one-time base XP stamp.
    /// </summary>
    public IEnumerable<Character> FullTeam
    {
        get
        {
            return Experiences.Keys;
        }
    }

    /// <summary>
    /// A character already registered keeps its existing tally; repeat calls do nothing.
    /// </summary>
    public void AddCharacterToBattle(Character character)
    {
        if (!Experiences.ContainsKey(character))
        {
            Experiences.Add(character, new Experience { Character = character });
        }
    }

    /// <summary>
    /// Fuel and credit pickups merge into one running entry each, while other items are appended as
    /// they come. Example: picking up 5 fuel and then 3 fuel leaves a single entry holding 8. Fuel
    /// is checked first, so an item that carries both fuel and credits takes the fuel branch.
    /// </summary>
    public void AddLoot(MissionReward item)
    {
        if (item.Fuel > 0)
        {
            var exists = LootPickedUp.Where(l => l.Fuel > 0).FirstOrDefault();

            if (exists != null)
            {
                // The first stored item object is the one that gets mutated by later merges.
                exists.Fuel += item.Fuel;
            }
            else
            {
                LootPickedUp.Add(item);
            }
        }
        else if (item.Credits > 0)
        {
            var exists = LootPickedUp.Where(l => l.Credits > 0).FirstOrDefault();

            if (exists != null)
            {
                exists.Credits += item.Credits;
            }
            else
            {
                LootPickedUp.Add(item);
            }
        }
        else
        {
            LootPickedUp.Add(item);
        }
    }

    /// <summary>
    /// Demo scenes skip the fog check entirely. Otherwise the world position is mapped to a grid
    /// cell and tested on the Visible layer.
    /// </summary>
    public bool IsVisible(Vector3 location)
    {
        if (GameManager.IsDemoScene)
        {
            return true;
        }

        var pos = this.Map.WorldToGrid(location);

        return this.Map.IsCleared(Map.Layer.Visible, pos);
    }

    /// <summary>
    /// Same lookup as IsVisible but on the Explored layer, and with no demo-scene shortcut.
    /// </summary>
    public bool IsExplored(Vector3 location)
    {
        var pos = this.Map.WorldToGrid(location);

        return this.Map.IsCleared(Map.Layer.Explored, pos);
    }

    /// <summary>
    /// Exit nodes never get an encounter created here; for them this returns only what was assigned
    /// through the setter. Otherwise a saved encounterId is restored first. Failing that, a new
    /// encounter is generated from the current zone and team.
    /// </summary>
    public MissionEncounter Encounter
    {
        get
        {
            if (missionType != MissionType.Exit)
            {
                if (encounter == null && !string.IsNullOrEmpty(encounterId))
                {
                    encounter = MissionEncounter.New(encounterId, this);
                }

                if (encounter == null)
                {
                    encounter = MissionEncounter.New(this, GameState.CurrentZone, GameState.Team);

                    // The script id is kept only when a script was chosen. Otherwise the encounter
                    // is dropped, so the next read tries to generate one again.
                    if (encounter.CurrentScript != null)
                    {
                        encounterId = encounter.CurrentScript.ID;
                    }
                    else
                    {
                        encounter = null;
                    }
                }
            }

            return encounter;
        }

        set
        {
            encounter = value;
        }
    }

    /// <summary>
    /// The first test binds as (objective present and its start point is not Enemy) or a Final
    /// mission. That case resets the encounter so a fresh outcome is picked. A merchant node that
    /// already has an outcome goes straight to that outcome. Other nodes show the encounter only
    /// while neither completed nor failed.
    /// </summary>
    public void OnStartEncounter(List<Character> team = null)
    {
        var showEncounter = false;

        if (objective != null && objective.Asset.StartPoint != Objective.Start.Enemy || missionType == MissionType.Final)
        {
            showEncounter = true;

            resetEncounter();
        }
        else if (IsMerchant)
        {
            if (EncounterOutcome != null)
            {
                OnExecuteEncounterOutcome(EncounterOutcome);
            }
            else
            {
                showEncounter = true;
            }
        }
        else if (!completed && !Failed)
        {
            showEncounter = true;
        }

        // If no encounter can be produced, the node is finished immediately through
        // OnAfterCompleted.
        if (showEncounter && Encounter != null)
        {
            GameEvents.Events.instance.Raise(new GameEvents.ShowEncounterEvent { Mission = this, Team = team, Encounter = Encounter });

            // The script is marked used only after the show event has been raised.
            MissionEncounter.encounters.MarkScriptUsed(encounterId);
        }
        else
        {
            OnAfterCompleted();
        }
    }

    /// <summary>
    /// Handles the player's pick from the encounter panel. Tutorial tactical missions launch
    /// directly without a loadout screen. Non-tactical, non-merchant outcomes have their rewards
    /// evaluated here, once, before the follow-up step.
    /// </summary>
    public void OnExecuteEncounterOutcome(MissionEncounter.ScriptOutcome outcome)
    {
        GameEvents.Events.instance.Raise(new GameEvents.HideEncounterEvent());

        // Must run before the IsTactical, IsMerchant and IsTutorial checks below, because they
        // read the outcome. The setter also recomputes the rewards used by the branches.
        EncounterOutcome = outcome;

        if (IsTactical && IsTutorial)
        {
            GameEvents.Events.instance.Raise(new GameEvents.LaunchMissionEvent { Mission = this });
        }
        else if (IsTactical)
        {
            GameEvents.Events.instance.Raise(new GameEvents.ShowScreenEvent<PanelScreenManager.Screen>
            {
                Mission = this,
                Screen = PanelScreenManager.Screen.LoadoutMission,
            });
        }
        else if (IsMerchant)
        {
            GameEvents.Events.instance.Raise(new GameEvents.ShowMerchantEvent());
        }
        else if (EncounterOutcome.Outcome != MissionEncounter.Outcome.None && !OutcomeCompleted)
        {
            var util = new MissionRewardUtils { Mission = this };

            util.EvaluateOutcome(EncounterOutcome.Outcome);

            OnExecuteEncounterAfter();
        }
        else
        {
            OnExecuteEncounterAfter();
        }
    }

    /// <summary>
    /// Returns without calling OnAfterCompleted when there is no outcome, when the outcome is
    /// ShowOutOfFuel, or when the node already finished. In those cases some other path has to
    /// complete the node.
    /// </summary>
    public void OnExecuteEncounterAfter()
    {
        if (EncounterOutcome == null || EncounterOutcome.Outcome == MissionEncounter.Outcome.ShowOutOfFuel || OutcomeCompleted)
        {
            return;
        }

        if (EncounterOutcome.After != null && EncounterOutcome.After.Outcome != MissionEncounter.Outcome.None)
        {
            // Reads as (tactical, finished and not failed) or not tactical. A failed tactical
            // mission that has a follow-up raises nothing here.
            if (IsTactical && TacticalCompleted && !Failed || !IsTactical)
            {
                // The alert's action runs executeAfterOutcome when the player closes it.
                GameEvents.Events.instance.Raise(new GameEvents.OpenAlertEvent
                {
                    Message = encounterAfterText,
                    Action = executeAfterOutcome,
                    IsAfter = true,
                });
            }
        }
        else
        {
            OnAfterCompleted();
        }
    }

    /// <summary>
    /// Callback of the follow-up alert. It evaluates the After outcome at its own reward level
    /// unless the node already finished. Both branches end in OnAfterCompleted.
    /// </summary>
    private void executeAfterOutcome()
    {
        if (!OutcomeCompleted && EncounterAfter != null)
        {
            var util = new MissionRewardUtils
            {
                Mission = this,
                RewardLevel = EncounterAfter.Reward,
            };

            util.EvaluateOutcome(EncounterAfter.Outcome);

            OnAfterCompleted();
        }
        else
        {
            OnAfterCompleted();
        }
    }

    /// <summary>
    /// The flag is set first, so any later call into the encounter flow sees the node as finished
    /// and skips reward evaluation. A node not yet completed raises CompleteNodeEvent; one already
    /// completed only asks for a save.
    /// </summary>
    public void OnAfterCompleted()
    {
        OutcomeCompleted = true;

        if (!completed)
        {
            GameEvents.Events.instance.Raise(new GameEvents.CompleteNodeEvent { Node = this });
        }
        else
        {
            GameEvents.Events.instance.Raise(new GameEvents.SaveStateEvent());
        }

        GameEvents.Events.instance.Raise(new GameEvents.AfterMissionCompletedEvent { Mission = this });
    }

    /// <summary>
    /// Final missions are never flagged completed, so the completed-based branches elsewhere keep
    /// treating them as open. A successful FindMerchant outcome is rewritten in place to
    /// ShowMerchant.
    /// </summary>
    public void CompleteNode()
    {
        Debug.LogFormat("CompleteNode {0} tactical {1}", NameDisplay, TacticalCompleted);

        if (MissionType != MissionType.Final)
        {
            completed = true;
        }

        if (EncounterOutcome != null && EncounterOutcome.Outcome == MissionEncounter.Outcome.FindMerchant && !Failed)
        {
            EncounterOutcome.Outcome = MissionEncounter.Outcome.ShowMerchant;
        }
    }

    /// <summary>
    /// Created lazily, and only once an outcome exists. The EncounterOutcome setter nulls it, so
    /// the next read builds a scenario for the new outcome.
    /// </summary>
    public Scenario Scenario
    {
        get
        {
            if (scenario == null && EncounterOutcome != null)
            {
                scenario = new Scenario { Mission = this };
            }

            return scenario;
        }

        set
        {
            scenario = value;
        }
    }

    /// <summary>
    /// Enemies start alerted for traps, ship-to-ship fights, or any outcome whose alert level is
    /// High.
    /// </summary>
    public bool InitialEnemyAlertState
    {
        get
        {
            return EncounterOutcome != null && (EncounterOutcome.Outcome == MissionEncounter.Outcome.Trap ||
                                                EncounterOutcome.Outcome == MissionEncounter.Outcome.ShipToShip || EncounterOutcome.Alert == MissionEncounter.Alert.High);
        }
    }

    /// <summary>
    /// The first matching rule wins. AI androids, themes that forbid turrets and the platform room
    /// set rule turrets out. Next the scenario can force them on. After that a Balancing switch
    /// decides, with a separate switch for high-alert starts. Reading RoomSetAsset here may pick
    /// and cache a random room set.
    /// </summary>
    public bool HasTurrets
    {
        get
        {
            if (Faction == Character.Faction.AIAndroids)
            {
                return false;
            }
            else if (Theme != null && Theme.Asset.NoTurrets)
            {
                return false;
            }
            else if (RoomSetAsset.ID == "platform")
            {
                return false;
            }
            else if (Scenario != null && Scenario.HasTurrets)
            {
                return true;
            }
            else if (InitialEnemyAlertState)
            {
                return Balancing.MissionsHaveTurretsInHighAlert;
            }
            else
            {
                return Balancing.MissionsHaveTurrets;
            }
        }

        set
        {
            Scenario.HasTurrets = value;
        }
    }

    /// <summary>
    /// Reads false whenever no scenario exists yet.
    /// </summary>
    public bool IsDoorLocked
    {
        get
        {
            return Scenario != null && Scenario.IsLocked && Scenario.IsLocked;
        }

        set
        {
            Scenario.IsLocked = value;
        }
    }

    public MissionEncounter.ScriptOutcome EncounterOutcome
    {
        get { return _encounterOutcome; }

        // Assigning null only clears the field. A non-null outcome drops the scenario, adopts the
        // outcome's faction if it names one, and then recomputes difficulty with that faction
        // already applied. After that it rebuilds rewards for tactical outcomes. Store items are
        // generated only if none exist, so reopening a merchant keeps its stock.
        set
        {
            _encounterOutcome = value;

            if (_encounterOutcome != null)
            {
                scenario = null;

                if (_encounterOutcome.Faction != Character.Faction.None)
                {
                    Faction = _encounterOutcome.Faction;
                }

                DifficultyLevel = Balancing.GetMissionDifficulty(this);

                var util = new MissionRewardUtils { Mission = this };

                if (IsTactical)
                {
                    Rewards = util.GetRewards();
                }

                if (IsMerchant && ItemsToBuy == null)
                {
                    ItemsToBuy = util.GetStoreItems();
                }
            }
        }
    }

    public MissionEncounter.ScriptAfter EncounterAfter
    {
        get
        {
            if (EncounterOutcome != null)
            {
                return EncounterOutcome.After;
            }

            return null;
        }
    }

    /// <summary>
    /// Reads false while undecided; see _failed for the write-once rule.
    /// </summary>
    public bool Failed
    {
        get
        {
            return _failed.HasValue && _failed.Value;
        }

        set
        {
            if (!_failed.HasValue)
            {
                _failed = value;
            }
        }
    }

    public bool IsMerchant
    {
        get
        {
            return EncounterOutcome != null && (EncounterOutcome.Outcome == MissionEncounter.Outcome.ShowMerchant ||
                                                EncounterOutcome.Outcome == MissionEncounter.Outcome.FindMerchant);
        }
    }

    /// <summary>
    /// An outcome is tactical only when some scenario asset is registered for that outcome value.
    /// </summary>
    public bool IsTactical
    {
        get
        {
            return EncounterOutcome != null && EncounterOutcome.Outcome != MissionEncounter.Outcome.None &&
                AssetFinder.AllScenarios.Any(s => s.Encounter == EncounterOutcome.Outcome);
        }
    }

    /// <summary>
    /// Requires EncounterOutcome to be set; it is dereferenced without a check.
    /// </summary>
    public bool IsPositiveOutcome
    {
        get
        {
            switch (EncounterOutcome.Outcome)
            {
                case MissionEncounter.Outcome.PositiveFuel:
                case MissionEncounter.Outcome.PositiveCredits:
                case MissionEncounter.Outcome.PositiveItem:
                case MissionEncounter.Outcome.PositiveRecruit:
                case MissionEncounter.Outcome.PositiveHealth:
                    return true;
                default: return false;
            }
        }
    }

    public string ConfirmEncounterButtonText
    {
        get
        {
            if (IsTactical)
            {
                return ScriptLocalization.code_encounter_loadout;
            }
            else if (IsMerchant)
            {
                return ScriptLocalization.code_encounter_merchant;
            }
            else
            {
                return ScriptLocalization.code_ok;
            }
        }
    }

    /// <summary>
    /// Built on demand. Reset and EndMission dispose it, so the next read starts with a fresh map.
    /// </summary>
    public Map Map
    {
        get
        {
            if (arenaMap == null)
            {
                arenaMap = new Map();
            }

            return arenaMap;
        }
    }

    /// <summary>
    /// Resolution order: stored asset id, then the tutorial asset, then an asset bound to the
    /// outcome, then a random asset listing this mission type, then the arena asset as the last
    /// resort. The chosen id is written back, so a random pick stays fixed on later reads and after
    /// saving. With no id, no tutorial and no outcome, this stays null.
    /// </summary>
    public MissionAsset Asset
    {
        get
        {
            if (!string.IsNullOrEmpty(_missionAssetId))
            {
                _asset = AssetFinder.AllMissions.FirstOrDefault(m => m.ID == _missionAssetId);
            }

            if (_asset == null && IsTutorial)
            {
                _asset = AssetFinder.AllMissions.FirstOrDefault(m => m.ID == "arena_tutorial");
            }

            if (_asset == null && EncounterOutcome != null)
            {
                _asset = AssetFinder.AllMissions.FirstOrDefault(m => m.Encounter == EncounterOutcome.Outcome);
            }

            if (_asset == null && EncounterOutcome != null)
            {
                var assets = AssetFinder.AllMissions.Where(m => m.MissionTypes.Length > 0 && m.MissionTypes.Contains(missionType));

                if (assets.Count() > 0)
                {
                    _asset = assets.GetRandom();
                }
                else
                {
                    // First throws if no asset with this id is registered.
                    _asset = AssetFinder.AllMissions.First(m => m.ID == "arena"); //fallback
                }
            }

            if (_asset != null)
            {
                _missionAssetId = _asset.ID;
            }

            return _asset;
        }

        set
        {
            _asset = value;

            if (_asset != null)
            {
                _missionAssetId = _asset.ID;
            }
        }
    }

    public bool ShouldAddExperience
    {
        get
        {
            return  !IsBalanceMission && !IsConventionMission;
        }
    }

    public bool IsTutorial { get { return missionType == MissionType.Tutorial; } }

    /// <summary>
    /// Not serialized; a hostage exists only for the current run and Reset clears it.
    /// </summary>
    [FullSerializer.fsIgnore]
    public Character Hostage
    {
        get; private set;
    }

    /// <summary>
    /// Clears per-run combat state for a replay. It keeps the encounter, outcome, rewards,
    /// objective and completed flag. StepIndex is written through Scenario, which can create a
    /// scenario if an outcome is set. Clearing _failed lets the next result be recorded.
    /// </summary>
    public void Reset()
    {
        HasBeenProcessed = false;
        StepIndex = 0;
        TacticalCompleted = false;
        _failed = null;
        _experiences = null;
        _lootPickedUp = null;
        Hostage = null;

        if (arenaMap != null)
        {
            arenaMap.Dispose();
            arenaMap = null;
        }

        applyBaseXp = false;
    }

    /// <summary>
    /// Reading Encounter here can generate one. The null assignment goes through the
    /// EncounterOutcome setter but skips all its side effects.
    /// </summary>
    private void resetEncounter()
    {
        if (Encounter != null)
        {
            Encounter.FinalScriptOutcome = null;
        }

        EncounterOutcome = null;
    }

    /// <summary>
    /// Releases the map at mission end without touching the XP, loot or result state that the
    /// summary screens read.
    /// </summary>
    public void EndMission()
    {
        if (arenaMap != null)
        {
            arenaMap.Dispose();
            arenaMap = null;
        }
    }

    /// <summary>
    /// Only the first hostage is accepted. Its tag becomes Player before JoinBattleEvent is raised,
    /// so listeners already see it as a player unit.
    /// </summary>
    public void AddHostage(Character hostage)
    {
        if (Hostage == null)
        {
            Hostage = hostage;
            hostage.Tag = "Player";
            GameEvents.Events.instance.Raise(new GameEvents.JoinBattleEvent { Character = hostage });
        }
    }

    public string CodeName
    {
        get
        {
            return name;
        }

        set
        {
            name = value;
        }
    }

    /// <summary>
    /// An objective's name takes priority; a tactical scenario name is used next; otherwise it is
    /// empty.
    /// </summary>
    public string ScenarioName
    {
        get
        {
            if (Objective != null)
            {
                return Objective.NameDisplay;
            }
            else if (IsTactical && Scenario != null)
            {
                return Scenario.Name;
            }

            return "";
        }
    }

    /// <summary>
    /// English returns the outcome's own text. Other languages look up the composed key, and unlike
    /// encounterAfterText there is no fallback to the raw text.
    /// </summary>
    public string ScenarioDesc
    {
        get
        {
            if (Objective != null)
            {
                return Objective.DescriptionDisplay;

            }
            else if (EncounterOutcome != null)
            {
                if (Language.IsEnglish)
                {
                    return EncounterOutcome.Text;
                }

                return LocalizationManager.GetTranslation(scenario_desc_loc_code);
            }

            return "";
        }
    }

    /// <summary>
    /// Key pattern: outcome, then class or generic, then alert, then reward, all lower-cased and
    /// joined by underscores. With Outcome Trap, no class and Alert High, the key begins
    /// outcome_trap_generic_high_ followed by the lower-cased reward name.
    /// </summary>
    private string scenario_desc_loc_code
    {
        get
        {
            return $"outcome_{EncounterOutcome.Outcome.ToString().ToLower()}_{(EncounterOutcome.Class != Character.ClassType.None ? "class" : "generic")}_{EncounterOutcome.Alert.ToString().ToLower()}_{EncounterOutcome.Reward.ToString().ToLower()}";
        }
    }

    /// <summary>
    /// Follow-up keys always use the generic and low segments; only the outcome and reward vary.
    /// </summary>
    private string scenario_after_loc_code
    {
        get
        {
            return $"outcome_{EncounterOutcome.After.Outcome.ToString().ToLower()}_generic_low_{EncounterOutcome.After.Reward.ToString().ToLower()}";
        }
    }

    /// <summary>
    /// Non-English languages try the translation first. An empty result falls back to the After
    /// text, which English always uses.
    /// </summary>
    private string encounterAfterText
    {
        get
        {
            var text = "";

            if (!Language.IsEnglish)
            {
                text = LocalizationManager.GetTranslation(scenario_after_loc_code);
            }

            if (string.IsNullOrEmpty(text))
            {
                text = EncounterAfter.Text;
            }

            return text;
        }
    }

    /// <summary>
    /// Only the first reward decides the type shown; an empty or null list gives None.
    /// </summary>
    public MissionReward.RewardType RewardType
    {
        get
        {
            if (Rewards == null || Rewards.Count == 0)
            {
                return MissionReward.RewardType.None;
            }

            return Rewards.First().Type;
        }
    }

    /// <summary>
    /// The objective's facility type takes priority over the stored one. A found facility is
    /// cached. The setter stores only the type, which is read on the next lookup while nothing is
    /// cached.
    /// </summary>
    public FacilityAsset Facility
    {
        get
        {
            if (_facility == null)
            {
                if (objective != null && objective.Asset.FacilityType != FacilityAsset.Type.None)
                {
                    _facility = AssetFinder.AllFacilities.FirstOrDefault(f => f.FacilityType == objective.Asset.FacilityType);
                }
                else
                {
                    _facility = AssetFinder.AllFacilities.FirstOrDefault(f => f.FacilityType == facilityType);
                }

            }

            return _facility;
        }

        set
        {
            if (value != null)
            {
                facilityType = value.FacilityType;
            }
        }
    }

    /// <summary>
    /// Looked up on every read. The setter needs a non-null value because it dereferences it.
    /// </summary>
    public DifficultyAsset DifficultyAsset
    {
        get
        {
            return AssetFinder.AllDiffifulties.Where(d => d.Difficulty == difficulty).FirstOrDefault();
        }

        set
        {
            difficulty = value.Difficulty;
        }
    }

    /// <summary>
    /// Empty until a scenario exists; otherwise the scenario builds the message for the current
    /// step.
    /// </summary>
    public string CurrentGoal
    {
        get
        {
            if (this.Scenario != null)
            {
                return Scenario.GetIntroMessage(CurrentStep);
            }

            return "";
        }
    }

    /// <summary>
    /// Steps is never null here, so the index path is the one taken. An index past the end yields
    /// the Goal enum's default value.
    /// </summary>
    public Scenario.Goal CurrentStep
    {
        get
        {
            if (Steps != null)
            {
                return Steps.ElementAtOrDefault(StepIndex);
            }

            return Scenario.Goal.None;
        }
    }

    /// <summary>
    /// The step index lives on the scenario. Without one, reads give 0 and writes are dropped.
    /// </summary>
    public int StepIndex
    {
        get
        {
            return Scenario != null ? Scenario.StepIndex : 0;
        }

        set
        {
            if (Scenario != null)
            {
                Scenario.StepIndex = value;
            }
        }
    }

    public Scenario.Goal[] Steps
    {
        get
        {
            if (Scenario != null)
            {
                return Scenario.Steps;
            }

            return new Scenario.Goal[0];
        }
    }

    public enum Difficulty
    {
        None, Easy, Medium, Hard, Impossible, Insane
    }

    public Difficulty DifficultyLevel
    {
        get
        {
            return difficulty;
        }

        set
        {
            difficulty = value;
        }
    }

    public bool IsBoss
    {
        get
        {
            return EncounterOutcome != null && EncounterOutcome.Outcome == MissionEncounter.Outcome.Boss;
        }
    }

    public Vector2 Direction { get; set; }

    public Vector2 Position
    {
        get
        {
            return position;
        }

        set
        {
            position = value;
        }
    }

    public Vector2 GridLocation
    {
        get
        {
            return this.gridLocation;
        }

        set
        {
            this.gridLocation = value;
        }
    }

    public string NodeName
    {
        get
        {
            return ID;
        }
    }

    public string[] NodeConnections
    {
        get
        {
            return this.nodeConnections;
        }

        set
        {
            this.nodeConnections = value;
        }
    }

    /// <summary>
    /// Every node costs one fuel except exits, which are free.
    /// </summary>
    public int FuelRequired
    {
        get
        {
            return this.missionType == MissionType.Exit ? 0 : 1;
        }
    }

    /// <summary>
    /// Start and exit nodes can never be locked; writes to them are ignored, so the stored flag
    /// keeps its old value.
    /// </summary>
    public bool Locked
    {
        get
        {
            if (MissionType == MissionType.Start || MissionType == MissionType.Exit)
            {
                return false;
            }

            return locked;
        }

        set
        {
            if (MissionType == MissionType.Start || MissionType == MissionType.Exit)
            {
                return;
            }

            locked = value;
        }
    }

    public bool Completed
    {
        get
        {
            return this.completed;
        }
    }

    public Objective Objective
    {
        get
        {
            return this.objective;
        }

        set
        {
            objective = value;
        }
    }

    public bool IsFinalMission
    {
        get { return MissionType == MissionType.Final && Objective != null; }
    }

    public GameObject Object { get; set; }

    /// <summary>
    /// Empty until the tactical phase ends. Final missions use objective wording. Otherwise a
    /// failure with a survivor reads as aborted, and a failure with no survivors reads as failed.
    /// </summary>
    public string SummaryTitle
    {
        get
        {
            if (TacticalCompleted)
            {
                if (IsFinalMission)
                {
                    if (Failed)
                    {
                        return ScriptLocalization.code_objective_fail;
                    }
                    return ScriptLocalization.code_objective_complete;
                }
                if (Failed && Experiences != null && Experiences.Keys.Any(c => !c.Dead))
                {
                    return ScriptLocalization.code_mission_abort;
                }
                else if (Failed)
                {
                    return ScriptLocalization.code_mission_failed;
                }
                else
                {
                    return ScriptLocalization.code_mission_complete;
                }
            }
            return "";
        }
    }

    /// <summary>
    /// Red for any failed result, including a final mission whose objective failed; orange
    /// otherwise.
    /// </summary>
    public Color SummaryTitleColor
    {
        get
        {
            if ((IsFinalMission && Objective.ObjectiveStatus == Objective.Status.Failed) || Failed)
            {
                return GameColors.BrightRed;
            }

            return GameColors.Orange;
        }
    }

    /// <summary>
    /// On failure the subtitle depends on whether anyone survived; any success reads as extracted.
    /// </summary>
    public string SummarySubTitle
    {
        get
        {
            if (TacticalCompleted)
            {
                if ((IsFinalMission && Objective.ObjectiveStatus == Objective.Status.Failed) || Failed)
                {
                    if (Experiences.Keys.Any(c => !c.Dead))
                    {
                        return ScriptLocalization.code_mission_extracted;
                    }
                    return ScriptLocalization.code_mission_kia;
                }
                return ScriptLocalization.code_mission_extracted;
            }
            return "";
        }
    }

    /// <summary>
    /// A completed objective always shows rewards. Otherwise a failed mission shows them only when
    /// at least one team member is alive.
    /// </summary>
    public bool ShowSummaryRewards
    {
        get
        {
            if (Objective == null || Objective.ObjectiveStatus != Objective.Status.Completed)
            {
                if (Failed)
                {
                    if (Experiences != null)
                    {
                        return Experiences.Keys.Any(c => !c.Dead);
                    }

                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Start and exit nodes use fixed strings. Every other node needs a non-null Encounter, because
    /// this delegates to it.
    /// </summary>
    public string NameDisplay
    {
        get
        {
            if (this.MissionType == MissionType.Start)
            {
                return ScriptLocalization.code_facility_start;
            }
            else if (this.MissionType == MissionType.Exit)
            {
                return ScriptLocalization.exit;
            }
            else
            {
                return Encounter.NameDisplay;
            }
        }
    }

    public string DescriptionDisplay
    {
        get
        {
            if (this.MissionType == MissionType.Start)
            {
                return ScriptLocalization.code_facility_start_desc;
            }
            else if (this.MissionType == MissionType.Exit)
            {
                return ScriptLocalization.exit;
            }

            return Encounter.DescriptionDisplay;
        }
    }

    public string HelpDisplay
    {
        get
        {
            return "";
        }
    }

    /// <summary>
    /// The icon comes from the asset of this mission type; it is null when the type is None or has
    /// no asset.
    /// </summary>
    public Sprite IconDisplay
    {
        get
        {
            if (missionTypeAsset != null)
            {
                return missionTypeAsset.Icon;
            }
            return null;
        }
    }

    public Sprite IconLargeDisplay
    {
        get
        {
            return IconDisplay;
        }
    }

    /// <summary>
    /// First match wins: an active objective or an exit facility is yellow, failure is red, and
    /// completed, start or locked nodes are gray. Other nodes are bright blue.
    /// </summary>
    public Color ColorDisplay
    {
        get
        {
            if (Objective != null && Objective.Active)
            {
                return GameColors.Yellow;
            }
            else if (Facility.FacilityType == FacilityAsset.Type.Exit)
            {
                return GameColors.Yellow;
            }
            else if (Failed)
            {
                return GameColors.ScreenRed;
            }
            else if (Completed || MissionType == MissionType.Start || Locked)
            {
                return GameColors.Gray2;
            }

            return GameColors.BlueBright;
        }
    }

    /// <summary>
    /// Each public getter fixes one element type and funnels into getElements.
    /// </summary>
    public GameObject[] GetElements(RoomElementsAsset.Type type, Room.Type roomType)
    {
        return getElements(type, roomType);
    }

    public GameObject[] GetCoverPrefabs(Room.Type roomType)
    {
        return getElements(RoomElementsAsset.Type.Cover, roomType);
    }

    public GameObject[] GetClutterPrefabs(Room.Type roomType)
    {
        return getElements(RoomElementsAsset.Type.Clutter, roomType);
    }

    public GameObject[] GetExplosivePrefabs(Room.Type roomType)
    {
        return getElements(RoomElementsAsset.Type.Explosive, roomType);
    }

    public GameObject[] GetSetPiecePrefabs(Room.Type roomType)
    {
        return getElements(RoomElementsAsset.Type.SetPiece, roomType);
    }

    public GameObject[] GetCeilingLightingPrefabs(Room.Type roomType)
    {
        return getElements(RoomElementsAsset.Type.CeilingLighting, roomType);
    }

    public GameObject[] GetFloorLightingPrefabs(Room.Type roomType)
    {
        return getElements(RoomElementsAsset.Type.Lighting, roomType);
    }

    public GameObject[] GetLootPrefabs(Room.Type roomType)
    {
        return getElements(RoomElementsAsset.Type.Loot, roomType);
    }

    public GameObject[] GetWindowPrefabs(Room.Type roomType)
    {
        return getElements(RoomElementsAsset.Type.Window, roomType);
    }

    public GameObject[] GetWindowLargePrefabs(Room.Type roomType)
    {
        return getElements(RoomElementsAsset.Type.WindowLarge, roomType);
    }

    public GameObject[] GetWallLightingPrefabs(Room.Type roomType)
    {
        return getElements(RoomElementsAsset.Type.WallLighting, roomType);
    }

    public GameObject[] GetDoorPrefabs(Room.Type roomType)
    {
        return getElements(RoomElementsAsset.Type.Door, roomType);
    }

    public GameObject[] GetDoorVertPrefabs(Room.Type roomType)
    {
        return getElements(RoomElementsAsset.Type.DoorVert, roomType);
    }

    /// <summary>
    /// Falls through four sources and stops at the first that yields any prefab: the room set, the
    /// theme, random element sets for this room, then random General-room sets. Example: an Entry
    /// room with no Cover in its room set or theme takes Cover from the random sets matching Entry.
    /// </summary>
    private GameObject[] getElements(RoomElementsAsset.Type type, Room.Type roomType)
    {
        // Remapping first lets Exit rooms reuse Entry elements, primary loot rooms reuse Loot
        // elements, and goal, node and unlock rooms share Special elements.
        roomType = remapRoomType(roomType);

        var list =  new List<GameObject>();

        // An element applies when it targets this room type or any room (None), and when its
        // faction list is empty or names the mission's faction.
        var assets = RoomSetAsset.Elements.Where(e => e.ElementType == type && (e.RoomType == roomType || e.RoomType == Room.Type.None) && 
                (e.Factions.Length == 0 || e.Factions.Contains(Faction)));

        list.AddRange(assets.SelectMany(e => e.Prefabs));

        if (list.Count == 0)
        {
            var themeAssets = Theme.Elements.Where(e => e.ElementType == type && (e.RoomType == roomType || e.RoomType == Room.Type.None) && 
                    (e.Factions.Length == 0 || e.Factions.Contains(Faction)));
            
            list.AddRange(themeAssets.SelectMany(e => e.Prefabs));
        }

        if (list.Count == 0)
        {
            // Unlike the first two tiers, an any-room element qualifies here only if it names the
            // faction explicitly; any-room, any-faction sets are excluded.
            var otherAssets = AssetFinder.AllElementsSets.Where(e => e.ElementType == type && e.Random && ((e.RoomType == roomType && e.Factions.Contains(Faction)) || (e.RoomType == roomType && e.Factions.Length == 0) || (e.RoomType == Room.Type.None && e.Factions.Contains(Faction))));
            list.AddRange(otherAssets.SelectMany(e => e.Prefabs));
        }

        if (list.Count == 0)
        {
            // Last resort: random sets built for the General room type, filtered by faction the
            // same loose way as the first tiers.
            var generalAssets = AssetFinder.AllElementsSets.Where(e => e.ElementType == type && e.Random && e.RoomType == Room.Type.General && (e.Factions.Contains(Faction) || e.Factions.Length == 0));
            list.AddRange(generalAssets.SelectMany(e => e.Prefabs));
        }

        // Only an empty set-piece result is logged; other element types may come back empty
        // silently.
        if (type == RoomElementsAsset.Type.SetPiece && list.Count == 0)
        {
            Debug.LogWarningFormat("getElements for {0} and {1} found {2} elements", type, roomType, list.Count);
        }

        return list.ToArray();
    }
     
    private Room.Type remapRoomType(Room.Type roomType)
    {
        switch (roomType)
        {
            case Room.Type.LootPrimary: return Room.Type.Loot;
            case Room.Type.Exit: return Room.Type.Entry;
            case Room.Type.Goal:
            case Room.Type.Node:
            case Room.Type.Unlock:
                return Room.Type.Special;
        }

        return roomType;
    }

    /// <summary>
    /// A facility theme is applied only when the mission has an objective, and it is rebuilt when
    /// the facility's theme differs from the current one. Otherwise, or if that yields no asset,
    /// the default theme is created.
    /// </summary>
    public Theme Theme
    {
        get
        {
            if (theme == null || theme.Asset == null)
            {
                if (objective != null && Facility != null)
                {
                    if (theme == null || Facility.Theme != theme.Asset)
                    {
                        theme = Theme.New(Facility.Theme);
                    }
                }
            }
                
            if (theme == null || theme.Asset == null)
            {
                theme = Theme.New();
            }

            return theme;
        }

        set
        {
            theme = value;
        }
    }

    /// <summary>
    /// Fills roomSetId from the faction only when it is empty; an existing id is kept.
    /// </summary>
    private void setRoomSet()
    {
        if (string.IsNullOrEmpty(roomSetId))
        {
            var roomSet = MissionUtils.GetRoomset(Faction);
            roomSetId = roomSet.ID;
        }
    }

    public RoomSetAsset DefaultRoomSet
    {
        get
        {
            return AssetFinder.AllRoomSets.FirstOrDefault(rs => rs.ID == defaultRoomSetId);
        }

        set
        {
            if (value != null)
            {
                defaultRoomSetId = value.ID;
            }
        }
    }

    /// <summary>
    /// Resolution order: the mission asset's room set, the facility's, the stored default, a random
    /// one from the current zone, then any random room set. The result is cached, so random picks
    /// stay fixed until reassigned.
    /// </summary>
    public RoomSetAsset RoomSetAsset
    {
        get
        {
            if (roomSetAsset == null)
            {
                if (Asset != null && Asset.RoomSet != null)
                {
                    roomSetAsset = Asset.RoomSet;
                }
                else if (Facility != null && Facility.RoomSet != null)
                {
                    roomSetAsset = Facility.RoomSet;
                }
                else if (DefaultRoomSet != null)
                {
                    roomSetAsset = DefaultRoomSet;
                }

                if (roomSetAsset == null && GameState.CurrentZone != null && GameState.CurrentZone.RoomSetsDefault != null && GameState.CurrentZone.RoomSetsDefault.Length > 0)
                {
                    roomSetAsset = GameState.CurrentZone.RoomSetsDefault.GetRandom();
                }

                if (roomSetAsset == null)
                {
                    roomSetAsset = AssetFinder.AllRoomSets.Where(rs => rs.Random).GetRandom();
                }
            }

            return roomSetAsset;
        }

        set
        {
            roomSetAsset = value;
        }
    }

    public FactionAsset FactionAsset
    {
        get
        {
            return AssetFinder.AllFactions.Where(s => s.Faction == Faction).FirstOrDefault();
        }

        set
        {
            Faction = value.Faction;
        }
    }

    /// <summary>
    /// An objective faction wins, then an outcome faction. Otherwise a faction is picked once and
    /// stored, so later reads agree. The setter ignores None, so a chosen faction cannot be cleared
    /// through it.
    /// </summary>
    public Character.Faction Faction
    {
        get
        {
            if (Objective != null && Objective.Faction != Character.Faction.None)
            {
                return Objective.Faction;
            }
            else if (EncounterOutcome != null && EncounterOutcome.Faction != Character.Faction.None)
            {
                return EncounterOutcome.Faction;
            }

            if (_faction == Character.Faction.None)
            {
                _faction = MissionUtils.GetFaction();
            }

            return _faction;
        }

        set
        {
            if (value != Character.Faction.None)
            {
                _faction = value;
            }
        }
    }

    /// <summary>
    /// Picks the hardest grouping for this faction that does not exceed the mission difficulty. For
    /// a Medium mission with Easy and Hard groupings, Easy is chosen. The result is cached, so
    /// later difficulty changes do not alter it.
    /// </summary>
    public EnemyGroupingAsset EnemyGrouping
    {
        get
        {
            if (_enemyGrouping == null)
            {
                _enemyGrouping = AssetFinder.AllEnemyGroupings.OrderByDescending(g => g.Difficulty).Where(g => g.Difficulty <= DifficultyLevel && g.Faction == Faction).FirstOrDefault();
            }

            return _enemyGrouping;
        }
    }

    /// <summary>
    /// Same selection as EnemyGrouping, but for the turret faction and capped by the Balancing
    /// turret level instead of the mission difficulty.
    /// </summary>
    public EnemyGroupingAsset TurretGrouping
    {
        get
        {
            if (_turretGrouping == null)
            {
                _turretGrouping = AssetFinder.AllEnemyGroupings.OrderByDescending(g => g.Difficulty).Where(g => g.Difficulty <= Balancing.MissionTurretLevel && g.Faction == Character.Faction.Turrets).FirstOrDefault();
            }

            return _turretGrouping;
        }
    }

    public List<CharacterAsset> EnemyRoomAssets
    {
        get
        {
            if (_enemyRoomAssets == null)
            {
                _enemyRoomAssets = MissionUtils.GetRoomEnemies(DifficultyLevel, EnemyGrouping);
            }

            return _enemyRoomAssets;
        }
    }

    /// <summary>
    /// Copies the grouping's pod once. This needs an EnemyGrouping to exist; there is no null
    /// check.
    /// </summary>
    public List<CharacterAsset> SecondaryRoomAssets
    {
        get
        {
            if (_secondaryRoomAssets == null)
            {
                _secondaryRoomAssets = EnemyGrouping.Pod.ToList();
            }

            return _secondaryRoomAssets;
        }
    }

    public CharacterAsset BossRoomAsset
    {
        get
        {
            return EnemyGrouping.Boss;
        }
    }

    /// <summary>
    /// Stays null when no turret grouping exists. Otherwise a Balancing switch chooses between a
    /// full difficulty-based roster and just the grouping's pod.
    /// </summary>
    public List<CharacterAsset> TurretRoomAssets
    {
        get
        {
            if (_turretRoomAssets == null && TurretGrouping != null)
            {
                if (Balancing.MissionsTurretsHaveFullPod)
                {
                    _turretRoomAssets = MissionUtils.GetRoomEnemies(DifficultyLevel, TurretGrouping);
                }
                else
                {
                    _turretRoomAssets = TurretGrouping.Pod.ToList();
                }
            }

            return _turretRoomAssets;
        }
    }

    /// <summary>
    /// 50 per difficulty step, doubled for objective or tutorial missions, and 0 on failure.
    /// Example: Hard is index 3 in Difficulty, giving 150, or 300 with an objective.
    /// </summary>
    public int BaseXPEarned
    {
        get
        {
            if (Failed)
            {
                return 0;
            }

            var xp = (int)DifficultyLevel * 50;

            if (Objective != null || IsTutorial)
            {
                xp *= 2;
            }

            return xp;
        }
    }

    /// <summary>
    /// Cap by difficulty: 3 for None and Easy, 4 for Medium, 5 for Hard, and 6 for Impossible and
    /// Insane.
    /// </summary>
    private int maxShipEnemies
    {
        get
        {
            switch (DifficultyLevel)
            {
                case Difficulty.Impossible:
                case Difficulty.Insane:
                    return 6;

                case Difficulty.Hard:
                    return 5;

                case Difficulty.Medium:
                    return 4;

                default:
                    return 3;
            }
        }
    }

    /// <summary>
    /// Assigning None is ignored, so a type once set cannot be cleared through this property.
    /// </summary>
    public MissionType MissionType
    {
        get
        {
            return missionType;
        }

        set
        {
            if (value != MissionType.None)
            {
                missionType = value;
            }
        }
    }

    /// <summary>
    /// Looked up once per instance and cached; it stays null for MissionType.None.
    /// </summary>
    private MissionTypeAsset missionTypeAsset
    {
        get
        {
            if (_missionTypeAsset == null && missionType != MissionType.None)
            {
                _missionTypeAsset = AssetFinder.AllMissionTypes.FirstOrDefault(t => t.MissionType == missionType);
            }
            return _missionTypeAsset;
        }
    }

    /// <summary>
    /// A bought item is removed from the store list; items not on sale are ignored.
    /// </summary>
    public void AddPurchase(IPurchaseable purchasable)
    {
        if (ItemsToBuy != null && ItemsToBuy.Contains(purchasable))
        {
            ItemsToBuy.Remove(purchasable);
        }
    }

    public Mission()
    {
        Rewards = new List<MissionReward>();
    }

    /// <summary>
    /// Gives the mission a random code name when it has none, at most once per instance.
    /// </summary>
    public void Initialize()
    {
        if (!isInitialized)
        {
            isInitialized = true;

            if (string.IsNullOrEmpty(CodeName))
            {
                CodeName = RandomGenerator.GetMissionName();
            }
        }
    }

    /// <summary>
    /// A random low-alert track is picked once and reused, so the music stays stable for the
    /// mission.
    /// </summary>
    private MusicAsset musicLow
    {
        get
        {
            if (_musicLow == null)
            {
                _musicLow = AssetFinder.AllMusic.Where(m => m.AlertLevel == AlertLevel.Low).GetRandom();
            }
            return _musicLow;
        }

        set
        {
            _musicLow = value;
        }
    }

    private MusicAsset musicHigh
    {
        get
        {
            if (_musicHigh == null)
            {
                _musicHigh = AssetFinder.AllMusic.Where(m => m.AlertLevel == AlertLevel.High).GetRandom();
            }
            return _musicHigh;
        }

        set
        {
            _musicHigh = value;
        }
    }

    public string SceneName
    {
        get 
        {
            if (Asset != null)
            {
                return Asset.Scene.Name;
            }

            return "";
        }
    }

    public string SceneTitle
    {
        get
        {
            return CodeName;
        }
    }

    /// <summary>
    /// High-alert music plays for ship-to-ship fights and for missions whose first step is an
    /// escape. Otherwise None and Low alert levels get low music and anything higher gets high
    /// music. The setter sends every non-Low track to the high slot.
    /// </summary>
    public MusicAsset Music
    {
        get
        {
            if ((EncounterOutcome != null && EncounterOutcome.Outcome == MissionEncounter.Outcome.ShipToShip) ||
                (StepIndex == 0 && CurrentStep == Scenario.Goal.Escape))
            {
                return musicHigh;
            }
            else if (AlertLevel == AlertLevel.None || AlertLevel == AlertLevel.Low)
            {
                return musicLow;
            }

            return musicHigh;
        }

        set
        {
            if (value.AlertLevel == AlertLevel.Low)
            {
                musicLow = value;
            }
            else
            {
                musicHigh = value;
            }
        }
    }

    /// <summary>
    /// A stored override color wins; otherwise the theme asset's light color is used.
    /// </summary>
    public Color LightColor
    {
        get
        {
           return lightColor == null ? Theme.Asset.LightColor : lightColor.Value;
        }
    }

    /// <summary>
    /// Tutorials, escape steps and trap scenarios cannot be aborted. This needs a Scenario, which
    /// it dereferences.
    /// </summary>
    public bool CanAbort
    {
        get
        {
            return !IsTutorial && CurrentStep != Scenario.Goal.Escape && Scenario.EncounterOutcome != MissionEncounter.Outcome.Trap;
        }
    }

    /// <summary>
    /// For the same argument, CanLeave and CanEvac never both hold: leaving needs the flag false
    /// and evacuating needs it true.
    /// </summary>
    public bool CanLeave(bool enemiesDefeated = false)
    {
        return !IsTutorial && CurrentStep == Scenario.Goal.Escape && Scenario.EncounterOutcome != MissionEncounter.Outcome.Trap && !enemiesDefeated;
    }

    public bool CanEvac(bool enemiesDefeated = false)
    {
        return !TacticalCompleted && CurrentStep == Scenario.Goal.Escape && enemiesDefeated;
    }

    /// <summary>
    /// After confirmation the step is re-evaluated through an event instead of ending the mission
    /// here.
    /// </summary>
    public void Evac(bool enemiesDefeated = false)
    {
        if (CanEvac(enemiesDefeated))
        {
            GameEvents.Events.instance.Raise(new GameEvents.OpenConfirmEvent
            {
                Message = ScriptLocalization.code_mission_end,
                OKButton = ScriptLocalization.code_evacuate,
                Action = go =>
                {
                    if (go)
                    {
                        GameEvents.Events.instance.Raise(new GameEvents.MissionStepEvaluateEvent { });
                    }
                }
            });
        }
    }

    /// <summary>
    /// Confirmation starts an evacuation instead of ending the mission directly.
    /// </summary>
    public void Abort()
    {
        if (CanAbort)
        {
            GameEvents.Events.instance.Raise(new GameEvents.OpenConfirmEvent
            {
                Message = ScriptLocalization.code_abort_mission_confirm,
                OKButton = ScriptLocalization.code_abort,
                Action = go =>
                {
                    if (go)
                    {
                        GameEvents.Events.instance.Raise(new GameEvents.StartEvacuateEvent());
                    }
                }
            });
        }
    }

    /// <summary>
    /// Needs two confirmations; the second warns of the consequence and shows the evacuate button
    /// in red before EvacuateEvent is raised.
    /// </summary>
    public void Leave(bool playersOnEvac = false)
    {
        if (CanLeave(playersOnEvac))
        {
            GameEvents.Events.instance.Raise(new GameEvents.OpenConfirmEvent
            {
                Message = ScriptLocalization.code_evac_confirm,
                OKButton = ScriptLocalization.code_evacuate,
                Action = go =>
                {
                    if (go)
                    {
                        GameEvents.Events.instance.Raise(new GameEvents.OpenConfirmEvent
                        {
                            Message = ScriptLocalization.code_warning_kill,
                            OKButton = string.Format("<color=#FF4949>{0}</color>", ScriptLocalization.code_evacuate),
                            Action = evac =>
                            {
                                if (evac)
                                {
                                    GameEvents.Events.instance.Raise(new GameEvents.EvacuateEvent());
                                }
                            }
                        });
                       
                    }
                }
            });
        }
    }

    public void OnSerializing()
    {
    }

    /// <summary>
    /// Runs Initialize after loading, so missions saved without a code name get one.
    /// </summary>
    public void OnDeserialized()
    {
        Initialize();
    }
}
