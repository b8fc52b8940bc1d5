/*
 * Requests launching the given mission.
 */
namespace GameEvents
{
	public class LaunchMissionEvent : GameEvent {
		public Mission Mission;
	}
}
