/*
 * Handles one encounter during a mission: it decides which script to show, records the option the
 * player picks and rolls that option's outcome. One shared AllEncounters catalogue is built on
 * first access to encounters, or up front by Load. Reset drops it, so the next access rebuilds it
 * and applies the save filter again. CurrentScript is fetched from the catalogue on first read
 * using Mission and Zone, so those must be set first; the New overloads do this. ChooseOption must
 * run before FinalScriptOutcome, which works out the outcome once and caches it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using I2.Loc;
using UnityEngine;
using YamlDotNet.Serialization;
using Debug = UnityEngine.Debug;

public class MissionEncounter : IDisplay {
  static AllEncounters _encounters;
  public static void Load() {
    // Reading the property and discarding the value builds the catalogue now instead of on first
    // use.
    _ = encounters;
  }

  public static void Reset() {
    // The next read of encounters builds a new catalogue; references already taken to the old one
    // keep it.
    _encounters = null;
  }

  public static AllEncounters encounters {
    get {
      if (_encounters == null) {
        _encounters = new AllEncounters();
      }

      return _encounters;
    }
  }

  public Mission Mission;

  Zone _zone;

  public Zone Zone {
    // Until a zone is assigned, this follows GameState.CurrentZone each time it is read.
    get { return _zone == null ? GameState.CurrentZone : _zone; }
    set { _zone = value; }
  }

  List<Character> _team;

  public List<Character> Team {
    // Until a team is assigned, this follows GameState.Team, so the null check in
    // FinalScriptOutcome sees null only when GameState.Team is null.
    get { return _team == null ? GameState.Team : _team; }
    set { _team = value; }
  }

  Scenario scenario;

  private Script _currentScript;

  public Script CurrentScript {
    get {
      if (_currentScript == null) {
        // For an ordinary mission the first read also moves the chosen script into the used pool;
        // later reads return the cached script. Assigning a script, as New(id, mission) does,
        // skips this.
        _currentScript = encounters.GetScript(Mission, Zone);
      }

      return _currentScript;
    }
    set { _currentScript = value; }
  }
  
  /// <summary>
  /// Deserialization target; any of the three arrays can be null when the resource lacks that
  /// section.
  /// </summary>
  public class EncounterScripts {
    public Script[] Scripts { get; set; }
    public Template[] Templates { get; set; }
    public ObjectiveTemplate[] Objectives { get; set; }

  }

  public class Script {
    string _id;
    public string ID {
      get {
        // With no explicit ID, one is made from GetHashCode and cached on first read, so later
        // field changes do not alter it.
        if (string.IsNullOrEmpty(_id)) {
          _id = GetHashCode().ToString();
        }
        return _id;
      }
      set { _id = value; }
    }

    /// <summary>
    /// Folds the body characters (h*31+c, starting at 17; "ab" gives 17*31+97 = 624, then 624*31+98
    /// = 19442) with type, faction and facility. Overflow wraps in the default unchecked context.
    /// Title and options are left out, so scripts alike in these four fields get the same generated
    /// ID.
    /// </summary>
    public override int GetHashCode() {
      return ((((Body != null ? Body.Aggregate(17, (h, c) => h * 31 + c) : 0) * 397) ^ (int) Type) * 397 ^
              (int) Faction) * 397 ^ (int) Facility;
    }

    /// <summary>
    /// These scripts survive FilterEncounters and are picked through GetFixedScript.
    /// </summary>
    public bool DontFilter { get { return Type == MissionType.Tutorial || Type == MissionType.OutOfFuel;} }
    public MissionType Type { get; set; }
    public Character.Faction Faction { get; set; }
    public FacilityAsset.Type Facility { get; set; }
    public string Title { get; set; }
    public string Subtitle { get; set; }
    public string Body { get; set; }
    public ScriptOption[] Options { get; set; }
    public ScriptAfter After { get; set; }

  }

  public class Template {
    public MissionType Type { get; set; }
    public Character.Faction Faction { get; set; }
    public FacilityAsset.Type Facility { get; set; }
    public string Title { get; set; }
    public string Subtitle { get; set; }
    public TemplateBody[] Bodies { get; set; }
    public ScriptOption[] Options { get; set; }
  }

  public class Objective {
    public string Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string Short { get; set; }
    public string Success { get; set; }
    public string Failed { get; set; }
    public Script Encounter { get; set; }
  }
  
  public class ObjectiveTemplate {
    public string Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string Short { get; set; }
    public string Success { get; set; }
    public string Failed { get; set; }
    public Template Encounter { get; set; }
  }
  
  public class TemplateBody {
    /// <summary>
    /// Recomputed on every read from the body text alone: "ab" gives "19442", an empty body "17"
    /// and a null body "0".
    /// </summary>
    public string ID { get { return GetHashCode().ToString(); } }
    public override int GetHashCode() {
      return Body == null ? 0 : Body.Aggregate(17, (h, c) => h * 31 + c);
    }

    public string Title { get; set; }
    public string Subtitle { get; set; }
    public string Body { get; set; }
    public ScriptAfter After { get; set; }
  }

  public enum Alert {
    Low,
    High,
  }

  public enum Outcome {
    None,
    FindItem,
    FindItemIntel,
    FindMerchant,
    FindMerchantHostage,
    Hostage,
    HostageIntel,
    DistressSignal,
    DistressSignalTrap,
    ComputerHack,
    ComputerPowerUp,
    ReactorShutDown,
    ReactorEnable,
    ReactorGeo,
    ReactorFail,
    Bomb,
    BombRaider,
    BombDispose,
    ShipToShip,
    Eliminate,
    Boss,
    AndroidUnlock,
    Trap,
    FindIntel,
    FindQuestItem,
    FindSub,
    PositiveFuel,
    NegativeFuel,
    PositiveCredits,
    NegativeCredits,
    PositiveItem,
    PositiveRecruit,
    ShowMerchant,
    PositiveHealth,
    NegativeHealth,
    ShowOutOfFuel,
  }

  public enum Reward {
    Low,
    Medium,
    High,
  }

  public class ScriptAfter {
    public string Text { get; set; }
    public Outcome Outcome { get; set; }
    public Reward Reward { get; set; }
  }
  
  public class ScriptOption {
    /// <summary>
    /// A fresh random 32-hex-digit GUID per instance unless deserialization sets it, so option IDs
    /// from one loaded catalogue do not match another's.
    /// </summary>
    public String ID;
    bool? locked;
    public ScriptOption() {
      ID = Guid.NewGuid().ToString("N");
    }
    public string Text { get; set; }
    public Character.ClassType Class { get; set; }
    public ScriptOutcome[] Outcomes { get; set; }

    /// <summary>
    /// The YAML key "type" fills Category.
    /// </summary>
    [YamlMember(typeof(OptionCategory), Alias = "type")]
    public OptionCategory Category { get; set; }
    public enum OptionCategory {
      None,
      Leave,
      Quiet,
      Loud,
      Explore,
      Merchant,
      Attack,
      Repair,
      Search,
      Hostage,
      Subs,
      Facility,
      RiskDamage,
      RiskDetection,
      Engineer,
      Bomb,
      Enable,
      Disable,
      Rob,
      JobCredits,
      JobEquipment,
      Destroy,
      Sneak,
      Scout,
      Help,
      Distract,
      Hack,
      Negotiate,
    }

    public bool Locked {
      // Locked when the option needs a class and nobody in GameState.Team has it. It uses the
      // global team, not this encounter's Team.
      get { return Class != Character.ClassType.None && GameState.Team.All(c => c.Class != Class); }
    }
  }

  public class ScriptOutcome {
    public string Text { get; set; }
    public Character.ClassType Class { get; set; }

    public Outcome Outcome { get; set; }
    public Alert Alert { get; set; }
    public Character.Faction Faction { get; set; }
    public Reward Reward { get; set; }
    public int Chance { get; set; }
    public ScriptAfter After { get; set; }
  }

  ScriptOption chosenOption {
    // Searched again on each read; null before ChooseOption or when the ID is not among the
    // current script's options.
    get { return CurrentScript.Options.FirstOrDefault(o => o.ID == chosenId); }
  }

  public void ChooseOption(string chosenId) {
    this.chosenId = chosenId;
    // The event carries the option and its position in Options (-1 when no option matched).
    if(Mission != null)
      GameEvents.Events.instance.Raise(new GameEvents.ChooseEncounterOptionEvent(){Option = chosenOption, MissionType = Mission.MissionType, OptionIndex = Array.IndexOf(CurrentScript.Options, chosenOption)});
  }

  string chosenId;

  ScriptOutcome _outcome;

  /// <summary>
  /// A lone outcome is returned without filtering. Otherwise outcomes are kept only if: they need
  /// no class or someone on Team has it; their faction is None, Pirates or numerically at most the
  /// mission's difficulty level; and the balancing and game-state checks allow them (high alert,
  /// trap, negative credits below 30 credits, healing at full sub health). Zero survivors give a
  /// fixed fallback outcome, and one survivor is taken as is. After from the script is written onto
  /// the chosen outcome object itself, which is shared with the catalogue.
  /// </summary>
  public ScriptOutcome FinalScriptOutcome {
    get {
      if (_outcome == null && chosenOption != null) {
        // Copying into a list lets filtering leave the option's array alone; the elements are
        // still the same objects.
        var options = new List<ScriptOutcome>(chosenOption.Outcomes);
        Debug.LogFormat("available outcomes {0}", options.Count());
        if (options.Count() == 1) {
          _outcome = options.First();
          if (_outcome.After == null && CurrentScript.After != null)
            _outcome.After = CurrentScript.After;
          return _outcome;
        }

        if (Team != null) {
          options = options
            .Where(o =>
                   o.Class == Character.ClassType.None || Team.Where(c => c.Class != Character.ClassType.None)
                                                               .Any(c => c.Class == o.Class)).ToList();
        }

        options = options
          .Where(ou => ou.Faction == Character.Faction.None || (Mission != null && (int) ou.Faction <= (int) Mission.DifficultyLevel) || ou.Faction == Character.Faction.Pirates)
          .ToList();

        if(!Balancing.OutcomesIncludeHigh)
          options = options.Where(o => o.Alert != Alert.High).ToList();
        if(!Balancing.OutcomesIncludeTrap)
          options = options.Where(o => o.Outcome != Outcome.Trap).ToList();
        if(GameState.instance != null && GameState.instance.Credits < 30)
          options = options.Where(o => o.Outcome != Outcome.NegativeCredits).ToList();
        if(GameState.CurrentObjective != null && GameState.CurrentObjective.Inventory.Sub != null && GameState.CurrentObjective.Inventory.Sub.Health ==  GameState.CurrentObjective.Inventory.Sub.HealthMax)
          options = options.Where(o => o.Outcome != Outcome.PositiveHealth).ToList();

        if (options.Count() == 0) {
          _outcome = new ScriptOutcome() {Text = "You ride off into the sunset"};
        } else if(options.Count() == 1) {
          _outcome = options.First();
        } else {
          // Weighted roll from 1 to 100, with bands counted down from 100. Outcomes with no chance
          // split what is left equally using integer division, and the first of them also gets the
          // remainder. Example: chances 1, 0, 0 give set 1 and default 49, missing 1. That makes
          // bands 100, 50-99 and 1-49.
          if (options.Any(o => o.Chance > 0)) {
            var chance = UnityEngine.Random.Range(1, 101);
            var low = 100;
            var set = options.Sum(o => o.Chance);
            var unset = options.Count(o => o.Chance == 0);
            var defaultChance = unset > 0 ? Mathf.RoundToInt((100 - set) / unset) : 0;
            var missing = low - set - (unset * defaultChance);
            var fixMissing = false;
            foreach (var outcome in options) {
              var oc = outcome.Chance > 0 ? outcome.Chance : defaultChance;
              if (outcome.Chance == 0 && !fixMissing) {
                oc += missing;
                fixMissing = true;
              }
              var high = low - oc;
              if (chance > high && chance <= low) {
                _outcome = outcome;
                break;
              } else {
                low -= oc;
              }
            }

            // A roll that falls in no band, possible when the chances do not add up to 100, is
            // logged and then falls back to a uniform random pick.
            if (_outcome == null) {
              Debug.LogErrorFormat("ERROR getting an outcome from {1} outcomes for option '{2}' and body '{0}'", CurrentScript.Body, options.Count(), chosenOption.Text);
            }
          }

          if (_outcome == null)
            _outcome = Utils.GetRandom(options);
        }

        if (_outcome.After == null && CurrentScript.After != null)
          _outcome.After = CurrentScript.After;
      }
      return _outcome;
    }
    set { _outcome = value; }
  }

  IEnumerable<Script> _scriptOptions;
  IEnumerable<Script> scriptOptions {
    get {
      if (_scriptOptions == null) {
        _scriptOptions = encounters.Scripts;
      }

      return _scriptOptions;
    }
  }

  /// <summary>
  /// Pins a team; the overload without one leaves Team following GameState.Team.
  /// </summary>
  public static MissionEncounter New(Mission mission, Zone zone, List<Character> team) {
    return new MissionEncounter { Mission = mission, Zone = zone, Team = team };
  }

  public static MissionEncounter New(Mission mission, Zone zone) {
    return new MissionEncounter { Mission = mission, Zone = zone };
  }

  /// <summary>
  /// Fetches the script by ID right away. For ordinary missions this does not move it into the used
  /// pool.
  /// </summary>
  public static MissionEncounter New(string id, Mission mission) {
    return new MissionEncounter { Mission = mission, CurrentScript = encounters.GetScript(mission, id) };
  }

  public string NameDisplay {
    get {
      // Title and Subtitle are treated as localization terms and translated on each read.
      return LocalizationManager.GetTermTranslation(CurrentScript.Title);
    }
  }

  public string DescriptionDisplay {
    get {
      return LocalizationManager.GetTermTranslation(CurrentScript.Subtitle);
    }
  }

  public string HelpDisplay {
    get {
      return "";
    }
  }

  public Sprite IconDisplay {
    get {
      // A null Mission gives a null icon.
      return Mission?.IconDisplay;
    }
  }

  public Sprite IconLargeDisplay {
    get {
      return Mission?.IconLargeDisplay;
    }
  }

  public Color ColorDisplay {
    get { return Color.white; }
  }
}
