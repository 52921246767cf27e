/*
 * Table-driven tests pin pure decision rules without any scene state. They cover which transfer
 * operation a drop from a source kind onto a target kind means, when a stored item may move to a
 * folder, and which context menu items a path gets. They also cover how a held or released pointer
 * is classified and when drag arming or a pointer end counts. The aliases shorten the enum names
 * in the data rows.
 */
using System.Linq;
using Assets.Scripts.Scenes.SelleRix;
using UnityEngine;
using Xunit;
using Src = Assets.Scripts.Scenes.SelleRix.UserGamesTransferSourceKind;
using Tgt = Assets.Scripts.Scenes.SelleRix.UserGamesTransferTargetKind;
using Op = Assets.Scripts.Scenes.SelleRix.UserGamesTransferOp;
using Intent = Assets.Scripts.Scenes.SelleRix.UserGamesPointerIntent;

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
            // Both checks run together because IsValidDrop must agree with Plan: a drop is valid
            // exactly when Plan gives something other than None.
            Assert.Equal(expected, UserGamesTransferPlanner.Plan(source, target));
            Assert.Equal(expected != Op.None, UserGamesTransferPlanner.IsValidDrop(source, target));
        }

        /// <summary>
        /// Rows: a move between sibling folders is allowed; an empty source path is rejected. A
        /// folder cannot move onto itself or into its own subfolder. A file cannot move into the
        /// folder it already sits in. "RingCreator/bc" is not inside "RingCreator/b", so the
        /// nesting check must respect the path separator, not a bare prefix.
        /// </summary>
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

        /// <summary>
        /// Items are compared in order via the joined names. The root folder gets no Rename or
        /// Delete, a subfolder gets all four, and a file only gets Rename and Delete.
        /// </summary>
        [Theory]
        [InlineData("RingCreator", true, "CreateFolder,CreateListFromFolder")]
        [InlineData("RingCreator/sub", true, "CreateFolder,CreateListFromFolder,Rename,Delete")]
        [InlineData("RingCreator/g1", false, "Rename,Delete")]
        public void ContextMenuItems(string path, bool isFolder, string expected)
        {
            Assert.Equal(expected, string.Join(",", UserGamesContextMenuRules.ForPath(path, isFolder).Select(i => i.ToString())));
        }

        // Hold 0.45 s without moving arms a drag; moving more than 10 px (dx + dy) scrolls instead.
        [Theory]
        [InlineData(0f, 0f, 0.2f, Intent.Pending)]
        [InlineData(3f, 4f, 0.5f, Intent.ArmDrag)]
        [InlineData(6f, 6f, 0.5f, Intent.Scroll)]
        public void HeldPointerIsClassified(float dx, float dy, float seconds, Intent expected)
        {
            // Worked cases: after 0.2 s with no movement the intent is still Pending. At (3, 4)
            // the distance is 3 + 4 = 7, within the limit, so after 0.5 s a drag is armed. At (6,
            // 6) it is 12, over the limit, so the pointer scrolls.
            Assert.Equal(expected, UserGamesTapDragClassifier.ClassifyWhileHeld(Vector2.zero, new Vector2(dx, dy), seconds));
        }

        [Theory]
        [InlineData(40f, true)]
        [InlineData(41f, false)]
        public void ReleaseWithinClickDistanceIsATap(float dx, bool tap)
        {
            // The boundary sits between 40 and 41 px, so a release exactly 40 px away still counts
            // as a tap.
            Assert.Equal(tap, UserGamesTapDragClassifier.IsTapOnRelease(Vector2.zero, new Vector2(dx, 0f)));
        }

        [Theory]
        [InlineData(Src.StorageFile, false, false, false, true)]
        [InlineData(Src.StorageFile, true, true, false, false)]
        [InlineData(Src.StorageFolder, true, true, false, true)]
        [InlineData(Src.StorageFolder, true, true, true, false)]
        [InlineData(Src.FieldContent, false, false, false, false)]
        [InlineData(Src.FieldContent, false, true, false, true)]
        [InlineData(Src.SharingClipboard, false, false, false, true)]
        [InlineData(Src.None, false, true, false, false)]
        public void DragArmsOnlyForMovableSources(Src source, bool isFolder, bool canArmZone, bool protectedRoot, bool arms)
        {
            // Stored files and the clipboard arm without a zone, but a stored file flagged as a
            // folder does not. A stored folder arms unless it is the protected root. Field content
            // needs canArmZone, and None never arms.
            Assert.Equal(arms, UserGamesTapDragClassifier.CanArmDrag(source, isFolder, canArmZone, protectedRoot));
        }

        [Theory]
        [InlineData(false, 0, true)]
        [InlineData(true, 0, false)]
        [InlineData(false, 1, false)]
        public void PointerEndCountsOnlyWhenNothingIsHeld(bool mouseHeld, int touches, bool honored)
        {
            // A pointer end is honored only when the mouse is not held and no touches remain.
            Assert.Equal(honored, UserGamesTapDragClassifier.ShouldHonorPointerEnd(mouseHeld, touches));
        }
    }
}
