/*
 * Plans a walk toward a target point for one character. ComputeMove is a coroutine that requests
 * an A* path, trims it to the steps the character can afford, backs off occupied end tiles and
 * MinDistance steps, and stores the result in Move. Init must run first (New does this), and it
 * resets Move to null. Callers read Move once the coroutine finishes; it stays null when the path
 * errored or no step remained.
 */
using System.Collections;
using UnityEngine;

namespace AI
{
    public class ApproachOption : IMoveOption
    {
        public Move Move { get; private set; }
        public Character Character { get; private set; }
        public Vector3 Target { get; private set; }
        public bool CanEndTurn { get; private set; }
        public int MinDistance { get; private set; }

        public static ApproachOption New(Character character, Vector3 target, bool canEndTurn = true, int minDistance = 0)
        {
            ApproachOption op = new ApproachOption();
            op.Init(character, target, canEndTurn, minDistance);
            return op;
        }

        public void Init(Character character, Vector3 target, bool canEndTurn, int minDistance)
        {
            Character = character;
            Target = target;
            CanEndTurn = canEndTurn;
            MinDistance = minDistance;
            Move = null;
        }

        /// <summary>
        /// A request goes out when Time.time reaches stopTime, so the first one is sent at once and
        /// a repeat only after AITuning.loopBreakTime passes without a result. The callback sets
        /// the captured isReady flag. On a path error, or when trimming leaves no steps, isReady is
        /// not set and the loop keeps waiting.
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
                    AstarPath.StartPath(Pathfinding.ABPath.Construct(Character.Position, Target, 
                        (p) => {
                        if (p.error)
                        {
                            Debug.LogWarning("there was a problem with the path");
                        }
                        else
                        {
                            // figure out how far we can move
                            int aps = (CanEndTurn) ? Character.MovesLeft : 1; 
                            // With CanEndTurn false only one move point is spent, and
                            // Move.MovesToSteps turns that budget into a step count.
                            int movesLeft = Move.MovesToSteps(Character, aps);
                            int maxSteps = Mathf.Min(p.vectorPath.Count, movesLeft);
                            int steps = maxSteps;
                            // Walk back from the furthest reachable waypoint past occupied tiles.
                            // Example: a path of 10 points with 6 affordable steps, where point
                            // index 5 is occupied and index 4 is free, gives 5 steps.
                            if (steps > 0 && AIUtil.IsOccupied(p.vectorPath[steps - 1]))
                            {
                                while (steps > 0 && AIUtil.IsOccupied(p.vectorPath[steps - 1]))
                                {
                                    steps--;
                                }
                            }
                            // Then give up steps until MinDistance separates the stop from the
                            // affordable maximum. With MinDistance 2, the example above ends at 4
                            // steps, since 6 minus 5 is only 1.
                            while (maxSteps - steps < MinDistance)
                            {
                                steps--;
                            }

                            // only start new path from end of our tile range if our steplength allows
                            if (steps > 0)
                            {
                                // When the path runs past the stopping point, a second path is
                                // requested to that waypoint so that Move's Path ends where the
                                // character stops. Otherwise the full path already ends there.
                                if (p.vectorPath.Count > steps)
                                {
                                    // create a new path from those tiles
                                    AstarPath.StartPath(Pathfinding.ABPath.Construct(Character.Position, p.vectorPath[steps - 1], 
                                        (p2) => {
                                        Move = new Move()
                                        {
                                            Mover = Character,
                                            Type = MoveType.Walk,
                                            Path = p2,
                                            Target = p.vectorPath[steps-1]
                                        };                                    
                                        isReady = true;
                                    }), false);
                                }
                                else
                                {
                                    Move = new Move()
                                    {
                                        Mover = Character,
                                        Type = MoveType.Walk,
                                        Path = p,
                                        Target = p.vectorPath[steps-1]
                                    }; 
                                    isReady = true;                               
                                }
                            }
                        }
                        }), false);
                    counter ++;
                    stopTime = Time.time + AITuning.loopBreakTime;
                    // The second request ends the loop at once without waiting for its reply, so
                    // the coroutine can finish with Move still null. A late callback may still set
                    // it.
                    if (counter > 1)
                    {
                        Debug.LogErrorFormat("Path from {0} to {1} never returned so trying again {2}", Character.Position, Target, counter);
                        break;
                    }

                }
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
