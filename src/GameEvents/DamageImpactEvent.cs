/*
 * Wraps a DamageEvent so listeners can read its resolved summaries.
 */
using UnityEngine;

namespace GameEvents {
    public class DamageImpactEvent : GameEvent {
        public DamageEvent DamageEvent;
    }
}
