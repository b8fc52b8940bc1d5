/*
 * Scores one candidate tile for an AI character. Each WalkOption holds the tile, the target it
 * would attack from there, and its hit and safety chances; it later gains a path distance, a
 * walking Move and a best reply per opponent. The Init overloads fill in the tactical numbers
 * through AIUtil, and the ComputePathDistance, ComputeMove and ComputeLookahead coroutines fill in
 * the rest over several frames. Utility is recalculated by AIUtil.GetUtility on every read and
 * drives CompareTo, so sorting a list puts the highest-scoring option first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace AI
{
    public class WalkOption : IMoveOption, IComparable
    {
        /// <summary>
        /// Time budget in milliseconds that ComputeLookahead may spend before it yields a frame.
        /// </summary>
        private const double maxBatchMs = 200;
        private Stopwatch batchTimer;
        
        public Move Move { get; private set; }
        public IEntity Target { get; private set; }
        public Character Character { get; private set; }
        public Dictionary<IEntity, WalkOption> Lookahead { get; set; }
        public Vector3 TilePos { get; private set; }
        public Vector3 TargetPos { get; private set; }

        public bool IsInRange { get; private set; }
        public bool EndsTurn { get; private set; }
        public int ChanceOfHit { get; private set; }
        public int ChanceOfSafety { get; private set; }
        public int PathDistance { get; private set; }
        public bool IsValidTile { get; private set; }
        /// <summary>
        /// Hit chance result from the Init overloads; Init(WalkOption) copies it by reference.
        /// </summary>
        private HitChance hit;

        private float? _utility;

        public static WalkOption New(Character character, Vector3 tilePos, WalkOption targetSim, bool endsTurn)
        {
            WalkOption op = new WalkOption();
            op.Init(character, tilePos, targetSim, endsTurn);
            return op;
        }

        public static WalkOption New(Character character, Vector3 tilePos, bool endsTurn = false)
        {
            WalkOption op = new WalkOption();
            op.Init(character, tilePos, endsTurn);
            return op;
        }        

        public static WalkOption New(Character character, Vector3 tilePos, bool endsTurn, IEntity target)
        {
            WalkOption op = new WalkOption();
            op.Init(character, tilePos, endsTurn, target);
            return op;
        }

        /// <summary>
        /// Option for not moving. IsValidTile is forced true, so the character's current tile is
        /// valid whatever the occupancy check in Init returned.
        /// </summary>
        public static WalkOption StayPut(Character character, IEntity target)
        {
            WalkOption op = new WalkOption();
            op.Init(character, character.Position, false, target);
            op.IsValidTile = true;
            return op;
        }

        public static WalkOption New(WalkOption orig)
        {
            WalkOption op = new WalkOption();
            op.Init(orig);
            return op;
        }

        /// <summary>
        /// Copies orig field by field. Lookahead and hit are shared with orig rather than
        /// duplicated, and the cached utility is cleared.
        /// </summary>
        public void Init(WalkOption orig)
        {
            _utility = null;
            Character = orig.Character;
            Target = orig.Target;
            TargetPos = orig.TargetPos;
            TilePos = orig.TilePos;
            EndsTurn = orig.EndsTurn;
            Move = orig.Move;
            Lookahead = orig.Lookahead;
            PathDistance = orig.PathDistance;
            IsValidTile = orig.IsValidTile;
            IsInRange = orig.IsInRange;
            ChanceOfHit = orig.ChanceOfHit;
            ChanceOfSafety = orig.ChanceOfSafety;
            hit = orig.hit;
        }

        /// <summary>
        /// Scores this character on tilePos against targetSim's character standing on targetSim's
        /// tile, as one step of lookahead. Safety is judged with only that single opponent option
        /// in the map.
        /// </summary>
        public void Init(Character character, Vector3 tilePos, WalkOption targetSim, bool endsTurn)
        {
            Character = character;
            Target = targetSim.Character;
            TargetPos = targetSim.TilePos;
            TilePos = tilePos;
            EndsTurn = endsTurn;
            Move = null;
            Lookahead = null;
            PathDistance = 0;
            IsValidTile = !AIUtil.IsOccupied(tilePos);	
            hit = AIUtil.GetCachedHitChance(character, tilePos, Target, TargetPos);
            IsInRange = !hit.OutOfRange;       
            ChanceOfHit = hit.ChanceToHit;
            ChanceOfSafety = AIUtil.GetSafetyChance(tilePos, character, new Dictionary<IEntity, WalkOption>() {{Target, targetSim}});
        }  	

        /// <summary>
        /// Lets AIUtil.FindBestTarget pick the target from tilePos. If it returns null, Target
        /// stays null and the range, hit and safety values stay at false or zero.
        /// </summary>
        public void Init(Character character, Vector3 tilePos, bool endsTurn)
        {
            Character = character;
            Target = null;
            TargetPos = Vector3.zero;
            TilePos = tilePos;
            EndsTurn = endsTurn;
            Move = null;
            Lookahead = null;
            PathDistance = 0;
            IsInRange = false;       
            ChanceOfHit = 0;
            ChanceOfSafety = 0;
            IsValidTile = !AIUtil.IsOccupied(tilePos);
            hit = AIUtil.FindBestTarget(character, tilePos);
            if (hit != null)
            {
                Target = hit.Defender;
                TargetPos = hit.DefendLocation;
                IsInRange = hit != null ? !hit.OutOfRange : false;       
                ChanceOfHit = hit != null ? hit.ChanceToHit : 0;
                ChanceOfSafety = AIUtil.GetSafetyChance(tilePos, character, null);
            }
        }         

        /// <summary>
        /// Scores tilePos against a given target. Safety is always computed, but hit chance only
        /// for a Character on another team. For an ally, a non-Character or null, IsInRange stays
        /// false and ChanceOfHit stays zero.
        /// </summary>
        public void Init(Character character, Vector3 tilePos, bool endsTurn, IEntity target)
        {
            Character = character;
            Target = target;
            TargetPos = target != null ? target.Position : Vector3.zero;
            TilePos = tilePos;
            EndsTurn = endsTurn;
            Move = null;
            Lookahead = null;
            PathDistance = 0;
            IsInRange = false;       
            ChanceOfHit = 0;
            ChanceOfSafety = AIUtil.GetSafetyChance(tilePos, character, null);
            hit = null;
            IsValidTile = !AIUtil.IsOccupied(tilePos);
            if (target != null && target is Character && !(target as Character).IsSameTeam(character))
            {
                hit = AIUtil.GetCachedHitChance(character, tilePos, target, target.Position);
            }
            if (hit != null)
            {
                Target = hit.Defender;
                TargetPos = hit.DefendLocation;
                IsInRange = hit != null ? !hit.OutOfRange : false;       
                ChanceOfHit = hit != null ? hit.ChanceToHit : 0;
            }            
        }

        /// <summary>
        /// Polls for the path length from TilePos to TargetPos and reissues the request every
        /// AITuning.loopBreakTime until the callback arrives. Unlike ApproachOption it never gives
        /// up; from the second request on it only logs.
        /// </summary>
        public IEnumerator ComputePathDistance()
        {
            float stopTime = Time.time;
            int counter = 0;
            bool isDone = false;
            while (isDone == false)
            {
                if (Time.time >= stopTime)
                {
                    AIUtil.GetPathDistance(TilePos, TargetPos, (len) => 
                    {
                        PathDistance = len;
                        isDone = true;
                    });
                    counter ++;
                    stopTime = Time.time + AITuning.loopBreakTime;
                    if (counter > 1)
                    {
                        Debug.LogError("Path never returned so trying again " + counter);
                    }
                }
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Builds a walking Move from the character's position to TilePos. The callback sets
        /// isReady even on a path error, so the coroutine ends after the first reply, and in that
        /// case Move stays null.
        /// </summary>
        public IEnumerator ComputeMove()
        {
            float stopTime = Time.time;
            int counter = 0;
            bool isReady = false;
            while (isReady == false)
            {
                if (Time.time >= stopTime)
                {
                    AstarPath.StartPath(Pathfinding.ABPath.Construct(Character.Position, TilePos, (p) => 
                    {
                        if (p.error)
                        {
                            Debug.LogWarning("there was a problem with the path");
                        }
                        else
                        {
                            Move = new Move()
                            {
                                Mover = Character,
                                Type = MoveType.Walk,
                                Path = p,
                                Target = TilePos
                            };
                        }
                        isReady = true;
                    }), false);
                    counter ++;
                    stopTime = Time.time + AITuning.loopBreakTime;
                    if (counter > 1)
                    {
                        Debug.LogError("Path never returned so trying again " + counter);
                    }

                }
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// For each opposing character, finds its best reply if this option were taken: staying
        /// put, or moving to any reachable tile other than this option's TilePos. Each reply is
        /// scored by AIUtil.GetUtility against this option. The WalkOptions in the lists are
        /// re-initialised in place, so the winner is copied before a later pass overwrites it.
        /// Finally, ChanceOfSafety drops to the safety computed with those replies whenever that
        /// value is lower.
        /// </summary>
        public IEnumerator ComputeLookahead(Dictionary<IEntity, List<WalkOption>> allCharReachable)
        {              
            Lookahead = new Dictionary<IEntity, WalkOption>();
            batchTimer = Stopwatch.StartNew();            
            foreach (KeyValuePair<IEntity, List<WalkOption>> pair in allCharReachable)
            {
                Character playerChar = pair.Key as Character;
                List<WalkOption> reachable = pair.Value;
                Lookahead.Add(playerChar, null);
                WalkOption stayPutOption = WalkOption.New(playerChar, playerChar.Position, this, false);
                float stayPutUtility = AIUtil.GetUtility(stayPutOption);
                WalkOption bestMove = null;
                // Staying put is the score a move must strictly beat; a tie keeps staying put.
                float bestUtility = stayPutUtility;
                foreach (WalkOption reach in reachable)
                {
                    if (!Utils.Approximately(reach.TilePos, this.TilePos))
                    {
                        reach.Init(playerChar, reach.TilePos, this, false);
                        float utility = AIUtil.GetUtility(reach);
                        if (utility > bestUtility)
                        {
                            bestMove = reach;
                            bestUtility = utility;
                        }
                        // The check runs after every evaluated tile, so a batch overruns the 200
                        // ms budget by at most one tile before yielding.
                        if (batchTimer.Elapsed.TotalMilliseconds > maxBatchMs)
                        {            
                            yield return new WaitForEndOfFrame();
                            batchTimer = Stopwatch.StartNew();
                        }
                    }

                }
                // ensure that we have at least one entry
                if (bestMove == null)
                {
                    Lookahead[playerChar] = stayPutOption;
                }
                else
                {
                    Lookahead[playerChar] = WalkOption.New(bestMove);
                }
                bestMove = null;
            }
            ChanceOfSafety = Mathf.RoundToInt(Mathf.Min(ChanceOfSafety, AIUtil.GetSafetyChance(TilePos, Character, Lookahead)));
        }
        public float Utility
        {
            get
            {
                return AIUtil.GetUtility(this);
            }
        }

        /// <summary>
        /// Higher utility sorts first. Example: this at 3.2 and other at 7.9 gives round(4.7) = 5,
        /// which places this after other. Differences under 0.5 round to 0 and count as equal.
        /// </summary>
        public int CompareTo(WalkOption other)
        {
            return Mathf.RoundToInt(other.Utility - this.Utility);
        }

        /// <summary>
        /// Against any object that is not a WalkOption, this option sorts first.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is WalkOption)
            {
                return this.CompareTo((WalkOption)obj);
            }

            return -1;
        }
    }
}
