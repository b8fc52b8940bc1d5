/*
 * Events for the language modal, choosing a language and announcing the updated one, and choosing
 * and setting the game mode.
 */
namespace GameEvents
{
	public class ShowLanguageModalEvent : GameEvent { }

	public class ChooseLanguageEvent : GameEvent { 
		public string Language; 
	}

	public class LanguageUpdatedEvent : GameEvent { 
		public string Language; 
	}

	public class ChooseGameModeEvent : GameEvent { }

	public class SetGameModeEvent : GameEvent { 
		public GameMode GameMode; 
	}
}
