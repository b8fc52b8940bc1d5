/*
 * Carries only the speaker entity to this event's listeners.
 */
using UnityEngine;

namespace GameEvents {
    public class EndDialogEvent : GameEvent {
        public IEntity Speaker;
    }
}
