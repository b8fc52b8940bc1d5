/*
 * Camera events: one carries a lock flag, two are bare signals.
 */
using UnityEngine;

namespace GameEvents
{
    public class LockCameraEvent : GameEvent {
        public bool Locked;
    }

    public class CameraMoveStartEvent : GameEvent
    {
    }

    public class CameraMoveEndEvent : GameEvent
    {
    }
}
