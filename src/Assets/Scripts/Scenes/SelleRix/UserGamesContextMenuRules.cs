using Assets.Scripts.Conf;

namespace Assets.Scripts.Scenes.SelleRix {

    /// <summary>
    /// Pure policy for which context-menu actions apply to a node.
    /// </summary>
    public static class UserGamesContextMenuRules {

        /// <summary>
        /// Path-based entry point used by the browser.  A node is
        /// protected-root when it is a folder whose path is a protected root.
        /// </summary>
        public static UserGamesContextMenuItem[] ForPath(string path, bool isFolder) {
            bool protectedRoot = isFolder &&
                StringStoreOps.IsProtectedRoot(path);
            return ForNode(isFolder, protectedRoot);
        }

        /// <summary>
        /// Node-flags entry point.  Folders that are protected roots keep
        /// CreateFolder / CreateListFromFolder but lose Rename and Delete.
        /// Plain folders and non-folder entries keep all applicable actions.
        /// </summary>
        public static UserGamesContextMenuItem[] ForNode(bool isFolder, bool isProtectedRoot) {
            if (isFolder) {
                if (isProtectedRoot) {
                    return new[] {
                        UserGamesContextMenuItem.CreateFolder,
                        UserGamesContextMenuItem.CreateListFromFolder,
                    };
                }
                return new[] {
                    UserGamesContextMenuItem.CreateFolder,
                    UserGamesContextMenuItem.CreateListFromFolder,
                    UserGamesContextMenuItem.Rename,
                    UserGamesContextMenuItem.Delete,
                };
            }
            return new[] {
                UserGamesContextMenuItem.Rename,
                UserGamesContextMenuItem.Delete,
            };
        }
    }
}
