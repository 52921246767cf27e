using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Assets.Scripts.App;
using Assets.Scripts.Auth;
using GServer;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace SelleRix.Tests
{
    /// <summary>The account's terms of use, accepted through the g-server stand-in on a free loopback port.</summary>
    public sealed class AgreementTests : IDisposable
    {
        private sealed class Host : MonoBehaviour { }

        private readonly WebApplication server;
        private readonly GServerState state;
        private readonly string dataDir = Path.Combine(Path.GetTempPath(), "selrx-terms-" + Guid.NewGuid().ToString("N"));

        public AgreementTests()
        {
            Player.Reset();
            Player.SetPersistentDataPath(dataDir);
            server = GServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            server.StartAsync().GetAwaiter().GetResult();
            state = GServerApp.StateOf(server);
            GServerAPIConfig.ResetForTests(server.Urls.First() + "/api/v1");
            AuthSession.Instance.Clear();
        }

        public void Dispose()
        {
            server.StopAsync().GetAwaiter().GetResult();
            AuthSession.Instance.Clear();
            Player.Reset();
            Directory.Delete(dataDir, true);
        }

        private static void Run(IEnumerator routine)
        {
            bool done = false;
            new GameObject("Host").AddComponent<Host>().StartCoroutine(Then(routine, () => done = true));
            Stopwatch clock = Stopwatch.StartNew();
            while (!done && clock.Elapsed < TimeSpan.FromSeconds(30))
            {
                Player.Step(1f / 30f);
            }
            Assert.True(done, "the routine did not end");
        }

        private static IEnumerator Then(IEnumerator routine, Action onEnd)
        {
            yield return routine;
            onEnd();
        }

        [Fact]
        public void LoggedInUserAcceptsTheTermsSilentlyThroughTheServer()
        {
            Assert.False(UserAgreementService.NeedsAcceptance());
            state.Register("carol", "carol@example.org", "password123");
            state.VerifyEmail(state.LastVerificationToken("carol@example.org"));
            ApiResult login = null;
            Run(GServerAPIClient.PostJson("/auth/login",
                JsonUtility.ToJson(new ApiLoginRequest { login = "carol", password = "password123" }), r => login = r));
            ApiTokenResponse tokens = JsonUtility.FromJson<ApiTokenResponse>(login.Body);
            AuthSession.Instance.SetTokens(tokens.access_token, tokens.refresh_token, false);
            Assert.True(UserAgreementService.NeedsAcceptance());

            bool accepted = false;
            Run(UserAgreementService.AutoAcceptSilentlyIfNeeded(ok => accepted = ok));

            Assert.True(accepted);
            Assert.False(UserAgreementService.NeedsAcceptance());
            ApiResult me = null;
            Run(GServerAPIClient.Get("/users/me", r => me = r));
            Assert.Equal("1.0", JsonUtility.FromJson<ApiUserProfileResponse>(me.Body).terms_version);
        }
    }
}
