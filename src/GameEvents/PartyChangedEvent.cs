/*
 * Carries the party list of characters to this event's listeners.
 */
using System.Collections.Generic;

namespace GameEvents
{
    public class PartyChangedEvent : GameEvent {
        public List<Character> Party;
    }
}
