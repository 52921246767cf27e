/*
 * Returns true only when online after startup, and only if connectivity was not yet initialized or
 * the previous state was offline.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    public static class CompetitionHudRefresh
    {
        public static bool ShouldRefreshOnOnlineChange(
            bool online,
            bool connectivityInitialized,
            bool wasOnline,
            bool startupComplete)
        {
            if (!online || !startupComplete)
                return false;

            return !connectivityInitialized || !wasOnline;
        }
    }
}
