using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Assets.Scripts.Auth;
using GServer;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace SelleRix.Tests
{
    /// <summary>
    /// For tests of the g-server clients: the g-server stand-in on a free loopback port, fresh PlayerPrefs,
    /// no session, and a coroutine host driven by the engine stand-in's player loop.
    /// </summary>
    public sealed class GServerStandIn : IDisposable
    {
        /// <summary>
        /// StartCoroutine needs a concrete component; this one carries nothing else.
        /// </summary>
        private sealed class Host : MonoBehaviour { }

        public readonly GServerState State;
        private readonly WebApplication server;
        private readonly string dataDir = Path.Combine(Path.GetTempPath(), "selrx-gs-" + Guid.NewGuid().ToString("N"));

        public GServerStandIn()
        {
            Player.Reset();
            // Each instance gets its own temp folder for saved data, which Dispose deletes again.
            Player.SetPersistentDataPath(dataDir);
            // Port 0 lets the system pick a free port; the bound address is read from Urls once
            // the server has started.
            server = GServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            server.StartAsync().GetAwaiter().GetResult();
            State = GServerApp.StateOf(server);
            GServerAPIConfig.ResetForTests(server.Urls.First() + "/api/v1");
            AuthSession.Instance.Clear();
            // Player.Reset above drops any previous host, so a new one is made.
            NewCoroutineHost();
        }

        public void Dispose()
        {
            GServerConnectivityService.ResetForTests();
            server.StopAsync().GetAwaiter().GetResult();
            AuthSession.Instance.Clear();
            Player.Reset();
            Directory.Delete(dataDir, true);
        }

        /// <summary>AuthRuntime.CoroutineHost, as the dispatcher sets it (again after a Player.Reset).</summary>
        public static void NewCoroutineHost()
        {
            AuthRuntime.CoroutineHost = new GameObject("Host").AddComponent<Host>();
        }

        /// <summary>Runs frames until the routine has ended (web requests complete between frames).</summary>
        public static void Run(IEnumerator routine)
        {
            bool done = false;
            AuthRuntime.CoroutineHost.StartCoroutine(Then(routine, () => done = true));
            RunUntil(() => done);
        }

        public static void RunUntil(Func<bool> condition)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // Each step advances 1/30 s of game time; the 30 s limit is measured in wall-clock
            // time.
            while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(30))
            {
                Player.Step(1f / 30f);
            }
            // The condition is checked once more, so a routine that ends on the last step still
            // passes.
            Assert.True(condition(), "the routine did not end");
        }

        private static IEnumerator Then(IEnumerator routine, Action onEnd)
        {
            yield return routine;
            // Not reached if the routine throws; RunUntil then fails after its 30 s.
            onEnd();
        }
    }
}
