/*
 * Carries a character, a location, a path, a completion callback and a speed that defaults to 7.
 */
using UnityEngine;
using DG.Tweening;
using Pathfinding;
using System;

namespace GameEvents
{
	public class DisperseEvent : GameEvent
	{
		public Character Character;
		public Vector3 Location;
		public float Speed = 7f;
        public Path Path;
        public Action OnComplete;
    }
}
