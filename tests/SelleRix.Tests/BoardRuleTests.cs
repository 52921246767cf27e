using System;
using System.IO;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix;
using Prefabs;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace SelleRix.Tests
{
    /// <summary>The rules of the board, played on a board that GameControllerScript and FieldScript build.</summary>
    public class BoardRuleTests
    {
        /// <summary>
        /// Set by Build. Every helper below reads the board through it, so each test must call
        /// Build first.
        /// </summary>
        private GameControllerScript gcs;

        // The scene part that GameControllerScript.Init needs: camera, cell prefab, PlayField/ChoiceField with
        // background, FocusLens and EndOfGamePositivEffect under the GameController, a dispatcher that only holds state.
        private void Build(string presetJson)
        {
            // A new GUID gives each build its own persistent data folder, so builds don't share
            // saved data.
            Player.Reset();
            Player.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "sellerix-board-" + Guid.NewGuid().ToString("N")));
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            var square = new GameObject("Square");
            // The prefab stays inactive while its children and HexaScript are added, so the
            // HexaScript doesn't wake before Background1, Background2 and Text exist.
            square.SetActive(false);
            foreach (string part in new[] { "Background1", "Background2" })
                Child(square, part).AddComponent<SpriteRenderer>();
            Child(square, "Text").AddComponent<TextMeshPro>();
            square.AddComponent<HexaScript>();
            Player.RegisterPrefab("Prefabs/Square", square);
            square.SetActive(true);

            var dispGo = new GameObject("Dispatcher");
            dispGo.SetActive(false);
            var disp = dispGo.AddComponent<DispatcherScript>();
            disp.MyUserConf.MyGameSettings = new GameSettings();
            var gc = new GameObject("GameController");
            Child(gc, "EndOfGamePositivEffect");
            Child(gc, "FocusLens").AddComponent<SpriteRenderer>();
            foreach (string field in new[] { "PlayField", "ChoiceField" })
                Child(gc, field).AddComponent<FieldScript>().BackgroundGO = AddSprite(Child(GameObject.Find(field), "Background"));
            gcs = gc.AddComponent<GameControllerScript>();
            disp.GameControllerGO = gc;
            disp.GameControllerSCR = gcs;
            // A null preset leaves PendingPresetGame null. The generated-game test passes null and
            // reads the game that Init sets up.
            disp.PendingPresetGame = presetJson == null ? null : Game.FromJson(presetJson);
            // Mode and state are set on the dispatcher before Init, in Hexplayer mode for every
            // test here.
            disp.SetMainStateGameMode(MainStateType.InGame, GameModeType.Hexplayer);
            gcs.Init(disp);
        }

        /// <summary>
        /// The false argument to SetParent keeps the new object's local transform at its defaults
        /// instead of adjusting it for the parent.
        /// </summary>
        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static GameObject AddSprite(GameObject go)
        {
            go.AddComponent<SpriteRenderer>();
            return go;
        }

        /// <summary>
        /// Uses the same (x, y) coordinates as the cells in the preset JSON.
        /// </summary>
        private HexaScript Cell(int x, int y) => gcs.PlayFieldScript.HpArr.GetObj(x, y);

        // One user event as GameControllerScript.ProcessEvent hands it on.
        private void Event(UserEventType type, HexaScript cell)
        {
            // Both fields of the shared MyUserEvent are set before the machine runs, because it
            // takes the event from the controller and not from arguments.
            gcs.MyUserEvent.EventType = type;
            gcs.MyUserEvent.ClickedCell = cell;
            // The game logic runs only when the machine returns true; otherwise the event ends
            // here.
            if (gcs.MyUserEventMachine.ProcessUserEventCheckGameEvent())
                gcs.MyGameLogic.ProcessEvent();
        }

        // A key as the keyboard sends it: the keypad cell mapped to that key.
        private void Key(KeyCode key)
        {
            // The third item of the tuple, the key's text, is not needed.
            var (x, y, _) = gcs.ChoiceFieldKeysAndTexts[key];
            Event(UserEventType.CHOICE_FIELD_CLICKED, gcs.ChoiceFieldScript.HpArr.GetObj(x, y));
        }

        private void Enter(int x, int y, string text)
        {
            Event(UserEventType.PLAY_FIELD_CLICKED, Cell(x, y));
            foreach (char c in text)
                Key(c == '-' ? KeyCode.Minus : c >= 'a' ? KeyCode.A + (c - 'a') : KeyCode.Alpha0 + (c - '0'));
            // Return confirms the typed value into the cell that was tapped.
            Key(KeyCode.Return);
        }

        /// <summary>
        /// Each row places two sources, (x1, y1, v1) and (x2, y2, v2), under number set set and
        /// expects value at (cx, cy). In the fourth row, 5 + 4 = 9, which Z7 reduces to 2.
        /// </summary>
        [Theory]
        [InlineData("Z", 2, 5, 4, 3, 5, -7, 4, 5, -3)]   // orthogonal run adds
        [InlineData("Z", 2, 5, 3, 3, 6, -4, 4, 7, -12)]  // diagonal run multiplies
        [InlineData("Z", 2, 5, 4, 2, 7, 9, 2, 6, 5)]     // middle cell: 4 + x = 9
        [InlineData("Z7", 2, 5, 5, 3, 5, 4, 4, 5, 2)]    // 5 + 4 in Z7
        [InlineData("Z7", 4, 5, 3, 3, 6, 4, 2, 7, 5)]    // 3 * 4 in Z7
        [InlineData("Z7", 2, 5, 2, 3, 5, 1, 1, 5, 6)]    // first cell: x + 2 = 1 in Z7
        public void RunOfThreeFollowsTheNumberSet(string set, int x1, int y1, int v1, int x2, int y2, int v2, int cx, int cy, int value)
        {
            // t gets the single entry [0,0], s the two sources as [x, y, value], and n the number
            // set.
            Build("{\"t\":[[0,0]],\"s\":[[" + x1 + "," + y1 + "," + v1 + "],[" + x2 + "," + y2 + "," + v2 + "]],\"n\":\"" + set + "\"}");
            // The wrong answer comes from the active set's own Add, one step past the right value.
            int wrong = NumberSet.Active.Add(value, 1).Value;
            Enter(cx, cy, NumberSet.FormatActive(wrong));
            // The first Enter gives an error and the second writes the right value over it, so
            // replacing an erroneous entry must also ground the cell.
            Assert.Equal(HexaState.Error, Cell(cx, cy).MyState);
            Enter(cx, cy, NumberSet.FormatActive(value));
            Assert.Equal(HexaState.SetAndGrounded, Cell(cx, cy).MyState);
        }

        [Fact]
        public void GroundingGrowsFromTheSources()
        {
            // Each new cell rests on the two before it in the row: 1 + 2 = 3 at (4,5), then 2 + 3
            // = 5 at (5,5). So (5,5) is grounded only through (4,5).
            Build("{\"t\":[[0,0]],\"s\":[[2,5,1],[3,5,2]]}");
            Enter(4, 5, "3");
            Enter(5, 5, "5");
            Assert.True(Cell(5, 5).IsGrounded);
            Assert.Equal(HexaState.SetAndGrounded, Cell(5, 5).MyState);
            // a cell not in a run with two grounded cells cannot be written (strict construction)
            Assert.True(Cell(5, 8).IsStrictConstructionLocked);
            // The lock stops the whole Enter, including the keypad keys and Return.
            Enter(5, 8, "8");
            Assert.Equal("", Cell(5, 8).Text);
        }

        [Fact]
        public void ValueAndPositionTargetWinsAndUndoRedoReplayTheMove()
        {
            // The only target is 5 at (5,5), which is 2 + 3 along the row once 3 is at (4,5).
            Build("{\"t\":[[5,5,5]],\"s\":[[2,5,1],[3,5,2]]}");
            Enter(4, 5, "3");
            // PageUp undoes the move and PageDown redoes it, both sent as keypad keys through the
            // choice-field map. The redone cell must come back grounded, not only with its text.
            Key(KeyCode.PageUp);
            Assert.Equal("", Cell(4, 5).Text);
            Key(KeyCode.PageDown);
            Assert.Equal("3", Cell(4, 5).Text);
            Assert.Equal(HexaState.SetAndGrounded, Cell(4, 5).MyState);
            // Still InGame after the redo; the main state turns to OuterGame only when the target
            // is reached.
            Assert.Equal(MainStateType.InGame, gcs.Disp.MainState);
            Enter(5, 5, "5");
            Assert.Equal(MainStateType.OuterGame, gcs.Disp.MainState);
        }

        [Fact]
        public void SolvingAGeneratedGameScoresAsScoreAwardComputes()
        {
            // With no preset, the game comes from Init, and the test reads its solution sol and
            // targets t.
            Build(null);
            Game g = gcs.MyGameLogic.CurrentGame;
            // gv is read both before and after the moves for ComputePoints, so it is captured
            // first.
            int gvBefore = g.gv.Value;
            long scoreBefore = gcs.gamset.TotalScore;
            // Every solution cell except the first target's position is entered, and the target
            // goes last, so the game ends only once the whole path is on the board.
            foreach (int[] cell in g.sol)
                if (cell[0] != g.t[0][0] || cell[1] != g.t[0][1])
                    Enter(cell[0], cell[1], NumberSet.FormatActive(cell[2]));
            Enter(g.t[0][0], g.t[0][1], NumberSet.FormatActive(g.t[0][2]));
            Assert.Equal(MainStateType.OuterGame, gcs.Disp.MainState);
            Assert.Equal(ScoreAward.ComputePoints(gvBefore, g.gv.Value), gcs.gamset.TotalScore - scoreBefore);
            Assert.True(gcs.gamset.TotalScore > scoreBefore);
        }
        [Fact]
        public void TargetsAreReachedInOrderAndTheEndOfGameBlinkingEnds()
        {
            // There are two targets: 3 at (4,5) = 1 + 2, then 5 at (5,5) = 2 + 3. Reaching the
            // first turns the second into TargetMutable.
            Build("{\"t\":[[4,5,3],[5,5,5]],\"s\":[[2,5,1],[3,5,2]]}");
            Enter(4, 5, "3");
            Assert.Equal(HexaState.TargetAchieved, Cell(4, 5).MyState);
            Assert.Equal(HexaState.TargetMutable, Cell(5, 5).MyState);
            Player.RunSeconds(2f);
            Enter(5, 5, "5");
            Assert.Equal(MainStateType.OuterGame, gcs.Disp.MainState);
            GameObject firework = GameObject.Find("EndOfGamePositivEffect");
            Assert.NotNull(firework);
            // Eleven seconds of frames let the end-of-game effect run out. Afterwards the firework
            // is inactive and the target cell's object is active.
            Player.RunSeconds(11f);
            Assert.False(firework.activeSelf);
            Assert.True(Cell(5, 5).gameObject.activeSelf);
        }
    }
}
