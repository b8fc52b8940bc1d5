/*
 * Events tracking a character's input and turn cycle: input start and end, turn start, move start,
 * ready and end, the end-turn choice, turn end and deferral. It also holds voice clip requests by
 * class and phrase, and switches of the input source. Each event carries only the fields shown.
 */
namespace GameEvents
{
	public class StartInputEvent : GameEvent { 
		public Character Character;
	}

	public class EndInputEvent : GameEvent 
	{ 
		public Character Character;
	}

	public class PlayVoiceClipEvent : GameEvent 
	{
		public Character Character;
		public Character.ClassType Class;
		public VoicePack.Phrase Phrase;
	}

	public class StartTurnEvent : GameEvent 
	{
		public Character Character;
	}

	public class StartMoveEvent : GameEvent 
	{
		public Character Character;
	}

	public class MoveReadyEvent : GameEvent
	{
		public Character Character;
		public Move Move;
	}

	public class EndMoveEvent : GameEvent 
	{
		public Character Character;
	}

	public class ChooseEndTurnEvent : GameEvent 
	{
		public Character Character;
	}

	public class EndTurnEvent : GameEvent 
	{ 
		public Character Character;
	}

	public class DeferTurnEvent : GameEvent
    {
		public enum Defer
        {
			None,
			Next,
			Previous
		}

		/// <summary>
		/// Defaults to Next rather than None, the enum's first value, so a freshly raised event
		/// requests Next unless changed.
		/// </summary>
		public Defer DeferType = Defer.Next;

		public Character Character;
    }

	public class InputSwitchedEvent : GameEvent 
	{ 
		public IUserInput Input;
		public Character Character;
	}
}
