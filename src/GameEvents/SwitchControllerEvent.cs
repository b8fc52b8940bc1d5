/*
 * Carries the input type listeners should switch the controller to.
 */
using UnityEngine;

namespace GameEvents
{
    public class SwitchControllerEvent : GameEvent
    {
        public InputConsolidated.InputType InputType;
    }
}
