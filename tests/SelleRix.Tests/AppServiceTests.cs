/*
 * Checks that the beta counts as expired from the first instant of the new year, judged in UTC.
 */
using System;
using Assets.Scripts.App;
using Xunit;

namespace SelleRix.Tests
{
    public class AppServiceTests
    {
        [Theory]
        [InlineData("2026-12-31T23:59:59Z", false)]
        [InlineData("2027-01-01T00:00:00Z", true)]
        [InlineData("2027-01-01T00:30:00+01:00", false)]
        public void BetaEndsWithTheYear2026Utc(string when, bool expired)
        {
            // 00:30 at +01:00 becomes 23:30 UTC the day before, so it is not yet expired.
            Assert.Equal(expired, BetaLicenseService.IsExpiredAt(DateTimeOffset.Parse(when).UtcDateTime));
        }
    }
}
