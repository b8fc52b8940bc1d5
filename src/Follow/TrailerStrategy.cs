/*
 * Follow strategy that adds nothing to the base, so every search uses the base thresholds, filter
 * and sort.
 */
namespace Follow
{
    using AI;
    using UnityEngine;

    public class TrailerStrategy : FollowStrategy
    {
        public TrailerStrategy(FollowCommander owner, MissionManager mgr, Character character, int pathDistance, LeaderInfo target)
        : base(owner, mgr, character, pathDistance, target)
        {
        }
    }
}
