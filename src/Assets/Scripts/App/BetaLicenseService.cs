using System;

namespace Assets.Scripts.App
{
    /// <summary>
    /// The free beta licence ("BETA-FREE-TEST-2026", About box) ends with the year 2026:
    /// from 2027-01-01 00:00 UTC on the start shows the beta-expiry panel.
    /// </summary>
    public static class BetaLicenseService
    {
        private static readonly DateTime BetaEndUtc = new DateTime(2027, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static bool IsExpired()
        {
            return IsExpiredAt(DateTime.UtcNow);
        }

        /// <summary>The rule: expired at and after the end of the beta (UTC).</summary>
        public static bool IsExpiredAt(DateTime utcNow)
        {
            return utcNow.ToUniversalTime() >= BetaEndUtc;
        }
    }
}
