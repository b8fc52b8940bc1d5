/*
 * Holds the setup and progress of one mission level: a seed, the encounter outcome, difficulty and
 * type, and the ordered goals the player works through. Most settings come from a ScenarioAsset,
 * found by stored ID or chosen by matching its encounter when EncounterOutcome is set, and asset
 * values override the local fields whenever an asset is present. Steps is derived from
 * EncounterOutcome on its first read and then kept, so the outcome, set directly or through
 * Mission, must be in place before anything reads Steps, CurrentStep or Name. StepIndex walks
 * through Steps, and the text helpers fill localized templates with the asset's goal, verb and
 * node names.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

[Serializable]
public class Scenario
{
    /// <summary>
    /// Filled on first read from the current UTC tick count truncated to int, then kept so later
    /// reads return the same seed.
    /// </summary>
    [SerializeField] private int? _levelSeed;

    public int LevelSeed
    {
        get
        {
            if (_levelSeed == null)
                _levelSeed = (int) (DateTime.UtcNow.Ticks);

            return _levelSeed.Value;
        }
        set { _levelSeed = value; }
    }

    public string Name
    {
        // Steps is never empty, so First always finds a goal.
        get { return GetIntroMessage(Steps.First()); }
    }

    [SerializeField] private MissionEncounter.Outcome encounterOutcome;

    public MissionEncounter.Outcome EncounterOutcome
    {
        get
        {
            // A stored None defers to the asset's encounter.
            if (encounterOutcome == MissionEncounter.Outcome.None &&
                Asset != null)
            {
                return Asset.Encounter;
            }
            return encounterOutcome;
        }
        set
        {
            // Picks the first scenario asset with a matching encounter; when none matches, the
            // Asset setter ignores the null and any earlier asset stays.
            Asset = AssetFinder.AllScenarios
                .FirstOrDefault(s => s.Encounter == value);
            encounterOutcome = value;
        }
    }

    public Mission.Difficulty Difficulty;
    public MissionType MissionType;

    public Scenario.NodeDefault NodeDefaultState
    {
        get
        {
            // Amounts to the asset's value when there is one and None otherwise.
            if (Asset != null && Asset.NodeDefault != NodeDefault.None)
                return Asset.NodeDefault;
            return Scenario.NodeDefault.None;
        }
    }

    public string NodeName
    {
        get { return nodeName; }
    }

    public Mission Mission
    {
        // Write-only: copies type, difficulty and outcome from the mission, where setting the
        // outcome also selects the asset, then links the mission back to this scenario.
        set
        {
            MissionType = value.MissionType;
            Difficulty = value.DifficultyLevel;
            EncounterOutcome = value.EncounterOutcome.Outcome;
            value.Scenario = this;
        }
    }

    [SerializeField] private string scenarioAssetId;
    private ScenarioAsset _asset;

    public ScenarioAsset Asset
    {
        // Resolved lazily from the saved ID; while no asset matches, the lookup repeats on every
        // read and null is returned.
        private get
        {
            if (_asset == null && !String.IsNullOrEmpty(scenarioAssetId))
            {
                _asset = AssetFinder.AllScenarios
                    .FirstOrDefault(s => s.ID == scenarioAssetId);
            }

            return _asset;
        }
        set
        {
            // Null is ignored, so an asset once set cannot be cleared through this setter.
            if (value != null)
            {
                scenarioAssetId = value.ID;
                _asset = value;
            }
        }
    }

    /// <summary>
    /// Index into Steps; once it passes the last step, CurrentStep reads as None, which is the same
    /// value as Goal.Complete.
    /// </summary>
    public int StepIndex = 0;

    public Goal CurrentStep
    {
        // Example: Hostage gives Find, Escort, Escape; StepIndex 2 reads Escape and StepIndex 3
        // reads None, the completed state.
        get { return Steps == null ? Goal.None : Steps.ElementAtOrDefault(StepIndex); }
        set
        {
            if (Steps.Contains(value))
            {
                // No step list holds a goal twice, so IndexOf finds the only match; a goal not in
                // the list is logged and leaves StepIndex unchanged.
                StepIndex = Array.IndexOf(Steps, value);
            }
            else
            {
                Debug.LogError("Unable to set step to " + value);
            }
        }
    }

    private Goal[] steps;

    public Goal[] Steps
    {
        get
        {
            // Built once; every branch ends with Escape, so the list is never empty and its last
            // goal is always Escape, which StartEvac relies on.
            if (steps == null)
            {
                List<Goal> list = new List<Goal>();
                Debug.LogFormat("create steps for {0}", EncounterOutcome);
                switch (EncounterOutcome)
                {
                    case MissionEncounter.Outcome.ShipToShip:
                    case MissionEncounter.Outcome.Eliminate:
                    case MissionEncounter.Outcome.Boss:
                        list.Add(Goal.Eliminate);
                        list.Add(Goal.Escape);
                        break;
                    case MissionEncounter.Outcome.FindSub:
                        list.Add(Goal.FindSub);
                        list.Add(Goal.Escape);
                        break;
                    case MissionEncounter.Outcome.FindItemIntel:
                    case MissionEncounter.Outcome.FindMerchant:
                        list.Add(Goal.Find);
                        list.Add(Goal.Escape);
                        break;
                    case MissionEncounter.Outcome.FindMerchantHostage:
                    case MissionEncounter.Outcome.HostageIntel:
                        list.Add(Goal.Find);
                        list.Add(Goal.Escort);
                        list.Add(Goal.Escape);
                        break;
                    case MissionEncounter.Outcome.FindItem:
                    case MissionEncounter.Outcome.FindIntel:
                    case MissionEncounter.Outcome.FindQuestItem:
                        list.Add(Goal.Investigate);
                        list.Add(Goal.Escape);
                        break;
                    case MissionEncounter.Outcome.Hostage:
                        list.Add(Goal.Find);
                        list.Add(Goal.Escort);
                        list.Add(Goal.Escape);
                        break;
                    case MissionEncounter.Outcome.DistressSignalTrap:
                        list.Add(Goal.InvestigateSignal);
                        list.Add(Goal.Escape);
                        break;
                    case MissionEncounter.Outcome.DistressSignal:
                        list.Add(Goal.InvestigateSignal);
                        list.Add(Goal.Escort);
                        list.Add(Goal.Escape);
                        break;
                    case MissionEncounter.Outcome.Trap:
                        list.Add(Goal.Escape);
                        break;
                    case MissionEncounter.Outcome.ComputerHack:
                    case MissionEncounter.Outcome.ComputerPowerUp:
                    case MissionEncounter.Outcome.ReactorShutDown:
                    case MissionEncounter.Outcome.ReactorEnable:
                    case MissionEncounter.Outcome.ReactorGeo:
                    case MissionEncounter.Outcome.Bomb:
                    case MissionEncounter.Outcome.BombDispose:
                    case MissionEncounter.Outcome.AndroidUnlock:
                        // Node outcomes go through the nodes first, then the goal object, then
                        // escape.
                        list.Add(Goal.Nodes);
                        list.Add(Goal.Goal);
                        list.Add(Goal.Escape);
                        break;
                    // Any outcome not listed, None included, gets eliminate then escape.
                    default:
                        list.Add(Goal.Eliminate);
                        list.Add(Goal.Escape);
                        break;
                }

                steps = list.ToArray();
            }

            return steps;
        }
    }

    /// <summary>
    /// Each location and spawn property below returns the asset's value whenever an asset is found;
    /// the setters write only the local field, which is read only when there is no asset.
    /// </summary>
    private ProceduralMap.RoomLocation _entryRoomLocation;

    public ProceduralMap.RoomLocation EntryRoomLocation
    {
        get { return Asset == null ? _entryRoomLocation : Asset.EntryRoom; }
        set { _entryRoomLocation = value; }
    }

    public void IncrementStep()
    {
        StepIndex++;
    }

    public void StartEvac()
    {
        StepIndex = Steps.Length - 1;
    }

    private ProceduralMap.RoomLocation _exitRoomLocation;

    public ProceduralMap.RoomLocation ExitRoomLocation
    {
        get { return Asset == null ? _exitRoomLocation : Asset.ExitRoom; }
        set { _exitRoomLocation = value; }
    }

    private ProceduralMap.RoomLocation _lootRoomLocation;

    public ProceduralMap.RoomLocation LootRoomLocation
    {
        get { return Asset == null ? _lootRoomLocation : Asset.PrimaryLootRoom; }
        set { _lootRoomLocation = value; }
    }

    private SpawnPattern _goalSpawnPattern;

    public SpawnPattern GoalSpawnPattern
    {
        get { return Asset == null ? _goalSpawnPattern : Asset.GoalSpawn; }
        set { _goalSpawnPattern = value; }
    }

    private SpawnPattern _enemySpawnPattern;

    public SpawnPattern EnemySpawnPattern
    {
        get { return Asset == null ? _enemySpawnPattern : Asset.EnemySpawn; }
        set { _enemySpawnPattern = value; }
    }

    private SpawnPattern _turretSpawnPattern;

    public SpawnPattern TurretSpawnPattern
    {
        get
        {
            if (Asset == null) return _turretSpawnPattern;
            // Random.Range(0, 100) with ints returns 0 to 99, so values 56 to 99, 44 of 100,
            // replace NearEntry; a second roll of 51 to 99 then gives NearLoot, otherwise
            // NearEnemy. Each read rolls again, so two reads can differ.
            if (Asset.TurretSpawn == SpawnPattern.NearEntry && UnityEngine.Random.Range(0, 100) > 55)
                return UnityEngine.Random.Range(0, 100) > 50 ? SpawnPattern.NearLoot : SpawnPattern.NearEnemy;
            return Asset.TurretSpawn;
        }
        set { _turretSpawnPattern = value; }
    }

    private SpawnPattern _nodeSpawnPattern;

    public SpawnPattern NodeSpawnPattern
    {
        get { return Asset == null ? _nodeSpawnPattern : Asset.NodeSpawn; }
        set { _nodeSpawnPattern = value; }
    }

    private SpawnPattern _unlockSpawnPattern;

    public SpawnPattern UnlockSpawnPattern
    {
        get { return Asset == null ? _unlockSpawnPattern : Asset.UnlockSpawn; }
        set { _unlockSpawnPattern = value; }
    }

    /// <summary>
    /// The prefab properties have no local fallback and return null without an asset.
    /// </summary>
    public GameObject GoalPrefab
    {
        get { return Asset == null ? null : Asset.GoalPrefab; }
    }

    public GameObject NodePrefab
    {
        get { return Asset == null ? null : Asset.NodePrefab; }
    }

    public GameObject UnlockPrefab
    {
        get { return Asset == null ? null : Asset.UnlockPrefab; }
    }

    public GameObject DoorPrefab
    {
        get { return Asset == null ? null : Asset.DoorPrefab; }
    }

    private bool? _hasTurrets;

    public bool HasTurrets
    {
        get
        {
            if (_hasTurrets == null)
                _hasTurrets = DoesNodeTriggerTurrets || DoesGoalTriggerTurrets;

            return _hasTurrets.Value;
        }
        set { _hasTurrets = value; }
    }

    private bool? _isLocked;

    public bool IsLocked
    {
        get
        {
            if (_isLocked == null)
                _isLocked = IsHostage;

            return _isLocked.Value;
        }
        set { _isLocked = value; }
    }

    public bool IsHostage
    {
        get
        {
            return EncounterOutcome == MissionEncounter.Outcome.Hostage ||
                   EncounterOutcome == MissionEncounter.Outcome.HostageIntel ||
                   EncounterOutcome == MissionEncounter.Outcome.DistressSignal ||
                   EncounterOutcome == MissionEncounter.Outcome.DistressSignalTrap ||
                   EncounterOutcome == MissionEncounter.Outcome.FindMerchantHostage;
        }
    }

    public bool IsBoss
    {
        get { return EncounterOutcome == MissionEncounter.Outcome.Boss; }
    }

    private bool? doesNodeTriggerTurrets;

    public bool DoesNodeTriggerTurrets
    {
        get
        {
            // A non-null field wins, otherwise the asset's flag, false without an asset;
            // DoesGoalTriggerTurrets and MapShowNodes follow the same rule.
            if (doesNodeTriggerTurrets != null) return doesNodeTriggerTurrets.Value;

            return Asset != null && Asset.DoesNodeTriggerTurrets;
        }
    }


    private bool? doesGoalTriggerTurrets;

    public bool DoesGoalTriggerTurrets
    {
        get
        {
            if (doesGoalTriggerTurrets != null) return doesGoalTriggerTurrets.Value;

            return Asset != null && Asset.DoesGoalTriggerTurrets;
        }
    }

    private bool? mapShowNodes;

    public bool MapShowNodes
    {
        get
        {
            if (mapShowNodes != null)
                return mapShowNodes.Value;

            return Asset != null && Asset.MapShowNodes;
        }
    }

    public string GoalErrorMessage
    {
        get
        {
            // Needs an asset: this property, GetNodeUnlockedMessage and the nodeName and
            // unlockName helpers read Asset with no null check.
            return string.Format(ScriptLocalization.code_scenario_goal_error, Asset.GoalName,
                Asset.GoalVerb, nodeName);
        }
    }

    public string GetNodeUnlockedMessage(IUnlockable node)
    {
        return LocalizationManager.GetTranslation(Asset.UnlockMessage, true, 0, true, false, null, null, true);
    }

    public string GetNodeSpottedMessage(IActivateable node)
    {
        // Goal is tested before lock, so a node that is both reports the goal name.
        if (node.IsGoal)
            return string.Format(ScriptLocalization.code_scneario_spotted, Asset.GoalName);
        if (node.IsLock)
            return string.Format(ScriptLocalization.code_scneario_spotted, unlockName);
        return string.Format(ScriptLocalization.code_scneario_spotted, nodeName);
    }

    public string GetDialogId()
    {
        // Reads the stored field rather than EncounterOutcome, so an outcome known only from the
        // asset yields the empty string.
        switch (encounterOutcome)
        {
            case MissionEncounter.Outcome.FindMerchantHostage:
            case MissionEncounter.Outcome.Hostage:
                return "hostage";
            case MissionEncounter.Outcome.DistressSignal:
                return "signal";
        }

        return "";
    }

    private string nodeName
    {
        get
        {
            return LocalizationManager.GetTranslation(Asset.NodeName, true, 0, true, false, null, null, true);
        }
    }

    private string unlockName
    {
        get
        {
            return LocalizationManager.GetTranslation(Asset.UnlockName, true, 0, true, false, null, null, true);
        }
    }

    public string GetIntroMessage(Goal goal)
    {
        string intro = "";
        switch (goal)
        {
            case Goal.Find:
            case Goal.FindSub:
                intro = ScriptLocalization.code_scenario_find;
                break;
            case Goal.Escape:
                // Also reads the stored field: only ShipToShip gets the evacuate text, every other
                // outcome the facility text.
                if (encounterOutcome == MissionEncounter.Outcome.ShipToShip)
                    intro = ScriptLocalization.code_evacuate;
                else
                    intro = ScriptLocalization.code_scenario_evac_facility;
                break;
            case Goal.Escort:
                intro = ScriptLocalization.code_scenario_escort;
                break;
            case Goal.Eliminate:
                intro = ScriptLocalization.code_scenario_eliminate;
                break;
            case Goal.Nodes:
                intro = ScriptLocalization.code_scenario_nodes;
                break;
            case Goal.Goal:
                intro = ScriptLocalization.code_scenario_goal;
                break;
            case Goal.Investigate:
                intro = ScriptLocalization.code_scenario_investigate;
                break;
            case Goal.InvestigateSignal:
                intro = ScriptLocalization.code_scenario_signal;
                break;
        }

        // Without an asset the {verb}, {goal} and {node} placeholders stay in the text; a goal
        // with no case, such as None, returns an empty string.
        if (Asset != null)
        {
            intro = intro.Replace("{verb}", Asset.GoalVerb);
            intro = intro.Replace("{goal}", Asset.GoalName);
            intro = intro.Replace("{node}", nodeName);
        }

        return intro;
    }

    public enum Goal
    {
        None,
        Find,
        Escape,
        Escort,
        Eliminate,
        Nodes,
        Goal,
        Investigate,
        InvestigateSignal,
        FindSub,
        Complete = None // no step left
    }

    /// <summary>
    /// Placement rules stored by scenario assets and returned by the spawn pattern properties.
    /// </summary>
    public enum SpawnPattern
    {
        None,
        NearLoot,
        FarLoot,
        PathLoot,
        NearEntry,
        NearExit,
        NearGoal,
        NearNodes,
        Random,
        Distributed,
        NearCell,
        FarCell,
        NearBoss,
        FarBoss,
        NearUnlock,
        FarEntry,
        BetweenEntryBoss,
        BetweenEntryLoot,
        BetweenGoalLoot,
        BetweenEntryCell,
        NearSub,
        NearEnemy
    }

    /// <summary>
    /// Starting state for nodes taken from the asset; None means the asset gives none.
    /// </summary>
    public enum NodeDefault
    {
        None,
        Enabled,
        Disabled
    }
}
