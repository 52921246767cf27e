using System;
using Assets.Scripts.Auth;
using Assets.Scripts.Scenes.SelleRix;
using Xunit;

namespace SelleRix.Tests
{
    /// <summary>Game lists, links at start and the message bar through the host's scene, against the g-server stand-in.</summary>
    public sealed class SavedGamesInPlayTests : IDisposable
    {
        /// <summary>
        /// A list with its own message and three games; only the first game carries a message of
        /// its own.
        /// </summary>
        private const string Warmup = "{\"msg\":\"Three warm-up rings\",\"games\":["
            + "{\"t\":[[4,6,8]],\"s\":[[4,3,2],[4,4,3],[6,3,1]],\"msg\":\"first\"},"
            + "{\"t\":[[4,4,6]],\"s\":[[2,2,3],[3,3,2],[5,2,1]]},"
            + "{\"t\":[[4,4,5]],\"s\":[[1,4,1],[2,4,2],[7,2,3]]}]}";

        /// <summary>What a player types to solve each game of Warmup (cell, then its keypad digit).</summary>
        private static readonly string[][] Solves =
        {
            new[] { "tapcell 4 5", "tapcell ChoiceField 1 3", "tapcell 4 6", "tapcell ChoiceField 1 0", "tapcell 0 0" },
            new[] { "tapcell 4 4", "tapcell ChoiceField 1 2", "tapcell 0 0" },
            new[] { "tapcell 3 4", "tapcell ChoiceField 0 2", "tapcell 4 4", "tapcell ChoiceField 1 3", "tapcell 0 0" }
        };

        private readonly GServerStandIn server = new GServerStandIn();
        private DispatcherScript disp;

        public void Dispose()
        {
            server.Dispose();
        }

        private StringStore Store
        {
            get { return disp.MyUserConf.MyUserGames; }
        }

        /// <summary>HostScene.StartToBoard; false when the beta has expired.</summary>
        private bool StartToBoard(string url)
        {
            // An empty url starts with no link.
            disp = HostScene.StartToBoard(url: url);
            return disp != null;
        }

        private static void Run(params string[] lines)
        {
            foreach (string line in lines)
                HostScene.Run(line);
        }

        [Fact]
        public void ListIsPlayedToItsEndWithAutosaveAndReopensInShowSolutionMode()
        {
            if (!StartToBoard(""))
                return;
            Store.Save("RingCreator/warmup", Warmup);
            Run("click GameManagerButton", "drag TreeRow_warmup FieldZone", "click OkButton");
            GameListSessionController session = disp.GameListSessionSCR;
            Assert.Equal("RingCreator/warmup", session.SourcePath);
            // The first game's message shows once the list is loaded.
            GServerStandIn.RunUntil(() => HostScene.Screen().Contains("ReadOnlyLabel: first"));
            string screen = HostScene.Screen();
            // Index 0, shown as game 1 of 3.
            Assert.Contains("dropdown ProgressDropdown: 0 1/3", screen);
            Assert.Contains("ReadOnlyLabel: Three warm-up rings", screen);

            // Game 1 solved: saved into the list's file, on to game 2; the dropdown jumps to game 3.
            Assert.False(session.ShouldPlayFanfareOnSolve);
            Run(Solves[0]);
            GServerStandIn.RunUntil(() => session.CurrentIndex == 1 && disp.MainState == MainStateType.InGame);
            // Autosave: the solution is written into the list's store file.
            Assert.NotNull(GameList.Parse(Store.Load("RingCreator/warmup")).games[0].sol);
            Run("choose ProgressDropdown 2");
            Assert.Equal(2, session.CurrentIndex);
            Assert.False(session.ShouldPlayFanfareOnSolve);
            Run(Solves[2]);

            // Back to the first unsolved game; only its solve gets the fanfare and completes the stored list.
            GServerStandIn.RunUntil(() => session.CurrentIndex == 1 && disp.MainState == MainStateType.InGame);
            Assert.True(session.ShouldPlayFanfareOnSolve);
            Run(Solves[1]);
            GServerStandIn.RunUntil(() => session.IsFullySolved);
            Assert.True(GameList.Parse(Store.Load("RingCreator/warmup")).IsSolved);

            // The solved list opens (with solution) in show-solution mode.
            Run("click GameManagerButton", "drag TreeRow_warmup FieldZone", "click OkButton");
            GServerStandIn.RunUntil(() => disp.GameControllerSCR.MyGameLogic.IsShowSolutionMode);
            // A reopened list starts again at its first game.
            Assert.Equal(0, session.CurrentIndex);

            // The same list pasted from the clipboard plays without a store file to save into.
            Run("clipboard " + Warmup, "click GameManagerButton", "drag SharingZone FieldZone");
            // A null SourcePath means there is no file to save solves into.
            Assert.True(session.IsActive && session.SourcePath == null);
        }

        [Theory]
        [InlineData("g", "ReadOnlyLabel: Hello from a link")]
        [InlineData("s", "ReadOnlyLabel: Hello from a link")]
        [InlineData("gl", "ReadOnlyLabel: Three warm-up rings")]
        [InlineData("s-missing", null)]
        public void LinkAtStartOpensItsGameInsteadOfTheTutorial(string link, string shown)
        {
            string url = GameShareCodec.BuildShareUrl(
                "{\"msg\":\"Hello from a link\",\"game\":{\"t\":[[4,6,8]],\"s\":[[4,3,2],[4,4,3],[6,3,1]]}}");
            // Everything up to and including "?", so the other link forms can reuse it.
            string prefix = url.Substring(0, url.IndexOf('?') + 1);
            if (link == "s")
            {
                string shortId = null;
                GServerStandIn.Run(UrlShortsApi.Create(url.Substring(prefix.Length), (r, c) => shortId = c?.short_id));
                url = prefix + "s=" + shortId;
            }
            else if (link == "s-missing")
            {
                // An unknown short id gives no game, and the tutorial runs instead.
                url = prefix + "s=missing";
            }
            else if (link == "gl")
            {
                url = prefix + "gl=starter";
            }
            if (!StartToBoard(url))
                return;
            if (shown == null)
            {
                GServerStandIn.RunUntil(() => disp.TutorialSession != null && disp.TutorialSession.IsRunning);
                return;
            }
            // A hosted list arrives over HTTP at any frame: its label may show before its game is on the board.
            GServerStandIn.RunUntil(() => HostScene.Screen().Contains(shown) && HostScene.Screen().Contains("3:Source"));
            // The link's game takes the tutorial's place.
            Assert.False(disp.TutorialSession != null && disp.TutorialSession.IsRunning);
        }

        [Fact]
        public void CreatorMessageIsSavedWithTheGameAndShownWhenItIsLoaded()
        {
            if (!StartToBoard(""))
                return;
            // Creator: sources 2 and 3 in a column, target 5 above (digit, OK, then S or T).
            Run("click MenuButton", "click B_CreatorPlayer",
                "tapcell 4 3", "tapcell ChoiceField 0 1", "tapcell ChoiceField 5 0", "tapcell ChoiceField 5 2",
                "tapcell 4 4", "tapcell ChoiceField 0 2", "tapcell ChoiceField 5 0", "tapcell ChoiceField 5 2",
                "tapcell 4 5", "tapcell ChoiceField 1 3", "tapcell ChoiceField 5 0", "tapcell ChoiceField 5 1");
            // 300 extra characters go past the limit; the message is cut to 255.
            Run("type MessageInput Hello creator " + new string('x', 300));
            Assert.Equal(255, disp.GameControllerSCR.MyGameLogic.CurrentGame.msg.Length);

            Run("click GameManagerButton", "drag FieldZone TreeRow_RingCreator", "type NameField made", "click OkButton");
            Game saved;
            string error;
            Assert.True(GameRecordIo.TryDeserialize(Store.Load("RingCreator/made"), out saved, out error));
            Assert.StartsWith("Hello creator xx", saved.msg);
            // The cut length is what gets saved.
            Assert.Equal(255, saved.msg.Length);

            // Back in play mode, the loaded game shows its message on the bar.
            Run("click Cancel", "click MenuButton", "click B_CreatorPlayer");
            Run("click GameManagerButton", "drag TreeRow_made FieldZone", "click OkButton");
            GServerStandIn.RunUntil(() => HostScene.Screen().Contains("ReadOnlyLabel: Hello creator xx"));
            // The saved game loads in play mode, not in the creator.
            Assert.Equal(GameModeType.Hexplayer, disp.GameMode);
        }
    }
}
