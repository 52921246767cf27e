using System.Linq;
using Assets.Scripts.Scenes.SelleRix;
using Xunit;
using Src = Assets.Scripts.Scenes.SelleRix.UserGamesTransferSourceKind;
using Tgt = Assets.Scripts.Scenes.SelleRix.UserGamesTransferTargetKind;
using Op = Assets.Scripts.Scenes.SelleRix.UserGamesTransferOp;

namespace SelleRix.Tests
{
    public class UserGamesDropPlanningTests
    {
        [Theory]
        [InlineData(Src.FieldContent, Tgt.Folder, Op.SaveFieldToFolder)]
        [InlineData(Src.FieldContent, Tgt.SharingClipboard, Op.ShareField)]
        [InlineData(Src.FieldContent, Tgt.QrCode, Op.GenerateQrFromField)]
        [InlineData(Src.FieldContent, Tgt.StorageFile, Op.None)]
        [InlineData(Src.SharingClipboard, Tgt.Folder, Op.PasteClipboardToFolder)]
        [InlineData(Src.SharingClipboard, Tgt.FieldContent, Op.PasteClipboardToField)]
        [InlineData(Src.SharingClipboard, Tgt.QrCode, Op.None)]
        [InlineData(Src.StorageFile, Tgt.Folder, Op.MoveStoredItem)]
        [InlineData(Src.StorageFile, Tgt.SharingClipboard, Op.ShareStoredFile)]
        [InlineData(Src.StorageFile, Tgt.FieldContent, Op.LoadStoredFile)]
        [InlineData(Src.StorageFile, Tgt.StorageFile, Op.UniteIntoGameList)]
        [InlineData(Src.StorageFile, Tgt.QrCode, Op.GenerateQrFromStoredFile)]
        [InlineData(Src.StorageFolder, Tgt.Folder, Op.MoveStoredItem)]
        [InlineData(Src.StorageFolder, Tgt.FieldContent, Op.None)]
        [InlineData(Src.None, Tgt.Folder, Op.None)]
        public void DropPlansOperation(Src source, Tgt target, Op expected)
        {
            Assert.Equal(expected, UserGamesTransferPlanner.Plan(source, target));
            Assert.Equal(expected != Op.None, UserGamesTransferPlanner.IsValidDrop(source, target));
        }

        [Theory]
        [InlineData("RingCreator/a", "RingCreator/b", false, true)]
        [InlineData("", "RingCreator/b", false, false)]
        [InlineData("RingCreator/b", "RingCreator/b", true, false)]
        [InlineData("RingCreator/b/g1", "RingCreator/b", false, false)]
        [InlineData("RingCreator/b", "RingCreator/b/c", true, false)]
        [InlineData("RingCreator/b", "RingCreator/bc", true, true)]
        public void StorageMoveRules(string src, string dest, bool srcIsFolder, bool valid)
        {
            Assert.Equal(valid, UserGamesTransferPlanner.IsValidStorageMove(src, dest, srcIsFolder));
        }

        [Theory]
        [InlineData("RingCreator", true, "CreateFolder,CreateListFromFolder")]
        [InlineData("RingCreator/sub", true, "CreateFolder,CreateListFromFolder,Rename,Delete")]
        [InlineData("RingCreator/g1", false, "Rename,Delete")]
        public void ContextMenuItems(string path, bool isFolder, string expected)
        {
            Assert.Equal(expected, string.Join(",", UserGamesContextMenuRules.ForPath(path, isFolder).Select(i => i.ToString())));
        }
    }
}
