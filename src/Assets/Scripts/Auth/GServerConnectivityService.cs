/*
 * Tracks whether the game server answers its health endpoint by polling it from a coroutine on a
 * host MonoBehaviour. OnlineStateChanged is raised only when the flag changes, or when a test
 * override forces it. Monitoring probes at once and then every 30 seconds of real time, and
 * ProbeNow adds one probe on the same host. While online, two consecutive failures are needed to
 * go offline, and a single success goes online. A test override makes every probe report the
 * pinned value without touching the network.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Auth
{
    /// <summary>
    /// Легкий health-check; не блокирует авторизацию.
    /// </summary>
    public static class GServerConnectivityService
    {
        private const int ProbeTimeoutSeconds = 5;
        private const float PollIntervalSeconds = 30f;
        private const int FailuresBeforeOffline = 2;

        /// <summary>
        /// Starts false, so the server counts as offline until the first successful probe.
        /// </summary>
        private static bool isOnline;
        private static bool testOverrideActive;
        private static bool testOnlineValue;
        private static int consecutiveFailures;
        private static MonoBehaviour coroutineHost;
        private static Coroutine monitorRoutine;

        public static bool IsOnline => isOnline;
        public static event Action<bool> OnlineStateChanged;

        public static string HealthCheckUrl
        {
            get
            {
                string baseUrl = GServerAPIConfig.BaseUrl;
                const string suffix = "/api/v1";
                if (baseUrl.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    return baseUrl.Substring(0, baseUrl.Length - suffix.Length) + "/health";
                }
                return baseUrl.TrimEnd('/') + "/../health";
            }
        }

        /// <summary>
        /// A null host is ignored. Calling again stops the tracked routine and starts a fresh loop
        /// with an immediate probe.
        /// </summary>
        public static void StartMonitoring(MonoBehaviour host)
        {
            if (host == null)
            {
                return;
            }

            coroutineHost = host;
            if (monitorRoutine != null)
            {
                coroutineHost.StopCoroutine(monitorRoutine);
            }
            monitorRoutine = coroutineHost.StartCoroutine(MonitorRoutine());
        }

        /// <summary>
        /// After this, ProbeNow does nothing until monitoring is started again.
        /// </summary>
        public static void StopMonitoring()
        {
            if (coroutineHost != null && monitorRoutine != null)
            {
                coroutineHost.StopCoroutine(monitorRoutine);
            }
            monitorRoutine = null;
            coroutineHost = null;
        }

        public static void ProbeNow()
        {
            if (coroutineHost == null)
            {
                return;
            }
            coroutineHost.StartCoroutine(ProbeOnceRoutine());
        }

        /// <summary>
        /// Forced, so the event fires even when the value does not change; later probes keep
        /// reporting this value.
        /// </summary>
        public static void SetOnlineForTests(bool online)
        {
            testOverrideActive = true;
            testOnlineValue = online;
            SetOnlineState(online, force: true);
        }

        /// <summary>
        /// Clears the override and the counters without raising the event and without stopping a
        /// running monitor.
        /// </summary>
        public static void ResetForTests()
        {
            testOverrideActive = false;
            testOnlineValue = false;
            consecutiveFailures = 0;
            isOnline = false;
        }

        /// <summary>
        /// The first probe runs without waiting. WaitForSecondsRealtime keeps the interval
        /// independent of Time.timeScale.
        /// </summary>
        private static IEnumerator MonitorRoutine()
        {
            yield return ProbeOnceRoutine();
            while (true)
            {
                yield return new WaitForSecondsRealtime(PollIntervalSeconds);
                yield return ProbeOnceRoutine();
            }
        }

        private static IEnumerator ProbeOnceRoutine()
        {
            if (testOverrideActive)
            {
                SetOnlineState(testOnlineValue, force: true);
                yield break;
            }

            // With no device network, the probe counts as a failure without sending a request.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                RegisterProbeFailure();
                yield break;
            }

            string url = HealthCheckUrl;
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                request.timeout = ProbeTimeoutSeconds;
                yield return request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.Success &&
                    request.responseCode >= 200 &&
                    request.responseCode < 300)
                {
                    RegisterProbeSuccess();
                }
                else
                {
                    RegisterProbeFailure();
                }
            }
        }

        private static void RegisterProbeSuccess()
        {
            consecutiveFailures = 0;
            SetOnlineState(true);
        }

        /// <summary>
        /// Example while online: the first failure makes the count 1, below 2, so the state stays
        /// online; the second goes offline and raises the event. While already offline, each
        /// failure changes nothing.
        /// </summary>
        private static void RegisterProbeFailure()
        {
            consecutiveFailures++;
            if (isOnline && consecutiveFailures < FailuresBeforeOffline)
            {
                return;
            }
            SetOnlineState(false);
        }

        /// <summary>
        /// force bypasses the equality check, so subscribers are notified even for an unchanged
        /// value.
        /// </summary>
        private static void SetOnlineState(bool online, bool force = false)
        {
            if (!force && isOnline == online)
            {
                return;
            }
            isOnline = online;
            OnlineStateChanged?.Invoke(isOnline);
        }
    }
}
