/*
 * Carries an integer Previous and a callback for confirming a player level-up.
 */
using System;

namespace GameEvents
{
	public class LevelUpPlayerEvent : GameEvent 
	{ 
		public int Previous;

		public Action OnConfirm;
	}
}
