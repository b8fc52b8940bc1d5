/*
 * Carries the character, its stat change and a new-class flag.
 */
namespace GameEvents { 
	public class LevelUpEvent : GameEvent {
		public Character Character;
		public CharacterStats StatsChange;
		public bool NewClass;
	}
}
