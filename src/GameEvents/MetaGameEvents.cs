/*
 * Declares payload classes for the meta-game layer: convention missions and the scoreboard,
 * database screens, tooltips and help, the map and its nodes, encounters, fuel, and character
 * equipment. Most classes are bare public fields that a sender fills and a receiver reads, and no
 * class has logic outside its properties. Several properties resolve their value from fallbacks,
 * so what a reader gets depends on which fields the sender set: an explicit value wins, then a
 * derived one, then a default. Some getters query shared state such as AssetFinder or GameState
 * when they are read, so the result reflects that state at read time rather than when the event
 * was built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;

namespace GameEvents {

    /// <summary>
    /// Builds a convention mission the first time Mission is read and caches it in _mission. Later
    /// reads return the same object, so the random arena choice below happens at most once per
    /// event.
    /// </summary>
    public class StartConventionMissionEvent : StartBalanceMissionEvent {
        private Mission _mission;
        public List<Character> Team;
        public override Mission Mission {
            get {
                if (_mission == null) {
                    // For Medium or Hard, MissionAsset is replaced by a random mission whose scene
                    // is named Arena_Floating, before base.Mission is read. Any other difficulty
                    // keeps whatever MissionAsset already holds.
                    if (Difficulty == global::Mission.Difficulty.Medium || Difficulty == global::Mission.Difficulty.Hard) {
                        MissionAsset = (AssetFinder.AllMissions.Where(m => m.Scene.Name == "Arena_Floating")).GetRandom();
                    }
                    // The base result is then relabelled on every first build, whatever the
                    // difficulty: the balance flag is cleared, and the convention and turret flags
                    // are set.
                    _mission = base.Mission;
                    _mission.IsBalanceMission = false;
                    _mission.IsConventionMission = true;
                    _mission.HasTurrets = true;
                }
                return _mission;
            }
        }
    }

    public class ResetConventionGameEvent : GameEvent {
    }
    public class AddConventionScoreEvent : GameEvent {
        public int Score;
        public string Name;
        public string Email;
    }
    public class RefreshScoreboardEvent : GameEvent {
    }

    public class ConventionVideoEvent : GameEvent {
        public bool Show;
    }

    public class ShowDatabaseTierEvent : GameEvent {
        public int Tier;
    }
    public class ShowDatabaseEquipmentEvent : GameEvent {
        public EquipmentAsset Asset;
    }

    public class ButtonStateChangedEvent : GameEvent {
        public GameObject GameObject;
        public MonoBehaviour Caller;
    }

    public class StartUpComputerEvent : GameEvent {
    }
    /// <summary>
    /// Generic over the screen type. The context fields alongside Screen are all optional public
    /// fields with no defaults.
    /// </summary>
    public class ShowScreenEvent<T> : GameEvent {
        public T Screen;
        public Character Character;
        public MapArea MapArea;
        public Zone Zone;
        public List<Objective> Objectives;
        public Objective Objective;
        public Mission Mission;
    }
    public class ScreenStartEvent : GameEvent {
    }


    /// <summary>
    /// Lets a sender pass one item either through DisplayItem or through a typed property, and lets
    /// a receiver read it back either way.
    /// </summary>
    public class ShowDisplayItemEvent : GameEvent {
        IDisplay displayItem;
        /// <summary>
        /// Resolves in a fixed order: Class, Equipment, Skill, Stat, then the stored item. Each
        /// typed getter also falls back to the stored item when it has the matching type. For
        /// example, setting DisplayItem to a Skill makes Class and Equipment return null and Skill
        /// return that object, which DisplayItem then returns. A typed value that was set
        /// explicitly outranks a stored item of another type.
        /// </summary>
        public IDisplay DisplayItem {
            get {
                if (Class != null && Class is IDisplay) {
                    return Class;
                } else if (Equipment != null && Equipment is IDisplay) {
                    return Equipment;
                } else if (Skill != null && Skill is IDisplay) {
                    return Skill;
                } else if (Stat != null && Stat is IDisplay) {
                    return Stat;
                }
                return displayItem;
            }
            set {
                displayItem = value;
            }
        }

        CharacterClass characterClass;
        /// <summary>
        /// Returns the explicitly set class first, then the stored display item if it is a
        /// CharacterClass, otherwise null. Equipment and Skill follow the same pattern.
        /// </summary>
        public CharacterClass Class {
            get {
                if (characterClass != null) {
                    return characterClass;
                } else if (displayItem != null && displayItem is CharacterClass) {
                    return (CharacterClass)displayItem;
                }
                return null;
            }
            set {
                characterClass = value;
            }
        }

        Equipment equipment;
        public Equipment Equipment {
            get {
                if (equipment != null) {
                    return equipment;
                } else if (displayItem != null && displayItem is Equipment) {
                    return (Equipment)displayItem;
                }
                return null;
            }
            set {
                equipment = value;
            }
        }

        Skill skill;
        public Skill Skill {
            get {
                if (skill != null) {
                    return skill;
                } else if (displayItem != null && displayItem is Skill) {
                    return (Skill)displayItem;
                }
                return null;
            }
            set {
                skill = value;
            }
        }

        PlayerStat stat;
        public PlayerStat.Type StatType;
        /// <summary>
        /// When no stat was set and StatType is not None, looks up the first stat asset with that
        /// type on every read, giving null if none matches. With StatType at None, it falls back to
        /// the set stat and then to a stored PlayerStat.
        /// </summary>
        public PlayerStat Stat {
            get {
                if (stat == null && StatType != PlayerStat.Type.None) {
                    return AssetFinder.AllStats.Where(s => s.StatType == StatType).FirstOrDefault();
                } else if (stat != null) {
                    return stat;
                } else if (displayItem != null && displayItem is PlayerStat) {
                    return (PlayerStat)displayItem;
                }
                return null;
            }
            // Also copies the stat's type into StatType, so the assigned value must not be null.
            // With both fields set, the getter's second branch returns the stored stat.
            set {
                stat = value;
                StatType = value.StatType;
            }
        }
    }

    public class ShowLevelUpEvent : GameEvent {
        public Character Character;
    }

    [Obsolete("Use ShowDisplayItem event instead")]
    public class ShowClassEvent : GameEvent {
        public CharacterClass Class;
    }
    public class OpenClassModalEvent : GameEvent {
    }
    public class PreviewClassEvent : GameEvent {
        public CharacterClass Class;
    }
    public class AddClassEvent : GameEvent {
        public CharacterClass Class;
    }

    [Obsolete("Use ShowDisplayItem event instead")]
    public class SelectItemEvent : GameEvent {
        IItem item;
        public IItem Item {
            get {
                return item;
            }
            set {
                item = value;
            }
        }

        EquipmentType type;
        /// <summary>
        /// An item that implements IEquipment supplies its own Type and overrides any type set
        /// directly. Otherwise the stored type is returned.
        /// </summary>
        public EquipmentType Type {
            get {
                if (item != null && item is IEquipment) {
                    return ((IEquipment)item).Type;
                } else {
                    return type;
                }
            }
            set {
                type = value;
            }
        }
    }

    public class ClickStatPointEvent : GameEvent {
        public PlayerStat.Type Type;
        public Character.ClassType Class;
        public int Value;
    }
    public class ChangeStatPointEvent : GameEvent {
        public PlayerStat.Type Type;
        public Character.ClassType Class;
        public int NewValue;
        public int PointsLeft;
    }

    public class TriggerHelpEvent : GameEvent {
        public GameObject HoverObject;
    }
    /// <summary>
    /// Base for tooltip-style events anchored to a UI object. Callers may set GO, RT or both.
    /// </summary>
    public abstract class ShowToolTipEvent : GameEvent {
        RectTransform rt;
        public RectTransform RT {
            get {
                // RT is fetched from GO's RectTransform component on first read and then cached,
                // so changing GO afterwards leaves RT unchanged. While GO is null, RT stays null
                // unless it is set directly.
                if (rt == null && GO != null) {
                    rt = GO.GetComponent<RectTransform>();
                }
                return rt;
            }
            set {
                rt = value;
            }
        }
        GameObject go;
        public GameObject GO {
            get {
                return go;
            }
            set {
                go = value;
            }
        }
    }
    /// <summary>
    /// The explicit icon, colour, title and text are used only while DisplayItem is null. A set
    /// DisplayItem supplies all four from its display members.
    /// </summary>
    public class ShowHelpEvent : ShowToolTipEvent {
        Sprite icon;
        public Sprite Icon {
            get {
                if (DisplayItem != null) {
                    return DisplayItem.IconDisplay;
                }
                return icon;
            }
            set {
                icon = value;
            }
        }

        /// <summary>
        /// Nullable so that an unset colour can be told apart from any real colour. When it is
        /// unset and there is no DisplayItem, the getter falls back to GameColors.DefaultColor.
        /// </summary>
        Color? iconColor;
        public Color IconColor {
            get {
                if (DisplayItem != null) {
                    return DisplayItem.ColorDisplay;
                } else if (iconColor != null) {
                    return (Color)iconColor;
                } else {
                    return GameColors.DefaultColor;
                }

            }
            set {
                iconColor = value;
            }
        }

        string title;
        public string Title {
            get {
                if (DisplayItem != null) {
                    return DisplayItem.NameDisplay;
                }
                return title;
            }
            set {
                title = value;
            }
        }

        string text;
        public string Text {
            get {
                if (DisplayItem != null) {
                    return DisplayItem.DescriptionDisplay;
                }
                return text;
            }
            set {
                text = value;
            }
        }

        public string Value;
        public IDisplay DisplayItem;
        public Character Character;
        public CharacterClass Class;
        public IEquipment Equipment;
        public IStats Stats;
    }
    public class ShowStackTraceEvent : ShowToolTipEvent {
        public string StackTrace;
    }
    public class HideHelpEvent : GameEvent {
    }

    public class HoverMapNodeEvent : ShowToolTipEvent {
        public IScreenNode Node;
        public Objective Objective;
    }

    public class ShowMapNodeEvent : ShowToolTipEvent {
        public IScreenNode Node;
        public Objective Objective;
    }
    public class SelectMapNodeEvent : GameEvent {
        public IScreenNode Node;
    }
    public class PlayerNodeMoveEvent : GameEvent {
        public IScreenNode Node;

        /// <summary>
        /// Nullable so that an explicit position, even Vector3.zero, overrides the node. Without
        /// one, the node's Position is used, and with neither the result is Vector3.zero.
        /// </summary>
        Vector3? location;
        public Vector3 Location {
            get {
                if (location != null) {
                    return (Vector3)location;
                } else if (Node != null) {
                    return Node.Position;
                }
                return Vector3.zero;
            }
            set {
                location = value;
            }
        }
    }

    public class ResourceChangedEvent : GameEvent {
        public Objective.Resource Resource;
        public int Value;
        /// <summary>
        /// Defaults to true unless the sender sets it otherwise.
        /// </summary>
        public bool ShowNotification = true;
    }

    public class ClearMapEvent : GameEvent {
        public IScreenMap Map;
    }
    public class AdvanceToMapAreaEvent : GameEvent {
        public MapArea MapArea;
    }

    public class UpdateMapEvent : GameEvent {
        public IScreenMap Map;
    }
    public class TransitionMapEvent : GameEvent {
        public Zone Zone;
        public MapArea MapArea;
        /// <summary>
        /// Typed as DOTween's TweenCallback, a parameterless delegate.
        /// </summary>
        public TweenCallback OnComplete;
    }
    public class PlayerNodeMoveCompleteEvent : GameEvent {
        public IScreenNode Node;
    }

    public class SetCurrentMissionNodeEvent : GameEvent {
        public Mission Mission;
    }

    public class StartEncounterEvent : GameEvent {
        public Mission Mission;
    }

    public class ShowEncounterEvent : GameEvent {
        public Mission Mission;

        /// <summary>
        /// Falls back to GameState.Team whenever no team was set. The fallback is read each time
        /// and never stored.
        /// </summary>
        List<Character> team;
        public List<Character> Team {
            get {
                if (team == null) {
                    return GameState.Team;
                }
                return team;
            }
            set {
                team = value;
            }
        }

        MissionEncounter encounter;
        /// <summary>
        /// Resolved once and cached: first the mission's own encounter, and only if that is null, a
        /// new one built from the mission, GameState.CurrentZone and Team. Mission must be set
        /// before this is read.
        /// </summary>
        public MissionEncounter Encounter {
            get {
                if (encounter == null) {
                    encounter = Mission.Encounter;
                }
                if (encounter == null) {
                    encounter = MissionEncounter.New(Mission, GameState.CurrentZone, Team);
                }
                return encounter;
            }
            set {
                encounter = value;
            }
        }

        /// <summary>
        /// True when the mission has no encounter outcome yet. Final missions and merchants pass
        /// even after an outcome exists. For example, a regular mission with a recorded outcome
        /// gives false, while a merchant with one gives true.
        /// </summary>
        public bool CanShow {
            get {
                return Mission.EncounterOutcome == null || (Mission.MissionType == MissionType.Final || Mission.IsMerchant);
            }
        }
    }
    public class ResetEncountersEvent : GameEvent {
    }
    public class HideEncounterEvent : GameEvent {
    }
    public class ShowEncounterOutcomeEvent : GameEvent {
        public Mission Mission;
        public MissionEncounter Encounter;
    }
    public class ExecuteEncounterOutcomeEvent : GameEvent {
        public Mission Mission;
        public MissionEncounter Encounter;
    }
    public class ExecuteAfterMissionEvent : GameEvent {
        public Mission Mission;
    }
    public class AfterMissionCompletedEvent : GameEvent {
        public Mission Mission;
    }

    public class CompleteNodeEvent : GameEvent {
        public IScreenNode Node;
    }
    public class UpdateNodeStateEvent : GameEvent {
        public IScreenNode Node;
    }
    public class ExitMapAreaEvent : GameEvent {
        public MapArea MapArea;
    }

    public class ShowOutOfFuelEvent : GameEvent {
        public MissionEncounter.Outcome Outcome;
    }
    public class ShowOutOfFuelEncounterEvent : GameEvent {
    }
    public class BuyFuelEvent : GameEvent {
        public int Credits;
        public int Fuel;
    }

    public class ShowCharacterLoadoutEvent : GameEvent {
        public Character Character;
    }

    public class ShowCharacterEvent : GameEvent {
        public Character Character;
    }
    public class ShowEquipmentChooserEvent : GameEvent {
        public Character Character;
        public EquipmentType Type;
        public IEquipment Equipment;
    }
    public class PreviewEquipmentChooserEvent : GameEvent {
        public Character Character;
        public IEquipment Equipment;
        public EquipmentType Type;
    }
    public class SelectEquipmentEvent : GameEvent {
        public IEquipment Equipment;
    }
    public class ChooseEquipmentEvent : GameEvent {
        public IEquipment Equipment;
    }
    public class ReplaceEquipmentEvent : GameEvent {
        public Character Character;
        public IEquipment ToAdd;
        public IEquipment ToRemove;
        /// <summary>
        /// Defaults to true; a sender must clear it explicitly.
        /// </summary>
        public bool SaveAfter = true;
    }
    public class RemoveEquipmentEvent : GameEvent {
        public Character Character;
        public IEquipment ToRemove;
    }

    public class AddNewRewardEvent : GameEvent {
        public MissionReward Reward;
    }
}
