/*
 * Bare event carrying a single KeepTargetNode flag for listeners.
 */
using UnityEngine;

namespace GameEvents
{
    public class ClearPathEvent : GameEvent
    {
        public bool KeepTargetNode;
    }
}
