/*
 * Events for a character's throw and for spawning the thrown item after a delay.
 */
namespace GameEvents
{
	public class ThrowItemEvent : GameEvent
	{
		public Character Character;
	}

	public class SpawnThrownItemEvent : GameEvent
	{
		public Character Character;
		public float Delay;
	}
}
