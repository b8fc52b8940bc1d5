/*
 * Pairs a strategy type with a fitness callback and fit and unfit moves.
 */
using System;

namespace AI
{
    public class Priority
    {
        public StrategyType Type;
        public Func<float> FitnessFunc;
        public Move FitMove;
        public Move UnfitMove;
    }
}
