/*
 * Drives TutorialCommandMachine over the host scene's real board and checks the cells it marks.
 * Begin starts the scene, wraps its game controller in a TutorialPlayFieldAdapter, counts Finished
 * events, and starts a program that runs DISALL and CLRALL before the test's commands. Row0 reads
 * the bottom row's sources as the visible result. Timed waits advance only through Tick with
 * seconds, and RECVAL input arrives through OnCellTextCommitted. The last two tests instead go
 * through the menu on the full scene: one runs a tutorial from the server, the other runs with the
 * server offline.
 */
using System;
using Assets.Scripts.App;
using Assets.Scripts.Scenes.SelleRix;
using Assets.Scripts.Scenes.SelleRix.Tutorial;
using Prefabs;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace SelleRix.Tests
{
    /// <summary>The tutorial machine on the host scene's board through the real adapter, and the tutorial from the menu.</summary>
    public sealed class TutorialTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own server instance, which Dispose releases.
        /// </summary>
        private readonly GServerStandIn server = new GServerStandIn();
        private DispatcherScript disp;
        private TutorialCommandMachine machine;
        /// <summary>
        /// Counts Finished events so that a test can check the event fires exactly once.
        /// </summary>
        private int finished;

        public void Dispose()
        {
            server.Dispose();
        }

        // As TutorialSessionController.BeginWithProgram joins them: the adapter over the game's board, the machine on it.
        private void Begin(string commands)
        {
            disp = HostScene.Start();
            machine = new TutorialCommandMachine(new TutorialPlayFieldAdapter(disp.GameControllerSCR, null, null));
            machine.Finished += () => finished++;
            // The test's commands are spliced into the outer JSON array, so they must be
            // comma-separated command arrays without enclosing brackets.
            machine.Start(TutorialProgramParser.Parse("[[\"DISALL\"],[\"CLRALL\"]," + commands + "]"));
        }

        private HexaScript Cell(int x, int y) => disp.GameControllerSCR.PlayFieldScript.HpArr.GetObj(x, y);

        // The sources of the bottom row, x = 0..3 ("S" or "."). SETSRC marks them; unlike PUTLST it does not go
        // through GameLogic, which the running session freezes and these tests do not.
        private string Row0()
        {
            string row = "";
            // Only the first four cells are read, so the result always has four characters.
            for (int x = 0; x < 4; x++)
                row += Cell(x, 0).MyState == HexaState.Source ? "S" : ".";
            return row;
        }

        [Theory]
        [InlineData(true, "S...")]
        [InlineData(false, ".S..")]
        public void RecValTakesOnlyTheExpectedValueElseItsTimeoutLeadsToTheElseBranch(bool typeIt, string marked)
        {
            // RECVAL waits up to 2000 ms for the value 5 in cell (4,6). IFELSE then marks (0,0)
            // when the value arrived and (1,0) when the wait timed out.
            Begin("[\"RECVAL\",[4,6,\"5\"],2000],[\"IFELSE\",[[\"SETSRC\",[0,0]]],[[\"SETSRC\",[1,0]]]]");
            Assert.Equal(TutorialMachineState.WaitingRecVal, machine.State);
            Assert.True(machine.TryGetRecValTarget(out int x, out int y) && x == 4 && y == 6);
            // While RECVAL waits, only its target cell may be edited, and that cell is not left
            // Disabled.
            Assert.True(machine.AllowsEditingCell(4, 6));
            Assert.False(machine.AllowsEditingCell(4, 5));
            Assert.NotEqual(HexaState.Disabled, Cell(4, 6).MyState);
            // A wrong value in the target cell and the right value in another cell both leave the
            // machine waiting.
            machine.OnCellTextCommitted(4, 6, "4");
            machine.OnCellTextCommitted(4, 5, "5");
            Assert.Equal(TutorialMachineState.WaitingRecVal, machine.State);
            if (typeIt)
                machine.OnCellTextCommitted(4, 6, "5");
            else
                machine.Tick(2.1f);
            Assert.Equal(marked, Row0());
            // Once RECVAL is over, the target cell can no longer be edited.
            Assert.False(machine.AllowsEditingCell(4, 6));
        }

        [Fact]
        public void WaimseWaitsItsMillisecondsAndFinishedFiresOnceAfterTheLastCommand()
        {
            // The first SETSRC already runs inside Start, before the wait begins.
            Begin("[\"SETSRC\",[0,0]],[\"WAIMSE\",1500],[\"SETSRC\",[1,0]]");
            Assert.Equal(TutorialMachineState.WaitingTimer, machine.State);
            machine.Tick(1f);
            Assert.Equal("S...", Row0());
            // The extra 0.6 s takes the total past 1.5 s. That runs the last SETSRC and, since the
            // program ends there, raises Finished in this same Tick.
            machine.Tick(0.6f);
            Assert.Equal("SS..", Row0());
            Assert.Equal(1, finished);
            // Later Ticks do not raise Finished again.
            machine.Tick(1f);
            Assert.Equal(1, finished);
        }

        [Fact]
        public void LoopsRunAsWrittenAndExiloLeavesTheInnermostLoop()
        {
            // i starts at 0, and the inner STRLOO is left at once by its EXILOO, which leaves only
            // that loop. Pass 1 makes i 1 and marks (1,0), (2,0) and (3,0). Pass 2 makes i 2 and
            // marks (2,0) and (3,0) again. Pass 3 makes i 3, and the else-branch EXILOO leaves the
            // outer loop before (3,0). The final CHKVAR then sees i = 3 and marks (0,0).
            Begin("[\"SETVAR\",\"i\",0],[\"STRLOO\",[[\"STRLOO\",[[\"EXILOO\"]]],[\"ADDVAR\",\"i\",1],"
                + "[\"CHKVAR\",\"i\",\"=\",1,[[\"SETSRC\",[1,0]]],[]],"
                + "[\"CHKVAR\",\"i\",\"<\",3,[[\"SETSRC\",[2,0]]],[[\"EXILOO\"]]],[\"SETSRC\",[3,0]]]],"
                + "[\"CHKVAR\",\"i\",\"=\",3,[[\"SETSRC\",[0,0]]],[]]");
            // The program has run to its end, but Finished waits for the next Tick.
            Assert.Equal("SSSS", Row0());
            Assert.Equal(TutorialMachineState.Finished, machine.State);
            Assert.Equal(0, finished);
            machine.Tick(0.1f);
            Assert.Equal(1, finished);
        }

        [Fact]
        public void ChaptersGoForwardAndBack()
        {
            // BLKSEP splits the program into three chapters that set (0,0), (1,0) and (2,0). Each
            // later chapter begins with DISALL, and each row checked below shows only that
            // chapter's source.
            Begin("[\"SETSRC\",[0,0]],[\"BLKSEP\"],[\"DISALL\"],[\"SETSRC\",[1,0]],[\"BLKSEP\"],[\"DISALL\"],[\"SETSRC\",[2,0]]");
            Assert.Equal(TutorialMachineState.WaitingForBlockNav, machine.State);
            // In the first chapter, PreviousChapter leaves the board as it was.
            machine.PreviousChapter();
            Assert.Equal("S...", Row0());
            machine.NextChapter();
            Assert.Equal(".S..", Row0());
            machine.PreviousChapter();
            Assert.Equal("S...", Row0());
            Assert.Equal(TutorialMachineState.WaitingForBlockNav, machine.State);
            machine.NextChapter();
            // A second NextChapter reaches the third and last chapter, after which the next Tick
            // raises Finished.
            machine.NextChapter();
            Assert.Equal("..S.", Row0());
            machine.Tick(0.1f);
            Assert.Equal(1, finished);
        }

        /// <summary>
        /// Null when there is no tutorial session or it has no machine.
        /// </summary>
        private static TutorialMachineState? State(DispatcherScript d) => d.TutorialSession?.Machine?.State;

        // Game time runs ahead of real time (web requests still complete in real time).
        private static void Until(Func<bool> condition)
        {
            // Fails the test when RunUntil reports that the condition was not met within its
            // 60-second limit.
            Assert.True(Player.RunUntil(condition, 60f));
        }

        [Fact]
        public void TutorialFromTheMenuRunsOnTheBoardAndEndsInANewGame()
        {
            disp = HostScene.StartToBoard("Tutor1");
            // A null dispatcher ends the test without any assertion.
            if (disp == null)
                return;
            HostScene.Run("click MenuButton");
            HostScene.Run("click B_Tutorial");
            Until(() => State(disp) == TutorialMachineState.WaitingRecVal);
            Assert.Contains("What is 2 + 3?", HostScene.Screen());
            // A 4 followed by Return keeps the machine waiting; only 5 moves it on to the chapter
            // end.
            HostScene.Run("key Alpha4");
            HostScene.Run("key Return");
            Assert.Equal(TutorialMachineState.WaitingRecVal, State(disp));
            HostScene.Run("key Alpha5");
            HostScene.Run("key Return");
            Until(() => State(disp) == TutorialMachineState.WaitingForBlockNav);
            // Previous returns to the chapter start, which shows Welcome and asks for the value
            // again.
            HostScene.Run("click Previous");
            Assert.Contains("Welcome", HostScene.Screen());
            Until(() => State(disp) == TutorialMachineState.WaitingRecVal);
            HostScene.Run("key Alpha5");
            HostScene.Run("key Return");
            Until(() => State(disp) == TutorialMachineState.WaitingForBlockNav);
            // The next chapter mentions the target and expects 6. After it the session ends with a
            // new game that has a target, in Hexplayer mode and with no Disabled cell, and the
            // tutorial is no longer due at startup.
            HostScene.Run("click Next");
            Until(() => State(disp) == TutorialMachineState.WaitingRecVal);
            Assert.Contains("target", HostScene.Screen());
            HostScene.Run("key Alpha6");
            HostScene.Run("key Return");
            Until(() => disp.TutorialSession == null && disp.MainState == MainStateType.InGame);
            Assert.Equal(GameModeType.Hexplayer, disp.GameMode);
            Assert.False(TutorialService.ShouldShowAtStartup());
            Assert.DoesNotContain(":Disabled", HostScene.Screen());
            Assert.True(disp.GameControllerSCR.MyGameLogic.CurrentGame.TargetExists());
        }

        [Fact]
        public void TutorialUnavailablePanelShowsWhenTheServerIsDown()
        {
            // A game played first: the start-up is complete, so only the tutorial session can lead on after Ok.
            disp = HostScene.StartToGeneratedGame();
            if (disp == null)
                return;
            // The server goes offline only after the generated game is on the board, so the
            // tutorial request is what fails.
            server.State.Offline = true;
            HostScene.Run("click MenuButton");
            HostScene.Run("click B_Tutorial");
            Assert.True(HostScene.WaitFor("TutorialUnavailable"));
            Assert.Contains("The tutorial is not available", HostScene.Screen());
            HostScene.Run("click Ok");
            Assert.Null(GameObject.Find("TutorialUnavailable"));
            HostScene.Run("wait 0.2");
            Assert.Equal(MainStateType.InGame, disp.MainState);
            Assert.Equal(GameModeType.Hexplayer, disp.GameMode);
            // Entering the first solution entry, as x, y and value, shows that the board takes
            // input again after the panel.
            int[] first = disp.GameControllerSCR.MyGameLogic.CurrentGame.sol[0];
            HostScene.Enter(first[0], first[1], first[2], false);
            Assert.Equal(HexaState.SetAndGrounded, Cell(first[0], first[1]).MyState);
        }
    }
}
