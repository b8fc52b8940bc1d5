/*
 * Carries no data; its type alone is the signal listeners receive.
 */
namespace GameEvents
{
	public class AdvanceCutsceneEvent : GameEvent
	{
	}
}
