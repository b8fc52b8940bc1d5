/*
 * Events for actions resolved after a turn. One registers an action with its cinematic type, item
 * and heal amount, and the other two carry a resulting attack or heal between a character and a
 * target.
 */
namespace GameEvents
{
	public class RegisterPostTurnEvent : GameEvent
	{
		public Character Character;
		public Character Target;
		public Cinematic.Type Type;
		public IUsable Item;
		public int HealAmount;
	}

	public class PostTurnAttackEvent : GameEvent
	{
		public Character Character;
		public Character Target;
		public Cinematic.Type Type;
	}

	public class PostTurnHealEvent : GameEvent
	{
		public Character Character;
		public Character Target;
		public Cinematic.Type Type;
		public int Heal;
	}
}
