/*
 * Builds the in-memory catalogue of encounter scripts and objectives from deserialized resources,
 * then picks scripts for missions. Construction reads every mission-encounter asset: it turns each
 * template into one script per body, where a non-empty body title or subtitle replaces the
 * template's, and it appends the ready-made scripts as they are. Objective assets are expanded the
 * same way into Objective entries. Scripts and UsedScripts together form a pool: choosing or
 * marking a script moves it from Scripts to UsedScripts, and lookups search UsedScripts when
 * Scripts has no match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class AllEncounters {
  /// <summary>
  /// Scripts already handed out. They stay searchable as a fallback once the fresh pool has no
  /// match.
  /// </summary>
  public List<MissionEncounter.Script> UsedScripts;
  /// <summary>
  /// Scripts not yet handed out; GetMissionScript looks here first.
  /// </summary>
  public List<MissionEncounter.Script> Scripts;
  /// <summary>
  /// One entry per body of each objective template. Entries from one template share an Id, so
  /// GetObjective returns the one built from the first body.
  /// </summary>
  public List<MissionEncounter.Objective> Objectives;

  public AllEncounters() {
    initialize();
  }

  void initialize() {
    var timer = new Stopwatch();
    timer.Start();
    Scripts = new List<MissionEncounter.Script>();
    UsedScripts = new List<MissionEncounter.Script>();
    Objectives = new List<MissionEncounter.Objective>();
    foreach (var asset in AssetFinder.AllMissionEncounterScripts) {
      var scripts = Utils.DeserializeResource<MissionEncounter.EncounterScripts>(asset);
      // A resource may omit Templates; then only its ready-made Scripts are taken.
      if(scripts.Templates != null)
        foreach (var encounter in scripts.Templates) {
          // Each body becomes its own Script. It takes the template's type, faction, facility and
          // the same Options array reference, and its ID is the hash of the body text alone.
          foreach (var body in encounter.Bodies) {
            Scripts.Add(new MissionEncounter.Script {
              ID = body.ID,
              Title = string.IsNullOrEmpty(body.Title) ? encounter.Title :  body.Title,
              Subtitle = string.IsNullOrEmpty(body.Subtitle) ? encounter.Subtitle : body.Subtitle,
              Body = body.Body,
              Faction = encounter.Faction,
              Facility = encounter.Facility,
              Type = encounter.Type,
              Options = encounter.Options,
              After = body.After
            });
          }
        }

      if(scripts.Scripts != null)
        Scripts.AddRange(scripts.Scripts);
    }

    // Only the Objectives section of these assets is read; any Scripts or Templates in them are
    // ignored.
    foreach (var asset in AssetFinder.AllObjectiveEncounterScripts) {
      var scripts = Utils.DeserializeResource<MissionEncounter.EncounterScripts>(asset);
      if (scripts.Objectives != null) {
        foreach (var objective in scripts.Objectives) {
          foreach (var body in objective.Encounter.Bodies) {
            Objectives.Add(new MissionEncounter.Objective {
              Id = objective.Id,
              Name = objective.Name,
              Description = objective.Description,
              Short = objective.Short,
              Success = objective.Success,
              Failed = objective.Failed,
              Encounter = new MissionEncounter.Script() {
                ID = body.ID,
                Title = string.IsNullOrEmpty(body.Title) ? objective.Encounter.Title : body.Title,
                Subtitle = string.IsNullOrEmpty(body.Subtitle) ? objective.Encounter.Subtitle : body.Subtitle,
                Body = body.Body,
                Options = objective.Encounter.Options,
              }
            });
          }
        }
      }
    }

    // Filtering by save data is skipped when no game state or save exists yet, and the fresh pool
    // then holds everything.
    if (GameState.instance != null && GameState.instance.SaveData != null)
      FilterEncounters(GameState.instance.SaveData.EncounterIds);
    timer.Stop();
    UnityEngine.Debug.LogFormat("LoadingBM MissionEncounter {0} ms", timer.ElapsedMilliseconds);
  }

  /// <summary>
  /// Moves every script whose ID is in encounterIds to UsedScripts, except Tutorial and OutOfFuel
  /// scripts, which stay in Scripts. Example: Scripts {A, B, tutorial T}, ids {A, T} gives
  /// UsedScripts + {A} and Scripts {B, T}.
  /// </summary>
  public void FilterEncounters(List<string> encounterIds) {
    Debug.LogFormat("FilterEncounters with {0} ids", encounterIds.Count);
    UsedScripts.AddRange(Scripts.Where(e => !e.DontFilter).Where(e =>
                                      encounterIds.Any(i => i == e.ID)).ToList());
    // Scripts is replaced with a new list, not edited in place.
    Scripts = Scripts.Where(e => e.DontFilter || !encounterIds.Any(i => i == e.ID)).ToList();
  }

  /// <summary>
  /// Moves the script with this ID from the fresh pool to the used pool; an unknown ID does
  /// nothing.
  /// </summary>
  public void MarkScriptUsed(string id) {
    var used = getScript(id);
    if (used != null) {
      UsedScripts.Add(used);
      Scripts.Remove(used);
    }
  }

  /// <summary>
  /// First objective entry with a matching Id, or null.
  /// </summary>
  public MissionEncounter.Objective GetObjective(string id) {
    return Objectives.FirstOrDefault(o => o.Id == id);
  }

  /// <summary>
  /// Precedence: Tutorial and OutOfFuel missions get a random script of their type, missions with
  /// an objective get that objective's encounter, and all others go through the prioritized search,
  /// which uses up the script it picks.
  /// </summary>
  public MissionEncounter.Script GetScript(Mission mission, Zone zone) {
    if(mission.MissionType == MissionType.Tutorial || mission.MissionType == MissionType.OutOfFuel)
      return GetFixedScript(mission);
    
    if (mission.Objective != null) {
      return GetObjectiveScript(mission.Objective);
    }
    return GetMissionScript(mission, zone);
  }
  
  /// <summary>
  /// Same precedence as the zone overload, but the last step looks up an exact ID and leaves the
  /// script in whichever pool it is in.
  /// </summary>
  public MissionEncounter.Script GetScript(Mission mission, string id) {
    if(mission.MissionType == MissionType.Tutorial|| mission.MissionType == MissionType.OutOfFuel)
      return GetFixedScript(mission);
    if (mission.Objective != null)
      return GetObjectiveScript(mission.Objective);
    
    return getScript(id);
  }

  /// <summary>
  /// Searches the fresh pool, then the used pool; null if neither holds the ID.
  /// </summary>
  MissionEncounter.Script getScript(string id) {
    var chosen = Scripts.FirstOrDefault(s => s.ID == id);
    if(chosen == null)
      chosen = UsedScripts.FirstOrDefault(s => s.ID == id);
    return chosen;
  }

  MissionEncounter.Script GetObjectiveScript(Objective obj) {
    return GetObjective(obj.ID).Encounter;
  }

  /// <summary>
  /// Prefers unused scripts of the mission's type and falls back to used ones. The pick is not
  /// moved, so fixed scripts can repeat.
  /// </summary>
  MissionEncounter.Script GetFixedScript(Mission mission) {
    var scripts = Scripts.Where(s => s.Type == mission.MissionType);
    if(scripts.Count() == 0)
      scripts = UsedScripts.Where(s => s.Type == mission.MissionType);
    return Utils.GetRandom(scripts);
  }
  
  /// <summary>
  /// A fresh pick is moved to UsedScripts. With no fresh match, the used pool is searched with the
  /// same tiers. If both fail, a script matching only the mission type is taken from Scripts, then
  /// UsedScripts; these emergency picks are not moved.
  /// </summary>
  MissionEncounter.Script GetMissionScript(Mission mission, Zone zone) {
    var chosen = getScriptSelection(mission, zone, Scripts);
    if (chosen != null && !string.IsNullOrEmpty(chosen.ID)) {
      UsedScripts.Add(chosen);
      Scripts.Remove(chosen);
    } else {
      chosen = getScriptSelection(mission, zone, UsedScripts);
    }

    if (chosen == null) {
      chosen = getEmergencyScript(mission, Scripts);
    }
    if (chosen == null) {
      chosen = getEmergencyScript(mission, UsedScripts);
    }
    return chosen;
  }
  
  /// <summary>
  /// Logs a warning only when the mission has a facility, then ignores faction and facility and
  /// matches on type alone.
  /// </summary>
  MissionEncounter.Script getEmergencyScript(Mission mission, IEnumerable<MissionEncounter.Script> scriptOptions) {
    if (mission.Facility != null)
      Debug.LogWarningFormat(
          "can't find encounter for type {0} faction {1} facility {2}", mission.MissionType, mission.Faction,
          mission.Facility.FacilityType);
    return Utils.GetRandom(scriptOptions.Where(s => s.Type == mission.MissionType));
  }

  /// <summary>
  /// Tries narrower filters first and moves to the next tier only when the current one is empty.
  /// Unlocked zones, or no zone: facility+faction+type, then generic facility with that faction,
  /// then that faction at any facility, then factionless generic. Locked zones (UnlockLevel 0 or
  /// less) only ever take factionless scripts: exact facility, then generic, then any. Example: a
  /// Pirates mission at facility X in an unlocked zone with only a generic-facility Pirates script
  /// matches at tier two. mission.Facility is read for each candidate, so it must be set when the
  /// pool is non-empty.
  /// </summary>
  MissionEncounter.Script getScriptSelection(Mission mission, Zone zone, IEnumerable<MissionEncounter.Script> scriptOptions) {
    IEnumerable<MissionEncounter.Script> prioritized = null;
    if (zone == null || zone.UnlockLevel > 0) {
      prioritized = scriptOptions.Where(s =>
        s.Facility == mission.Facility.FacilityType && s.Faction == mission.Faction && s.Type == mission.MissionType);
      if (prioritized.Count() == 0) {
        prioritized = scriptOptions.Where(s =>
          s.Facility == FacilityAsset.Type.None && s.Faction == mission.Faction && s.Type == mission.MissionType);
      } if (prioritized.Count() == 0) {
        prioritized = scriptOptions.Where(s =>
          s.Faction == mission.Faction && s.Type == mission.MissionType);
      } if (prioritized.Count() == 0) {
        prioritized = scriptOptions.Where(s =>
          s.Facility == FacilityAsset.Type.None && s.Type == mission.MissionType && s.Faction == Character.Faction.None);
      }
    } else {
      prioritized = scriptOptions.Where(s =>
        s.Facility == mission.Facility.FacilityType && s.Faction == Character.Faction.None && s.Type == mission.MissionType);
      if (prioritized.Count() == 0) {
        prioritized = scriptOptions.Where(s =>
          s.Facility == FacilityAsset.Type.None && s.Faction == Character.Faction.None &&
          s.Type == mission.MissionType);
      }
      if (prioritized.Count() == 0) {
        prioritized = scriptOptions.Where(s =>
          s.Faction == Character.Faction.None && s.Type == mission.MissionType);
      }
    }

    // prioritized is a deferred query, run again by each Count() and by GetRandom. It can still be
    // empty after every tier.
    return Utils.GetRandom(prioritized);
  }
}
