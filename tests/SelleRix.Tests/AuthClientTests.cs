using System;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Auth;
using Assets.Scripts.Conf;
using GServer;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static SelleRix.Tests.GServerStandIn;

namespace SelleRix.Tests
{
    /// <summary>The g-server clients and the session, against the g-server stand-in on a free loopback port.</summary>
    public sealed class AuthClientTests : IDisposable
    {
        private readonly GServerStandIn gserver = new GServerStandIn();
        private GServerState state => gserver.State;

        public void Dispose()
        {
            gserver.Dispose();
        }

        private void Register(string name)
        {
            state.Register(name, name + "@example.org", "password123");
            state.VerifyEmail(state.LastVerificationToken(name + "@example.org"));
        }

        /// <summary>
        /// A nullable bool tells "not called yet" apart from "called with false". RunUntil waits
        /// until the callback has reported, and then success is required. The error text is
        /// ignored.
        /// </summary>
        private static void Sync(Action<Action<bool, string>> call)
        {
            bool? ok = null;
            call((success, error) => ok = success);
            RunUntil(() => ok.HasValue);
            Assert.True(ok.Value);
        }

        /// <summary>
        /// persist goes to SetTokens. The first test expects a session set with false to be gone
        /// after Restart.
        /// </summary>
        private void LogIn(string name, bool persist)
        {
            Register(name);
            ApiResult login = null;
            Run(GServerAPIClient.PostJson("/auth/login",
                JsonUtility.ToJson(new ApiLoginRequest { login = name, password = "password123" }), r => login = r));
            ApiTokenResponse tokens = JsonUtility.FromJson<ApiTokenResponse>(login.Body);
            AuthSession.Instance.SetTokens(tokens.access_token, tokens.refresh_token, persist);
        }

        /// <summary>A new start: PlayerPrefs read again from their file, the session built anew.</summary>
        private static void Restart()
        {
            Player.Reset();
            // Clearing the private static field makes the next AuthSession.Instance build a new
            // session. This only works while the field is named instance.
            typeof(AuthSession).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void ExpiredAccessTokenIsRefreshedOnceAndTheRequestRetriedWithoutPersistingTheSession()
        {
            LogIn("alice", false);
            string oldToken = AuthSession.Instance.AccessToken;
            // Expiring the tokens makes the first try at /users/me refused, so the client has to
            // refresh and retry for the call to succeed.
            state.ExpireAccessTokens("alice");

            ApiResult me = null;
            Run(GServerAPIClient.Get("/users/me", r => me = r));

            Assert.True(me.Success);
            Assert.Equal("alice", JsonUtility.FromJson<ApiUserProfileResponse>(me.Body).username);
            // A changed token shows that the refresh happened.
            Assert.NotEqual(oldToken, AuthSession.Instance.AccessToken);
            Restart();
            Assert.False(AuthSession.Instance.IsLoggedIn);
            // After the restart the token reads as an empty string, not null.
            Assert.Equal("", AuthSession.Instance.AccessToken);
        }

        [Fact]
        public void RefusedRefreshEndsTheSession()
        {
            LogIn("bob", true);
            state.ExpireAccessTokens("bob");
            // With no refresh tokens left, the refresh is refused. The 401 then reaches the
            // callback, and the session ends.
            state.RefreshTokens.Clear();

            ApiResult me = null;
            Run(GServerAPIClient.Get("/users/me", r => me = r));

            Assert.Equal(401, me.StatusCode);
            Assert.False(AuthSession.Instance.IsLoggedIn);
            Restart();
            // The session is still ended after the restart, even though it was set to persist.
            Assert.False(AuthSession.Instance.IsLoggedIn);
        }

        [Theory]
        [InlineData("", "anonymous_name.error_empty")]
        [InlineData("   ", "anonymous_name.error_empty")]
        [InlineData("abcdefghijklmnopqrstu", "anonymous_name.error_too_long")]
        [InlineData(" abcdefghijklmnopqrst ", null)]
        public void ShortNameRules(string name, string errorKey)
        {
            // Names are trimmed before the length check. Twenty letters with a space on each side
            // pass, twenty-one letters fail as too long, and blanks alone count as empty. The key
            // is null when the name passes.
            Assert.Equal(errorKey == null, AnonymousUserService.TryValidateShortName(name, out string key));
            Assert.Equal(errorKey, key);
        }

        [Fact]
        public void ShortLinkToAHostedListResolvesToTheList()
        {
            UrlShortsApi.CreateResult created = null;
            Run(UrlShortsApi.Create("gl=starter", (r, c) => created = c));
            UrlShortsApi.FetchResult fetched = null;
            Run(UrlShortsApi.Get(created.short_id, (r, f) => fetched = f));

            Assert.Equal("gl=starter", fetched.target);
            GameListApi.FetchResult hosted = null;
            // Substring(3) drops the "gl=" prefix, leaving "starter" as the list id.
            Run(GameListApi.Get(fetched.target.Substring(3), (r, f) => hosted = f));
            Assert.True(hosted.list.Count > 0);
        }
        [Fact]
        public void LocalPrefsAreImportedOnlyOnce()
        {
            LogIn("carol", false);
            UserConf first = new UserConf();
            first.MyGameSettings.TotalScore = 5;
            // This is set by hand so the first call imports. The second call runs with the flag
            // the first call cleared.
            AuthSession.Instance.PendingLocalImport = true;
            Sync(cb => UserPrefsSyncService.ImportLocalOnce(first, cb));
            Assert.False(AuthSession.Instance.PendingLocalImport);

            UserConf second = new UserConf();
            second.MyGameSettings.TotalScore = 9;
            Sync(cb => UserPrefsSyncService.ImportLocalOnce(second, cb));

            // The second import sends nothing. Its local 9 is replaced by the server's 5, and the
            // server keeps the 5 from the first import.
            Assert.Equal(5, second.GetTotalScoreValue());
            Assert.Equal(5, state.Users.Values.Single(u => u.Username == "carol").TotalScore);
        }
    }
}
