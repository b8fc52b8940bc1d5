/*
 * Coroutine routines that pick a destination tile for a follower relative to a leader snapshot,
 * each reporting its choice through a callback as a Move or null. Candidates are filtered by the
 * leader's rules (explored, not a door, not on the companion, hidden from enemies, on the right
 * side of the dividing plane), sorted and trimmed to a limit. Paths are then computed on the
 * owner's coroutine runner before one winner gets a full move. Offense and defense variants differ
 * in their acceptance tests and distance caps, which subclasses can override along with the final
 * sort.
 */
namespace Follow
{
    using AI;
    using System;
    using System.Linq;
    using System.Collections;
    using UnityEngine;
    using System.Collections.Generic;
    using GameEvents;

    public class FollowStrategy
    {
        protected Character character;
        protected FollowCommander owner;
        protected MissionManager mgr;
        /// <summary>
        /// The follower's current path distance to the leader, the baseline that an improving move
        /// must beat.
        /// </summary>
        protected int pathDistance;
        public LeaderInfo target { get; private set; }

        public FollowStrategy(FollowCommander owner, MissionManager mgr, Character character, int pathDistance, LeaderInfo target)
        {
            this.target = target;
            this.character = character;
            this.owner = owner;
            this.mgr = mgr;
            this.pathDistance = pathDistance;
        }

        /// <summary>
        /// Looks for collectible loot near the follower and returns a move to the first reachable
        /// one.
        /// </summary>
        public virtual IEnumerator TryCollectLoot(int maxOptions, Action<Move> callback)
        {
            // Radius: straight-line distance below Move.MovesToSteps(character, 2).
            IEnumerable<WalkOption> nearbyLoot = UnityEngine.Object.FindObjectsOfType<LootDrop>().Where(l => l.CanCollect && Vector3.Distance(l.transform.position, character.Position) < Move.MovesToSteps(character, 2)).Select(l => WalkOption.New(character, l.transform.position));

            // At most maxOptions candidates that pass the tile and follow-position checks reach
            // the path step.
            List<IMoveOption> validLoot = nearbyLoot.Where(o => o.IsValidTile && target.IsValidFollowPos(nearbyLoot, o.TilePos)).Take(maxOptions).Select<WalkOption, IMoveOption>(o => o).ToList();

            yield return owner.StartCoroutine(validLoot.ComputeMoves());

            // Next to a door the follower may spend only one move, so the loot must be that close;
            // otherwise all remaining moves are allowed.
            int maxMoves = target.NearbyDoor != null ? 1 : character.MovesLeft;
            // Takes the first fitting option in discovery order, not the nearest; a RequiredMoves
            // of -1 is skipped.
            IMoveOption loot = validLoot.Where(o => o.Move != null && o.Move.RequiredMoves != -1 && o.Move.RequiredMoves <= maxMoves).FirstOrDefault();
            if (character.CanMove && loot != null)
            {
                callback(loot.Move);
            }
            else
            {
                callback(null);
            }
        }

        /// <summary>
        /// Moves the follower onto an exit only once the leader stands on an evac point; returns
        /// null when there is no mission manager or current mission.
        /// </summary>
        public virtual IEnumerator TryEvac(int maxOptions, Action<Move> callback)
        {
            if (mgr == null || GameState.CurrentMission == null) { callback(null); yield break; }
            if (!mgr.IsPlayerOnEvacPoint(target.Character))
            {
                callback(null); yield break;
            }
            if (mgr.IsPlayerOnEvacPoint(character))
            {
                // Fall back to doing nothing - we're on the evac point too
                callback(new Move { Type = MoveType.Overwatch, Mover = character });
                yield break;
            }
            if (GameState.CurrentMission.CurrentStep == Scenario.Goal.Escape || GameState.CurrentMission.CurrentStep == Scenario.Goal.Escort)
            {
                // Nearest object tagged Exit within 10 units, taken through its Collider2D.
                Collider2D closest = GameObject.FindGameObjectsWithTag("Exit").Select(s => s.gameObject.GetComponent<Collider2D>()).Where(e => Vector3.Distance(e.transform.position, character.Position) < 10f).OrderBy(e => Vector3.Distance(e.transform.position, character.Position)).FirstOrDefault();
                List<ApproachOption> pool = new List<ApproachOption>();
                if (closest != null)
                {
                    // Create a 3x3 grid of targets with the exit tile as the center
                    for (int x = -1; x <= 1; x++)
                    {
                        for (int y = -1; y <= 1; y++)
                        {
                            Vector3 diff = new Vector3(x, y);
                            pool.Add(ApproachOption.New(character, closest.transform.position + diff, true));
                        }
                    }
                }

                List<IMoveOption> selected = new List<IMoveOption>();
                // The bound is re-read each pass, so attempts stop once i reaches the pool's
                // current size; rejected picks (unexplored, door or occupied tiles) still use up
                // an attempt.
                for (int i = 0; i < Mathf.Min(maxOptions, pool.Count); i++)
                {
                    ApproachOption o = pool.PopRandom();
                    if (o.Target.IsExploredAndNotDoor(target.AllDoors) && !o.Target.IsOccupied())
                    {
                        // Pick a random exit tile to try from and exclude the tile from further options
                        selected.Add(o);
                    }
                }
                yield return owner.StartCoroutine(selected.ComputeMoves());
                // Fewest path waypoints wins; options without a computed move sort last through
                // int.MaxValue, and if every move is null the check below returns null.
                IMoveOption option = selected.OrderBy(a => a.Move != null ? a.Move.Path.vectorPath.Count : int.MaxValue).FirstOrDefault();
                if (character.CanMove && option != null && option.Move != null)
                {
                    // We found a candidate move - do it
                    callback(option.Move);
                    yield break;
                }
            }

            // No candidates - do nothing
            callback(null);
        }

        /// <summary>
        /// Restricts options to door defense positions, then runs the safe-option search over all
        /// of them.
        /// </summary>
        public virtual IEnumerator TrySafeDoor(IEnumerable<WalkOption> options, string tag, bool allowStayPut, Action<Move> callback)
        {
            if (target.NearbyDoor != null)
            {
                // Keeps tiles with cover facing the door plane and within 5 units of it and of the
                // leader; see LeaderInfo.IsDoorDefensePos.
                List<WalkOption> doorOptions = options.Where(o => target.IsDoorDefensePos(character, o.TilePos)).ToList();
                yield return owner.StartCoroutine(debugGrid(doorOptions, tag + " - Door defense positions"));

                yield return owner.StartCoroutine(TrySafeOptions(doorOptions, doorOptions.Count(), tag + "+door ", allowStayPut, callback));
            }
            callback(null);
        }

        /// <summary>
        /// Offensive search: ranks tiles by nearness to the leader and to its dividing plane, then
        /// by path distance.
        /// </summary>
        public IEnumerator TryCluster(IEnumerable<WalkOption> options, int maxOptions, string tag, bool allowStayPut, Action<Move> callback)
        {
            // If no option lies on the correct side, the plane test is dropped rather than leaving
            // nothing to choose.
            bool hasNoOptionsOnCorrectSideOfLine = !target.Line.HasAnyOptionsOnCorrectSideOfLine(options);
            // Sort keys are rounded so near ties fall through to the plane distance: tiles 2.4 and
            // 1.6 from the leader both round to 2 and are then ordered by distance from the plane.
            // ToList runs the query before the reassignment, so the lambdas reading options still
            // see the input sequence.
            options = options.Where(o => target.IsValidFollowPos(options, o.TilePos, hasNoOptionsOnCorrectSideOfLine)).OrderBy(o => Mathf.RoundToInt(Vector3.Distance(target.Position, o.TilePos))).ThenBy(o => Mathf.RoundToInt(Mathf.Abs(target.Line.GetDistanceToPoint(options, o.TilePos)))).Take(maxOptions).ToList();

            // Fills PathDistance, which the acceptance tests and final sort read.
            yield return owner.StartCoroutine(options.ComputePathDistances());

            // Try to improve on staying put
            IEnumerable<WalkOption> closerOptions = options.Where(o => (allowStayPut && CanStayPutOffense(o)) || (!allowStayPut && IsImprovementOffense(o)));
            // With allowStayPut, any tile within MaxDistanceOffense path steps qualifies;
            // otherwise a tile must be strictly closer than the current pathDistance.
            closerOptions = sortAndFinalize(closerOptions);

            if (character.CanMove && closerOptions.Any())
            {
                WalkOption best = closerOptions.First();
                // Only the winner gets a full move computed.
                yield return owner.StartCoroutine(best.ComputeMove());
                callback(best.Move);
            }
            else
            {
                callback(null);
            }
        }


        /// <summary>
        /// Defensive counterpart of TryCluster with the same filtering and sorting, cover-aware
        /// acceptance, and debug stages between steps.
        /// </summary>
        public virtual IEnumerator TrySafeOptions(IEnumerable<WalkOption> options, int maxOptions, string tag, bool allowStayPut, Action<Move> callback)
        {
            bool hasNoOptionsOnCorrectSideOfLine = !target.Line.HasAnyOptionsOnCorrectSideOfLine(options);
            options = options.Where(o => target.IsValidFollowPos(options, o.TilePos, hasNoOptionsOnCorrectSideOfLine)).OrderBy(o => Mathf.RoundToInt(Vector3.Distance(target.Position, o.TilePos))).ThenBy(o => Mathf.RoundToInt(Mathf.Abs(target.Line.GetDistanceToPoint(options, o.TilePos)))).Take(maxOptions).ToList();

            yield return owner.StartCoroutine(debugGrid(options, tag + " - Options sorted+dropped"));
            yield return owner.StartCoroutine(options.ComputePathDistances());

            // Try to improve on staying put
            IEnumerable<WalkOption> closerOptions = options.Where(o => (allowStayPut && CanStayPutDefense(o)) || (!allowStayPut && IsImprovementDefense(o)));
            // Materialized so the debug event and the pick below see the same list.
            closerOptions = sortAndFinalize(closerOptions).ToList();

            yield return owner.StartCoroutine(debugGrid(closerOptions, tag + " - Options final"));

            if (character.CanMove && closerOptions.Any())
            {
                WalkOption best = closerOptions.First();
                yield return owner.StartCoroutine(best.ComputeMove());
                debugGrid(null, tag + " - Picked spot " + best.Move.Target);
                callback(best.Move);
            }
            else
            {
                callback(null);
            }
        }

        /// <summary>
        /// Hook for subclasses; the base returns options unchanged.
        /// </summary>
        public virtual IEnumerable<WalkOption> filter(IEnumerable<WalkOption> options)
        {
            return options;
        }

        /// <summary>
        /// OrderBy is stable, so equal path distances keep the order from the earlier distance
        /// sort.
        /// </summary>
        protected virtual IEnumerable<WalkOption> sortAndFinalize(IEnumerable<WalkOption> options)
        {
            return options.OrderBy(o => o.PathDistance);
        }

        /// <summary>
        /// Raises a DebugFollowGridEvent with a snapshot of the options (empty when null) and only
        /// finishes after a listener invokes its Callback, checked at the end of each frame.
        /// </summary>
        protected IEnumerator debugGrid(IEnumerable<WalkOption> options, string stage = null)
        {
            bool done = false;
            GameEvents.Events.instance.Raise(new DebugFollowGridEvent { Options = options != null ? options.ToArray() : new WalkOption[0], Stage = stage, Character = character, Callback = () => done = true });
            while (!done)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Path-distance caps for the stay-put tests; virtual so subclasses can change them.
        /// </summary>
        protected virtual int MaxDistanceOffense { get { return 2; } }
        protected virtual int MaxDistanceDefense { get { return 6; } }

        // Criteria to not move from current position
        protected bool CanStayPutOffense(WalkOption o)
        {
            return o.PathDistance <= MaxDistanceOffense;
        }

        // Valid to move to this position
        protected bool IsImprovementOffense(WalkOption o)
        {
            return o.PathDistance < pathDistance;
        }

        // Criteria to not move from current position
        protected bool CanStayPutDefense(WalkOption o)
        {
            // Acceptable means the option survives the leader's FilterAcceptable cover filter.
            bool goodDefensively = target.FilterAcceptable(o).Any();
            return o.PathDistance <= MaxDistanceDefense && goodDefensively;
        }

        // Valid to move to this position
        protected bool IsImprovementDefense(WalkOption o)
        {
            // Cover at the follower's own current tile.
            Cover freeCover = CoverGrouping.New(character, character.Position).GetSingleCover();
            bool goodDefenseForTarget = target.FilterAcceptable(WalkOption.StayPut(character, target.Character)).Any();
            bool goodDefenseForTargetIfIMove = target.FilterAcceptable(o).Any();

            // True when the follower has no cover where it stands, or when the leader's stay-put
            // check fails but this option passes.
            bool stuckWithGoodCover = freeCover.Type == CoverType.None || (!goodDefenseForTarget && goodDefenseForTargetIfIMove);

            // Generally we want to be somewhere we can stay put in for the next few turns
            // but sometimes we're stuck in so bad cover that defending the target is more
            // important than myself.
            bool okayForSelf = pathDistance > MaxDistanceDefense || stuckWithGoodCover;

            // Without that case, moving is allowed only once the follower is beyond
            // MaxDistanceDefense and the option is strictly closer. Example: pathDistance 8 and an
            // option at 5 with cover in place gives true; pathDistance 4 gives false whatever the
            // option.
            bool improvement = o.PathDistance < pathDistance || stuckWithGoodCover;
            return okayForSelf && improvement;
        }
    }
}
