/*
 * Payload classes for game events, mostly plain public fields that the raiser fills and handlers
 * read. A few derive data on read: the interaction asset is looked up by type, and the Rewired
 * input action and tutorial box are resolved lazily from a name or key and cached. Loot names are
 * projected from the reward list. The tutorial event copies its display settings into the box the
 * first time the box is fetched, so those fields must be set before Tutorial or Show is first
 * read.
 */
namespace GameEvents {
    using System.Collections.Generic;
    using System.Linq;
    using Pathfinding;
    using UnityEngine;
    using Rewired;

    public class ShowInteractionEvent : GameEvent
    {
        public Interaction Interaction;
        public IUsable Item;
        public IEntity Selected;

        /// <summary>
        /// Searches AssetFinder.AllInteractions on every read and yields null when no asset has
        /// this type.
        /// </summary>
        public InteractionAsset Asset
        {
            get
            {
                return AssetFinder.AllInteractions.Where(i => i.Type == Interaction).FirstOrDefault();
            }
        }
    }

    public class ClearInteractionEvent : GameEvent { }

    public class ToggleWeaponEvent : GameEvent { }

    public class ToggleAreaAttackEvent : GameEvent
    {
        public Character Character;
        public IEquipment Equipment;
        public bool SelectArea;
    }


    public class AreaAttackDisplayEvent : GameEvent
    {
        public Character Character;
        public Vector3 Location;
        public GraphNode Node;
    }


    public class AreaAttackSelectedEvent : GameEvent
    {
        public Bounds AreaAttackBounds;
        public bool IsSelected;
    }

    public class HideHUDEvent : GameEvent
    {
        public bool Visible;
    }

    public class UnlockNewItemEvent : GameEvent
    {
        public IDisplay Item;
    }

    public class EarnExperienceEvent : GameEvent
    {
        public Character Character;
        public int Experience;
    }

    public class ShowMerchantEvent : GameEvent
    {
        public Mission Mission;
    }

    public class HideMerchantEvent : GameEvent
    {
        public Mission Mission;
    }

    public class RegisterMappableActionEvent : GameEvent
    {
        public GameAction Action;
    }

    public class ChooseNewActionEvent : GameEvent
    {
        public GameAction Action;
        /// <summary>
        /// Defaults to the positive half of the axis unless the raiser sets another range.
        /// </summary>
        public AxisRange AxisRange = AxisRange.Positive;
        private InputAction _action;
        /// <summary>
        /// Resolved from Action.Name through Rewired on first read and cached; a null result is
        /// retried on the next read, and the setter overrides the lookup.
        /// </summary>
        public InputAction InputAction
        {
            get
            {
                if (_action == null && Action.HasValue)
                {
                    _action = ReInput.mapping.GetAction(Action.Name);
                }
                return _action;
            }
            set
            {
                _action = value;
            }
        }

    }
    public class ActionsUpdatedEvent : GameEvent { }

    public class ResetAllActionsEvent : GameEvent { }

    public class ShowTutorialBoxEvent : GameEvent
    {
        public string Key;
        public float Delay = 0.5f;
        /// <summary>
        /// Reading Show fetches the box; false when no box exists for Key or it has been cleared.
        /// </summary>
        public bool Show { get { return Tutorial != null && !Tutorial.HasBeenCleared; } }
        private TutorialBox tutorial;
        /// <summary>
        /// On the first successful fetch, RelativeTo, Settings, Delay and ShowModal are copied into
        /// the box; later changes to these fields do not reach it.
        /// </summary>
        public TutorialBox Tutorial
        {
            get
            {
                if (tutorial == null)
                {
                    tutorial = TutorialBox.GetBox(Key);
                    if (tutorial != null)
                    {
                        tutorial.RelativeTo = RelativeTo;
                        tutorial.Settings = Settings;
                        tutorial.Delay = Delay;
                        tutorial.ShowModal = ShowModal;
                    }
                }
                return tutorial;
            }
        }
        private RectTransform relativeTo;
        public GameObject RelativeToGO;
        /// <summary>
        /// Falls back to RelativeToGO's RectTransform when none was set, caching it; an explicit
        /// value takes precedence.
        /// </summary>
        public RectTransform RelativeTo
        {
            get
            {
                if (relativeTo == null && RelativeToGO != null)
                {
                    relativeTo = RelativeToGO.GetComponent<RectTransform>();
                }
                return relativeTo;
            }
            set
            {
                relativeTo = value;
            }
        }
        public BoxAutoPosition.Settings Settings;
        public bool ShowModal;
    }

    public class HideAllTutorialBoxesEvent : GameEvent { }

    public class HideTutorialBoxEvent : GameEvent
    {
        public string Key;
    }

    public class PreviewSubEvent : GameEvent
    {
        public Sub Sub;
    }

    public class ShowSubEvent : GameEvent
    {
        public Sub Sub;
    }

    public class SelectSubEvent : GameEvent
    {
        public Sub Sub;
    }

    public class UpdateObjectiveMoneyEvent : GameEvent { }

    public class ShowSubOptionsEvent : GameEvent { }

    public class HideSubOptionsEvent : GameEvent { }

    public class ShowTeamOptionsEvent : GameEvent { }

    public class HideTeamOptionsEvent : GameEvent { }

    public class PreviewObjectiveEvent : GameEvent
    {
        public Objective Objective;
    }

    public class ShowObjectiveEvent : GameEvent
    {
        public Objective Objective;
    }

    public class LoadoutObjectiveEvent : GameEvent
    {
        public Objective Objective;
        public Zone Zone;
    }

    public class LaunchObjectiveEvent : GameEvent
    {
        public Objective Objective;
    }

    public class ShowTutorialEvent : GameEvent
    {
        public NPCAsset SpeakerAsset;
        public string Tutorial;
    }
    public class HideTutorialEvent : GameEvent { }

    public class TutorialInteractionEvent : GameEvent
    {
        public DOETutorial.Tutorial.Interaction Interaction;
    }
    /// <summary>
    /// Flat record of a mission's result, counters and statistics, filled in by the raiser.
    /// </summary>
    public class MissionSummaryEvent : GameEvent
    {
        public Mission.Difficulty Difficulty;
        public Character.Faction EnemyFaction;
        public MissionType MissionType;
        public MissionEncounter.Outcome Outcome;
        public Mission.State MissionState;
        public int MissionNumber;

        public int Win;
        public int Lost;
        public int Aborted;

        public int Level;
        public int PlayersLost;
        public int PlayersSurvived;
        public int Kills;
        public int Hits;
        public int Damage;
        public int Turns;
        public int HatTricks;
        public bool SkipStats;
    }

    public class MissionRewardsFoundEvent : GameEvent
    {
        public int MissionNumber;
        public List<MissionReward> LootFound;
        /// <summary>
        /// Projects each reward's NameDisplay and returns an empty array when the list is empty,
        /// but LootFound itself must be set.
        /// </summary>
        public string[] LootNames
        {
            get
            {
                if (LootFound.Count > 0)
                {
                    return LootFound.Select(r => r.NameDisplay).ToArray();
                }
                return new string[0];
            }
        }
    }

    public class TrackRoomsetEvent : GameEvent
    {
        public string RoomSetId;
    }

    public class ChooseEncounterOptionEvent : GameEvent
    {
        public MissionType MissionType;
        public int OptionIndex;
        public MissionEncounter.ScriptOption Option;
    }
}
