/*
 * A StringStore is filled with a folder holding a single game, a JSON game list and a share URL. A
 * tree view is rebuilt from it, and arrow keys select and expand the folder. The test then reads
 * the rows in child order to check labels, font styles and the drop target path.
 */
using System.Linq;
using Assets.Scripts.Scenes.SelleRix;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace SelleRix.Tests
{
    public class UserGamesTreeRowsTests
    {
        // Rows show folders bold, lists with their game count (classic JSON or share URL), games by name;
        // every row is a drop target for its path.
        [Fact]
        public void RowsLabelFoldersGamesAndLists()
        {
            Player.Reset();
            // The list holds two games, which the row shows as "pair (2)".
            const string list = "{\"schema\":\"arcoring.gamelist\",\"v\":1,\"msg\":\"\",\"games\":[{\"t\":[[0,0,1]],\"s\":[]},{\"t\":[[1,1,2]],\"s\":[]}]}";
            var store = new StringStore();
            StringStoreOps.CreateFolder(store, "RingCreator/Week");
            store.Save("RingCreator/Week/one", "{\"schema\":\"arcoring.game\",\"v\":1,\"t\":[[0,0,1]],\"s\":[]}");
            store.Save("RingCreator/Week/pair", list);
            // The share URL wraps a list of one game, so its row reads "shared (1)", counted from
            // the encoded link.
            store.Save("RingCreator/Week/shared", GameShareCodec.BuildShareUrl("{\"msg\":\"\",\"games\":[{\"t\":[[0,0,1]],\"s\":[]}]}"));
            var content = new GameObject("Content", typeof(RectTransform)).GetComponent<RectTransform>();
            var view = new UserGamesTreeListView(content);
            view.Rebuild(store);
            view.TryHandleDirectionalKey(KeyCode.DownArrow);  // select "Week"
            view.TryHandleDirectionalKey(KeyCode.RightArrow); // expand it

            // Child order is display order: root, the expanded Week, then its three entries.
            var rows = Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i)).ToList();
            var labels = rows.Select(r => r.Find("Label").GetComponent<TextMeshProUGUI>()).ToList();
            Assert.Equal(new[] { "RingCreator", "Week", "one", "pair (2)", "shared (1)" }, labels.Select(l => l.text));
            Assert.Equal(FontStyles.Bold, labels[1].fontStyle);
            Assert.Equal(FontStyles.Normal, labels[2].fontStyle);
            // The drop target on a file row holds that file's own full path.
            Assert.Equal("RingCreator/Week/pair", rows[3].GetComponent<UserGamesDropTarget>().FolderPath);
            // This class has no Dispose, so the test resets Player itself before ending.
            Player.Reset();
        }
    }
}
