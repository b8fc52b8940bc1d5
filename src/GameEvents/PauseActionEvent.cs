/*
 * Carries a single Action delegate under the pause-action event type.
 */
using System;

namespace GameEvents
{
	public class PauseActionEvent : GameEvent
	{
		public Action Action;
	}
}
