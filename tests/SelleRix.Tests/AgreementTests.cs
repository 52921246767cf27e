using System;
using Assets.Scripts.App;
using Assets.Scripts.Auth;
using UnityEngine;
using Xunit;

namespace SelleRix.Tests
{
    /// <summary>The account's terms of use, accepted through the g-server stand-in on a free loopback port.</summary>
    public sealed class AgreementTests : IDisposable
    {
        private readonly GServerStandIn server = new GServerStandIn();

        public void Dispose()
        {
            server.Dispose();
        }

        [Fact]
        public void LoggedInUserAcceptsTheTermsSilentlyThroughTheServer()
        {
            // Expects no acceptance to be needed before the session holds any tokens.
            Assert.False(UserAgreementService.NeedsAcceptance());
            server.State.Register("carol", "carol@example.org", "password123");
            server.State.VerifyEmail(server.State.LastVerificationToken("carol@example.org"));
            ApiResult login = null;
            GServerStandIn.Run(GServerAPIClient.PostJson("/auth/login",
                JsonUtility.ToJson(new ApiLoginRequest { login = "carol", password = "password123" }), r => login = r));
            ApiTokenResponse tokens = JsonUtility.FromJson<ApiTokenResponse>(login.Body);
            // With false, the tokens are kept for this run only.
            AuthSession.Instance.SetTokens(tokens.access_token, tokens.refresh_token, false);
            Assert.True(UserAgreementService.NeedsAcceptance());

            bool accepted = false;
            GServerStandIn.Run(UserAgreementService.AutoAcceptSilentlyIfNeeded(ok => accepted = ok));

            Assert.True(accepted);
            Assert.False(UserAgreementService.NeedsAcceptance());
            ApiResult me = null;
            GServerStandIn.Run(GServerAPIClient.Get("/users/me", r => me = r));
            // The profile shows the version the silent accept stored.
            Assert.Equal("1.0", JsonUtility.FromJson<ApiUserProfileResponse>(me.Body).terms_version);
        }
    }
}
