/*
 * Events for previewing and selecting an item target and for using an item; UseItemEvent derives
 * its target point and a lazily built Move.
 */
using System;
using UnityEngine;

namespace GameEvents
{
	public class PreviewItemTargetEvent : GameEvent {
		public Character Target;
	}

	public class SelectItemTargetEvent : GameEvent
	{
		public Character Target;
	}

	public class UseItemEvent : GameEvent 
	{
		public Character Character;
		public IUsable Item;

		public IEntity Target;
		private Vector3 targetLocation;
		/// <summary>
		/// A set Target overrides the stored point with the target's position.
		/// </summary>
		public Vector3 TargetLocation 
		{ 
			get
            {
				if (Target != null)
                {
					return Target.Position;
				}
				return targetLocation; 
			} 
			set
            {
				targetLocation = value;
            }
		}

		private Move move;
		/// <summary>
		/// Built on first read and cached. The current player is the mover, not the Character
		/// field, and TargetLocation is captured at that moment, so later changes to Target do not
		/// reach it.
		/// </summary>
		public Move Move
        {
			get
			{
				if (move == null)
				{
					move = new Move
					{
						Mover = ArenaManager.CurrentPlayer,
						Type = MoveType.Item,
						ActionType = global::Move.Action.Turn,
						TargetCharacter = Target,
						Target = TargetLocation
					};
				}
				return move;
			}
			set
			{
				move = value;
			}
		}
	}
}
