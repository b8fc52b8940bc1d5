/*
 * Carries a stage label, a character, its walk options and a callback.
 */
using System;
using System.Collections.Generic;
using AI;

namespace GameEvents
{
    public class DebugFollowGridEvent : GameEvent {
        public string Stage;
        public Character Character;
        public IEnumerable<WalkOption> Options;
        public Action Callback;
    }
}
