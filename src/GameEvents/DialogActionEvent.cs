/*
 * Carries a speaker, a dialog action and an object name string.
 */
using UnityEngine;

namespace GameEvents {
    public class DialogActionEvent : GameEvent {
        public IEntity Speaker;

        public Dialog.DialogAction Action;
        public string Object;
    }
}
