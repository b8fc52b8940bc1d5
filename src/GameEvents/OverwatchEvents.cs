/*
 * Events that follow a character through overwatch: choosing it, entering it, a dispersal
 * overwatch move and its completion, and exiting it.
 */
namespace GameEvents
{
	public class ChooseOverwatchEvent : GameEvent 
	{ 
		public Character Character;
	}

	public class EnterOverwatchEvent : GameEvent 
	{ 
		public Character Character;
	}

	public class DispersalOverwatchEvent : GameEvent
	{
		public Character Character;
		public Move Move;
	}

	public class DispersalOverwatchCompleteEvent : GameEvent
    {
		public Character Character;
    }

	public class ExitOverwatchEvent : GameEvent 
	{ 
		public Character Character;
	}
}
