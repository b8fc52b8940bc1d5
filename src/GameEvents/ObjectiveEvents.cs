/*
 * Events for tutorial, tactical, mission, map area and revive completion, mission finalizing and
 * experience, and objective completion and display. Only ObjectiveCompletedEvent has logic: its
 * status falls back to global game state when unset.
 */
using UnityEngine;

namespace GameEvents
{
	public class TutorialCompletedEvent : GameEvent { }

	public class TacticalCompletedEvent : GameEvent {
		public Mission Mission;
	}

	public class MissionCompletedEvent : GameEvent 
	{ 
		public Mission Mission;
	}

	public class MapAreaCompletedEvent : GameEvent
	{
		public MapArea MapArea;
	}

	public class ReviveCompletedEvent : GameEvent { }

	public class MissionFinalizedEvent : GameEvent
	{
		public Mission Mission;
	}

	public class AddMissionExperienceEvent : GameEvent
	{
		public Mission Mission;
	}

	public class ObjectiveCompletedEvent : GameEvent 
	{ 
		public Objective Objective;
		private Objective.Status status;
		/// <summary>
		/// Status.None means unset, and the status then comes from GameState.CurrentObjective
		/// rather than the Objective field, even when Objective names a different objective.
		/// </summary>
		public Objective.Status Status
        {
			get
			{
				if (status != Objective.Status.None)
				{
					return status;
				}
				return GameState.CurrentObjective.ObjectiveStatus;
			}
			set
            {
				status = value;
            }
        }
		/// <summary>
		/// True only when the resolved status, after the fallback above, is Failed.
		/// </summary>
		public bool Failed
		{
			get
			{
				return Status == Objective.Status.Failed;
			}
		}
	}
	public class ObjectiveShowModalEvent : GameEvent 
	{
		public Objective Objective;
	}
	
	public class ObjectiveShownEvent : GameEvent
    {
		public Objective Objective;
    }
}
