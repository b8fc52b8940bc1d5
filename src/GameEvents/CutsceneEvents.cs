/*
 * Events for registering a team's cutscene characters, showing a cutscene by ID or by mission,
 * animation cues, and cinematic dialog start and end.
 */
using System.Collections.Generic;

namespace GameEvents
{
	public class RegisterCutsceneCharactersEvent : GameEvent 
	{
		public List<Character> Characters;
		public Cutscene.Team Team;
	}

	public class ShowCutsceneEvent : GameEvent 
	{ 
		public Mission Mission;
		public string ID;
		/// <summary>
		/// A non-empty ID takes precedence over Mission, and each read calls Cutscene.New afresh;
		/// the result is null when neither is set.
		/// </summary>
		public Cutscene Cutscene
        {
            get
            {
				if (!string.IsNullOrEmpty(ID))
                {
					return global::Cutscene.New(ID);
                } 
				else if (Mission != null)
                {
					return global::Cutscene.New(Mission);
                }
				return null;
			}
        }
	}

	public class CutsceneAnimateEvent : GameEvent
    {
		public string Value;
    }

	public class CinematicDialogStartEvent : GameEvent { }

	public class CinematicDialogEndEvent : GameEvent { }
}
