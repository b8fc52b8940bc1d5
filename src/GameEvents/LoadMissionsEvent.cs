/*
 * Payload-free event that requests loading missions.
 */
namespace GameEvents
{
	public class LoadMissionsEvent : GameEvent { }
}
