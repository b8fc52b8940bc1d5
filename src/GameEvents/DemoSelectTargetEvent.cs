/*
 * Carries the GameObject chosen as target to this event's listeners.
 */
using UnityEngine;

namespace GameEvents
{
    public class DemoSelectTargetEvent : GameEvent
    {
        public GameObject Target;
    }
}
