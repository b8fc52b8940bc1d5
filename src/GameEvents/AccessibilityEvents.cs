/*
 * Two payload-free events that announce changes to the color-blind and debug-log display settings.
 */
namespace GameEvents
{
	public class ColorBlindChangedEvent: GameEvent { }

	public class ShowDebugLogChangedEvent : GameEvent { }
}
