/*
 * One carries an achievement event id string; the other carries nothing.
 */
namespace GameEvents {
	public class GameAchievementEvent : GameEvent {
		public string eventId;
	}

	public class RepairAchievementsEvent : GameEvent { }
}
