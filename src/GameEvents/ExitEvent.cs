/*
 * Two separate data-less events; listeners of one never receive the other.
 */
namespace GameEvents {
    public class QuitEvent : GameEvent { }

    public class ExitEvent : GameEvent { }
}
