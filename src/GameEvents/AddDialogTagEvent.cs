/*
 * Carries one dialog tag string to this event type's listeners.
 */
namespace GameEvents {
    public class AddDialogTagEvent : GameEvent {
        public string Tag;
    }
}
