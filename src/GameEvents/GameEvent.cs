/*
 * Type-keyed publish/subscribe bus shared through a lazily created singleton. AddListener wraps
 * each typed handler in an untyped delegate and remembers the wrapper by the original handler. It
 * then combines the wrapper into the multicast delegate stored under typeof(T). RemoveListener
 * uses that lookup to detach the same wrapper. Raise looks up the event's exact runtime type, so
 * listeners registered for a base class are not called for derived events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameEvents {
    public class GameEvent {}

    public class Events {

        private delegate void EventDelegate(GameEvent e);
        public delegate void EventDelegate<T>(T e) where T : GameEvent;

        /// <summary>
        /// One combined multicast delegate per event type.
        /// </summary>
        private Dictionary<Type, EventDelegate> delegates = new Dictionary<Type, EventDelegate> ();
        /// <summary>
        /// Needed because each wrapper is a fresh lambda that could not otherwise be found for
        /// removal.
        /// </summary>
        private Dictionary<Delegate, EventDelegate> delegateLookup = new Dictionary<Delegate, EventDelegate> ();

        private static Events instanceInternal;
        public static Events instance {
            get {
                if (instanceInternal == null) {
                    instanceInternal = new Events ();
                }
                return instanceInternal;
            }
        }

        public static void Clear () {
        }

        public void AddListener<T> (EventDelegate<T> del) where T : GameEvent {
            // Registering the same handler twice is ignored, so it still runs once per Raise.
            if (delegateLookup.ContainsKey (del) || del == null) {
                return;
            }

            EventDelegate newDelegate = (e) => {
                del ((T)e);
            };
            delegateLookup [del] = newDelegate;

            EventDelegate tempDel;
            if (delegates.TryGetValue (typeof (T), out tempDel)) {
                delegates [typeof (T)] = tempDel += newDelegate;
            } else {
                delegates [typeof (T)] = newDelegate;
            }
        }

        public void RemoveListener<T> (EventDelegate<T> del) where T : GameEvent {
            EventDelegate internalDelegate;
            if (delegateLookup.TryGetValue (del, out internalDelegate)) {
                EventDelegate tempDel;
                if (delegates.TryGetValue (typeof (T), out tempDel)) {
                    tempDel -= internalDelegate;
                    // Removing the last wrapper leaves null, so the type's entry is dropped.
                    if (tempDel == null) {
                        delegates.Remove (typeof (T));
                    } else {
                        delegates [typeof (T)] = tempDel;
                    }
                }
                delegateLookup.Remove (del);
            }
        }

        /// <summary>
        /// Handlers run synchronously in registration order; an event type with no listeners is a
        /// no-op.
        /// </summary>
        public void Raise (GameEvent e) {
            EventDelegate del;
            if (delegates.TryGetValue (e.GetType (), out del)) {
                del (e);
            }
        }
    }
}
