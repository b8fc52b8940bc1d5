/*
 * Carries the destroyed cover object and its collider size to listeners.
 */
using UnityEngine;

namespace GameEvents {
    public class CoverDestroyedEvent : GameEvent
    {
        public GameObject Cover;
        public Vector2 ColliderSize;
    }
}
