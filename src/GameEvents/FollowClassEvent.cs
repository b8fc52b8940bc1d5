/*
 * Follow-mode events. Most carry a leader or a character, SetFollowerEvent adds a follower order,
 * and SetFollowModeEnabledEvent carries an enabled flag. The sync and updated events carry no data
 * at all.
 */
using UnityEngine;

namespace GameEvents {
	public class SetFollowerEvent : GameEvent {
		public Character Leader;
		public Character Character;
		public int FollowerOrder;
	}

	public class SelectFollowCharacterEvent : GameEvent {
		public Character Character;
	}

	public class ChooseFollowLeaderEvent : GameEvent {
		public Character Leader;
	}

	public class SetFollowLeaderEvent : GameEvent {
		public Character Leader;
	}

    public class SyncFollowModeEvent : GameEvent {
        
    }

    public class SetFollowModeEnabledEvent : GameEvent {
        public bool Enabled;
    }

    public class FollowModeUpdatedEvent : GameEvent {
        
    }
}
