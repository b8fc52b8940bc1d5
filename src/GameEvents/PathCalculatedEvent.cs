/*
 * Carries a character and the path computed for it.
 */
using Pathfinding;
using Pathfinding.RVO;
using UnityEngine;

namespace GameEvents
{
	public class PathCalculatedEvent : GameEvent {
		public Character Character;
		public Path Path;

	}
}
