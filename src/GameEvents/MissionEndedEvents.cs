/*
 * Events for an arena mission ending and for retrying a mission, each carrying the mission.
 */
namespace GameEvents
{
	public class ArenaMissionEndedEvent : GameEvent {
		public Mission Mission;
	}

	public class RetryMissionEvent : GameEvent { 
		public Mission Mission;
	}
}
