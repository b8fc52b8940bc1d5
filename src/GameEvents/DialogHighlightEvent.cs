/*
 * Carries an object name string plus a waiting flag to listeners.
 */
using UnityEngine;

namespace GameEvents {
    public class DialogHighlightEvent : GameEvent {
        public string Object;
        public bool Waiting;
    }
}
