/*
 * Event wrappers that carry a Cinematic through its stages: the request, message show and hide,
 * start and end.
 */
namespace GameEvents 
{
	public class CinematicEvent : GameEvent
	{
		public Cinematic Cinematic;

		private bool? nonAction;
		/// <summary>
		/// Unless set explicitly, only RewardSighted cinematics count as non-action. That check
		/// reads Cinematic.CinematicType, so Cinematic must be assigned first.
		/// </summary>
		public bool NonAction
		{
			get
			{
				if (nonAction != null)
				{
					return nonAction.Value;
				}
				return Cinematic.CinematicType == Cinematic.Type.RewardSighted;
			}
			set
			{
				nonAction = value;
			}
		}
	}

	public class CinematicShowMessageEvent : GameEvent
	{
		public Cinematic Cinematic;
	}

	public class CinematicHideMessageEvent : GameEvent
	{
		public Cinematic Cinematic;
	}

	public class CinematicStartEvent : GameEvent 
	{ 
		public Cinematic Cinematic;
	}

	public class CinematicEndEvent : GameEvent 
	{ 
		public Cinematic Cinematic;
	}
}
