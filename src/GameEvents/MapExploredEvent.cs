/*
 * Carries the grid position reported as explored to listeners.
 */
namespace GameEvents {
	public class MapExploredEvent : GameEvent{
		public GridVector Pos;
	}
}
