/*
 * Holds the campaign's objective board: the zone list, the open objectives, the one in progress
 * and those already finished, serialized through the SerializableProcessor. SetActiveObjective
 * resets zone map areas and marks one objective as current. ProcessObjective later retires that
 * objective, resets its zone and refills the board through AddObjectives, which runs
 * MigrateObjectives first and then builds objectives zone by zone until a level-based cap is met.
 * The AddObjective overloads all end in the one that flags the objective as new and appends it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FullSerializer;
using UnityEngine;

[Serializable, fsObject(Processor = typeof(SerializableProcessor))]
public class WorldMap : ISerializable
{
    #region Data
    [SerializeField] private Zone[] _zones;
    public Zone CurrentZone;
    public List<Objective> Objectives;
    public Objective CurrentObjective;
    public Objective CompletedObjective;
    public List<Objective> PreviousObjectives;
    #endregion

    #region Properties
    /// <summary>
    /// Rebuilt from every zone asset through Zone.New when the array is null; unlike Zone.GetZones,
    /// this path sets no lock flags.
    /// </summary>
    public Zone[] Zones
    {
        get
        {
            if (_zones == null) // in testing Zones becomes null after exiting a mission
            {
                List<Zone> list = new List<Zone>();

                foreach (var asset in AssetFinder.AllZones)
                {
                    var zone = Zone.New(asset);
                    list.Add(zone);
                }

                _zones = list.ToArray();
            }

            return _zones;
        }
    }

    /// <summary>
    /// Cap on open objectives: one plus two per unlock level of the current zone, clamped to 1..8.
    /// Level 0 gives 1, level 2 gives 5, and level 4 gives 9, which clamps to 8.
    /// </summary>
    private int maxObjectives
    {
        get { return Mathf.Clamp(1 + (CurrentZone.UnlockLevel * 2), 1, 8); }
    }

    public int ObjectivesCompleted
    {
        get { return PreviousObjectives.Count(o => o.Asset.Constraint != Objective.Constraint.Procedural); }
    }
    #endregion

    #region Objectives
    public WorldMap()
    {
        Objectives = new List<Objective>();
        PreviousObjectives = new List<Objective>();
    }

    public void ClearCompleted()
    {
        if (CompletedObjective != null)
        {
            CompletedObjective.Reset();
            CompletedObjective = null;
        }
    }

    /// <summary>
    /// for story type objs will process only on complete
    /// </summary>
    public void ProcessObjective(Objective objective)
    {
        // Story objectives refill the board only once completed; every other kind refills whether
        // it succeeded or not, unless the plasma branch below clears the flag.
        bool reset = objective.Asset.Constraint != Objective.Constraint.Story ||
                     objective.ObjectiveStatus == Objective.Status.Completed;

        // Only the current objective may be processed; anything else is logged and ignored with no
        // state changed.
        if (objective != CurrentObjective)
        {
            Debug.LogErrorFormat("tried to process objective {0} active {1} but not the current objective", objective.Asset.ID, objective.Asset);
            return;
        }

        if (objective.Asset.Constraint != Objective.Constraint.Story ||
            objective.ObjectiveStatus == Objective.Status.Completed)
        {
            Objectives.Remove(objective);
        }

        // Either way the goal area is detached and CurrentObjective cleared, and the objective
        // stays as CompletedObjective until ClearCompleted; only a success goes to
        // PreviousObjectives, while a failure is reset first.
        if (objective.ObjectiveStatus == Objective.Status.Completed)
        {
            objective.GoalMapArea.Objective = null;
            PreviousObjectives.Add(objective);
            CompletedObjective = objective;
            CurrentObjective = null;
        }
        else
        {
            objective.Reset();
            CompletedObjective = objective;
            objective.GoalMapArea.Objective = null;
            CurrentObjective = null;
        }

        objective.Zone.Reset();

        // A failed plasma objective is rebuilt from the same asset and zone and re-added instead
        // of refilling the board.
        if (objective.ObjectiveStatus != Objective.Status.Completed && objective.Reward == Objective.RewardType.Plasma)
        {
            var builder = new ObjectiveBuilder
            {
                Zone = objective.Zone,
                Asset = objective.Asset,
                Mode = GameState.GameMode
            };
            AddObjective(builder.Objective);
            reset = false;
        }

        if (reset)
        {
            AddObjectives();
        }
    }

    /// <summary>
    /// Clears each zone's current area and resets the mission-bearing areas of zones whose
    /// Objectives list is not null. Only then is this objective bound to its goal area, and also to
    /// its start area when it starts at an enemy.
    /// </summary>
    public void SetActiveObjective(Objective objective)
    {
        foreach (var zone in Zones)
        {
            zone.CurrentMapArea = null;
            if (zone.Objectives != null)
            {
                foreach (var area in zone.MapAreas)
                {
                    if (area.HasMissions)
                        area.Reset();
                }
            }
        }
        
        foreach (var obj in Objectives)
        {
            obj.IsNew = false;
            obj.Active = obj == objective;
        }

        objective.GoalMapArea.Objective = objective;

        if (objective.Asset.StartPoint == Objective.Start.Enemy)
        {
            objective.StartMapArea.Objective = objective;
        }

        objective.ObjectiveStatus = Objective.Status.InProgress;
        CurrentObjective = objective;
        objective.Init();
    }

    // migrate old objectives created before this method was added;
    // then add objectives according to difficulty,
    // once Objectives Count is equal to or above difficulty value do nothing
    public void AddObjectives()
    {
        MigrateObjectives();
        var list = new List<Objective>();

        // Procedural objectives from zones below the current zone's unlock level are dropped
        // before refilling.
        list.AddRange(Objectives.Where(o => o.Asset.Constraint == Objective.Constraint.Procedural && o.Zone.UnlockLevel < CurrentZone.UnlockLevel));

        foreach (var objective in list)
        {
            Objectives.Remove(objective);
        }

        // Bounds the refill to three passes per zone, because a builder may return null and leave
        // the count unchanged: with 4 zones, at most 12 passes run.
        int sanityCheck = Zones.Length * 3;

        while (Objectives.Count < maxObjectives)
        {
            foreach (var zone in Zones)
            {
                // Zones are walked in array order, and the pass stops at the first zone above the
                // current unlock level, so zones after it are not tried in that pass.
                if (Objectives.Count >= maxObjectives || zone.UnlockLevel > CurrentZone.UnlockLevel) break;

                var objective = new ObjectiveBuilder
                {
                    Zone = zone,
                    CurrentZone = CurrentZone,
                    CurrentObjectives = Objectives,
                    PastObjectives = PreviousObjectives,
                    Mode = GameState.GameMode
                }.Objective;

                if (objective != null)
                {
                    AddObjective(objective);
                }
            }

            sanityCheck--;

            if (sanityCheck <= 0) break;
        }
    }

    public bool ContainsObjective(Objective objective)
    {
        return Objectives != null && Objectives.Contains(objective);
    }

    // ADD OBJECTIVES
    public Objective AddStoryObjective()
    {
        if (CurrentZone == null) return null;

        var builder = new ObjectiveBuilder()
        {
            Zone = CurrentZone,
            CurrentObjectives = Objectives,
            PastObjectives = PreviousObjectives,
            Constraint = Objective.Constraint.Story,
            Mode = GameState.GameMode
        };
        return AddObjective(builder);
    }

    public Objective AddObjective()
    {
        var builder = new ObjectiveBuilder
        {
            Zone = CurrentZone,
            CurrentObjectives = Objectives,
            PastObjectives = PreviousObjectives,
            Mode = GameState.GameMode
        };

        return AddObjective(builder);
    }

    /// <summary>
    /// Add new objectives to current objectives.
    /// </summary>
    public Objective AddObjective(ObjectiveBuilder builder)
    {
        // Overwrites the builder's zone with CurrentZone, so any zone the caller set is ignored.
        builder.Zone = CurrentZone;
        return AddObjective(builder.Objective);
    }

    public Objective AddObjective(Objective objective)
    {
        if (objective != null)
        {
            objective.IsNew = true;
            Objectives.Add(objective);
            Debug.LogFormat("AddObjective {0} diff {1}", objective.Reward, objective.Difficulty);
        }
        else
        {
            Debug.LogWarning("objective not found");
        }

        return objective;
    }

    // migrates objectives saved in zones (save data prior to this method)
    public void MigrateObjectives()
    {
        // Runs whenever the list is empty, not only for old saves; it then gathers the objectives
        // still stored on zones and detaches them from those zones.
        if (Objectives == null || Objectives.Count == 0)
        {
            Objectives = new List<Objective>();
            foreach (var zone in Zones)
            {
                if (zone.Objectives != null)
                {
                    foreach (var obj in zone.Objectives)
                    {
                        // An objective whose ID is already present is added only if it is active,
                        // so active duplicates are kept.
                        if (obj.Active || !Objectives.Any(o => o.ID == obj.ID))
                        {
                            Objectives.Add(obj);
                        }
                    }
                }
                zone.Objectives = null;
            }

            // Picks the last unlocked zone in array order; Last throws if every zone is locked.
            CurrentZone = Zones.Last(z => z.Locked == false);

            Debug.LogFormat("{0} objectives migrated and zone set {1}", Objectives.Count, CurrentZone != null);
        }
    }
    #endregion

    #region Serialization
    public void OnSerializing()
    {
    }

    public void OnDeserialized()
    {
        // A null list after loading is replaced with an empty one, since ObjectivesCompleted and
        // ProcessObjective use it directly.
        if (PreviousObjectives == null)
        {
            PreviousObjectives = new List<Objective>();
        }
    }
    #endregion
}
