/*
 * Carries origin, destination and the character the path is for.
 */
using UnityEngine;

namespace GameEvents
{
    public class RequestPathEvent : GameEvent {
        public Vector3 Origin;
        public Vector3 Destination;
        public Character Character;
    }
}
