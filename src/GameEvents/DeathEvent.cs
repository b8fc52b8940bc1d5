/*
 * Announces that the given character has died.
 */
namespace GameEvents
{
	public class DeathEvent : GameEvent 
	{ 
		public Character Character;
	}
}
