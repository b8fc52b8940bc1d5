/*
 * Events that switch a spotlight on or off for a target entity.
 */
namespace GameEvents
{
	public class SpotlightOnEvent : GameEvent 
	{ 
		public IEntity Target;
	}

	public class SpotlightOffEvent : GameEvent 
	{ 
		public IEntity Target;
	}
}
