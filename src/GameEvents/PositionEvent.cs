/*
 * Facing and cover events. FaceDirectionEvent resolves its target point and direction from
 * explicit values first, then from entities, and otherwise returns zero. AimEvent adds a weapon
 * origin and an aiming flag.
 */
using UnityEngine;

namespace GameEvents {
    public class CoverChangeEvent : GameEvent {
		public Character Character;
		public bool InCover;
		public IEntity Target;
	}
	
	public class FaceDirectionEvent : GameEvent {
		
		public bool IgnoreCover;
		public Character Character;
		public IEntity Target;

		private Vector3? targetLocation;
		public Vector3 TargetLocation {
			get {
				if (targetLocation != null) { return (Vector3) targetLocation; }
				if (Target != null) { return Target.Position; }
				return Vector3.zero;
			}
			set { targetLocation = value; }
		}

		private Vector3? direction;
		public Vector3 Direction {
			get {
				if (direction != null) { return (Vector3) direction; }
				// The vector is not normalized: a target at (5,0,2) and a character at (1,0,2)
				// give (4,0,0).
				if (Character != null) { return TargetLocation - Character.Position; }
				return Vector3.zero;
			}
			set { direction = value; }
		}
	}

	public class AimEvent : FaceDirectionEvent {
		public Vector3 WeaponOrigin;
		public bool IsAiming;
	}

	public class ReachedWaypointEvent : GameEvent {
		public Character Character;
		public Vector3 Location;
	}
}
