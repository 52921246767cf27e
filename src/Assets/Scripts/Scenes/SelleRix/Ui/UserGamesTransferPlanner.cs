/*
 * Holds the rules for drag-and-drop transfers. Plan maps a source kind and a target kind to an
 * operation, returning None for any pair not listed, and IsValidDrop is just that result compared
 * against None. Separate string checks decide whether a stored item may move into a folder; paths
 * use '/' as the separator.
 */
using Assets.Scripts.Conf;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>Pure rules for drag-and-drop transfers.</summary>
    public static class UserGamesTransferPlanner
    {
        public static bool IsDragSource(bool isFolder, bool isProtectedRoot = false)
        {
            // isFolder is ignored; only protected roots are excluded.
            return !isProtectedRoot;
        }

        public static bool IsValidDrop(
            UserGamesTransferSourceKind source,
            UserGamesTransferTargetKind target)
        {
            return Plan(source, target) != UserGamesTransferOp.None;
        }

        /// <summary>
        /// Whether <paramref name="srcPath"/> may be moved into <paramref name="destFolderPath"/>.
        /// Empty paths are never valid.
        /// </summary>
        public static bool IsValidStorageMove(string srcPath, string destFolderPath, bool sourceIsFolder)
        {
            if (string.IsNullOrEmpty(srcPath) || string.IsNullOrEmpty(destFolderPath))
                return false;
            if (srcPath == destFolderPath)
                return false;
            // Rejects a move into the folder that already holds the item. For example, "games/a"
            // into "games" would change nothing.
            if (ParentPath(srcPath) == destFolderPath)
                return false;
            // Rejects moving a folder into its own descendant. Example: "games/a" into
            // "games/a/b". The appended slash keeps "games/ab" allowed.
            if (sourceIsFolder && destFolderPath.StartsWith(srcPath + "/"))
                return false;
            return true;
        }

        public static string ParentPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return "";
            int slash = path.LastIndexOf('/');
            // Example: "a/b/c" gives "a/b". Both "a" and "/a" give "", since a slash at index 0
            // does not count as a parent.
            return slash > 0 ? path.Substring(0, slash) : "";
        }

        public static UserGamesTransferOp Plan(
            UserGamesTransferSourceKind source,
            UserGamesTransferTargetKind target)
        {
            // A StorageFolder can only move into a Folder. A SharingClipboard source cannot target
            // QrCode or the clipboard. Dropping a file on a file unites them into a game list.
            switch (source)
            {
                case UserGamesTransferSourceKind.FieldContent:
                    if (target == UserGamesTransferTargetKind.Folder)
                        return UserGamesTransferOp.SaveFieldToFolder;
                    if (target == UserGamesTransferTargetKind.SharingClipboard)
                        return UserGamesTransferOp.ShareField;
                    if (target == UserGamesTransferTargetKind.QrCode)
                        return UserGamesTransferOp.GenerateQrFromField;
                    break;
                case UserGamesTransferSourceKind.SharingClipboard:
                    if (target == UserGamesTransferTargetKind.Folder)
                        return UserGamesTransferOp.PasteClipboardToFolder;
                    if (target == UserGamesTransferTargetKind.FieldContent)
                        return UserGamesTransferOp.PasteClipboardToField;
                    break;
                case UserGamesTransferSourceKind.StorageFile:
                    if (target == UserGamesTransferTargetKind.Folder)
                        return UserGamesTransferOp.MoveStoredItem;
                    if (target == UserGamesTransferTargetKind.SharingClipboard)
                        return UserGamesTransferOp.ShareStoredFile;
                    if (target == UserGamesTransferTargetKind.FieldContent)
                        return UserGamesTransferOp.LoadStoredFile;
                    if (target == UserGamesTransferTargetKind.StorageFile)
                        return UserGamesTransferOp.UniteIntoGameList;
                    if (target == UserGamesTransferTargetKind.QrCode)
                        return UserGamesTransferOp.GenerateQrFromStoredFile;
                    break;
                case UserGamesTransferSourceKind.StorageFolder:
                    if (target == UserGamesTransferTargetKind.Folder)
                        return UserGamesTransferOp.MoveStoredItem;
                    break;
            }
            // Reached for every unlisted pair and for unknown source kinds.
            return UserGamesTransferOp.None;
        }
    }
}
