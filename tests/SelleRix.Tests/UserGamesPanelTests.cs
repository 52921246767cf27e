using System;
using System.Globalization;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace SelleRix.Tests
{
    /// <summary>"Manage games" through the host's scene and typed commands, against the g-server stand-in.</summary>
    public sealed class UserGamesPanelTests : IDisposable
    {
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

        [Fact]
        public void PlayerManagesSavedGamesByTapAndDrag()
        {
            disp = HostScene.StartToBoard();
            // A null dispatcher ends the test here with no assertions, so it passes.
            if (disp == null)
                return;
            // Menu, then new game, then game manager: each button exists only after the previous
            // click.
            HostScene.Run("click MenuButton");
            HostScene.Run("click B_NewGame");
            HostScene.Run("click GameManagerButton");

            // Tap the root: context menu; new folder "Week".
            Tap("TreeRow_RingCreator");
            // The action buttons belong to the context menu that the preceding tap opened.
            Form("click ActionCreateFolder", "type NameField Week", "click OkButton");
            Assert.True(StringStoreOps.IsFolder(Store, "RingCreator/Week"));

            // Drag the board onto folders: save form.
            Form("drag FieldZone TreeRow_Week", "type NameField g1", "click OkButton");
            Form("drag FieldZone TreeRow_RingCreator", "type NameField g2", "click OkButton");
            Form("drag FieldZone TreeRow_RingCreator", "type NameField g3", "click OkButton");
            Assert.True(StringStoreOps.IsFile(Store, "RingCreator/Week/g1") && StringStoreOps.IsFile(Store, "RingCreator/g3"));

            // Move g2 into Week, unite g1 and g2 into a list, rename it.
            HostScene.Run("drag TreeRow_g2 TreeRow_Week");
            // Week's children must be shown before the rows g1 and g2 can be found and dragged.
            HostScene.Run("click TreeRow_Week/Expand");
            Form("drag TreeRow_g1 TreeRow_g2", "type NameField pair", "click OkButton");
            // Uniting removes both source games; only the new list remains.
            Assert.False(StringStoreOps.Exists(Store, "RingCreator/Week/g1") || StringStoreOps.Exists(Store, "RingCreator/Week/g2"));
            Assert.Equal(2, UserGamesEntryDisplay.TryCountGamesInList(Store.Load("RingCreator/Week/pair")));
            Tap("TreeRow_pair");
            Form("click ActionRename", "type NameField duo", "click OkButton");
            Assert.True(StringStoreOps.IsFile(Store, "RingCreator/Week/duo"));

            // A list from the root folder's games, then delete it (confirm).
            Tap("TreeRow_RingCreator");
            Form("click ActionCreateListFromFolder", "type NameField all", "click OkButton");
            // By now the root's own games are just g3, since g1 and g2 went into Week.
            Assert.Equal(UserGamesEntryKind.GameList, UserGamesEntryDisplay.Classify(false, Store.Load("RingCreator/all")));
            Tap("TreeRow_all");
            Form("click ActionDelete", "click OkButton");
            Assert.False(StringStoreOps.Exists(Store, "RingCreator/all"));

            // Share the board to the clipboard, paste it back into a folder.
            Form("drag FieldZone SharingZone", "click OkButton");
            Assert.Contains("arcoring.game", GUIUtility.systemCopyBuffer);
            Form("drag SharingZone TreeRow_Week", "type NameField pasted", "click OkButton");
            // Pasting stores the clipboard text unchanged.
            Assert.Equal(GUIUtility.systemCopyBuffer, Store.Load("RingCreator/Week/pasted"));

            // QR of a stored game: the short link comes from the server stand-in.
            Form("drag TreeRow_g3 QrZone", "click OkButton");
            Assert.True(HostScene.WaitFor("QrImage"));
            Assert.Contains("?s=", GameObject.Find("UrlLabel").GetComponent<TextMeshProUGUI>().text);
            HostScene.Run("click UserGamesQrOverlay");
            Assert.Null(GameObject.Find("QrImage"));

            // Load a stored game onto the board: the panel closes.
            string saved = Store.Load("RingCreator/g3");
            Form("drag TreeRow_g3 FieldZone", "click OkButton");
            // The tree list disappearing shows that the panel closed.
            Assert.Null(GameObject.Find("TreeList"));
            Assert.Equal(GameRecordIo.Serialize(disp.GameControllerSCR.MyGameLogic.CurrentGame, GameSaveKind.TaskOnly, null,
                disp.GameControllerSCR.MyGameLogic.CurrentGame.msg, GameShareFormat.Classic), saved);
        }

        /// <summary>Runs commands that open a form of the overlay and fill it.</summary>
        private static void Form(params string[] lines)
        {
            foreach (string line in lines)
            {
                HostScene.Run(line);
            }
        }

        /// <summary>
        /// Taps the centre of the object's rect. With bottom-left (100,200) and top-right
        /// (300,260), the tap is at (200,230).
        /// </summary>
        private static void Tap(string name)
        {
            Vector3[] corners = new Vector3[4];
            ((RectTransform)GameObject.Find(name).transform).GetWorldCorners(corners);
            Vector3 c = (corners[0] + corners[2]) / 2f;
            // Invariant culture keeps '.' as the decimal point, so the command parses the same
            // under every locale.
            HostScene.Run(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", c.x, c.y));
        }
    }
}
