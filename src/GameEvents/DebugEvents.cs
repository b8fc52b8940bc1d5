/*
 * Debug events that list characters with their hit chances, step to the next or previous target,
 * and show or hide a character's grid.
 */
using System.Collections.Generic;

namespace GameEvents
{
	public class DisplayTargetsEvent : GameEvent { 
		public Dictionary<Character, HitChance> Targets;
	}

	public class ShowNextTargetEvent : GameEvent { }

	public class ShowPreviousTargetEvent : GameEvent { }

	public class ShowGridEvent : GameEvent {
		public Character Character;
	}

	public class HideGridEvent : GameEvent { }

}
