using System.Collections.Generic;
using static Assets.Scripts.Auth.CollectibleApi;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Sort and filter the earned awards list for the SelleRix awards bar and gallery.
    /// Live session score is always shown as a synthetic
    /// coin row first; earned rows omit <c>coins</c> so the coin count stays pinned to the bar.
    /// </summary>
    public static class AwardsDisplayList
    {
        /// <summary>
        /// Compared case-insensitively, so "Coins" in earned data is also treated as the coin row.
        /// </summary>
        public const string CoinCode = "coins";

        public static List<CollectibleEntry> Build(
            IReadOnlyList<CollectibleEntry> earned,
            long totalScore)
        {
            var list = new List<CollectibleEntry>
            {
                new CollectibleEntry
                {
                    code = CoinCode,
                    name = CoinCode,
                    quantity = ClampScore(totalScore),
                    rating = int.MinValue,
                },
            };

            // A null list still returns the synthetic coin row.
            if (earned == null) return list;

            for (int i = 0; i < earned.Count; i++)
            {
                var entry = earned[i];
                // Null entries and quantities of zero or less are dropped. Surviving entries keep
                // their input order.
                if (entry == null || entry.quantity <= 0) continue;

                if (IsCoin(entry)) continue;

                list.Add(entry);
            }

            return list;
        }

        public static int ClampScore(long totalScore)
        {
            // For example, -5 becomes 0 and 3,000,000,000 becomes int.MaxValue.
            if (totalScore <= 0L) return 0;
            if (totalScore > int.MaxValue) return int.MaxValue;
            return (int)totalScore;
        }

        public static bool IsCoin(CollectibleEntry entry)
        {
            return entry != null
                && string.Equals(entry.code, CoinCode, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
