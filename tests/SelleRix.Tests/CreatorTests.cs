using System;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix;
using Prefabs;
using TMPro;
using UnityEngine;
using Xunit;

namespace SelleRix.Tests
{
    /// <summary>The creator through the host's scene: the target-info bar's widgets and the creator list bar, as the program joins them.</summary>
    public sealed class CreatorTests : IDisposable
    {
        private readonly GServerStandIn server = new GServerStandIn();
        private DispatcherScript disp;

        public void Dispose()
        {
            server.Dispose();
        }

        private GameLogic Logic => disp.GameControllerSCR.MyGameLogic;

        private HexaScript Cell(int x, int y) => disp.GameControllerSCR.PlayFieldScript.HpArr.GetObj(x, y);

        private static string Text(string name) => GameObject.Find(name).GetComponent<TMP_Text>().text;

        // First start, then the main menu's "To creator"; false when the beta has expired.
        private bool StartCreator()
        {
            // Null only on an expired beta; the callers then return and the test passes without
            // further checks.
            disp = HostScene.StartToBoard("Maker1");
            if (disp == null)
                return false;
            HostScene.Run("click MenuButton");
            HostScene.Run("click B_CreatorPlayer");
            Assert.Equal(GameModeType.Hexcreator, disp.GameMode);
            return true;
        }

        // Types the value into the cell, then marks it with the keypad's S (source) or T (target).
        private static void Place(int x, int y, char digit, string mark)
        {
            HostScene.Run("tapcell " + x + " " + y);
            HostScene.Run("key Alpha" + digit);
            HostScene.Run("key Return");
            // On the keypad, the cell at column 5 row 2 marks a source and row 1 marks a target.
            HostScene.Run(mark == "S" ? "tapcell ChoiceField 5 2" : "tapcell ChoiceField 5 1");
        }

        private static void PlaceSourcesAndTarget()
        {
            // Sources 2 and 3, with the target 5 = 2 + 3 below them at (4, 6).
            Place(4, 4, '2', "S");
            Place(4, 5, '3', "S");
            Place(4, 6, '5', "T");
        }

        private static void Choose(string dropdown, string option)
        {
            // Looked up by text, so the test holds whatever order the options are listed in; a
            // missing option fails with its name.
            int index = GameObject.Find(dropdown).GetComponent<TMP_Dropdown>().options.FindIndex(o => o.text == option);
            Assert.True(index >= 0, option);
            HostScene.Run("choose " + dropdown + " " + index);
        }

        [Fact]
        public void TargetingModeChangeKeepsTheTargetsAsCreatorTargetingSays()
        {
            if (!StartCreator())
                return;
            PlaceSourcesAndTarget();
            // Each target is x, y, value: here the single target 5 at (4, 6).
            Assert.Equal(new[] { new[] { 4, 6, 5 } }, Logic.CurrentGame.t);

            Choose("TargetingModeDropdown", "Position only");
            Assert.Equal(TargetingMode.PositionOnly, CreatorTargeting.Resolve(Logic.CurrentGame));
            Assert.Equal(HexaState.Target, Cell(4, 6).MyState);
            Assert.Null(GameObject.Find("TargetValuesInput"));

            // Value only: the located target goes, the values come from the bar's field; the keypad's T is off.
            Choose("TargetingModeDropdown", "Value only");
            Assert.False(HexaScript.IsAnyTargetState(Cell(4, 6).MyState));
            Assert.Empty(Logic.CurrentGame.t);
            Assert.Equal(HexaState.Disabled, disp.GameControllerSCR.ChoiceFieldScript.HpArr.GetObj(5, 1).MyState);
            HostScene.Run("type TargetValuesInput 5, 8");
            // Each typed value becomes a target of its own with no position: "5, 8" gives [5] and
            // [8].
            Assert.Equal(new[] { new[] { 5 }, new[] { 8 } }, Logic.CurrentGame.t);
            Assert.Equal(TargetingMode.ValueOnly, CreatorTargeting.InferFromTargets(Logic.CurrentGame.t));

            // Back to value and position: the value-only targets are dropped.
            Choose("TargetingModeDropdown", "Value and position");
            Assert.Empty(Logic.CurrentGame.t);
            Assert.Equal(TargetingMode.ValueAndPosition, CreatorTargeting.Resolve(Logic.CurrentGame));
            Assert.Null(GameObject.Find("TargetValuesInput"));
        }

        [Fact]
        public void RepresentationChangeReformatsTheBoardAndAllowedNumbersFollow()
        {
            if (!StartCreator())
                return;
            PlaceSourcesAndTarget();
            Choose("RepresentationDropdown", "2");
            // In base 2 the values 2, 3 and 5 show as 10, 11 and 101; the representation is stored
            // as the text "2".
            Assert.Equal("10 11 101", Cell(4, 4).Text + " " + Cell(4, 5).Text + " " + Cell(4, 6).Text);
            Assert.Equal("2", Logic.CurrentGame.r);
            Choose("RepresentationDropdown", "10");
            // Back in base 10 the same cells read 2 3 5, so the values themselves are unchanged.
            Assert.Equal("2 3 5", Cell(4, 4).Text + " " + Cell(4, 5).Text + " " + Cell(4, 6).Text);

            // Positive integers only: the game takes the set and the keypad's minus goes off.
            Choose("AllowedNumbersDropdown", "Positive integers");
            Assert.Equal(AllowedNumbers.ActiveCode, Logic.CurrentGame.n);
            Assert.Contains("-:Disabled", HostScene.Screen());
        }

        [Fact]
        public void ListBarAppendsStepsRemovesAndPlaysAndThePlayerBarShowsTargetAndLevel()
        {
            if (!StartCreator())
                return;
            PlaceSourcesAndTarget();
            // The list starts with one game; Append adds the current board as a second.
            HostScene.Run("click Append");
            Assert.Equal("Game 2 of 2", Text("Status"));
            // Third board: (4, 6) is tapped with T, then 8 at (4, 7) becomes a target.
            HostScene.Run("tapcell 4 6");
            HostScene.Run("tapcell ChoiceField 5 1");
            Place(4, 7, '8', "T");
            HostScene.Run("click Append");
            Assert.Equal("Game 3 of 3", Text("Status"));

            HostScene.Run("click Prev");
            Assert.Equal("Game 2 of 3", Text("Status"));
            // Prev brings back game 2 as it was appended: its target, and no 8 at (4, 7).
            Assert.Equal(HexaState.Target, Cell(4, 6).MyState);
            Assert.Equal("", Cell(4, 7).Text);
            HostScene.Run("click Next");
            Assert.Equal("8", Cell(4, 7).Text);
            // Remove drops the current game 3 and leaves game 2 current, with its single target.
            HostScene.Run("click Remove");
            Assert.Equal("Game 2 of 2", Text("Status"));
            Assert.Equal(new[] { new[] { 4, 6, 5 } }, Logic.CurrentGame.t);

            // Play: the list without its empty first board; the bar shows the target.
            HostScene.Run("click Play");
            Assert.True(disp.GameListSessionSCR.IsActive);
            Assert.Equal(GameModeType.Hexplayer, disp.GameMode);
            Assert.Null(GameObject.Find("GameListBar"));
            Assert.Equal("5", Text("TargetChip/Current/Label"));

            // A generated game in player mode: the target and the level.
            HostScene.Run("click MenuButton");
            HostScene.Run("click B_NewGame");
            Game game = Logic.CurrentGame;
            Assert.Equal("L" + disp.MyUserConf.MyGameSettings.CurrentGameLevel, Text("LevelExpression"));
            // The last entry of a target triple is its value, printed in the game's own
            // representation.
            Assert.Equal(game.FormatValue(game.t[0][game.t[0].Length - 1]), Text("TargetChip/Current/Label"));

            // The list bar shows again when the creator opens again.
            HostScene.Run("click MenuButton");
            HostScene.Run("click B_CreatorPlayer");
            // The list comes back holding one game, not the two that were left before Play.
            Assert.Equal("Game 1 of 1", Text("Status"));
        }
    }
}
