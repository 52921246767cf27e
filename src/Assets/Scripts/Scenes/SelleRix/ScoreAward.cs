using System;
using Assets.Scripts.Conf;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Sessions awarding scores and their point formula.
    ///
    /// Points at a solved target vertex:
    ///   cBest = best solution size
    ///   cUser = user solution size
    ///   points = cBest + (cUser &lt; cBest ? cBest - cUser : 0)
    /// </summary>
    public static class ScoreAward
    {
        public const int OpenTargetPoints = 1;
        public const int ValueOnlyDivisor = 3;
        public const int ValueOnlyMinPoints = 1;

        public static bool ShouldAwardPoints(FieldSessionMode sessionMode)
        {
            return FieldBackgroundConfig.AwardsScore(sessionMode);
        }

        /// <param name="hasTargetLocation">
        /// When false (no &lt;target/&gt; vertex), points are cBest / 3, at least 1.
        /// </param>
        public static int ComputePoints(int cBest, int cUser, bool hasRequiredTargetValue = true, bool hasTargetLocation = true)
        {
            // This is checked before any clamping, so a solve without a required target value
            // always earns 1 point, whatever the sizes.
            if (!hasRequiredTargetValue)
                return OpenTargetPoints;
            if (cBest < 0)
                cBest = 0;

            // Example: cBest 10 gives 3 and cBest 2 gives 1.
            if (!hasTargetLocation)
                return Math.Max(ValueOnlyMinPoints, cBest / ValueOnlyDivisor);

            // A negative user size earns no bonus.
            if (cUser < 0)
                return cBest;

            // Example: with cBest 10, cUser 7 gives 13 and cUser 12 gives 10.
            int bonus = cUser < cBest ? cBest - cUser : 0;
            return cBest + bonus;
        }

        /// <summary>
        /// Takes cBest from game.gv first, then from solComplexity, then from cUser, each clamped
        /// at 0. When it falls back to a non-negative cUser, cBest equals cUser and the bonus is
        /// zero.
        /// </summary>
        public static int ResolveCBest(Game game, int cUser, Func<Game, int?> solComplexity = null)
        {
            if (game != null && game.gv.HasValue)
                return Math.Max(0, game.gv.Value);

            if (solComplexity != null && game != null)
            {
                var g = solComplexity(game);
                if (g.HasValue)
                    return Math.Max(0, g.Value);
            }

            return Math.Max(0, cUser);
        }
    }
}
