/*
 * No data; raising this type alone notifies its registered listeners.
 */
namespace GameEvents {
    public class DialogAdvanceEvent : GameEvent {

    }
}
