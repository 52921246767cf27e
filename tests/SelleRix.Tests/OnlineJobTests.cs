using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Auth;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix;
using GServer;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace SelleRix.Tests
{
    /// <summary>Account, anonymous name, competitions, archive and online status through the host's scene, against the g-server stand-in.</summary>
    public sealed class OnlineJobTests : IDisposable
    {
        private readonly GServerStandIn server = new GServerStandIn();
        /// <summary>
        /// Set by each test's start and read by CurrentGame and StartAtTheMailbox.
        /// </summary>
        private DispatcherScript disp;

        private GServerState State
        {
            get { return server.State; }
        }

        public void Dispose()
        {
            server.Dispose();
        }

        [Fact]
        public void LoginRefusesAWrongPasswordAndAnUnverifiedEMailThenRefreshesAnExpiredToken()
        {
            State.Register("erin", "erin@example.org", "password123");
            disp = HostScene.StartToBoard("Erin");
            if (disp == null)
                return;
            LogIn("erin@example.org", "password123");
            // A login with an unverified address is refused, and the screen moves to the verify
            // form with the email already filled in.
            Assert.Equal(HexLocalization.Get("auth.error_email_not_verified"), Status());
            Assert.Equal("erin@example.org", Input("VerifyForm/auth_field_email"));

            State.VerifyEmail(State.LastVerificationToken("erin@example.org"));
            HostScene.Run("click VerifyForm/auth_back_to_login");
            LogIn("erin", "wrong-password");
            Assert.Equal(HexLocalization.Format("auth.error_login_failed", "detail", "Invalid login or password"), Status());
            // Back while the server still holds the login: the account screen takes the next login.
            lock (State.Gate)
            {
                HostScene.Run("click auth_login");
                HostScene.Run("click auth_back");
            }
            LogIn("erin", "password123");
            Assert.Equal(HexLocalization.Get("auth.status_logged_in"), Status());

            // The access token expires; renaming the account refreshes it and goes through.
            string expired = AuthSession.Instance.AccessToken;
            // ExpireAccessTokens returns how many tokens it expired, so a positive count shows the
            // session's token is stale.
            Assert.True(State.ExpireAccessTokens("erin") > 0);
            HostScene.Run("click LoggedInPanel/auth_change_player_name");
            HostScene.Run("type ChangeNameRegistered/auth_field_username erin2");
            Act("click auth_change_name_save");
            Assert.Equal(HexLocalization.Get("auth.status_profile_updated"), Status());
            // A different access token after the rename shows that the refresh happened inside
            // that request.
            Assert.NotEqual(expired, AuthSession.Instance.AccessToken);
            Assert.Contains("text UserInfo: erin2", HostScene.Screen());
        }

        [Fact]
        public void RegisterChecksThePasswordsThenVerifiesWithTheMailedCode()
        {
            disp = HostScene.StartToBoard("Fred");
            if (disp == null)
                return;
            HostScene.Run("click LoginProfileButton");
            HostScene.Run("click auth_show_register");
            HostScene.Run("type RegisterForm/auth_field_username fred");
            HostScene.Run("type RegisterForm/auth_field_email fred@example.org");
            HostScene.Run("click AgeConfirmToggle/Checkbox");
            Register("secret12", "secret13");
            // A mismatch and a too-short password are each rejected on the status line. Only the
            // third pair registers the account and opens the verify form.
            Assert.Equal(HexLocalization.Get("auth.error_password_mismatch"), Status());
            Register("short", "short");
            Assert.Equal(HexLocalization.Get("auth.error_password_too_short"), Status());
            Register("secret12", "secret12");
            Assert.Equal(HexLocalization.Get("auth.status_register_success"), Status());
            Assert.Equal("fred@example.org", Input("VerifyForm/auth_field_email"));

            Act("click auth_resend");
            Assert.Equal(HexLocalization.Get("auth.status_resend_success"), Status());
            // Two mails in total: one sent on registration and one sent by the resend.
            Assert.Equal(2, State.Mails.Count(m => m.To == "fred@example.org"));
            HostScene.Run("type VerifyForm/auth_field_verify_token " + State.LastVerificationToken("fred@example.org"));
            Act("click auth_verify");
            Assert.Equal(HexLocalization.Get("auth.status_verify_success"), Status());
            Assert.True(State.Users.Values.Single().EmailVerified);
        }

        [Fact]
        public void AnonymousNameIsRegisteredItsScoreStoredAndAskedAgainWhenTheServerForgotIt()
        {
            disp = HostScene.StartToBoard("Zoe");
            if (disp == null)
                return;
            EndTutorial();
            Installation inst;
            lock (State.Gate)
                inst = State.Installations[AnonymousUserService.InstallationId];
            Assert.Contains("text UserInfo: Zoe#" + inst.Suffix, HostScene.Screen());

            SolveANewGame();
            // The score upload happens in the background, so the test waits for the server's total
            // and then compares it with the local one.
            Assert.True(HostScene.WaitUntil(() => inst.TotalScore > 0));
            Assert.Equal(disp.MyUserConf.GetTotalScoreValue(), inst.TotalScore);

            HostScene.Run("click LoginProfileButton");
            HostScene.Run("click LoginForm/auth_change_player_name");
            HostScene.Run("type ChangeNameAnon/auth_field_short_name Zora");
            Act("click auth_change_name_save");
            Assert.Equal("Zora", inst.ShortName);
            Assert.Contains("text UserInfo: Zora#" + inst.Suffix, HostScene.Screen());

            // Clearing the server's installations makes the next start ask for an anonymous name
            // again.
            lock (State.Gate)
                State.Installations.Clear();
            HostScene.Start();
            Assert.True(HostScene.WaitFor("AnonymousNameInput"));
        }

        [Fact]
        public void CompetitionFromTheMailboxIsSolvedToItsAwardAndAnotherIsCancelled()
        {
            if (!StartAtTheMailbox("Cora"))
                return;
            // Action_X cancels competition 201, whose row disappears; row 101 is then opened.
            HostScene.Run("click CompetitionRow_201/Action_X");
            Assert.True(HostScene.WaitUntil(() => GameObject.Find("CompetitionRow_201") == null));
            HostScene.Run("click CompetitionRow_101");

            // The seeded tasks of competition 101 (stubs/GServer/data/competitions.json), one after another.
            int[][][] moves =
            {
                new[] { new[] { 4, 5, 3 }, new[] { 4, 6, 5 } },
                new[] { new[] { 5, 5, 6 }, new[] { 5, 6, 7 } },
                new[] { new[] { 4, 5, 7 }, new[] { 3, 6, 14 } },
            };
            for (int seq = 1; seq <= 3; seq++)
            {
                int[] target = moves[seq - 1][1];
                // Each task starts only when the screen reads "game n of 3" and the current game's
                // first target equals that task's final move.
                Assert.True(HostScene.WaitUntil(() => HostScene.Screen().Contains("game " + seq + " of 3")
                    && CurrentGame().t[0].SequenceEqual(target)));
                HostScene.Run("wait 1");
                // No awards Content button may show while the competition is still running.
                Assert.DoesNotContain("button Content", HostScene.Screen());
                foreach (int[] m in moves[seq - 1])
                    HostScene.Enter(m[0], m[1], m[2], true);
            }
            // The failure message carries the session flag and the screen text.
            Assert.True(HostScene.WaitUntil(() => !disp.CompetitionSessionSCR.IsActive && HostScene.Screen().Contains("button Content")), disp.CompetitionSessionSCR.IsActive + HostScene.Screen());
            HostScene.Run("click AwardsBar/Content");
            Assert.True(HostScene.WaitFor("CloseAwardsGallery"));
            Assert.Contains("Silver Ring  x1", HostScene.Screen());
            HostScene.Run("click CloseAwardsGallery");
            HostScene.Run("click MailboxButton");
            // With one competition cancelled and the other finished, the mailbox shows its Empty
            // entry.
            Assert.True(HostScene.WaitFor("Empty"));
        }

        [Fact]
        public void LeavingATournamentFromTheMailboxDropsItsCompetition()
        {
            if (!StartAtTheMailbox("Lea"))
                return;
            // Action_XX leaves the tournament: row 201 goes, row 101 stays, and the server's
            // player record for this installation lists tournament 2 as left.
            HostScene.Run("click CompetitionRow_201/Action_XX");
            Assert.True(HostScene.WaitUntil(() => GameObject.Find("CompetitionRow_201") == null));
            Assert.NotNull(GameObject.Find("CompetitionRow_101"));
            lock (State.Gate)
                Assert.Contains(2, State.Players["inst:" + AnonymousUserService.InstallationId].LeftTournaments);
        }

        [Fact]
        public void AnonymousPointsJoinTheAccountAndAPlayerWhoStaysLoggedInThroughARestartHasGamesArchivedLogsOutAndDeletesTheAccount()
        {
            State.Register("gus", "gus@example.org", "password123");
            State.VerifyEmail(State.LastVerificationToken("gus@example.org"));
            disp = HostScene.StartToBoard("Gus");
            if (disp == null)
                return;
            EndTutorial();
            SolveANewGame();
            Assert.True(HostScene.WaitUntil(() => disp.MyUserConf.GetTotalScoreValue() > 0));
            long anonymousScore = disp.MyUserConf.GetTotalScoreValue();
            LogIn("gus", "password123", stay: true);
            // With stay-logged-in on, the password text must not appear in the saved PlayerPrefs
            // file, which fits StayLoggedInStorage.Save deleting its password key.
            Assert.DoesNotContain("password123", File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")));
            // The anonymous points are merged into the account.
            Assert.Equal(anonymousScore, disp.MyUserConf.GetTotalScoreValue());
            // Access tokens live a second (as with --AccessTokenSeconds): the one stored has expired by the next start,
            // and the one refreshed there has expired again when the start's two competition requests both refresh.
            State.AccessTokenLifetime = TimeSpan.FromSeconds(1);
            Assert.True(State.ExpireAccessTokens("gus") > 0);
            disp = HostScene.Start();
            Assert.True(HostScene.WaitUntil(() => HostScene.Screen().Contains("text UserInfo: gus")));

            Game game = SolveANewGame();
            // The test waits for two archive entries. This game's entry is found under an id
            // computed from its targets and sources alone.
            Assert.True(HostScene.WaitUntil(() => State.Archive.Count == 2));
            ArchiveEntry entry = State.Archive[GamePayload.ComputeGameId(new Game { t = game.t, s = game.s })];
            Assert.Equal(GamePayload.ComputeGameId(new Game { t = game.t, s = game.s }), entry.GameId);
            Assert.Equal(game.s, JObject.Parse(entry.Task)["s"].ToObject<int[][]>());
            // One play has been recorded, and the stored task's sources match the game's.
            Assert.Equal(1, entry.PlayCount);

            HostScene.Run("click LoginProfileButton");
            Assert.True(HostScene.WaitFor("auth_logout"));
            HostScene.Run("click auth_logout");
            Assert.True(HostScene.WaitUntil(() => Status() == HexLocalization.Get("auth.status_logged_out")));
            Assert.False(AuthSession.Instance.IsLoggedIn);
            // Logging out removes every refresh and access token on the server.
            Assert.Empty(State.RefreshTokens);
            Assert.Empty(State.AccessTokens);

            LogIn("gus", "password123");
            HostScene.Run("click auth_delete_account");
            // "Yes" confirms the deletion, which removes the user and its refresh tokens on the
            // server and ends the session.
            Act("click Yes");
            Assert.Equal(HexLocalization.Get("auth.status_account_deleted"), Status());
            Assert.False(AuthSession.Instance.IsLoggedIn);
            Assert.Empty(State.Users);
            Assert.Empty(State.RefreshTokens);
        }

        [Theory]
        [InlineData("offline_sync_yes", 3, 3)]
        [InlineData("offline_sync_no", 1, 1)]
        public void OfflineChangesBringTheSyncPromptWhenTheServerIsBack(string answer, int serverLevel, int localLevel)
        {
            State.Register("hal", "hal@example.org", "password123");
            State.VerifyEmail(State.LastVerificationToken("hal@example.org"));
            User hal = State.Users.Values.Single();
            // The server starts with default settings, which is where level 1 in the "no" case
            // comes from.
            hal.GameSettings = JsonUtility.ToJson(new GameSettings());
            disp = HostScene.StartToBoard("Hal");
            if (disp == null)
                return;
            EndTutorial();
            LogIn("hal", "password123");
            // Leaves the account screen so that the board's settings button can be clicked.
            HostScene.Run("click auth_back");

            State.Offline = true;
            GServerConnectivityService.ProbeNow();
            GServerConnectivityService.ProbeNow();
            Assert.True(HostScene.WaitUntil(() => HostScene.Screen().Contains("image OnlineStatusIcon: offline")));
            HostScene.Run("click SettingsButton");
            // Dropdown index 2 sets level 3, which is changed only locally while offline.
            HostScene.Run("choose GameLevelDropdown 2");
            HostScene.Run("click SaveButton");
            Assert.Equal(3, disp.MyUserConf.MyGameSettings.CurrentGameLevel);

            State.Offline = false;
            GServerConnectivityService.ProbeNow();
            // The answer button doubles as the sign that the sync prompt has appeared after the
            // server came back.
            Assert.True(HostScene.WaitFor(answer));
            Assert.Contains("image OnlineStatusIcon: online", HostScene.Screen());
            HostScene.Run("click " + answer);
            Assert.True(HostScene.WaitUntil(() => GameObject.Find(answer) == null));
            // "yes" pushes level 3 to the server. "no" leaves level 1 on the server and brings
            // level 1 back locally.
            Assert.Equal(serverLevel, JsonUtility.FromJson<GameSettings>(hal.GameSettings).CurrentGameLevel);
            Assert.Equal(localLevel, disp.MyUserConf.MyGameSettings.CurrentGameLevel);
        }

        /// <summary>
        /// Opens the account screen, fills in both fields, ticks stay-logged-in when asked to, and
        /// waits for the login to finish.
        /// </summary>
        private static void LogIn(string login, string password, bool stay = false)
        {
            HostScene.Run("click LoginProfileButton");
            HostScene.Run("type LoginForm/auth_field_login " + login);
            HostScene.Run("type LoginForm/auth_field_password " + password);
            if (stay)
                HostScene.Run("click StayLoggedInToggle/Checkbox");
            Act("click auth_login");
        }

        private static void Register(string password, string confirm)
        {
            HostScene.Run("type RegisterForm/auth_field_password " + password);
            HostScene.Run("type RegisterForm/auth_field_confirm_password " + confirm);
            Act("click auth_register");
        }

        /// <summary>A command of the account screen, then frames until its work is done.</summary>
        private static void Act(string line)
        {
            HostScene.Run(line);
            Assert.True(HostScene.WaitUntil(() => Status() != HexLocalization.Get("auth.status_working")));
        }

        private static string Status()
        {
            // Reads the first TextMeshPro text named Status under the account controller; First
            // throws when there is none.
            return GameObject.Find("LoginProfileController").GetComponentsInChildren<TextMeshProUGUI>().First(t => t.name == "Status").text;
        }

        private static string Input(string path)
        {
            // Reads the first TMP input field at or under the named object.
            return GameObject.Find(path).GetComponentInChildren<TMP_InputField>().text;
        }

        private Game CurrentGame()
        {
            return disp.GameControllerSCR.MyGameLogic.CurrentGame;
        }

        /// <summary>The first start's tutorial ends with Menu → New game; the start then finishes (the level shows in the top bar).</summary>
        private static void EndTutorial()
        {
            HostScene.Run("click MenuButton");
            HostScene.Run("click B_NewGame");
            Assert.True(HostScene.WaitUntil(() => HostScene.Screen().Contains("text LevelExpression")));
            HostScene.Run("wait 0.5");
        }

        /// <summary>A first start to the board, the tutorial ended, the mailbox open with the seeded competitions; false when the beta has expired.</summary>
        private bool StartAtTheMailbox(string playerName)
        {
            disp = HostScene.StartToBoard(playerName);
            if (disp == null)
                return false;
            EndTutorial();
            HostScene.Run("click MailboxButton");
            Assert.True(HostScene.WaitFor("CompetitionRow_201"));
            return true;
        }

        /// <summary>Menu → New game, then the game's own solution typed cell by cell on the board and the keypad.</summary>
        private Game SolveANewGame()
        {
            HostScene.Run("click MenuButton");
            HostScene.Run("click B_NewGame");
            Game game = CurrentGame();
            // Each solution entry is a cell's x, y and value, entered in order with the fourth
            // argument true.
            foreach (int[] cell in game.sol)
                HostScene.Enter(cell[0], cell[1], cell[2], true);
            return game;
        }
    }
}
