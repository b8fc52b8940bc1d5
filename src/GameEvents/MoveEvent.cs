/*
 * Movement events. MoveToEvent keeps a per-event cache of waypoint visibility, while the rest
 * carry a character, location, path or completion callback. Speeds default to 7.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace GameEvents {
    public class MoveToEvent : GameEvent {
		public float Speed = 7f;
		public Character Character;
		public Move Move;

		/// <summary>
		/// Lives only as long as this event and is created lazily with room for 100 entries.
		/// </summary>
		private Dictionary<Pathfinding.Int3, bool> waypoints;
		public bool IsWaypointVisible (Vector3 location) {
			if (waypoints == null) {
				waypoints = new Dictionary<Pathfinding.Int3, bool> (100);
			}
			// Positions that convert to the same Int3 share one cached answer, which
			// GameState.CurrentMission is asked for only the first time.
			var waypoint = (Pathfinding.Int3) location;
			if (!waypoints.ContainsKey (waypoint)) {
				waypoints.Add (waypoint, GameState.CurrentMission.IsVisible (location));
			}
			return waypoints [waypoint];
		}
	}

	public class MovementStopEvent : GameEvent {
		public Character Character;
	}

	 public class MoveToLocationEvent : GameEvent {
		public float Speed = 7f;
		public Character Character;
		public Vector3 Location;
		public Pathfinding.Path Path;

		public Action OnComplete;
	}

	 public class MoveWaypointReachedEvent : GameEvent {
		public Character Character;
		public Vector3 Waypoint;
	}

	 public class MoveCompletedEvent : GameEvent {
		public Character Character;
		public Move Move;
	}

	public class ClearFogEvent : GameEvent {
		public bool Force;
		public Action OnComplete;
	}

	public class PreloadBattleCards : GameEvent {

	}

	public class InterruptMovementEvent : GameEvent {

	}
}
