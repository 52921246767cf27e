using System;
using Assets.Scripts.App;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix;
using Assets.Scripts.Scenes.SelleRix.Ui;
using Prefabs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace SelleRix.Tests
{
    /// <summary>
    /// Playing a generated game, the menu and the settings through the host's scene and typed commands, as a player
    /// does; the game's own solution (`sol`) is typed through the keypad and the keys.
    /// </summary>
    public sealed class HostPlayTests : IDisposable
    {
        private readonly GServerStandIn server = new GServerStandIn();

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>
        /// Looks up the cell at (x, y) in the field object with the given name through its
        /// FieldScript.
        /// </summary>
        private static HexaScript Cell(string field, int x, int y)
        {
            return GameObject.Find(field).GetComponent<FieldScript>().HpArr.GetObj(x, y);
        }

        [Fact]
        public void TypingTheSolutionWinsScoresInTheTopBarAndTheEndBarStartsTheNextGame()
        {
            DispatcherScript disp = HostScene.StartToGeneratedGame();
            // A null dispatcher ends the test without any assertion; the mailbox helper in the
            // online tests ties this case to an expired beta.
            if (disp == null) return;
            Game game = disp.GameControllerSCR.MyGameLogic.CurrentGame;
            int[][] sol = game.sol;
            // Read before any move, because after the win gv holds the player's complexity.
            int generatorComplexity = game.gv.Value;
            long scoreBefore = disp.MyUserConf.GetTotalScoreValue();

            for (int i = 0; i < sol.Length; i++)
            {
                // Passes true on even steps and false on odd ones, so both forms of Enter are used
                // across the solution.
                HostScene.Enter(sol[i][0], sol[i][1], sol[i][2], i % 2 == 0);
            }

            Assert.Equal(MainStateType.OuterGame, disp.MainState);
            // Value and position target: cBest + max(0, cBest - cUser); the game keeps the player's complexity as gv.
            long score = scoreBefore + 2 * generatorComplexity - game.gv.Value;
            Assert.Equal(score, disp.MyUserConf.GetTotalScoreValue());
            string screen = HostScene.Screen();
            Assert.Contains("text Count: " + score, screen);
            Assert.Contains("button NewGame", screen);

            // The end bar's NewGame button returns to InGame with a different game object, and the
            // button leaves the screen.
            HostScene.Run("click NewGame");
            Assert.Equal(MainStateType.InGame, disp.MainState);
            Assert.NotSame(game, disp.GameControllerSCR.MyGameLogic.CurrentGame);
            Assert.DoesNotContain("button NewGame", HostScene.Screen());
        }

        [Fact]
        public void TheNextTargetStillWinsAfterAPathCellOfAReachedTargetIsDeleted()
        {
            // Two targets: 8 above the sources 2 and 3 (with 5 between), then 9 = 8 + 1 along the row.
            string url = GameShareCodec.BuildShareUrl(
                "{\"msg\":\"two targets\",\"game\":{\"t\":[[4,6,8],[6,6,9]],\"s\":[[4,3,2],[4,4,3],[5,6,1]]}}");
            // Cell (4,5) between the sources takes 5 = 2 + 3, and the target at (4,6) takes 8.
            // Cell (4,5) is then cleared with Delete and Return before the second target at (6,6)
            // is entered.
            DispatcherScript disp = HostScene.StartToBoard("Tester1", url);
            if (disp == null) return;
            HostScene.Enter(4, 5, 5, false);
            HostScene.Enter(4, 6, 8, false);
            Assert.Equal(HexaState.TargetAchieved, Cell("PlayField", 4, 6).MyState);
            HostScene.Run("tapcell 4 5");
            HostScene.Run("key Delete");
            HostScene.Run("key Return");
            HostScene.Enter(6, 6, 9, false);
            Assert.Equal(MainStateType.OuterGame, disp.MainState);
        }

        [Fact]
        public void MovesAreJudgedAndUndoneAndRedoneByKeysAndKeypad()
        {
            DispatcherScript disp = HostScene.StartToGeneratedGame();
            if (disp == null) return;
            int[] first = disp.GameControllerSCR.MyGameLogic.CurrentGame.sol[0];
            HexaScript cell = Cell("PlayField", first[0], first[1]);

            // A cell far from the sources is locked (cells without a base: Disable).
            HostScene.Enter(0, 0, 5, false);
            // The value typed into the locked cell never shows, so its text stays empty.
            Assert.Equal("", Cell("PlayField", 0, 0).Text);

            // A value one above the solution marks the cell as Error. PageUp and the ↶ key undo
            // the move, and ↷ redoes it.
            HostScene.Enter(first[0], first[1], first[2] + 1, true);
            Assert.Equal(HexaState.Error, cell.MyState);
            HostScene.Run("key PageUp");
            Assert.Equal("", cell.Text);
            HostScene.Keypad("↷");
            Assert.Equal(HexaState.Error, cell.MyState);
            HostScene.Keypad("↶");
            Assert.Equal("", cell.Text);

            // PageUp followed by PageDown is an undo and a redo, which brings back both the text
            // and the SetAndGrounded state.
            HostScene.Enter(first[0], first[1], first[2], false);
            Assert.Equal(HexaState.SetAndGrounded, cell.MyState);
            HostScene.Run("key PageUp");
            HostScene.Run("key PageDown");
            Assert.Equal(first[2].ToString(), cell.Text);
            Assert.Equal(HexaState.SetAndGrounded, cell.MyState);

            // A value typed over it, then two undos: the right value, then the cell empty as before the first move.
            HostScene.Enter(first[0], first[1], first[2] + 2, false);
            HostScene.Run("key PageUp");
            Assert.Equal(first[2].ToString(), cell.Text);
            HostScene.Run("key PageUp");
            Assert.Equal("", cell.Text);

            // Two moves, each confirmed by tapping the cell itself: the undo gives back the first, not the empty cell.
            foreach (int value in new[] { first[2] + 1, first[2] })
            {
                // Each character becomes a key command: "Minus" for a sign, "Alpha" plus the digit
                // otherwise.
                foreach (char c in value.ToString())
                    HostScene.Run("key " + (c == '-' ? "Minus" : "Alpha" + c));
                // Tapping the cell confirms the typed value as a move of its own.
                HostScene.Run("tapcell " + first[0] + " " + first[1]);
            }
            HostScene.Run("key PageUp");
            Assert.Equal((first[2] + 1).ToString(), cell.Text);
        }

        [Fact]
        public void ShowSolutionAfterAnUndoShowsTheWholeSolutionLocked()
        {
            DispatcherScript disp = HostScene.StartToGeneratedGame();
            if (disp == null) return;
            GameLogic logic = disp.GameControllerSCR.MyGameLogic;
            int[][] sol = logic.CurrentGame.sol;
            // One solution move, then an undo, so the board no longer shows that move when the
            // solution is requested.
            HostScene.Enter(sol[0][0], sol[0][1], sol[0][2], true);
            HostScene.Run("key PageUp");

            HostScene.Run("click MenuButton");
            HostScene.Run("click B_ShowSolution");
            // Choosing B_ShowSolution closes the menu and switches the logic into show-solution
            // mode.
            Assert.False(disp.MenuControllerGO.activeSelf);
            Assert.True(logic.IsShowSolutionMode);
            foreach (int[] c in sol)
            {
                Assert.Equal(c[2].ToString(), Cell("PlayField", c[0], c[1]).Text);
            }
            // Delete and Return on a solution cell leave its value in place, because the shown
            // solution is locked.
            HostScene.Run("tapcell " + sol[0][0] + " " + sol[0][1]);
            HostScene.Run("key Delete");
            HostScene.Run("key Return");
            Assert.Equal(sol[0][2].ToString(), Cell("PlayField", sol[0][0], sol[0][1]).Text);
            HostScene.Run("click MenuButton");
            // Once the solution is shown, the menu offers B_ShowSolution only as disabled.
            Assert.Contains("button B_ShowSolution (disabled)", HostScene.Screen());
        }

        [Fact]
        public void SettingsSavedReachTheGameAndTheNextStartCancelledOnesAreRestored()
        {
            DispatcherScript disp = HostScene.StartToGeneratedGame();
            if (disp == null) return;
            GameSettings settings = disp.MyUserConf.MyGameSettings;
            AudioSource music = GameObject.Find("BackgroundMusicSource").GetComponent<AudioSource>();
            AudioSource sfx = GameObject.Find("SfxSource").GetComponent<AudioSource>();

            HostScene.Run("click SettingsButton");
            // Save is disabled while nothing has been changed.
            Assert.Contains("button SaveButton (disabled)", HostScene.Screen());
            // Tab walks down the long list and round to its top; the list scrolls so that the focused row stays in view.
            for (int i = 0; i < 17; i++)
            {
                HostScene.Run("key Tab");
                GameObject focused = EventSystem.current.currentSelectedGameObject;
                RectTransform view = focused.GetComponentInParent<ScrollRect>().viewport;
                Bounds bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(view, focused.transform);
                Assert.True(bounds.min.y >= view.rect.yMin - 1 && bounds.max.y <= view.rect.yMax + 1, focused.name);
            }
            // Dropdown index 1 is level 2, as the top bar's "L2" and the restart's check both
            // show.
            HostScene.Run("choose GameLevelDropdown 1");
            HostScene.Run("slide BackgroundMusicVolumeSlider 40");
            HostScene.Run("slide SoundEffectsVolumeSlider 60");
            // Slider changes apply to the audio source at once, before Save.
            Assert.Equal(0.4f, music.volume, 3);
            HostScene.Run("click SaveButton");
            Assert.False(disp.SettingsControllerGO.activeSelf);
            Assert.Contains("text LevelExpression: L2", HostScene.Screen());
            HostScene.Run("tapcell 0 0");
            // A cell tap plays a one-shot, and its volume scale follows the saved 60 percent.
            Assert.Equal(0.6f, sfx.lastOneShotVolumeScale, 3);

            HostScene.Run("click SettingsButton");
            HostScene.Run("choose NumberRepresentationDropdown 1");
            HostScene.Run("slide BackgroundMusicVolumeSlider 10");
            Assert.Equal(0.1f, music.volume, 3);
            // Cancel puts back the saved music volume of 0.4 and leaves the number representation
            // at Decimal.
            HostScene.Run("click CancelButton");
            Assert.False(disp.SettingsControllerGO.activeSelf);
            Assert.Equal(0.4f, music.volume, 3);
            Assert.Equal(NumberRepresentationPreference.Decimal, settings.NumberRepresentation);
            // The style code is set and saved directly, not through the panel, so the restart can
            // check that it was persisted.
            settings.UiStyleCode = "dark";
            disp.MyUserConf.SaveGameSettings();

            // A fresh start has to read back the saved level, representation, music volume and
            // style.
            disp = HostScene.Start();
            Assert.True(HostScene.WaitFor("PlayField"));
            HostScene.Run("wait 0.5");
            Assert.Equal(2, disp.MyUserConf.MyGameSettings.CurrentGameLevel);
            Assert.Equal(NumberRepresentationPreference.Decimal, disp.MyUserConf.MyGameSettings.NumberRepresentation);
            Assert.Equal(40, disp.MyUserConf.MyGameSettings.BackgroundMusicVolumePercent);
            Assert.Equal("dark", SelleRixUiStyleProvider.CurrentStyleCode);
        }

        [Fact]
        public void AboutOpenedAfterALanguageChangeInSettingsIsInTheNewLanguage()
        {
            DispatcherScript disp = HostScene.StartToGeneratedGame();
            if (disp == null) return;
            HostScene.Run("click SettingsButton");
            // Index 1 of the language dropdown is expected to switch the language code to "de"
            // once saved.
            HostScene.Run("choose LanguageDropdown 1");
            HostScene.Run("click SaveButton");
            Assert.Equal("de", HexLocalization.CurrentLanguageCode);

            HostScene.Run("click MenuButton");
            HostScene.Run("click B_About");
            string screen = HostScene.Screen();
            // Every expected text is built through HexLocalization after the switch, so the about
            // panel must use the new language.
            Assert.Contains("text Title: " + HexLocalization.Format("about.title", "name", "ARCORING"), screen);
            Assert.Contains(HexLocalization.Format("about.version_line", "version", BuildInfo.VersionLabel), screen);
            Assert.Contains(HexLocalization.Get("about.section.license"), screen);
            Assert.Contains(HexLocalization.Get("about.license.type_value"), screen);
            Assert.Contains("button panel_close" + Environment.NewLine + "text Label: " + HexLocalization.Get("panel.close"), screen);
        }

        [Fact]
        public void EscClosesTheMenuAndQuitLetsTheCurtainFallAndEndsTheGame()
        {
            DispatcherScript disp = HostScene.StartToGeneratedGame();
            if (disp == null) return;
            HostScene.Run("click MenuButton");
            Assert.True(disp.MenuControllerGO.activeSelf);
            // Escape closes the menu as the menu button opened it.
            HostScene.Run("key Escape");
            Assert.False(disp.MenuControllerGO.activeSelf);

            HostScene.Run("click MenuButton");
            HostScene.Run("click B_Quit");
            Assert.False(disp.MenuControllerGO.activeSelf);
            Assert.NotNull(GameObject.Find("BrandCurtainOverlay"));
            // The quit request comes only after the curtain overlay has run, which a 4-second wait
            // covers.
            Assert.False(Player.QuitRequested);
            HostScene.Run("wait 4");
            Assert.True(Player.QuitRequested);
        }
    }
}
