/*
 * Holds a snapshot of the leader that follow strategies query: its character, last move direction,
 * cover, the doors, the closest closed door, and the dividing plane built from these. Tile checks
 * combine exploration, door, companion and enemy-sight tests with the plane test. Cover filters
 * pass the leader's cover and move directions to FilterCover.
 */
namespace Follow
{
    using AI;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class LeaderInfo
    {
        /// <summary>
        /// Radius in units for picking a nearby door and for door defense positions.
        /// </summary>
        const int NearDoorDistance = 5;
        public Character Character { get; private set; }
        public Vector3 LastMoveVector { get; private set; }
        public DoNotPassLine Line { get; private set; }
        public Cover Cover { get; private set; }
        public Door NearbyDoor { get; private set; }
        public Door[] AllDoors{ get; private set; }

        public LeaderInfo(Character leader, Vector3 lastMoveVector, Cover leaderCover, Door[] allDoors)
        {
            Character = leader;
            LastMoveVector = lastMoveVector;
            Cover = leaderCover;
            AllDoors = allDoors;
            // Closest closed door strictly within NearDoorDistance, skipping null entries; null
            // when none qualifies, while allDoors itself must not be null.
            NearbyDoor = allDoors.Where(d => d != null && !d.IsOpen && Vector3.Distance(d.transform.position, Character.Position) < NearDoorDistance).OrderBy(d => Vector3.Distance(d.transform.position, Character.Position)).FirstOrDefault();
            // Built once, so the plane does not follow the leader if it moves later.
            Line = new DoNotPassLine(lastMoveVector, leader.Position, NearbyDoor);
        }

        public Vector3 Position { get { return Character.Position; } }

        public IEnumerable<WalkOption> FilterAcceptable(WalkOption o)
        {
            return FilterAcceptable(new[] { o });
        }

        /// <summary>
        /// Passes the negated cover and move directions as FilterCover's second argument, whereas
        /// FilterSafe passes them unnegated as the first.
        /// </summary>
        public IEnumerable<WalkOption> FilterAcceptable(IEnumerable<WalkOption> options)
        {
            // Filter for cover towards me and away from the last move taken
            return options.FilterCover(null, new[] { -Cover.Direction, -LastMoveVector });
        }


        public IEnumerable<WalkOption> FilterSafe(WalkOption o)
        {
            return FilterSafe(new[] { o });
        }

        public IEnumerable<WalkOption> FilterSafe(IEnumerable<WalkOption> options)
        {
            // Filter for cover in my facing direction and the last move taken
            return options.FilterCover(new[] { Cover.Direction, LastMoveVector }, null);
        }

        public bool IsValidFollowPos(IEnumerable<WalkOption> options, Vector3 pos, bool noOptionsOnCorrectSideOfLine)
        {
            // The flag skips the plane test when no option lies on its correct side; the leader is
            // passed to the enemy-sight check.
            return (noOptionsOnCorrectSideOfLine || Line.IsValid(options, pos)) && pos.IsExploredAndNotDoor(AllDoors) && !isOnHostage(pos) && !ArenaManager.CanEnemiesSeeLocation(pos, Character);
        }

        /// <summary>
        /// Same checks without the plane test; options is not read.
        /// </summary>
        public bool IsValidFollowPos(IEnumerable<WalkOption> options, Vector3 pos)
        {
            return pos.IsExploredAndNotDoor(AllDoors) && !isOnHostage(pos) && !ArenaManager.CanEnemiesSeeLocation(pos, Character);
        }

        bool isOnHostage(Vector3 pos)
        {
            // Looks up the first object tagged Companion on each call, so only one companion is
            // considered.
            GameObject hostage = GameObject.FindGameObjectWithTag("Companion");
            return hostage != null && hostage.transform.position.Approximately(pos);
        }

        public bool IsDoorDefensePos(Character character, Vector3 pos)
        {
            if (NearbyDoor == null) { return false; }
            Plane plane = NearbyDoor.DividingPlane;
            bool isRight = plane.GetSide(pos);
            Cover cover = CoverGrouping.New(character, pos).GetSingleCover();
            if (cover.Type == CoverType.None) { return false; }
            // Distance from the dividing plane may have either sign, hence Abs.
            if (Mathf.Abs(NearbyDoor.DividingPlane.GetDistanceToPoint(pos)) >= NearDoorDistance || Vector3.Distance(Character.Position, pos) >= NearDoorDistance) { return false; }
            // && binds tighter than ||, so the cover must face toward the dividing plane from
            // whichever side pos is on: against the normal on the positive side, along it on the
            // other.
            return isRight && cover.Direction.Approximately(-plane.normal) || !isRight && cover.Direction.Approximately(plane.normal);
        }
    }
}
