/*
 * Carries the newly selected input type, as its own event type.
 */
using UnityEngine;

namespace GameEvents
{
    public class SwitchInputEvent : GameEvent
    {
        public InputConsolidated.InputType InputType;
    }
}
