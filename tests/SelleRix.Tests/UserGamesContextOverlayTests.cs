/*
 * Tests build a UserGamesContextOverlay under a fresh RectTransform, reach its controls by path
 * under "UserGamesContextOverlay/ContextBox" and fire pointer clicks through ExecuteEvents, then
 * check what the callbacks receive. Forms are filled by writing input field text directly before
 * pressing OkButton or CancelButton. Player is reset before each test and again on disposal, so
 * each fact starts from the same shared state.
 */
using System;
using Assets.Scripts.Scenes.SelleRix;
using Assets.Scripts.Scenes.SelleRix.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace SelleRix.Tests
{
    public class UserGamesContextOverlayTests : IDisposable
    {
        private readonly RectTransform content;
        private readonly UserGamesContextOverlay overlay;

        /// <summary>
        /// xUnit builds a new instance for every fact, so each test gets its own content root and
        /// overlay.
        /// </summary>
        public UserGamesContextOverlayTests()
        {
            Player.Reset();
            content = new GameObject("Content", typeof(RectTransform)).GetComponent<RectTransform>();
            // The overlay builds its hierarchy under content; Box and Click look up controls
            // through that root.
            overlay = new UserGamesContextOverlay(content, null, DialogLayoutMetrics.Compute(100f), null);
        }

        public void Dispose()
        {
            Player.Reset();
        }

        private Transform Box(string path)
        {
            // Transform.Find returns null for a missing path, which lets a test assert that a row
            // was never built; Click on such a path would throw.
            return content.Find("UserGamesContextOverlay/ContextBox/" + path);
        }

        private void Click(string path)
        {
            ExecuteEvents.Execute(Box(path).gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        }

        private TMP_InputField Field(string name)
        {
            return Box(name).GetComponent<TMP_InputField>();
        }

        // In list play the save form starts with "current game only": game message, no solution for the single game.
        // Switching it off shows the list message and unlocks the solution.
        [Fact]
        public void SaveFormReturnsNameMessageKindAndScope()
        {
            var state = new SaveKindUiState
            {
                Visible = true, ShowTask = true, ShowSolution = true, ShowState = true, CanSelectTask = true,
                CanSelectSolution = true, ShowCurrentGameOnly = true, DefaultCurrentGameOnly = true
            };
            string result = null;
            // The callback packs name, message, kind and scope into one "|"-joined string, so a
            // single assert checks all four values.
            overlay.ShowSaveForm("stamp", "list msg", "game msg", state, GameSaveKind.WithSolution,
                (name, msg, kind, only) => result = name + "|" + msg + "|" + kind + "|" + only);

            Assert.Equal("game msg", Field("MsgField").text);
            // While current-game-only is on, the solution is locked, so this click leaves the
            // solution toggle off.
            Click("SaveKindGroup/SaveKindSolution/Toggle");
            Assert.False(Box("SaveKindGroup/SaveKindSolution/Toggle").GetComponent<Toggle>().isOn);
            // Turning current-game-only off swaps the message field from the game message to the
            // list message.
            Click("SaveKindCurrentGameOnly/Toggle");
            Assert.Equal("list msg", Field("MsgField").text);
            // The message is typed after the swap, because toggling the scope again would
            // overwrite it.
            Field("MsgField").text = "Week 1";
            // With the scope off, the solution is selectable again and this click turns it on,
            // giving WithSolution.
            Click("SaveKindGroup/SaveKindSolution/Toggle");
            Field("NameField").text = "Puzzle 7";
            Click("ButtonRow/OkButton");

            Assert.Equal("Puzzle 7|Week 1|WithSolution|False", result);
            Assert.False(overlay.IsVisible);
        }

        // A stored file offers no "current game only"; a kind it cannot give falls back to the richest it can.
        [Fact]
        public void StoredFileFormsFallBackToASelectableKind()
        {
            var state = new SaveKindUiState
            {
                Visible = true, ShowTask = true, ShowSolution = true, ShowState = true, CanSelectTask = true,
                CanSelectSolution = true, ShowCurrentGameOnly = true
            };
            string shared = null;
            // With the final argument false, no current-game-only row is built even though the
            // state asks to show it. The requested WithState is replaced by WithSolution.
            overlay.ShowShareForm("m", "m", state, GameSaveKind.WithState, (msg, kind, only) => shared = msg + "|" + kind + "|" + only, false);
            Assert.Null(Box("SaveKindCurrentGameOnly"));
            Click("ButtonRow/OkButton");
            Assert.Equal("m|WithSolution|False", shared);

            GameSaveKind? loaded = null;
            // With the solution no longer selectable, clicking the state toggle and confirming
            // yields TaskOnly.
            state.CanSelectSolution = false;
            overlay.ShowLoadForm(state, GameSaveKind.WithState, kind => loaded = kind);
            Click("SaveKindGroup/SaveKindState/Toggle");
            Click("ButtonRow/OkButton");
            Assert.Equal(GameSaveKind.TaskOnly, loaded);
        }

        [Fact]
        public void MenuPromptAndConfirmReportThePlayersChoice()
        {
            UserGamesContextMenuItem? picked = null;
            overlay.ShowActionMenu(UserGamesContextMenuRules.ForNode(false, false), item => picked = item);
            Click("ActionDelete");
            Assert.Equal(UserGamesContextMenuItem.Delete, picked);

            string yesNo = "";
            // Cancel runs only the second callback, so yesNo ends as "no".
            overlay.ShowConfirm("Delete?", () => yesNo += "yes", () => yesNo += "no");
            Click("ButtonRow/CancelButton");
            Assert.Equal("no", yesNo);

            string united = null;
            // The name default "a" is overwritten, and the untouched message "b" comes back as
            // given.
            overlay.ShowNameMsgPrompt("Unite", "a", "b", (name, msg) => united = name + "|" + msg);
            Field("NameField").text = "L1";
            Click("ButtonRow/OkButton");
            Assert.Equal("L1|b", united);
            Assert.False(overlay.IsVisible);
        }
    }
}
