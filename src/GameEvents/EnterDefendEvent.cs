/*
 * Announces that the given character enters the defend state.
 */
namespace GameEvents
{
    public class EnterDefendEvent : GameEvent 
	{ 
		public Character Character;
	}
}
