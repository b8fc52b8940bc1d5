/*
 * No payload; its type alone is what listeners react to.
 */
namespace GameEvents {
	public class MapGridRefreshEvent : GameEvent {
	}
}
