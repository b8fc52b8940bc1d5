/*
 * Declares payload classes for things that happen inside a mission: enemy and pod detection, loot,
 * NPCs, turrets, doors and locks, activatable nodes and alarms. Each class is a set of public
 * fields with no logic of its own.
 */
using System.Collections.Generic;

namespace GameEvents {
	/// <summary>
	/// Derives from MissionStepEvaluateEvent rather than directly from GameEvent, so any type test
	/// against MissionStepEvaluateEvent also matches this event.
	/// </summary>
	public class MissionStepStartEvent : MissionStepEvaluateEvent { }
    public class StartEvacuateEvent : GameEvent {}
    public class EvacuateEvent : GameEvent {}
    public class EnemyVisibleEvent : GameEvent {
        public Character Character;
    }
    public class CheckEnemyPodAlertedEvent : GameEvent {
        public Character Character;
        public Door Door;
    }
    public class EnemyPodSpawnedEvent : GameEvent {
        public List<Character> Pod;
    }
    public class EnemyPodAwakeEvent : GameEvent {
        public Character Character;
    }
    public class LootVisibleEvent : GameEvent {
        public IEntity Entity;
    }
    public class NPCVisibleEvent : GameEvent {
        public NPC NPC;
    }
    public class TurretActivatedEvent : GameEvent {
        public Character Character;
    }
    public class NodeVisibleEvent : GameEvent {
        public IActivateable Node;
    }
    public class NodeHiddenEvent : GameEvent {
        public IActivateable Node;
    }
    public class CollectLootEvent : GameEvent {
        public LootContainer Container;
        public Loot Loot;
    }
    public class PlayerCanCollectLootEvent : GameEvent {
        public Character Character;
        public LootContainer Container;
    }

    public class AddCompanionEvent : GameEvent {
        public Character Character;
    }

    public class UnlockableRegisterEvent : GameEvent {
        public IUnlockable Unlockable;
    }
    public class UnlockableUnlockedEvent : GameEvent {
        public IUnlockable Unlockable;
    }
    public class PlayerCanOpenDoorEvent : GameEvent {
        public Character Character;
        public Door Door;
        public IUnlockable DoorLock;
    }
    public class DoorOpenedEvent : GameEvent {
        /// <summary>
        /// Carries the door's blocking collider as a Unity 2D physics collider, not the Door
        /// itself.
        /// </summary>
        public UnityEngine.Collider2D DoorBlock;
    }
    public class NodeRegisterEvent : GameEvent {
        public IActivateable Node;
    }
    public class NodeTriggeredEvent : GameEvent {
        public IActivateable Node;
    }
    public class NodeActivatedEvent : GameEvent {
        public IActivateable Node;
    }
    public class AlarmToggleEvent : GameEvent {
        public bool IsActivated;
    }
    public class AlarmTriggeredEvent : GameEvent {
        /// <summary>
        /// The turret is typed as a Character, matching TurretActivatedEvent.
        /// </summary>
        public Character Turret;
        public Room Room;
    }
}
