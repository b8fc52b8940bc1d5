/*
 * Holds fixed AI tuning values and derives weights from the battle state. GetHitChanceWeight picks
 * a positioning weight from the character's strategy and its side's share of visible health. The
 * two lookahead properties narrow the search as more characters stay alive. GetPriorityWeight
 * returns a weight for a priority; for defense-first strategies it also rewrites an offense
 * priority's fitness callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AI
{
    public static class AITuning
    {
        /// <summary>
        /// Holds one weight per health band: GetHitChanceWeight returns Losing below a 0.33 allied
        /// share of visible health, Equal below 0.66, and Winning otherwise.
        /// </summary>
        public struct HitChanceWeight
        {
            public float Winning;
            public float Equal;
            public float Losing;
        }

        public const float loopBreakTime = 2.0f;
        public const float MinBlindApproachDistance = 30.0f;
        public const int TerribleShot = 20;
        public const int TerribleSafety = 20;
        public const int GoodUtility = 50;
        public const float SquadFlankingBonus = 1.5f;
        public const int MaxOptions = 16;
        const int minLookaheadOptions = 0;
        const int maxLookaheadOptions = 30;
        const int minPlayerLookaheadOptions = 0;
        const int maxPlayerLookaheadOptions = 30;
        const int minParticipantCount = 2;
        const int maxParticipantCount = 7;

        /// <summary>
        /// GetPriorityWeight reads this as the goal hit chance in the offense fitness callback. It
        /// has no Default key, so the strategy passed in must be a concrete one.
        /// </summary>
        public static Dictionary<Strategy, int> OffenseGoals = new Dictionary<Strategy, int> { { Strategy.Safe,  50 }, { Strategy.Medium, 40 }, { Strategy.Aggressive, 30 }};
        public static Dictionary<Strategy, int> DefenseGoals = new Dictionary<Strategy, int> { { Strategy.Safe, 35 }, { Strategy.Medium, 20 }, { Strategy.Aggressive, 0 }};
        public static Dictionary<Strategy, HitChanceWeight> PositioningGoals = new Dictionary<Strategy, HitChanceWeight>
        {
            { Strategy.Safe,       new HitChanceWeight() { Winning = 0.05f, Equal = 0.15f, Losing = 0.2f } },
            { Strategy.Medium,     new HitChanceWeight() { Winning = 0.2f,  Equal = 0.5f,  Losing = 0.6f } },
            { Strategy.Aggressive, new HitChanceWeight() { Winning = 0.4f,  Equal = 0.7f,  Losing = 0.8f } },
        };

        public static float GetHitChanceWeight(Character character)
        {
            Strategy attackStrategy;

            // A missing asset or the Default strategy falls back to Medium, which also keeps the
            // table lookup below from missing its key.
            if (character.Asset == null || character.Asset.AIPositioning == Strategy.Default)
            {
                attackStrategy = Strategy.Medium;
            }
            else
            {
                attackStrategy = character.Asset.AIPositioning;
            }
            float alliesHealth = AIUtil.GetVisible(character, character.Tag).Sum(c => c.Health);
            float enemiesHealth = AIUtil.GetVisible(character, character.EnemyTeamTag).Sum(c => c.Health);
            float totalHealth = alliesHealth + enemiesHealth;
            // Example: allies with 30 health and enemies with 70 give 0.3, the Losing band. With
            // no visible health at all the division yields NaN, both comparisons below are false,
            // and Winning is returned.
            float percentWinning = alliesHealth / totalHealth;

            HitChanceWeight weights = PositioningGoals[attackStrategy];

            if (percentWinning < 0.33f)
            {
                return weights.Losing;
            }
            else if (percentWinning < 0.66f)
            {
                return weights.Equal;
            }
            return weights.Winning;
        }

        public static int MaxLookaheadOptions
        {
            get
            {
                // InverseLerp clamps to 0..1, so two or fewer live characters give 30 options and
                // seven or more give 0. Four live characters give 0.4, inverted to 0.6, which
                // rounds to 18.
                float normalized = 1.0f - Mathf.InverseLerp(minParticipantCount, maxParticipantCount, BattleManager.GetLive().Count());
                return Mathf.RoundToInt(Mathf.Lerp(minLookaheadOptions, maxLookaheadOptions, normalized));
            }
        }

        public static int MaxOppLookaheadOptions
        {
            get
            {
                // Uses the same mapping as MaxLookaheadOptions with its own bounds, which hold the
                // same values.
                float normalized = 1.0f - Mathf.InverseLerp(minParticipantCount, maxParticipantCount, BattleManager.GetLive().Count());
                return Mathf.RoundToInt(Mathf.Lerp(minPlayerLookaheadOptions, maxPlayerLookaheadOptions, normalized));
            }
        }

        /// <summary>
        /// Returns fixed weights of 0.5, 0.3 and 0.2 for the primary, secondary and any other
        /// priority.
        /// </summary>
        public static float GetPriorityWeightOld(Priority priority, StrategyType strategyPriority, StrategyType strategy2ndPriority)
        {
            if (priority.Type == strategyPriority)
                return 0.5f;
            else if (priority.Type == strategy2ndPriority)
                return 0.3f;
            else
                return 0.2f;

        }

        public static float GetPriorityWeight(Priority priority, float chanceOfHit, Strategy attackStrategy, StrategyType strategyPriority, StrategyType strategy2ndPriority)
        {
            // Only defense-first strategies get the rewritten fitness and the 0.4, 0.35 and 0.25
            // weights.
            if (strategyPriority != StrategyType.Defense)
                return GetPriorityWeightOld(priority, strategyPriority, strategy2ndPriority);
            if (priority.Type == StrategyType.Offense)
            {
                // As a side effect this replaces the caller's fitness callback and captures
                // chanceOfHit; the Clamp keeps the result in 0..150. Example: a Medium goal of 40
                // and a chance of 70 give -30, so fitness is 130, while a chance of 10 gives 30,
                // so fitness is 70.
                priority.FitnessFunc = delegate () {
                    return 100 - Mathf.Clamp(OffenseGoals[attackStrategy] - chanceOfHit, -50, 100);
                };
            }
            if (priority.Type == strategyPriority)
            {
                return 0.4f;
            }
            else if (priority.Type == strategy2ndPriority)
            {
                return 0.35f;
            }
            else
            {
                return 0.25f;
            }
        }
    }
}
