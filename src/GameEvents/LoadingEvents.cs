/*
 * Three data-less events, each delivered only to its own type's listeners.
 */
namespace GameEvents {
    public class ShowLoadingEvent : GameEvent { }

    public class ClearLoadingEvent : GameEvent { }

    public class SceneStartEvent : GameEvent { }
}
