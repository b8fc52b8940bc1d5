/*
 * Two camera-focus requests whose properties resolve a point from whichever source was given.
 * FocusOnEvent prefers an explicit Location, then the Target transform, and a set Character
 * overrides any stored Target. FocusOnTargetEvent resolves Origin and Target from explicit vectors
 * first, then from entities, and falls back to Vector3.zero.
 */
using System;
using UnityEngine;

namespace GameEvents
{
    public class FocusOnEvent : GameEvent {
        public bool VisibleOnly = true;
        public bool OverrideManual;
        private Vector3? location;
        public Vector3? Location {
            get {
                // Null only when neither a location nor a target is available, so callers must
                // handle a missing focus point.
                if (location != null) { return location.Value; }
                if (Target != null) { return Target.position; }
                return null;
            }
            set { location = value; }
        }
        private Transform target;
        public Transform Target {
            get {
                // Character wins over an assigned Target, so setting Target has no effect while
                // Character is non-null.
                if (Character != null) { return Character.Object.transform; }
                return target;
            }
            set { target = value; }
        }
        public Character Character;
        public float? PanTime;
        public bool IsFollowingOnly;
    }

    public class FocusOnTargetEvent : GameEvent {
        public IEntity OriginEntity;
        private Vector3? origin;
        public Vector3 Origin {
            get {
                if (origin != null) {
                    return (Vector3) origin;
                }
                if (OriginEntity != null) {
                    return OriginEntity.Position;
                }
                // Falling back to Vector3.zero means a missing origin cannot be told apart from
                // the world origin.
                return Vector3.zero;
            }
            set {
                origin = value;
            }
        }
        public IEntity TargetEntity;
        private Vector3? target;
        public Vector3 Target {
            get {
                if (target != null) {
                    return (Vector3) target;
                }
                if (TargetEntity != null) {
                    return TargetEntity.Position;
                }
                return Vector3.zero;
            }
            set {
                target = value;
            }
        }
        private float? panTime;
        public float PanTime {
            get {
                if (panTime != null) {
                    return (float) panTime;
                }
                return 0.5f;
            }
            set {
                // Zero and negative values are ignored, keeping the 0.5 second default or the
                // earlier positive value. Example: setting 0 after 1.2 leaves 1.2.
                if (value > 0) {
                    panTime = value;
                }
            }
        }
    }
}
